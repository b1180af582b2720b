/*
 * Serves one ASP.NET request with a new engine rooted at the application's physical path and its
 * bin folder. The response, an empty template stream, the request input and the OData input are
 * wired in first; then the requested physical file is run if it exists, or the status is set to
 * 404. The request is logged either way, and the page hides itself so only the engine's output is
 * sent. Unhandled page errors go to myError, which logs them and writes a small RSS error
 * document.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.IO;
using shared30l;

namespace MelmeTro {
public class RSBData : System.Web.UI.Page, IRequiresSessionState {

  RSBEngine     engine = null;

  protected override void OnInit(EventArgs e) {
    // The handler is attached before the engine is built, so a failure during setup still reaches
    // myError, which allows for a null engine.
    this.Error += new EventHandler(myError);
    //setup the engine...
    string root = Context.Request.PhysicalApplicationPath;
    String bin = Context.Server.MapPath("~/bin");
    engine = new RSBEngine( root, bin);
    engine.SetResponseStream(RSBLinkButton.M(Context.Response, 283, 291));
    engine.SetTemplateStream(null);
    engine.SetInput(Context.Request);
    engine.SetOdataInput(Context.Request);

    //Find the file being requested
    QuerySession cfg = ((RssScriptContext)engine.Context).GetContext();
    string file = Context.Request.PhysicalPath;
    if ( File.Exists( file )) {
      engine.Call(file);
    }
    else {
      //Page not found
      Response.StatusCode = 404;
    }

    engine.LogRequest();
    // Hiding the page stops the Web Forms render pass from adding markup after the engine's
    // output.
    Visible = false;
  }

  private void myError(Object m, EventArgs r) {
    System.Exception ex = Server.GetLastError();
    if (ex != null) {
      // The innermost exception is used, so the log and the reply show the root cause rather than
      // a page-level wrapper.
      ex = ex.GetBaseException();
    }
    if (engine != null) {
      engine.LogException("MelmeTro encountered an error while processing the script: " + Global.r(Request, 924, 909), ex);
    }

    string o = "";
    o += "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
    o += "<rss version=\"2.0\" ";
    o += "xmlns:rsb=\"" + RssRequestProcessor.OpsNamespace + "\">";
    o += "<channel>";
    o += "<generator>" + WebUtils.HtmlEncode(RssFeedWriter.GeneratorName) + "</generator>";
    o += "<rsb:ecode>page_error</rsb:ecode>";
    o += "<rsb:emessage>" + WebUtils.HtmlEncode(ex.Message) + "</rsb:emessage>";
    o += "</channel></rss>";
    Response.ContentType = RssFeedWriter.XmlContentType;
    Response.Write(o.ToString());
    Server.ClearError();
  }

  public bool IsReusable {
    get {
      return false;
    }
  }
}
}
