//
// RSBScript represents the MelmeTro engine in ASP.NET
//


using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using shared30l;

namespace MelmeTro {

public class RSBScript : System.Web.UI.Page, IRequiresSessionState {

  RSBEngine     engine = null;

  protected override void OnInit(EventArgs e) {
    // Registered first, so that setup failures also reach myError, which checks for a null engine.
    this.Error += new EventHandler(myError);
    //setup the engine...
    string root = Context.Request.PhysicalApplicationPath;
    string bin = Context.Server.MapPath("~/bin");
    this.engine = new RSBEngine(root, bin);
    engine.SetResponseStream(RSBLinkButton.M(Context.Response, 28, 36));
    engine.SetTemplateStream(null);
    // Unlike the data pages, this page sets no OData input.
    engine.SetInput(Context.Request);

    //Find the file being requested
    QuerySession cfg = ((RssScriptContext)engine.Context).GetContext();
    string file = Context.Request.PhysicalPath;
    if (File.Exists(file)) {
      engine.Call(file);
    }
    else {
      //anything else requires security checking as it can be used to view templates...
      NameValuePair dom = WebUtils.FindResource(cfg, file);
      FileServiceRouter ck = new FileServiceRouter(cfg);
      if (ck.Contains(dom.Name, "")) {
        engine.Call(file);
      } else {
        //Page not found
        Response.Write("Could not find page: " + WebUtils.HtmlEncode(Context.Request.Url.ToString()));
        Response.StatusCode = 404;
      }
    }
    engine.LogRequest();
    // Hidden so that Web Forms rendering adds nothing after the engine's output.
    Visible = false;
  }

  private void myError(Object m, EventArgs r) {
    System.Exception ex = Server.GetLastError();
    if (ex != null) {
      ex = ex.GetBaseException();
    }
    if (engine != null) {
      // The base exception is what gets logged, so the innermost cause is recorded rather than a
      // page wrapper.
      engine.LogException("MelmeTro encountered an error while processing the script: " + Global.r(Request, 949, 932), ex);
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
    // The reply is sent as the feed writer's XML content type, with the error message HTML-encoded
    // inside the channel.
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
