/*
 * Passes on only those items of a feed whose zero-based position falls between the first and last
 * inputs, inclusive. Exec reads the auth, proxy and range inputs, then calls the feed with this
 * object as callback. FireItem counts each delivered item and pushes the current output only when
 * the count lies in range. Proxy settings are restored in a finally block whatever happens.
 */
using System;

namespace MelmeTro.FeedOps
{
  /// <summary>
  /// Summary description for Range.
  /// </summary>
  public class Range : FeedOp, RSBOperation, RSBCallback
  {
    public string Info()
    {
      return "<rsb:info desc='Gets a range of items from a feed.'>" + 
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
        "<input name=first desc='The index of the first item returned (starting from 0).' required=true default='0'/>" +
        "<input name=last desc='The index of the last item returned (starting from 0).' required=true default='end'/>" +
        "<output name='*:*' desc='Attributes from the feeds specified.'/>" +
        "</rsb:info>";
    }

    /// <summary>
    /// These are inclusive zero-based bounds, and last is Int64.MaxValue when the input is "end".
    /// </summary>
    protected internal long first;
    protected internal long last;

    /// <summary>
    /// Holds the position of the next item delivered to FireItem; it counts skipped items too, and
    /// Exec resets it to 0 before each call.
    /// </summary>
    protected internal long pushedItems;

    public void Exec(RSBContext ctx)
    {
      if(RSBContext.InGoogleAppEngine)
        api.On(ctx);

      HttpProxySettings oldSettings = null;

      this.ctx = ctx;
      try
      {
        string[] uri = { ctx.GetInput("feed") };
        if("true".Equals(ctx.GetInput("nolocal")))
          CheckLocalAccess(uri);

        ProcessFeedAuthParamInput(ctx);
        oldSettings = ProcessProxyParamInput(ctx);

        // Convert.ToInt64 turns a null input into 0 and throws on text that is not a whole number.
        this.first = Convert.ToInt64(ctx.GetInput("first"));

        object last = ctx.GetInput("last");
        // "end" gives no upper bound, because no counter can exceed Int64.MaxValue.
        if("end".Equals(last))
          this.last = Int64.MaxValue;
        else
          this.last = Convert.ToInt64(last);

        this.pushedItems = 0;

        // start processing the feed
        ctx.Call(ctx.GetInput("feed"), ctx.CreateItem(), this);
      }
      finally { RestoreProxySettings(ctx, oldSettings); }
    }

    public void FireItem(RSBItem item)
    {
      // With first 2 and last 4, items at positions 0 and 1 are skipped, positions 2, 3 and 4 are
      // pushed, and position 5 onward is skipped; a last of -1 also removes the upper bound.
      if(!(pushedItems < this.first || (this.last != -1 && pushedItems > this.last)))
        ctx.PushItem();

      // The counter is incremented after the check, so the first item is tested at position 0.
      pushedItems++;
    }
  }
}
