/*
 * Helpers shared by feed operations: input descriptions as markup strings, a check that every feed
 * is a remote HTTP or HTTPS address, and copying of per-feed auth and proxy inputs into the
 * AppServerContext. ProcessProxyParamInput overwrites the context's shared proxy settings in place
 * and returns a snapshot of the previous values, which RestoreProxySettings later writes back; a
 * null snapshot means nothing was changed. For parallel work, StartAsync queues RunAsync, which
 * gives each worker its own cloned context, records any exception on its AsyncState and always
 * signals DoneEvent, so WaitAll can block until every worker has finished.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace MelmeTro.FeedOps
{
  public class FeedOp
  {
    public FeedOp() {}

    public const string NO_LOCAL = "<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>";

    /// <summary>
    /// ProcessFeedAuthParamInput reads these inputs by index, so the i-th user, password, auth,
    /// authtoken and http_headers apply to the i-th feed.
    /// </summary>
    public const string HTTP_INFO = "<input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/>" +
    "<input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/>" +
        "<input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";

    public const string PROXY_INFO = "<input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/>" +
    "<input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/>" +
    "<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
    "<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
    "<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
    "<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>";

    public const string HTTP_INFO_LIST = "<input name=user# desc='The user requesting authentication.'/><input name=password# desc='The password to use for authentication.'/>" +
    "<input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
        "<input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";

    public const string PARALLEL_SWITCH = "<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>";

    public RSBContext ctx = null;

    public static void CheckLocalAccess(string[] feeds)
    {            
      for(int i=0;i < feeds.Length;i++)
      {            
        if (! (feeds[i].StartsWith("http://") || ( ((Object)feeds[i]) is String  && (((String)((Object)feeds[i])).StartsWith("https://")))))
        {              
            throw new RSBException("feed:access_to_local_feed_denied", "Access to operations is restricted. Only remote feeds over HTTP/S may be accessed."); 
        }
      }        
    }

    /// <summary>
    /// Builds one FeedAuthInfo for each "feed" input index and registers it on the context; the
    /// cast throws InvalidCastException when ctx is not an AppServerContext.
    /// </summary>
    public static void ProcessFeedAuthParamInput(RSBContext ctx)
    {                  
      AppServerContext asc = (AppServerContext) ctx;      
      for(int i=0;i < ctx.GetInputCount("feed");i++)
      {
        String user = (String) ctx.GetInput("user", i);
        String password = (String)ctx.GetInput("password", i);
        String auth = (String)ctx.GetInput("auth", i);
        Object authtoken = (Object)ctx.GetInput("authtoken", i);
        Object httpheaders = (Object)ctx.GetInput("http_headers", i);
        
        FeedAuthInfo info = new FeedAuthInfo();        
        info.User = user;
        info.Password = (String) password;
        info.Feed = (String) ctx.GetInput("feed", i);
        info.AuthToken = (String)authtoken;
        info.HttpHeaders = httpheaders == null ? null : (String)((Object)httpheaders);
        // Matching ignores case, so "Digest" selects Digest; a null or unrecognised value such as
        // "kerberos" leaves AuthScheme at its default.
        if(auth != null) {
          if( ((String)((Object)auth)).ToLower().Equals("basic"))
            info.AuthScheme = HttpAuthScheme.Basic;
          else if( ((String)((Object)auth)).ToLower().Equals("digest"))
            info.AuthScheme = HttpAuthScheme.Digest;
          else if( ((String)((Object)auth)).ToLower().Equals("ntlm"))
            info.AuthScheme = HttpAuthScheme.Ntlm;
        }
        asc.AddFeedAuthInfo(info);
      }        
    }    

    /// <summary>
    /// Acts only when proxy_server is given, and then every field of the shared settings object is
    /// overwritten from the proxy inputs, not just the inputs supplied; the previous values are
    /// copied first so they can be restored.
    /// </summary>
    public static HttpProxySettings ProcessProxyParamInput(RSBContext ctx) {
      AppServerContext asc = (AppServerContext) ctx;

      HttpProxySettings oldInfo = new HttpProxySettings();
      if(ctx.GetInput("proxy_server") != null)
      {
        HttpProxySettings info = asc.ProxySettings;

        oldInfo.server = info.server;
        oldInfo.user = info.user;
        oldInfo.password = info.password;
        oldInfo.port = info.port;
        oldInfo.type = info.type;
        oldInfo.auto = info.auto;
        oldInfo.auth = info.auth;
        oldInfo.ssl = info.ssl;

        info.server = (String) ctx.GetInput("proxy_server");
        info.user = (String) ctx.GetInput("proxy_user");
        info.password = (String) ctx.GetInput("proxy_password");
        info.port = (String) ctx.GetInput("proxy_port");
        info.type = (String) ctx.GetInput("proxy_type");
        info.auto = (String) ctx.GetInput("proxy_auto");
        info.auth = (String) ctx.GetInput("proxy_authscheme");
        info.ssl = (String) ctx.GetInput("proxy_ssl");
        // The caller should pass this snapshot to RestoreProxySettings once the request finishes;
        // a null return tells it nothing was changed.
        return oldInfo;
      }
      else
        return null;
    }

    /// <summary>
    /// Writes all eight snapshot fields back into the same shared settings object; the null check
    /// pairs with the null return from ProcessProxyParamInput.
    /// </summary>
    public static void RestoreProxySettings(RSBContext ctx, HttpProxySettings oldSettings) {
        if (oldSettings == null)
            return;

        AppServerContext asc = (AppServerContext)ctx;

        HttpProxySettings info = asc.ProxySettings;

        info.server = oldSettings.server;
        info.user = oldSettings.user;
        info.password = oldSettings.password;
        info.port = oldSettings.port;
        info.auto = oldSettings.auto;
        info.auth = oldSettings.auth;
        info.ssl = oldSettings.ssl;
        info.type = oldSettings.type;

    }
    [StructLayout(LayoutKind.Auto)]
    internal struct NativeHandle{internal IntPtr Value;}

    /// <summary>
    /// The clone gets a callback wrapper around the given callback, and the "_input" collection is
    /// copied into it so the worker sees the same inputs as the original context.
    /// </summary>
    public static RSBContext CloneContext(RSBContext ctx, RSBCallback callback)
    {            
    AppServerContext asc = (AppServerContext) ctx;
      AppServerContext asc2 = asc.Clone(new RSBCallbackCaller(callback), null, null);
      RSBCollection input = asc.GetCollection("_input");
      asc2.GetCollection("_input").CopyFrom(input, true);
      RSBContext result = new AppServerContext(asc2);
      return (RSBContext) result;
    }

    internal static void StartAsync(AsyncState a)
    {
        ThreadPool.QueueUserWorkItem(new WaitCallback(RunAsync), a);
    }

    /// <summary>
    /// Runs on a thread-pool thread, so the context is cloned here, per worker, rather than sharing
    /// the original between threads.
    /// </summary>
    internal static void RunAsync(Object state)
    {
        AsyncState a = (AsyncState)state;
        try
        {
            a.ContextUsed = CloneContext(a.OriginalContext, a);
            a.Invoke();
        }
        catch (Exception e)
        {
            // Catching here keeps an exception from escaping a thread-pool thread, which would end
            // the process; callers inspect LastException after waiting.
            a.LastException = e;
        }
        finally
        {
            // Set in finally so that a failed worker still signals, otherwise WaitAll would block
            // forever.
            a.DoneEvent.Set();
        }                       
    }

    /// <summary>
    /// WaitHandle.WaitAll accepts at most 64 handles, which caps how many workers can be awaited in
    /// one call; exceptions recorded on the states are not rethrown here.
    /// </summary>
    internal static void WaitAll(AsyncState[] a)
    {
        WaitHandle[] waitHandles = new WaitHandle[a.Length];
        for (int i = 0; i < waitHandles.Length; i++)
            waitHandles[i] = a[i].DoneEvent;
        WaitHandle.WaitAll(waitHandles);
    }
  }
}
