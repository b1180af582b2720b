/*
 * Shared helpers for feed operations: input descriptor fragments, a remote-only check, per-feed
 * authentication bindings, and proxy overrides that are saved and later restored on the session
 * options. It also runs AsyncState calls on the thread pool, each with a cloned context, and lets
 * callers block until every DoneEvent is set. ProcessProxyParamInput is meant to run before a
 * call, with its result passed to RestoreProxySettings afterwards.
 */
using System;
using System.Threading;
using MelmeTro;
using EltaFen;

namespace MelmeTro.FeedOps 
{
  public class FeedOp
  {
    /// <summary>
    /// Descriptor fragments that operations concatenate into their Info text; the '#' suffix in
    /// HTTP_INFO_LIST marks inputs read per feed index.
    /// </summary>
    public const string NO_LOCAL = "<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>";

    public const string HTTP_INFO = "<input name=user desc='The user requesting authentication.'/>" +
      "<input name=password desc='The password to use for authentication.'/>" +
      "<input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
      "<input name=authtoken desc='The authentication token to use for authentication.'/>" +
      "<input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";

    public const string PROXY_INFO = "<input name=proxy_user desc='The proxy user requesting authentication.'/>" +
      "<input name=proxy_password desc='The proxy password to use for authentication.'/>" +
      "<input name=proxy_server desc='The proxy server to use.'/>" +
      "<input name=proxy_port desc='The proxy port to use.'/>" +
      "<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
      "<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
      "<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
      "<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>";

    public const string HTTP_INFO_LIST = "<input name=user# desc='The user requesting authentication.'/>" +
      "<input name=password# desc='The password to use for authentication.'/>" +
      "<input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
      "<input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";
    
	public const string PARALLEL_SWITCH = "<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>";
	
	public static void CheckLocalAccess(string[] feeds)
    {
      for (int i = 0; i < feeds.Length; i++)
      {
        string feed = feeds[i];
        if (!feed.StartsWith("http://") && !feed.StartsWith("https://")) 
          throw new RSBException("feed:access_to_local_feed_denied", "Access to operations is restricted. Only remote feeds over HTTP/S may be accessed.");
      }
    }
    /// <summary>
    /// Registers one ConnectionOptions binding on the session for each feed index, reading user,
    /// password, auth, authtoken and http_headers at that same index. Auth maps basic to 0, digest
    /// to 1 and ntlm to 4 in Retries, compared case-insensitively; any other value, or no auth,
    /// leaves Retries untouched by this code.
    /// </summary>
    public static void ProcessFeedAuthParamInput(RSBContext ctx)
    {
      OperationContext ctxEx = ((OperationContext)ctx);
      BusContext rssbus = ctxEx.GetSession();

      int index = 0;  

      while (index < ctx.GetInputCount("feed")) 
      {
        string username = ctx.GetInput("user", index);
        string password = ctx.GetInput("password", index);
        string antype = ctx.GetInput("auth", index);
        string authToken = ctx.GetInput("authtoken", index);
        string httpHeaders = ctx.GetInput("http_headers", index);

        ConnectionOptions ha = new ConnectionOptions();
        ha.Database = username;
        ha.Token = password;
        // The feed URL at this index goes into Password, next to the credentials.
        ha.Password = ctx.GetInput("feed", index);
        ha.Server = authToken;
        ha.Host = httpHeaders;
        if (antype != null) {
          if(antype.ToLower().Equals("basic")) {
            ha.Retries = 0;
          }
          else if (antype.ToLower().Equals("digest")) {
            ha.Retries = 1;
          } 
          else if (antype.ToLower().Equals("ntlm")) {
            ha.Retries = 4;
          }
        }
        rssbus.SetBinding(ha);
        index++;
      }
    }
    /// <summary>
    /// Applies the proxy_* inputs to the session's RequestContext only when proxy_server is given.
    /// It first copies the eight current values into a new HttpProxySettings and returns that
    /// snapshot so RestoreProxySettings can undo the change; null means nothing was changed.
    /// </summary>
    public static HttpProxySettings ProcessProxyParamInput(RSBContext ctx)
    {
      OperationContext ctxEx = ((OperationContext)ctx);
      BusContext rssbus = ctxEx.GetSession();

      HttpProxySettings proxysettings = new HttpProxySettings();
      if (ctx.GetInput("proxy_server") != null) 
      {
        RequestContext rssbusProxySettings = rssbus.GetOptions();
        proxysettings.server = rssbusProxySettings.Cookie;
        proxysettings.user = rssbusProxySettings.Charset;
        proxysettings.password = rssbusProxySettings.Host;
        proxysettings.port = rssbusProxySettings.Authorization;
        proxysettings.type = rssbusProxySettings.Referer;
        proxysettings.auto = rssbusProxySettings.Protocol;
        proxysettings.auth = rssbusProxySettings.Scheme;
        proxysettings.ssl = rssbusProxySettings.Group;

        rssbusProxySettings.Cookie = ctx.GetInput("proxy_server");
        rssbusProxySettings.Charset = ctx.GetInput("proxy_user");
        rssbusProxySettings.Host = ctx.GetInput("proxy_password");
        rssbusProxySettings.Authorization = ctx.GetInput("proxy_port");
        rssbusProxySettings.Referer = ctx.GetInput("proxy_type");
        rssbusProxySettings.Protocol = ctx.GetInput("proxy_auto");
        rssbusProxySettings.Scheme = ctx.GetInput("proxy_authscheme");
        rssbusProxySettings.Group = ctx.GetInput("proxy_ssl");
        return proxysettings;
      } 
      else return null;
    }

    /// <summary>
    /// Writes each snapshot value back to the same RequestContext field it was read from; a null
    /// snapshot is a no-op, matching the no-proxy case.
    /// </summary>
    public static void RestoreProxySettings(RSBContext ctx,HttpProxySettings oldSettings) 
    {
      if (oldSettings==null) return;
      OperationContext ctxEx = ((OperationContext)ctx);
      BusContext rssbus = ctxEx.GetSession();
      
      RequestContext rssbusProxySettings = rssbus.GetOptions();
      
      rssbusProxySettings.Cookie = oldSettings.server;
      rssbusProxySettings.Charset = oldSettings.user;
      rssbusProxySettings.Host = oldSettings.password;
      rssbusProxySettings.Authorization = oldSettings.port;
      rssbusProxySettings.Protocol = oldSettings.auto;
      rssbusProxySettings.Scheme = oldSettings.auth;
      rssbusProxySettings.Group = oldSettings.ssl;
      rssbusProxySettings.Referer = oldSettings.type;
    }

    /// <summary>
    /// Per-instance context, assigned by Exec in Sql before the helpers that read it run.
    /// </summary>
    public RSBContext ctx = null;
  
	/// <summary>
	/// Hands the state to a thread-pool worker and returns at once; completion is reported only
	/// through the state's DoneEvent.
	/// </summary>
	internal static void CallAsync(AsyncState state)
	{
		ThreadPool.QueueUserWorkItem(new WaitCallback(OnCallAsync), (object)state);
	}

	/// <summary>
	/// The context is cloned on the worker, so each parallel call gets its own child session.
	/// Failures are stored in LastException instead of escaping the pool thread, and DoneEvent is
	/// set in finally so WaitForAll does not block forever on a failed call.
	/// </summary>
	internal static void OnCallAsync(object obj)
	{
		AsyncState state = (AsyncState)obj;
		try
		{
			state.ContextUsed = CloneContext(state.OriginalContext, state);
			state.Invoke();
		}
		catch(Exception x)
		{
			state.LastException = x;
		}
		finally
		{
			state.DoneEvent.Set();
		}
	}

	/// <summary>
	/// Blocks until every state's DoneEvent is signalled, so a state that was run directly must
	/// have its event set by the caller.
	/// </summary>
	internal static void WaitForAll(AsyncState[] states)
	{
		WaitHandle[] handles = new WaitHandle[states.Length];
		for(int pos = 0; pos < handles.Length; pos++)
			handles[pos] = states[pos].DoneEvent;
		WaitHandle.WaitAll(handles);
	}

	/// <summary>
	/// Creates a child session whose items pass through a FeedItemHandler wrapping the callback. It
	/// copies the item popped from the parent session into the parent's "_input" item and returns a
	/// new OperationContext over the child.
	/// </summary>
	public static RSBContext CloneContext(RSBContext ctx, RSBCallback callback)
    {
      OperationContext ctxEx = ((OperationContext)ctx);
      BusContext rssbus = ctxEx.GetSession();
      BusContext child = rssbus.CreateChild(new FeedItemHandler(callback), null, null);
      FeedData input = rssbus.GetOrAddItem("_input");
      input.CopyFrom(rssbus.PopItem(), true); 
      RSBContext ctx2 = new OperationContext(child);
      return ctx2;
    }

    internal sealed class SearchState
    {
      internal int Index;
      internal BigNumber First;
      internal BigNumber Second;
      internal BigNumber Third;
      internal bool IsDone;
    }

    internal sealed class DigestState
    {
      internal uint[] Words;
      internal uint[] Buffer;
      internal int Offset;
      internal long BitLength;
    }

    internal sealed class ParamState
    {
      internal ObjectList Table;
      internal bool IsEnabled;
      internal bool IsSet;
      internal ArchiveWriter Handler;
    }

    internal sealed class ContextHolder
    {
      internal ITypeSource Target;
    }
  }
}
