/*
 * Forwards ASP.NET application events to an RSBEngine. Application start and end go out as the web
 * start and end operations, and an unhandled error goes out as a log operation carrying type,
 * message and timestamp. Each forwarded event builds a new engine through GetEngine, then copies
 * the optional Hashtable into an item's attributes before dispatching with CallAsync. EndRequest
 * also turns a 302 on an unauthenticated request into a 401.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using MelmeTro;
using QuadeRix;

namespace MelmeTro 
{
  public class Global : System.Web.HttpApplication
  {
    private static RSBEngine GetEngine(){
      string binDir = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
      UriBuilder uri = new UriBuilder(binDir);
      string path = Uri.UnescapeDataString(uri.Path);
      System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(path));
      System.IO.DirectoryInfo parent = dir.Parent;
      return new RSBEngine(parent.FullName, dir.FullName);
    }
    private static void CallEvent(string eventName, Hashtable args) {
      CallEvent(GetEngine(), eventName, args);
    }
    private static void CallEvent(RSBEngine rsbEngine, string eventName, Hashtable args) {
      RSBItem item = rsbEngine.CreateItem();
      if (args != null) {
        foreach (string key in args.Keys) {
          // Each value is cast to string, so a Hashtable holding any other value type throws
          // InvalidCastException before anything is dispatched.
          item.SetAttr(key, (string)args[key]);
        }
      }
      rsbEngine.GetContext().CallAsync(eventName, item);
    }
    
    
    protected void Application_EndRequest(object sender, EventArgs e) {
      HttpApplication app = (HttpApplication)sender;
      // The redirect of a request that is not signed in (forms authentication's, to login.rst)
      // goes out as 401; a signed-in page's redirect (default.rst to status.rst) is kept.
      if (app.Context.Response.StatusCode == 302 && !app.Context.Request.IsAuthenticated) {
        app.Context.Response.StatusCode = 401;
      }
    }
    
    protected void Application_Start(object sender, EventArgs e) {
      var engine = GetEngine();
      CallEvent(engine, RsbConnection2.WebStartOperation, null);
    }

    protected void Application_End(object sender, EventArgs e)
    {
      CallEvent(RsbConnection2.WebEndOperation, null);
    }
      
    protected void Application_Error(object sender, EventArgs e) {
      Exception error = Server.GetLastError();
      if (error != null) {
        Hashtable args = new Hashtable();
        args.Add("type", "error");
        args["message"] = error.Message;
        args["timestamp"] = Logger.Timestamp();
        CallEvent(RsbConnection2.LogOperation, args);
      }
    }
    
    protected void Session_Start(object sender, EventArgs e) {

    }

    protected void Session_End(object sender, EventArgs e)
    {

    }
  }
}
