/*
 * Handles a request the way the plain data page does, with one extra path for missing files. When
 * the requested physical file does not exist, the path is resolved against the engine's session to
 * a named resource. The script is still run if a FileServiceRouter built from that same session
 * contains that name. A 404 is set only when both checks fail. Setup order, request logging and
 * the RSS-shaped error reply in myError match the other pages.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using shared30l;

namespace MelmeTro {
public class RSBDataCollection : System.Web.UI.Page, IRequiresSessionState {

  RSBEngine     engine = null;

  protected override void OnInit(EventArgs e) {
    // Attached first so that errors thrown while building or configuring the engine are also
    // answered with the RSS error reply.
    this.Error += new EventHandler(myError);
    //setup the engine...
    string root = Context.Request.PhysicalApplicationPath;
    string bin = Context.Server.MapPath("~/bin");
    engine = new RSBEngine( root, bin);
    engine.SetResponseStream(RSBLinkButton.M(Context.Response, 172, 148));
    engine.SetTemplateStream(null);
    engine.SetInput(Context.Request);
    engine.SetOdataInput(Context.Request);

    //Find the file being requested
    QuerySession cfg = ((RssScriptContext)engine.Context).GetContext();
    string file = Context.Request.PhysicalPath;
    if ((System.IO.File.Exists(file)) ) {
      engine.Call(file);
    }
    else {
      // The session fetched from the engine before the existence check is what both the lookup and
      // the router read.
      NameValuePair dom = WebUtils.FindResource(cfg, file);
      FileServiceRouter ck = new FileServiceRouter(cfg);
      if (ck.Contains(dom.Name, "")) {
        // The engine is still given the physical file path, not the resolved resource name.
        engine.Call(file);
      } else {
        //Page not found
        Response.StatusCode = 404;
      }
    }
    engine.LogRequest();
    Visible = false;
  }

  private void myError(Object m, EventArgs r) {
    System.Exception ex = Server.GetLastError();
    if (ex != null) {
      ex = ex.GetBaseException();
    }
    if (engine != null) {
      engine.LogException("MelmeTro encountered an error while processing the script: " + Global.r(Request, 15, 30), ex);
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
