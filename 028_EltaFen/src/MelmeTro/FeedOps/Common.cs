/*
 * Finds the items common to every requested feed. Exec applies the authentication and proxy
 * inputs, reads each feed URL into the feeds field and checks local access when nolocal is true.
 * It then has the feedUnion operation run with this object as its callback, and the finally block
 * restores the proxy settings even if that call throws. The union calls FireItem once per item,
 * and FireItem pushes an item only if its feed:source values name every requested feed. Exec must
 * set feeds and ctx before the call, because FireItem reads both.
 */
using MelmeTro.BeldeVio;
using MelmeTro.FeedOps;
using EltaFen;
using System.Collections.Generic;
using System;

namespace MelmeTro.FeedOps
{
  public class Common : FeedOp, RSBOperation, RSBCallback
  {
     /// <summary>
     /// Filled by Exec in input order before feedUnion starts calling back.
     /// </summary>
     string[] feeds = null;
     /// <summary>
     /// Returns the operation's input and output description as a fixed markup string and reads no
     /// state.
     /// </summary>
     public string Info()
    {
      string info = 
     
        /*rsb-code-gen template='generic' start*/
        "<rsb:info desc='Gets the items that exist in all the feeds, or in other words the intersection of the feeds specified.'>" +
    "<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>" +
    "<input name=user# desc='The user requesting authentication.'/>" +
    "<input name=password# desc='The password to use for authentication.'/>" +
    "<input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
    "<input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>" +
    "<input name=proxy_user desc='The proxy user requesting authentication.'/>" +
    "<input name=proxy_password desc='The proxy password to use for authentication.'/>" +
    "<input name=proxy_server desc='The proxy server to use.'/>" +
    "<input name=proxy_port desc='The proxy port to use.'/>" +
    "<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
    "<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
    "<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
    "<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>" +
    "<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" +
    "<input name=feed# desc='The urls of the feeds to compare.' required=true/>" +
    "<input name=filter desc='List of attributes used to determine commonality. for e.g. cust:name, cust:email' default='rss:guid' />" +
    "<output name='feed:source#' desc='The source feeds of the item.' />" +
    "<output name='feed:title' desc='The title of the feed that the item belongs to. Note this is the channel title.'/>" +
    "<output name='feed:description' desc='The description of the feed that the item belongs to. Note this is the channel description.'/>" +
    "<output name='feed:link' desc='The link of the feed that the item belongs to. Note this is the channel link.'/>" +
    "<output name='feed:count' desc='The number of repetitions of this item.' />" +
    "<output name='*:*' desc='Attributes from the feeds specified.'/>" +
  "</rsb:info>";
        /*rsb-code-gen template='generic' end*/

      return info;
    }

     public void Exec(RSBContext ctx)
    {
      if (ValueConverter.d()) {
            ValueConverter.db(ctx, null);
        }
        this.ctx = ctx;
      
      HttpProxySettings proxySettings = null;
      try
      {
        ProcessFeedAuthParamInput(ctx);
        // Declared outside the try so the finally block can hand it to RestoreProxySettings; it
        // stays null if ProcessProxyParamInput throws.
        proxySettings = ProcessProxyParamInput(ctx);

        feeds = new string[ctx.GetInputCount("feed")];
        for (int i = 0; i < feeds.Length; i++) {
            feeds[i] = ctx.GetInput("feed", i);
        }

        // Only the exact lowercase string true turns the check on; any other value, or none, skips
        // it.
        if ("true".Equals(ctx.GetInput("nolocal")))
        {
          CheckLocalAccess(feeds);
        }

        // call feedUnion with this as the callback delegate
        ((OperationContext)ctx).Call("feedUnion", ctx.GetInputItem(), this);
      }
      finally
      {
        RestoreProxySettings(ctx, proxySettings);
      }
    }

    /// <summary>
    /// Example: with feeds A and B, an item with sources B and A is pushed, while an item with only
    /// A fails at f = 1 and returns. With no feeds the outer loop does not run and every item is
    /// pushed.
    /// </summary>
    public void FireItem(RSBItem item)
    {
      for(int f = 0; f < feeds.Length;f++)
      {
        bool found = false;

        for(int i = 0; i < item.GetAttrCount("feed:source");i++)
        {
          if(string.Equals(item.GetAttr("feed:source", i), feeds[f]))
          {
            found = true; // go to next feed
            break;
          }
        }

        // not found
        if (!found)
          return;
      }

      // Pushes through the context saved by Exec; the item argument is only used for the check
      // above.
      ctx.PushItem();
    }
  }
}
