/*
 * Concatenates several feeds by running one ConcatState per feed URL, and every state shares this
 * context and one lock. Exec builds the states, each with its own maxitems value, and checks local
 * access when nolocal is true. It then starts every state but the last, on other threads through
 * CallAsync when parallel is set or inline through Invoke otherwise. The last state always runs
 * inline, and its DoneEvent is then handed to a helper. In parallel mode Exec then waits for the
 * rest and rethrows the first stored exception; items reach the output through
 * ConcatState.FireItem.
 */
using MelmeTro.BeldeVio;
using MelmeTro.FeedOps;
using EltaFen;
using System.Threading;

namespace MelmeTro.FeedOps
{
  public class Concat : FeedOp, RSBOperation
  {
    /// <summary>
    /// Handed to every ConcatState, so pushes from parallel fetches go through the context one at a
    /// time.
    /// </summary>
    object _ourLock = new object(); // initialize here so compiler takes care of init order

    public string Info()
    {
      string info = 
        /*rsb-code-gen template='generic' start*/
        "<rsb:info desc='Concatenates the feeds specified.'>" +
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
    "<input name=feed# desc='The urls of the feeds to be concatenated.' required=true />" +
    "<input name=maxitems# desc='The maximum number of items to picked from each feed, use -1 for all.' default='-1'/>" +
    "<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>" +
    "<output name='feed:source' desc='The feed that the item belongs to.'/>" +
    "<output name='feed:title' desc='The title of the feed that the item belongs to. Note this is the channel title.'/>" +
    "<output name='feed:description' desc='The description of the feed that the item belongs to. Note this is the channel description.'/>" +
    "<output name='feed:link' desc='The link of the feed that the item belongs to. Note this is the channel link.'/>" +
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
      long maxItems = -1;

      ConcatState[] thrs = new ConcatState[ctx.GetInputCount("feed")];
      
      string[] feeds = new string[ctx.GetInputCount("feed")];

      for (int i = 0; i < thrs.Length; i++)
      {
        // The i-th maxitems input belongs to the i-th feed, and a null value there means no cap
        // for that feed.
        string max = ctx.GetInput("maxitems", i);

        if(max == null)
            maxItems = -1;
        else
        {
            // GetAsLong throws on text it can't parse; here that is caught, and the feed gets no
            // cap instead of failing the whole operation.
            try
            {
                maxItems = Core.GetAsLong(max);
            }
            catch(Exception)
            {
                maxItems = -1;
            }
        }
        
        ConcatState a = new ConcatState();
        // Both contexts start out as ctx, so ConcatState skips its copy step while they stay
        // equal.
        a.OriginalContext = a.ContextUsed = ctx;
        a.Feed = ctx.GetInput("feed", i);
        a.MaxItems = maxItems;
        a.OurLock = _ourLock;

        thrs[i] = a;

        feeds[i] = ctx.GetInput("feed", i);
      }

      if ("true".Equals(ctx.GetInput("nolocal")))
      {
        CheckLocalAccess(feeds);
      }

      bool isparallel = ListFormatters.TryGetBool<string>(ctx.GetInput("parallel"), 135, 'Ç');

      // Stops one short of the end because the last state runs below in either mode. Example: with
      // three feeds and parallel true, states 0 and 1 go to CallAsync and state 2 runs inline.
      for(int i = 0; i < thrs.Length-1;i++)
      {
        ConcatState a = thrs[i];

        if ( isparallel )
            CallAsync(a);
        else
            a.Invoke();
      }

      // synchronously call the last one
      thrs[thrs.Length-1].Invoke();
      
      // confirm that it is completed
      RsaKeyCodec.SignalHandle<EventWaitHandle>(thrs[thrs.Length - 1].DoneEvent, 808, '\u033A');

      // check all other async ones if completed, if not wait for it...

      if ( isparallel )
      {
          WaitForAll(thrs);

          // check if any had an exception
          for (int i = 0; i < thrs.Length - 1; i++)
          {
              ConcatState a = thrs[i];

              if (a.LastException != null)
              {
                  throw new RSBException("feed:concat", ArchiveException.k(a.LastException));
              }
          }
      }
    }
  }
}
