using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using QuadeRix;

namespace MelmeTro {

/// <summary>
/// The engine of the web application and the scheduled tasks: one engine wraps one script context
/// on a host (RsbConnection2) shared by every engine in the process. It is not safe to share one
/// engine between threads; use Reset or a new engine instead.
/// </summary>
public class RSBEngine : IDisposable {
  public static string BUILD_NAME = "MelmeTro Applications";
  // The platform this build runs on, read by pages as _about.env.
  public static string ENV = "net";
  public static bool usePlatformEncodedScripts = false;
  public static bool outputPlatformEncodedStrings = false;
  internal static RsbConnection2 appHost = null;
  private static string appRoot = null;
  private static readonly object hostLock = new object();
  internal RSBContext context = null;
  private FeedHandler handler = null;
  private UntypedList lastResult = null;
  private HttpClientSettings httpParams = null;

  /// <summary>
  /// In a web request the root is the application's folder and the bin folder below it;
  /// elsewhere the current folder.
  /// </summary>
  public RSBEngine() {
    string root = ".";
    string bin = null;
    HttpContext ctx = HttpContext.Current;
    if (ctx != null) {
      root = ctx.Server.MapPath("~");
      bin = Path.Combine(root, "bin");
    }
    InitAppHost(root, bin);
    Reset();
  }

  /// <summary>
  /// The root and bin paths matter only to the first engine in the process, which creates the
  /// shared host; later engines reuse it.
  /// </summary>
  public RSBEngine(string appRoot, string appBin) {
    InitAppHost(appRoot, appBin);
    Reset();
  }

  private static void InitAppHost(string root, string bin) {
    lock (hostLock) {
      if (appHost == null) {
        appHost = new RsbConnection2(root, bin);
        appRoot = root;
      }
    }
  }

  public static string GetAppRoot() {
    return appRoot;
  }

  /// <summary>
  /// The id of the cloud instance this host runs on; a host that is not such an instance has
  /// none.
  /// </summary>
  public static string GetAmazonInstanceId() {
    return null;
  }

  // Create another context, for thread safety.
  public void Reset() {
    handler = new FeedHandler(null);
    context = appHost.CreateContext(handler, null, null);
    lastResult = null;
  }

  public RSBContext GetContext() {
    return context;
  }

  private ScriptContext GetServerContext() {
    return ((OperationContext)context).GetServerContext();
  }

  public RSBItem CreateItem() {
    return context.CreateItem();
  }

  public void SetInput(Hashtable args) {
    if (httpParams != null) {
      AddHttpParam(args, "timeout", "" + httpParams.timeout);
      AddHttpParam(args, "@x-http-method", httpParams.method);
      AddHttpParam(args, "user", httpParams.user);
      AddHttpParam(args, "password", httpParams.password);
      AddHttpParam(args, "authtoken", httpParams.authtoken);
      AddHttpParam(args, "http_headers", httpParams.otherHeaders);
      AddHttpParam(args, "proxy_server", httpParams.proxy_server);
      AddHttpParam(args, "proxy_user", httpParams.proxy_user);
      AddHttpParam(args, "proxy_password", httpParams.proxy_password);
      AddHttpParam(args, "proxy_port", httpParams.proxy_port);
      AddHttpParam(args, "proxy_type", httpParams.proxy_type);
      AddHttpParam(args, "proxy_auto", httpParams.proxy_auto);
      AddHttpParam(args, "proxy_authscheme", httpParams.proxy_authscheme);
      AddHttpParam(args, "proxy_ssl", httpParams.proxy_ssl);
    }
    appHost.ApplyInputParams(context, args);
  }

  /// <summary>
  /// The HTTP settings (of the console: @http-timeout, @x-http-method) join the input that the
  /// next SetInput(Hashtable) sets, under the input names the operations read, where that input
  /// gives none of its own.
  /// </summary>
  public void SetHttpParams(HttpClientSettings settings) {
    httpParams = settings;
  }

  private static void AddHttpParam(Hashtable args, string name, string value) {
    if (value != null && !args.ContainsKey(name)) {
      args[name] = value;
    }
  }

  public void SetInput(RSBItem args) {
    appHost.ApplyItem(context, args);
  }

  /// <summary>
  /// Sets the input of the script to the GET and POST parameters of the request.
  /// </summary>
  public void SetInput(HttpRequest req) {
    IFileAccessor accessor = ContextFactory.CreateWrapper();
    if (accessor != null) {
      appHost.PrepareRequest(context, accessor.CreateRequest());
    }
  }

  public void SetInput(HttpContext ctx) {
    SetInput(ctx.Request);
  }

  public void SetOdataInput(HttpRequest req) {
    IFileAccessor accessor = ContextFactory.CreateWrapper();
    if (accessor != null) {
      appHost.SendRequest(context, accessor.CreateRequest(), true);
    }
  }

  /// <summary>
  /// Feed formats (rss, json ...) are written to the response stream.
  /// </summary>
  public void SetResponseStream(Stream outputStream) {
    GetServerContext().configSource = outputStream == null ? null : new InputStream(outputStream);
  }

  /// <summary>
  /// What a template prints is written to the template stream.
  /// </summary>
  public void SetTemplateStream(Stream outputStream) {
    GetServerContext().SetConfigField(outputStream == null ? null : new InputStream(outputStream));
  }

  /// <summary>
  /// The items a call produces go to the callback instead of the response.
  /// </summary>
  public void SetResponseCallBack(RSBCallback cb) {
    handler = new FeedHandler(cb);
    GetServerContext().InsertService(handler);
  }

  /// <summary>
  /// Runs an operation, a script or a feed URL. A script error is logged and written to the
  /// output; the output is always finished.
  /// </summary>
  public void Call(string url) {
    ScriptContext server = GetServerContext();
    try {
      context.Call(url);
    }
    catch (RSBException e) {
      LogException(url, e);
      handler.WriteError(server, e);
    }
    finally {
      lastResult = handler.GetItemList();
      handler.Finish(server);
    }
  }

  /// <summary>
  /// Writes the source of the compiled class of a script to the context's output, which the
  /// caller has set. The path is resolved against the application root.
  /// </summary>
  public void Compile(string path, string encoding) {
    ScriptContext server = GetServerContext();
    RsbScript script = new RsbScript(RsbUtilities.ResolveFullPath(server, path), (string)null);
    script.SetLanguage(encoding);
    // The parser keeps the script text, which the source cites beside each keyword.
    script.SetVerbose(true);
    script.LoadFile();
    CodeWriter writer = new CodeWriter();
    script.WriteSource(writer, path);
    server.config.Write(Encoding.UTF8.GetBytes(writer.ToString()));
    server.config.Close();
  }

  /// <summary>
  /// Raises the access event for the current web request; nothing is logged outside a request.
  /// </summary>
  public void LogRequest() {
    HttpContext ctx = HttpContext.Current;
    if (ctx != null) {
      ChannelInfo request = new ChannelInfo();
      request.SetAttributeValue("method", ctx.Request.RequestType);
      request.SetAttributeValue("remoteip", ctx.Request.UserHostAddress);
      request.SetAttributeValue("user", ctx.User == null ? "" : ctx.User.Identity.Name);
      request.SetAttributeValue("url", ctx.Request.RawUrl);
      request.SetAttributeValue("bytes", "" + ctx.Request.TotalBytes);
      appHost.GetSession().Trigger(RsbConnection2.AccessOperation, request, null);
    }
  }

  public void LogException(string message, Exception ex) {
    appHost.GetDispatcher().Write(message, ex);
  }

  public void LogMessage(string script, string type, string message) {
    appHost.GetDispatcher().Send(script, type, message);
  }

  public void Dispose() {
  }
}
}
