/*
 * Serves a request by running a template engine instead of normal page rendering. OnInit builds
 * the engine over the application path and bin folder, gives it the response stream and the
 * request, and then picks what to run. It runs an existing file's sibling .rst when one exists, or
 * else the file itself, or else a routed resource; if none of these applies, it answers 404. It
 * then logs the request and hides the page. Page_Error reports any unhandled error as encoded
 * HTML.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using shared30l;

namespace MelmeTro
{
    public class RSBTemplate : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Stays null if OnInit fails before construction, which Page_Error checks for.
        /// </summary>
        private RSBEngine RSB = null;
        internal AttributeMap ServiceClient = new AttributeMap();

        public RSBTemplate()
        {

        }

        protected override void OnInit(EventArgs e)
        {
            string cFilePath = this.Context.Request.PhysicalApplicationPath;
            string cBinPath = this.Context.Server.MapPath("~/bin");

            RSB = new RSBEngine(cFilePath, cBinPath) ;
            RSB.SetTemplateStream(this.Context.Response.OutputStream);
            RSB.SetInput(this.Context.Request);

            QuerySession session = ((RssScriptContext)RSB.Context).GetContext();

            // Only when this check passes is the response stream also set as the engine's response
            // stream.
            if (FeedOps.Union.TextComparer.M(session.settings.n, ConfigKeys.Info, 970, 983))
            {
                RSB.SetResponseStream(this.Context.Response.OutputStream);
            }

            // The value is first tried as a physical file path and, if no such file exists,
            // resolved as a session resource.
            string pageUrl = KeyedDigestContent.GetRequestField(this.Context.Request, 756, 662);

            if (File.Exists(pageUrl))
            {
                // look for a master *.rst next to the requested page
                string toCall = HttpFileService.NormalizePath(pageUrl, 35, 0);
                string tempFile = RSBTemplatePanel.CombinePath(toCall, ".rst", 924, 922);
                
                if (File.Exists(tempFile))
                {
                    // Before forwarding, the session item under the master key records the
                    // requested page's file name, and the .rst runs in place of the page.
                    ItemAttributes master = session.EnsureItem(ConfigKeys.MasterSuffix);
                    Asn1Object.AddOrIndexOf(session.settings.cdv, ConfigKeys.MasterSuffix, 364, 352);
                    master.SetValue(ConfigKeys.Content, OperationEntry.ExtractFileName(pageUrl, 457, 402));

                    // forward this request to the selected rst
                    RSB.Call(tempFile);
                }
                else
                {
                    // if the tempfile still not found, just execute the pageUrl
                    RSB.Call(pageUrl);
                }
            }
            else
            {
                NameValuePair resource = WebUtils.FindResource(session, pageUrl);

                // Check if the path exists.
                FileServiceRouter router = new FileServiceRouter(session);

                // Only resources the router reports as present are run; anything else gets an
                // HTML-encoded not-found message and status 404.
                if (router.Contains(resource.Name, ""))
                {
                    RSB.Call(pageUrl);
                }
                else
                {
                    Response.Write("Could not find page: " + HttpUtility.HtmlEncode(Convert.ToString(this.Context.Request.Url)));
                    Response.StatusCode = 404;
                }
            }

            RSB.LogRequest();
            // Hiding the page skips normal rendering, so the response holds only what was written
            // to it during OnInit.
            this.Visible = false;
            
            // The scope may be null, so it is used only when present.
            if (session.scope != null)
            {
                session.scope.H();
            }
        }

        #region Error Handling
        
        /// <summary>
        /// Logs the last server error, writes its code, message and raw URL as HTML-encoded text,
        /// and then clears the error so the default error page is not shown.
        /// </summary>
        private void Page_Error(object sender, EventArgs e)
        {
            string cCode = "Code is not available, only MelmeTro exceptions have a code.";
            Exception exc = Server.GetLastError();

            if (exc is RSBException)
            {
                RSBException cast = (RSBException)exc;
                cCode = FeedOps.Sort.ReadErrorField(cast, 280, 329);
            }

            // The engine is null if the error came before OnInit built it, and logging is skipped
            // then.
            if (RSB != null)
            {
                RSB.LogException("MelmeTro encountered an error while processing the template: " + Global.GetRequestPath(Request, 587, 602), exc);
            }

            string status = "";
            status = status + "<br><b>Code</b>: " + HttpUtility.HtmlEncode(cCode);
            status = status + "<br><b>Error</b>: " + HttpUtility.HtmlEncode(exc.Message);
            status = status + "<br><b>URL</b>: " + HttpUtility.HtmlEncode(Request.RawUrl);
            Response.Write(status.ToString());

            Server.ClearError();
        }	

        #endregion
        #region IReusable Members

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
