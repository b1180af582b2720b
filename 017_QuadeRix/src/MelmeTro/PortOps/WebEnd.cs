/*
 * Runs the shutdown step of the web application. Exec calls the WebEnd operation of each listed
 * module in turn through the context, then sends timerStop feeds for portAutomationTask and
 * portAutomationService. RunSecurityContextStep passes its arguments, except the two trailing
 * ones, to SSLSockFilter.GetSecurityContext and returns that result.
 */
using QuadeRix;

namespace MelmeTro.PortOps
{
    public class WebEnd : RSBOperation
    {
        /// <summary>
        ///  \brief
        ///  "<rsb:info desc='Called when the Web application is ended.'></rsb:info>"
        /// </summary>
        public string Info() {
            return "<rsb:info desc='Called when the Web application is ended.'></rsb:info>";
        }

        /// <summary>
        ///  \brief
        ///  Exec
        /// 
        /// \param
        /// RSBContext c The context.
        /// </summary>
        public void Exec(RSBContext c)
        {
            // The module end calls run in this order and all finish before the timer feeds are
            // sent.
            c.Call(new OftpportOps.WebEnd());
            c.Call(new EdiOps.WebEnd());
            c.Call(new ScriptportOps.WebEnd());
            c.Call(new ExcelportOps.WebEnd());
            c.Call(new IdocportOps.WebEnd());
            c.Call(new OpenpgpportOps.WebEnd());
            c.Call(new PdfportOps.WebEnd());
            c.Call(new RnifportOps.WebEnd());
            c.Call(new SellanexOps.WebEnd());
            c.Call(new DatabaseOps.WebEnd());
            // Each feed call gets a fresh item whose only attribute, url, names the timer to stop.
            object Input = c.CreateItem();
            (Input as RSBItem).SetAttr("url", "portAutomationTask");
            c.GetFeed("timerStop", (Input as RSBItem));
            Input = c.CreateItem();
            (Input as RSBItem).SetAttr("url", "portAutomationService");
            c.GetFeed("timerStop", (Input as RSBItem));
        }

        internal static int RunSecurityContextStep<T0>(byte[] data, nsoftware.Sys.Internal.Public.SecBuffer[] buffers, uint flags, T0 credentials, bool flag, int offset, int length, ref nsoftware.Sys.Internal.Public.SecBuffer outputBuffer, ref nsoftware.Sys.Internal.Public.SecHandle context, ref uint attributes, ref ulong expiry, int reserved1, short reserved2) where T0 : nsoftware.Sys.Internal.Public.SecHandle
        {
            // The ref arguments are passed through, so the caller sees whatever GetSecurityContext
            // writes to them.
            return nsoftware.Sys.Internal.Public.SSLSockFilter.GetSecurityContext(data, buffers, flags, credentials, flag, offset, length, ref outputBuffer, ref context, ref attributes, ref expiry);
        }
    }
}
