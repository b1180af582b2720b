/*
 * Formats errors and plain messages into log entries and publishes them through the
 * EventDispatcher given to the constructor, using SolviTiaor.LogOperation. Each entry carries
 * script, type, message and timestamp fields. Error text is an optional source line followed by
 * text chosen by exception type, and a ConnectException produces no entry. Script names for which
 * EntryInfo.o() is true are rewritten into "~/" form with forward slashes.
 */
using System;
using System.Web;

using MelmeTro; // hides RSSBus* classes under RSSBus namespace
using EltaFen;






namespace EltaFen
{
    /// <summary>
    /// Writes log entries through the event dispatcher.
    /// </summary>
    internal sealed class Logger
    {
        /// <summary>
        /// Its target is the dispatcher; WriteLog publishes only while that target is not null.
        /// </summary>
        private CertificateStore2.StoreHolder m_logger;
        public static string Version = BufferSink.v;

        internal Logger(EventDispatcher rssBusLog)
        {
            m_logger = new CertificateStore2.StoreHolder();
            m_logger.target = rssBusLog;
        }

        public void LogError(string oSource, System.Exception oEx)
        {
            // An empty script name is passed on, so the entry's script field starts out empty.
            LogErrorDetails("", oSource, oEx);                
        }
        public void LogErrorDetails(string scriptFile, string oSource, System.Exception oEx)
        {
            string strError = "";

            // A given source becomes the first line of the text, e.g. "db" yields "db \n" ahead of
            // the error part.
            if(oSource != null)
            {
                strError += oSource + " \n";
            }

            // Returns before WriteLog, so this exception type is never logged, even with a source.
            if(oEx is ConnectException)
            {
                return;
            }
            else if(oEx is LocatedRsbException)
            {
                // This branch must stay before the plain RSBException one: the assignment to an
                // RSBException variable shows a LocatedRsbException is one, so the later branch
                // would otherwise take it and drop the details line.
                RSBException rsbEx = (LocatedRsbException)oEx;
                // Builds source line + A part + ": " + message + " \n" + details.
                strError = string.Concat(new string[] { strError, MelmeTro.FeedOps.Union.A<RSBException>(rsbEx, 634, 570), ": ", ProxyChannel.GetErrorMessage<RSBException>(rsbEx, 149, 192), " \n", ContentTypeHandler.GetErrorDetails<RSBException>(rsbEx, '\u00E2', 252) });
            }
            else if(oEx is RSBException)
            {
                RSBException rsbEx = (RSBException)oEx;
                // Same shape as the located case but without the details line.
                strError = strError + MelmeTro.FeedOps.Union.A<RSBException>(rsbEx, 54, 118) + ": " + ProxyChannel.GetErrorMessage<RSBException>(rsbEx, 735, 650);
            }
            else
            {
                // Any other exception is turned into text by ArchiveException.k.
                strError = strError + ArchiveException.k(oEx);
            }


            WriteLog(scriptFile, "error", strError);
        }

        public void LogMessage(string sName, string info)
        {
            WriteLog("", sName, info);
        }
        public void WriteLog(string script, string type, string message)
        {
            // Null or empty messages are dropped without publishing anything.
            if(message != null && message.Length > 0)
            {
                if(new EntryInfo(script).o())
                {
                    script = ValueConverter.bY(script);
                    // If bY returns "dir\a.rsb", this gives "dir/a.rsb" and the next steps give
                    // "~/dir/a.rsb"; "/a.rsb" becomes "~/a.rsb", and names already starting with
                    // "~" stay as they are.
                    script = script.Replace("\\","/");
                    if(script.StartsWith("/"))
                        script = "~" + script;
                    if(!script.StartsWith("~"))
                        script = "~/" + script;
                }
                FeedData params4log = new FeedData();

                params4log.yV("script",script);
                params4log.yV("type",type);
                params4log.yV("message",message);
                params4log.yV("timestamp",GetTimestamp());

                if(m_logger.target != null)
                {
                    m_logger.target.Publish(SolviTiaor.LogOperation, params4log, null);
                }
            }
        }
        public static string GetTimestamp()
        {
            string timestamp = new FeedDate().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff");
            return (string)timestamp;
        }
    }
}
