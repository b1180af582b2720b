/*
 * Wraps one process-wide request processor plus a per-instance script context, so a host can feed
 * input to a script, direct its output to a stream or callback, run it and read back the items it
 * produced. The first engine creates the shared processor under a lock; each engine then takes its
 * own context from it, and Reset swaps in a fresh one. Streams and input are set on the context's
 * session before Call or Execute run against it. Both runners hand RSBException to the current
 * output handler and, in every case, store the handler's items and finish it. Static helpers
 * report assembly details, a permission set and a node identifier, and the logging methods forward
 * to the processor's cache objects when those exist.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Web;
using MelmeTro.BeldeVio;
using shared30l;

namespace MelmeTro {

public class RSBEngine : IDisposable {
  //flags for the type of application
  public const int MELMETRO_SERVER = 1;
  public const int MELMETRO_DESKTOP = 2;
  public const int MELMETRO_OFFICE_ADDIN = 3;
  public const int MELMETRO_CONSOLE = 4;
  public const int MELMETRO_SHAREPOINT = 5;
  public const int MELMETRO_REDDOG = 6;
  public const int MELMETRO_APPS = 7;
  public const int MELMETRO_ADONET = 8;
  public const string LICENSE_CERT = "-----BEGIN CERTIFICATE-----\r\nMIIDrjCCAxegAwIBAgIJAI3A16VCSor3MA0GCSqGSIb3DQEBBQUAMIGXMQswCQYD\r\nVQQGEwJVUzEXMBUGA1UECBMOTm9ydGggQ2Fyb2xpbmExDzANBgNVBAcTBkR1cmhh\r\nbTEUMBIGA1UEChMLUlNTQnVzIEluYy4xDjAMBgNVBAsTBVNhbGVzMRcwFQYDVQQD\r\nEw5TYWxlcyAtIFJTU0J1czEfMB0GCSqGSIb3DQEJARYQc2FsZXNAcnNzYnVzLmNv\r\nbTAeFw0xMTA0MDQxNjAzMDZaFw0yMTA0MDExNjAzMDZaMIGXMQswCQYDVQQGEwJV\r\nUzEXMBUGA1UECBMOTm9ydGggQ2Fyb2xpbmExDzANBgNVBAcTBkR1cmhhbTEUMBIG\r\nA1UEChMLUlNTQnVzIEluYy4xDjAMBgNVBAsTBVNhbGVzMRcwFQYDVQQDEw5TYWxl\r\ncyAtIFJTU0J1czEfMB0GCSqGSIb3DQEJARYQc2FsZXNAcnNzYnVzLmNvbTCBnzAN\r\nBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAnOkNJhKqdSLIeqAddgSeBbzpUv0aKC71\r\nSIjaTgFqQVgYKXXRXbGpLBuC2ZUjdPzBMXXkaLYJ9LPe3PcwsnH3SKv9qsDiLjZ1\r\nSCxcYeksz7Y/z4oN2fUtLtmn0TCox8IG10A2o/JIW3ctPJL8oBX0KuY1jEQE+eU4\r\nzq7RHBsjM7UCAwEAAaOB/zCB/DAdBgNVHQ4EFgQULLKAEYGsG8G89FnGlt4HJuZj\r\n7cowgcwGA1UdIwSBxDCBwYAULLKAEYGsG8G89FnGlt4HJuZj7cqhgZ2kgZowgZcx\r\nCzAJBgNVBAYTAlVTMRcwFQYDVQQIEw5Ob3J0aCBDYXJvbGluYTEPMA0GA1UEBxMG\r\nRHVyaGFtMRQwEgYDVQQKEwtSU1NCdXMgSW5jLjEOMAwGA1UECxMFU2FsZXMxFzAV\r\nBgNVBAMTDlNhbGVzIC0gUlNTQnVzMR8wHQYJKoZIhvcNAQkBFhBzYWxlc0Byc3Ni\r\ndXMuY29tggkAjcDXpUJKivcwDAYDVR0TBAUwAwEB/zANBgkqhkiG9w0BAQUFAAOB\r\ngQA4gUFbuEQyBnHn/At8b3dzRjXTzNL39TRDZKQi13O6FlxJ2eMcOSwcz1I0umSO\r\nQYjZI6l2PiX8bwuc0yCTZxZto4GtTbedmlonmgOVFVDMJH64lnxaFw65tgBc4rNb\r\nP1IrQphk65DgPuTprCmOEkIwB86MqcrWFT8uZpE2sGsvng==\r\n-----END CERTIFICATE-----";
  public const int BUILD_TYPE = 7;
  public static string BUILD_NAME = "MelmeTro Applications";
  /// <summary>
  /// Shared by every engine in the process and created only once, so the root and bin paths of the
  /// first engine to reach InitAppHost are the ones used.
  /// </summary>
  internal static RssRequestProcessor appHost = null;
  /// <summary>
  /// Cached after the first GetAbout call and returned unchanged afterwards.
  /// </summary>
  private static AttributeMap about;
  /// <summary>
  /// Items kept by the output handler at the end of the last Call or Execute, or the result of
  /// CallEventSync; Reset clears it.
  /// </summary>
  private StringList lastResult = null;
  /// <summary>
  /// When true, Call and Execute put the output handler into collecting mode before running.
  /// </summary>
  private bool saveResult = false;
  internal RSBContext     Context   = null;

  //instatiate the engine 
  public RSBEngine() {
    //check if we are a server or desktop app and load the appropriate config file
    string MELMETRO_ROOT = ".";
    // Stays null outside ASP.NET, so the processor then gets "." as root and no bin folder.
    string MELMETRO_BIN  = null;

    HttpContext ctx = HttpContext.Current;
    if ( ctx != null ) { //check if we are a server 
      //find the root directory
      MELMETRO_ROOT = ctx.Server.MapPath("~");
      MELMETRO_BIN  = Path.Combine(MELMETRO_ROOT, "bin");

      if ( !ctx.Response.IsClientConnected ) {
        // Returning here leaves Context null for this instance.
        return;//No need to initialize if there is no client -- we are being loaded for schema generation
      }
    }
    InitAppHost(MELMETRO_ROOT, MELMETRO_BIN);
    Context = appHost.CreateContext(new FeedOutputHandler(null), null, null);
  }

  private void InitAppHost(string appRoot, string appBin) {
    // The lock serialises construction across threads, and the null check inside it makes every
    // later call a no-op.
    lock (RssRequestProcessor.Version) {
      if (appHost == null) {
        appHost = new RssRequestProcessor(appRoot, appBin);
      }
    }
  }

  public static void CheckLicence() {
    shared30l.K.aal();
  }

  public static AttributeMap GetAbout() {
    if (about == null) {
      about = new AttributeMap();
      about.Add("ABOUT_ENV", "net");
      Assembly asm = shared30l.HM.M(202, 195);
      // If no assembly is found, the map holds only ABOUT_ENV.
      if (asm == null) {
        return about;
      }
      string company = "MelmeTro Inc.";
      string title = "";
      string description = "";
      string product = "";
      string copyright = "";
      object[] attrs = asm.GetCustomAttributes(true);
      // Any failure while reading the attributes is swallowed, and whatever values were read up to
      // that point are still added below; when an attribute type occurs more than once, the later
      // one wins.
      try {
        foreach (object attr in attrs) {
          if (attr is AssemblyCompanyAttribute) {
            company = ((AssemblyCompanyAttribute)attr).Company;
          } else if (attr is AssemblyTitleAttribute) {
            title = ((AssemblyTitleAttribute)attr).Title;
          } else if (attr is AssemblyDescriptionAttribute) {
            description = ((AssemblyDescriptionAttribute)attr).Description;
          } else if (attr is AssemblyProductAttribute) {
            product = ((AssemblyProductAttribute)attr).Product;
          } else if (attr is AssemblyCopyrightAttribute) {
            copyright = ((AssemblyCopyrightAttribute)attr).Copyright;
          }
        }
      } catch (Exception) {
      }
      about.Add("ABOUT_COMPANY", company);
      about.Add("ABOUT_TITLE", title);
      about.Add("ABOUT_DESC", description);
      about.Add("ABOUT_PRODUCT", product);
      about.Add("ABOUT_COPYRIGHT", copyright);
    }
    return about;
  }

  public static PermissionSet GetPermitOnlyPermissionSet(string libdir) {
    // Starts from an empty set and grants only unrestricted socket, DNS and web permissions.
    PermissionSet set = new PermissionSet(PermissionState.None);
    set.AddPermission(new SocketPermission(PermissionState.Unrestricted));
    set.AddPermission(new DnsPermission(PermissionState.Unrestricted));
    set.AddPermission(new WebPermission(PermissionState.Unrestricted));
    return set;
  }
     
  public static string GetNodeID(){
    return CryptoBase.m();
  }

  //instatiate the engine, with a user defined root
  public RSBEngine(string appRoot, string appBin) {
    // Unlike the parameterless constructor, this one does not look at HttpContext; the ASP.NET
    // pages use it with explicit paths.
    InitAppHost(appRoot, appBin);
    Context = appHost.CreateContext(new FeedOutputHandler(null), null, null);
  }

  // Create Another Context - for thread safety
  public void Reset()
  {
    // The old context is dropped and lastResult is cleared, but saveResult keeps its value.
    Context = appHost.CreateContext(new FeedOutputHandler(null), null, null);
    lastResult = null;
  }    

  // get the context object
  public RSBContext GetContext(){
    return Context;
  }

  /// <summary>
  /// Call an event in the MelmeTro system
  /// </summary>
  public void CallEventSync(string name, RSBItem evtParams){
    if ( appHost.GetCacheStore() != null ){
      // evtParams must be an RssItemWrapper, or this cast throws; when there is no cache store,
      // lastResult is left as it was.
      ItemAttributes attrs = ((RssItemWrapper)evtParams).GetAttrSet();
      lastResult = appHost.GetCacheStore().MK(name, attrs);
    }
  }

  /// <summary>
  /// Call an event in the MelmeTro system
  /// </summary>
  public void CallEventAsync(string name, RSBItem evtParams){
    if ( appHost.GetCacheStore() != null ){
      ItemAttributes attrs = ((RssItemWrapper)evtParams).GetAttrSet();
      // The asynchronous form keeps no result and passes null as the third argument.
      appHost.GetCacheStore().q(name, attrs, null);
    }
  }

  void LogError(string name, RSBItem evItem, Exception e) {
    if ( appHost != null && appHost.GetCacheEntry() != null ){
      // Only the exception message is recorded, under the given name with an "error" tag.
      appHost.GetCacheEntry().m(name, "error", e.Message);
    }
  }

  public int GenerateInfoFiles(string dir) {
    int ret = 0;
    // The directory is created when this check fails; the two numbers are passed as they stand.
    if (!DataServices.IsFileOrFolderPath(dir, 112, 68)) {
      Directory.CreateDirectory(dir);
    }

    QuerySession cfg = ((RssScriptContext)Context).GetContext();
    OpCache cache = new OpCache(dir, cfg.GetEnvironment(), cfg.userContext, cfg.settings.U);
    // The count from generateCache is the method's result; the later write with the "*.dll"
    // pattern does not change it.
    ret = cache.generateCache();
    cache.cacheToFile("*.dll");
    return ret;
  }

  public RSBItem GetOutputItem(){
    RSBItem i = Context.GetOutputItem();
    return i;
  }

  //set the output item 
  public void SetOutput(RSBItem item) {
    QuerySession cfg = ((RssScriptContext)Context).GetContext();
    // item must be an RssItemWrapper; its attribute set is pushed onto the session's output.
    cfg.PushOutput(((RssItemWrapper)item).GetAttrSet());
  }

  public void SetAuthToken(String token) {
    QuerySession cfg = ((RssScriptContext)Context).GetContext();
    cfg.settings.l = token;
  }

  public void SetInput( Hashtable args ) {
    appHost.ApplyRequestValues(Context, args);
  }

  public void SetInput( RSBItem args ){
    appHost.ApplyItem(Context, args);
  }

  /// <summary>
  /// Set the inuput to the template as the GET and POST params of an HttpRequest
  /// </summary>
  public void SetInput( HttpRequest req ){
    appHost.WriteResponse( Context, RequestContextFactory.CreateRequestContext().GetChannel() );
  }

  public void SetOdataInput( HttpRequest req ){
    appHost.WriteDocument( Context, RequestContextFactory.CreateRequestContext().GetChannel() );
  }

  public RSBItem GetInputItem(){
    RSBItem i = Context.GetInputItem();
    return i;
  }

  public RSBItem GetMetaItem(){
    RSBItem i = Context.GetMetaItem();
    return i;
  }

  public RSBItem CreateItem() {
    RSBItem ret = Context.CreateItem();
    return ret;
  }

  public RSBItem CreateItem(String text){
    ItemAttributes a = new ItemAttributes();
    FeedReader c = new FeedReader();
    // The text is parsed into a fresh attribute set, and the wrapper is marked active before it is
    // returned.
    c.ParseFeedItem(a, text);
    RssItemWrapper ret = new RssItemWrapper(a);
    ret.SetActive(true);
    return ret;
  }

  public void SetResponseStream(System.IO.Stream outputStream) {
    QuerySession cfg = ((RssScriptContext)Context).GetContext();
    // The stream must be a ByteStream or null; any other Stream type makes the cast throw.
    cfg.defaultScope = (ByteStream)outputStream;
  }

  public void SetResponseCallBack(RSBCallback cb) {
    QuerySession cfg = ((RssScriptContext)Context).GetContext();
    // Replaces the session's current handler, which Call and Execute later fetch and cast to
    // FeedOutputHandler.
    cfg.SetCurrentHandler(new FeedOutputHandler(cb));
  }

  public void SetSpecialItems(RSBBasicItem[] ctxitems) {
    QuerySession cfg = ((RssScriptContext)Context).GetContext();
    foreach ( RSBBasicItem item in ctxitems ){
      // Each item is registered in two places: its name goes into the settings list, and the
      // wrapped item is stored in the session's items under that name.
      cfg.settings.cdv.Add(item.GetName());
      cfg.items[item.GetName()] = new BasicItemWrapper(item);
    }
  }

  public void SetHttpParams(HttpClientSettings httpParams) {
    QuerySession cfg = ((RssScriptContext)Context).GetContext();

    // An HTTP registration is added only when a url is given; without one, the other HTTP fields
    // are not applied.
    if (httpParams.url != null) {
      NativeInteropHelpers http = new NativeInteropHelpers();
      http.Handle = httpParams.auth;
      http.Thumbprint = httpParams.method;
      http.StoreLocation = httpParams.password;
      http.SubjectName = httpParams.url;
      http.TimeoutSeconds = httpParams.timeout;
      http.StoreName = httpParams.otherHeaders;
      http.Password = httpParams.user;
      http.FriendlyName = httpParams.authtoken;
      cfg.AddRegistration(http);
    }
    // Each proxy setting is copied only when it is non-null, so fields left unset keep whatever
    // the session already held.
    if (httpParams.proxy_server != null)
      cfg.settings.s = httpParams.proxy_server;
    if (httpParams.proxy_user != null)
      cfg.settings.e = httpParams.proxy_user;
    if (httpParams.proxy_password != null)
      cfg.settings.H = httpParams.proxy_password;
    if (httpParams.proxy_port != null)
      cfg.settings.f = httpParams.proxy_port;
    if (httpParams.proxy_type != null)
      cfg.settings.A = httpParams.proxy_type;
    if (httpParams.proxy_auto != null)
      cfg.settings.p = httpParams.proxy_auto;
    if (httpParams.proxy_authscheme != null)
      cfg.settings.R = httpParams.proxy_authscheme;
    if (httpParams.proxy_ssl != null)
      cfg.settings.d = httpParams.proxy_ssl;
  }

  public void SetTemplateStream(System.IO.Stream outputStream) {
    QuerySession cfg = ((RssScriptContext)Context).GetContext();
    // The pages pass null here, which leaves the template scope empty.
    cfg.scope = (ByteStream)outputStream;
  }

  public RSBItem[] GetLastResult(){
    // Returns null rather than an empty array when nothing has been stored; otherwise each list
    // element is cast to RSBItem, in order.
    if ( lastResult == null ) return null;
    RSBItem[] ret = new RSBItem[lastResult.nU()];
    for ( int i= 0; i < lastResult.nU(); i++ ){
      ret[i] = (RSBItem)lastResult.N(i);
    }
    return ret;
  }

  public void SaveResult(bool save){
    saveResult = save;
  }

  /// <summary>
  /// Run an RSB template as a template, and return the output in the specified stream
  /// </summary>
  public void Execute(string Template){
    QuerySession cfg = ((RssScriptContext)Context).GetContext();
    FeedOutputHandler ctx = (FeedOutputHandler)cfg.GetCurrentHandler();
    string evname = "RSBEngine.Excute(Template)";
    // SetCollecting is only ever called with true, so calling SaveResult(false) later does not
    // switch off a handler that is already collecting.
    if ( saveResult ){
      ctx.SetCollecting(saveResult);
    }
    try{
      ScriptParser ci = new ScriptParser(null);
      String logpath = cfg.settings.O;

      // The template text is parsed under the fixed event name, with the session's O setting
      // passed as the log path, and is then run against the session.
      ci.Parse(logpath, evname, Template, "", "");
      ci.Run(cfg);
    }
    catch (RSBException e){//don't rethrow
      // Only RSBException is caught and passed to the handler; any other exception propagates
      // after the finally block has run.
      LogError(evname, null, e);
      ctx.HandleError(cfg, e);
    }
    finally{
      // Runs on success and on failure, so lastResult always holds the handler's items and Finish
      // is called exactly once per run.
      lastResult = ctx.GetItems();
      ctx.Finish(cfg);//done
    }
  }

  public void Call(String url){
    QuerySession cfg = ((RssScriptContext)Context).GetContext();
    FeedOutputHandler ctx = (FeedOutputHandler)cfg.GetCurrentHandler();
    if ( saveResult ){
      ctx.SetCollecting(saveResult);
    }

    try{
      // The ASP.NET pages pass the physical file path of the request here.
      Context.Call(url);
    }
    catch ( RSBException e ){
      // The url itself serves as the name under which the error is logged.
      LogError(url, null, e);
      ctx.HandleError(cfg, e);
    }
    finally {
      lastResult = ctx.GetItems();
      ctx.Finish(cfg);
    }
  }

  public void LogRequest() {
    // Nothing is logged outside ASP.NET; inside it, the access record is queued only when the
    // processor and its cache store both exist.
    if (System.Web.HttpContext.Current != null) {
      ItemAttributes a = new ItemAttributes();
      System.Web.HttpContext ctx = System.Web.HttpContext.Current;
      if (appHost != null && appHost.GetCacheStore() != null) {
        a.SetValue("method", ctx.Request.RequestType);
        a.SetValue("remoteip", ctx.Request.UserHostAddress);
        a.SetValue("user", ctx.User.Identity.Name);
        a.SetValue("url", ctx.Request.RawUrl);
        // TotalBytes is the length of the request body, stored as a string.
        a.SetValue("bytes", "" + ctx.Request.TotalBytes);
        appHost.GetCacheStore().q("access", a, null);
      }
    }
  }

  public void LogException(string message ,Exception ex ) {
    if (appHost != null && appHost.GetCacheEntry() != null) {
      appHost.GetCacheEntry().m(message, ex);
    }
  }

  /// <summary>
  /// The engine holds nothing that needs releasing, and the shared processor stays alive after
  /// disposal.
  /// </summary>
  public void Dispose() {
  }
}
}
