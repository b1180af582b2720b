/*
 * Fetches every item of the input feed, then emits them again in a random order. Exec applies the
 * auth and proxy inputs, checks local access when nolocal is "true", and calls the feed with this
 * object as callback. FireItem stores each delivered item in itemPool, and once the call returns
 * Exec empties the pool into the output through random picks. Proxy settings are restored in a
 * finally block, even when fetching fails.
 */
using System;
using System.Collections;

namespace MelmeTro.FeedOps
{
  /// <summary>
  /// Summary description for Random.
  /// </summary>
  public class Random : FeedOp, RSBOperation, RSBCallback
  {
    public string Info()
    {
      return "<rsb:info desc='Returns the items of a feed in a random order.'>" + 
        "<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>" + 
        "<input name=user desc='The user requesting authentication.'/>" +
        "<input name=password desc='The password to use for authentication.'/>" +
        "<input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
        "<input name=authtoken desc='The authentication token to use for authentication.'/>" +
        "<input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>" +
        "<input name=proxy_user desc='The proxy user requesting authentication.'/>" +
        "<input name=proxy_password desc='The proxy password to use for authentication.'/>" +
        "<input name=proxy_server desc='The proxy server to use.'/>" +
        "<input name=proxy_port desc='The proxy port to use.'/>" +
        "<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
        "<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
        "<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
        "<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>" +
        "<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" +
        "<input name=feed desc='The url of the input feed.' required='true'/>" +
        "<output name='*:*' desc='Attributes from the feeds specified.'/>" +
        "</rsb:info>";
    }

    /// <summary>
    /// Filled by FireItem during ctx.Call and drained by the loop in Exec.
    /// </summary>
    internal ArrayList itemPool = new ArrayList();
    private System.Random rnd = new System.Random();

    public void Exec(RSBContext ctx)
    {
      this.ctx = ctx;

      if(RSBContext.InGoogleAppEngine)
        api.On(ctx);

      HttpProxySettings oldSettings = null;
      try
      {
        string[] uri;

        ProcessFeedAuthParamInput(ctx);

        oldSettings = ProcessProxyParamInput(ctx);

        // The local-access check runs before ctx.Call, so a refused feed is never fetched.
        uri = new string[] { ctx.GetInput("feed") };
        if("true".Equals(ctx.GetInput("nolocal")))
          CheckLocalAccess(uri);

        // get all items
        ctx.Call(ctx.GetInput("feed"), ctx.CreateItem(), this);

        // copy a zillion items to the out buffer, in random order
        int n = itemPool.Count;
        // n is captured before the loop because each pass removes the picked item; with 3 items,
        // Next draws from 3, then 2, then 1 remaining entries.
        for(int i = 0; i < n; i++)
        {
          int index = rnd.Next(itemPool.Count);
          RSBItem item = (RSBItem)itemPool[index];
          // The picked item is copied into the context's output item before PushItem emits it.
          ctx.GetOutputItem().CopyFrom((RSBItem)item);
          itemPool.Remove(item);
          ctx.PushItem();
        }
      }
      finally { RestoreProxySettings(ctx, oldSettings); }
    }

    public void FireItem(RSBItem item)
    {
      // A new item from ctx.CreateItem receives a copy of the delivered item's data, so the pool
      // holds its own objects rather than the ones passed in.
      object tmpObject = this.ctx.CreateItem();
      ((RSBItem) tmpObject).CopyFrom(item);
      itemPool.Add(tmpObject);
    }
  }
}
