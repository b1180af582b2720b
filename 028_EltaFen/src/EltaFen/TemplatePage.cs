/*
 * TemplatePage is an ASP.NET page that does all of its work in OnInit: it builds a BufferSink for
 * the application path and bin folder, sends output straight to the Response, resolves the
 * requested path to a template on disk or a compiled type, processes it, and then hides the page
 * so the normal render adds nothing. A separate handler writes an HTML-encoded error summary and
 * clears the error.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.IO;
using System.Web;
using System.Diagnostics;
using MelmeTro;

namespace EltaFen
{
    public class TemplatePage : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
        internal ArgumentTable Cache;
        /// <summary>
        /// Holds the sink; it stays null until OnInit, so preErrorHandle checks it before tracing.
        /// </summary>
        private CharDecoder.State _startup;

        public TemplatePage() {
            _startup = new CharDecoder.State();
            _startup.Sink = null;
            Cache = new ArgumentTable();
        }

        /** called from ProcessRequest */
        protected override void OnInit(EventArgs e) {
            String engName = Context.Request.ApplicationPath;
            string binPath = Context.Server.MapPath("~/bin");

            _startup.Sink = new BufferSink(engName, binPath);
            // The sink writes directly to the HTTP response rather than into a buffer.
            _startup.Sink.SetOutput(HtmlPageWriter.GetOutput(Context.Response, 779, 'ͷ'));
            _startup.Sink.SetRequest(Context.Request);

            BusContext r = ((OperationContext)_startup.Sink.Context).GetSession();

            // Trace output is also sent to the response, but only when the session log level
            // matches "info".
            if (LockHolder.AreEqual(r.Options.LogLevel, "info", 'ǚ', 489)) {
                _startup.Sink.SetTraceOutput(HtmlPageWriter.GetOutput(Context.Response, 220, '\u00A0'));
            }

            string p = ValueConverter.ResolvePath(r, Context.Request.AppRelativeCurrentExecutionFilePath);

            // When the requested file exists on disk and its .rst sibling exists too, the .rst
            // becomes the template and the requested file is recorded as the content attribute of
            // the _master item; otherwise the file itself is the template.
            if (File.Exists(p))
            {
                /** strip trailing extension */
                string baseName = AssemblyNames.RemoveExtension(p, 662, 746);
                string panelName = CacheTeeStream.CombinePath(baseName, ".rst", 907, 'ϰ');
                if (File.Exists(panelName))
                {
                    /* Set the content and master template */
                    FeedData pmt = (FeedData)r.GetOrAddItem("_master");
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(r.Options.ItemNames, "_master", 503, 497);
                    pmt.SetAttribute("content", PathNormalizer.NormalizePath(p, 1022, 'ϣ'));
                    _startup.Sink.SetTemplate(panelName);
                } else {
                    _startup.Sink.SetTemplate(p);
                }
            } else {
                /* no file on disk, so look for a compiled template */
                string modPanelName = Context.Request.AppRelativeCurrentExecutionFilePath.Replace("~/", "");
                string baseName = AssemblyNames.RemoveExtension(modPanelName, 766, 642);
                string panelName = CacheTeeStream.CombinePath(baseName, ".rst", 235, '\u0090');
                if (r.GetWriter().FindType(CodeWriter.ToClassPath(panelName) + "._rst", 5) != null) {
                    FeedData pmt = (FeedData)r.GetOrAddItem("_master");
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(r.Options.ItemNames, "_master", 166, 160);
                    pmt.SetAttribute("content", modPanelName);
                    _startup.Sink.SetTemplate("compiled://" + panelName);
                } else if (r.GetWriter().FindType(CodeWriter.ToClassPath(modPanelName) + "." + CodeWriter.GetClassName(modPanelName), 5) != null) {
                    _startup.Sink.SetTemplate("compiled://" + modPanelName);
                } else { Response.StatusCode = 404; }
            }

            // Generate a response!
            _startup.Sink.Process();

            // No content to write
            this.Visible = false;

            // The session scope is ended only when one exists.
            if (r.Scope != null) {
                r.Scope.End();
            }
        }

        /** Error Handling beginning! */
        private void preErrorHandle(Object sender, EventArgs e) {
            // This default text is kept for any exception that is not an RSBException.
            String errcode = "Code is not available, only RSSBus exceptions have a code.";
            Exception errmess = Server.GetLastError();
            if (errmess is RSBException) {
                RSBException rse = (RSBException)errmess;
                errcode = MelmeTro.FeedOps.Union.GetCode(rse, 178, 242);
            }
            if (_startup.Sink != null) {
                _startup.Sink.TraceError("RSSBus encountered an error while processing the template: " + Request.Path, errmess);
            }

            var output = "";
            // Each part is HTML-encoded before being put into the markup.
            output = string.Concat(output, "<br><b>Code</b>: ", HttpUtility.HtmlEncode(errcode));
            output = string.Concat(output, "<br><b>Error</b>: ", HttpUtility.HtmlEncode(errmess.Message));
            output = string.Concat(output, "<br><b>URL</b>: ", HttpUtility.HtmlEncode(Request.RawUrl));

            // Writes the fragment, then ClearError marks the error as handled so ASP.NET does not
            // show its own error page.
            Response.Write(CertificateCodec.TransformTextComparable(9, output.ToString()));

            /* we're done */
            Server.ClearError();
        }

        public bool IsEnabled {
            get {
                return false;
            }
        }

        internal static IntPtr AllocateBuffer(int size, int check, short seed) {
            // Returns unmanaged memory from AllocHGlobal, which the caller owns and must release
            // with Marshal.FreeHGlobal.
            return System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
        }

        internal sealed class RequestState {
            internal string Path;
            internal TextBuffer Owner;
            internal ItemRegistry<string> Bindings;

            internal RequestState() {
            }
        }
    }
}
