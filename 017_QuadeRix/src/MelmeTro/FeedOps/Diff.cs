/*
 * Returns the items of one feed whose key is absent from a second, base feed. Exec fetches both
 * feeds through AuthenticatedFeed, which buffers copies of their items, and can fetch the base on
 * a worker thread while the main feed runs inline. Main-feed items go through GroupItem in adding
 * mode, which stores the first item per filter key, then base items go through in removal mode,
 * which deletes matching keys. The key table, filter list and mode flag are fields shared by Exec
 * and GroupItem, so the main pass must finish before the mode flips.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.FeedOps {
    public class Diff : FeedRequestHelpers, RSBOperation {
        internal sealed class DiffRunState {
            internal int Count;
            internal string Filter, KeyName, SourceUrl;
            internal ObjectTable Groups;
            internal XmlStreamParser Options;
            internal NamespaceDeclaration Progress;
            internal long StartTicks;
        }
        /// <summary>
        /// Filter key to ItemGroup; holds main-feed items until the base pass removes those it
        /// matches.
        /// </summary>
        private ObjectTable diff = new ObjectTable();
        private UntypedList filter = new UntypedList();
        private string feed = "";
        private string be = "";
        /// <summary>
        /// Running item count within the current pass, used to make keys unique for items without
        /// filter attributes.
        /// </summary>
        private int items_fetched = 0;
        /// <summary>
        /// True while main-feed items are added; Exec sets it to false before the base pass.
        /// </summary>
        internal bool reportMissing = true;
        
        public string Info() {
            return "<rsb:info desc='Gets the difference between two feeds, returning items that are present in feed but not in base.'>" +
                "<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>" +
                "<input name=proxy_user desc='The proxy user requesting authentication.'/>" +
                "<input name=proxy_password desc='The proxy password to use for authentication.'/>" +
                "<input name=proxy_server desc='The proxy server to use.'/>" +
                "<input name=proxy_port desc='The proxy port to use.'/>" +
                "<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
                "<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
                "<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
                "<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>" +
                "<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" +
                "<input name=feed desc='The url of the feed that is the superset.' required=true/>" +
                "<input name=base desc='The url of the feed that is the subset.' required=true/>" + 
                "<input name=feed:user desc='The user requesting authentication.'/>" +
                "<input name=feed:password desc='The password to use for authentication.'/>" +
                "<input name=feed:auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
                "<input name=base:user desc='The user requesting authentication.'/>" +
                "<input name=base:password desc='The password to use for authentication.'/>" +
                "<input name=base:auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
                "<input name=filter desc='A comma separated list of attributes used to determine commonality. for e.g. cust:name, cust:email' default='rss:guid' />" +
                "<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>" +
                "<output name='feed:source' desc='The source feed of the item.' />" +
                "<output name='*:*' desc='Attributes from the feeds specified.'/>" +
                "</rsb:info>";
        }

        public void Exec(RSBContext context) {
            if (RsbUtilities.IsDisabled())
                RsbUtilities.ValidateGaeOptions(context, null);

            string[] myconfigs = new string[2];

            bool parallel = string.Equals("true", context.GetInput("parallel"), StringComparison.OrdinalIgnoreCase);

            // The filter input is split on spaces and commas, so cust:name, cust:email yields two
            // attribute names, both of which shape every key.
            filter = RsbUtilities.SplitTokens(context.GetInput("filter"), " ,");
            
            AuthenticatedFeed diff_main = new AuthenticatedFeed {
                SourceContext = context,
                CallContext = context,
                Url = feed = context.GetInput("feed"),
                Prefix = "feed:"
            };

            AuthenticatedFeed diff_sub = new AuthenticatedFeed {
                SourceContext = context,
                CallContext = context,
                Url = be = context.GetInput("base"),
                Prefix = "base:"
            };

            myconfigs[0] = feed;
            myconfigs[1] = be;

            if (string.Equals("true", context.GetInput("nolocal"), StringComparison.OrdinalIgnoreCase))
            {
                ValidateRemoteFeeds(myconfigs);
            }
            
            // In parallel mode the base feed is fetched on a worker thread while the main feed
            // runs here. Each fetcher buffers its own items, so grouping waits until its fetch
            // finishes.
            if (parallel) {
                QueueFeedFetch(diff_sub);
            }
            else
                diff_sub.Run();

            diff_main.Run();
            
            // Main items are grouped before the wait, so this work overlaps the base fetch. It
            // reads only the main fetcher's list, which is complete once Run has returned.
            for(int i=0; i < diff_main.Items.GetCount(); i++) {
                GroupItem(diff_main.Items.GetItem(i) as RSBItem);
            }

            // The base list must be complete before it is read, and a failed base fetch ends the
            // call with an RSBException.
            if (parallel)
                diff_sub.Completed.WaitOne();
            if (parallel && diff_sub.Error != null)
                throw new RSBException("feed:diff", ProtocolException.GetMessage(diff_sub.Error));

            // Switching to removal mode: base items now delete matching keys and never add new
            // ones.
            items_fetched = 0;
            reportMissing = false;

            for (int i = 0; i < diff_sub.Items.GetCount(); i++) {
                GroupItem(diff_sub.Items.GetItem(i) as RSBItem);
            }

            // For main guids 1, 2, 3 and base guid 2, the key rss:guid:2 is removed and items 1
            // and 3 are written. Attributes are cleared first so nothing from the previous item
            // carries into the next.
            var myit = diff.KeyList();
            while (myit.HasNext()) {
                context.GetOutputItem().ClearAttrs("*");
                string key = myit.Next() as string;
                ItemGroup item = diff.Get(key) as ItemGroup;
                // Groups are only created with one member, the main feed URL, so the count is 1
                // and a single feed:source is written.
                context.SetOutput("feed:count", "" + item.Members.GetCount());
                for (int i = 0; i < item.Members.GetCount(); i++) {
                    context.SetOutput("feed:source", (string) item.Members.GetItem(i), i);
                }
                context.GetOutputItem().CopyFrom(item.Item);
                context.PushItem();
            }
        }

        /// <summary>
        /// Builds a key of each filter name followed by its values, e.g. "rss:guid:" plus the guid.
        /// An item lacking a filter attribute gets the pass and the running item counter instead, so
        /// such items never collapse together, within one pass or across both.
        /// </summary>
        public void GroupItem(RSBItem xo) {
            var _xo = xo as RSBItem;
            string _hkey = "";
            // With filters rss:guid and cust:name, the third main item having guid x and no
            // cust:name gets the key rss:guid:xcust:name:f3. Several values of one attribute are
            // joined with no separator.
            items_fetched ++;
            for (int i = 0; i < filter.CountItems(); ++i) {
                var tfilter = filter.GetAt(i) as string;
                _hkey += tfilter + ":";
                if (_xo.GetAttrCount(tfilter) == 0) {
                    _hkey += (reportMissing ? "f" : "b") + items_fetched;
                }
                for (int j = 0; j < _xo.GetAttrCount(tfilter); ++j) {
                    _hkey += (string)_xo.GetAttr(tfilter, j);
                }
            }
            
            var uxo = diff.Get(_hkey) as ItemGroup;
            // Only the first main-feed item per key is kept, and later duplicates are ignored. In
            // removal mode a base item with an unknown key changes nothing.
            if (uxo == null && reportMissing) {
                uxo = new ItemGroup();
                uxo.Item = xo;
                uxo.Members.Add(feed);
                diff.Set(_hkey, uxo);
            }
            else if (uxo != null && !reportMissing){
                diff.RemoveKey(_hkey);
            }
        }

        /// <summary>
        /// One kept item plus the URLs of the feeds it came from.
        /// </summary>
        internal sealed class ItemGroup {
            internal sealed class RangeBounds {
                internal int End, Start;
                internal TextBuffer2 First, Second, Third;
            }
            public RSBItem Item;
            public InsertionSortList Members = new InsertionSortList();
        }
    }
}

namespace QuadeRix {
    internal sealed class AuthenticatedFeed : FeedRequest {
        public string Prefix;
        public InsertionSortList Items = new InsertionSortList();

        /// <summary>
        /// Reads credentials by prefix, such as base:user, base:password and base:auth, and
        /// registers settings with the server context only when all three are present. Basic,
        /// digest and ntlm map to 0, 1 and 4 in MaxItems, and any other scheme leaves it unset. The
        /// lock on the shared source context keeps the two fetchers of a parallel diff from doing
        /// this at the same time.
        /// </summary>
        public override void Run() {
            RSBContext ctx = SourceContext;
            lock (ctx) {
                string user = SourceContext.GetInput(Prefix + "user");
                string password = SourceContext.GetInput(Prefix + "password");
                string auth = SourceContext.GetInput(Prefix + "auth");
                if (user != null && password != null && auth != null) {
                    ServiceSettings settings = new ServiceSettings();
                    settings.Category = user;
                    settings.Author = password;
                    settings.Link = Url;
                    if (string.Equals(auth, "basic", StringComparison.OrdinalIgnoreCase)) {
                        settings.MaxItems = 0;
                    }
                    else if (string.Equals(auth, "digest", StringComparison.OrdinalIgnoreCase)) {
                        settings.MaxItems = 1;
                    }
                    else if (string.Equals(auth, "ntlm", StringComparison.OrdinalIgnoreCase)) {
                        settings.MaxItems = 4;
                    }
                    ((OperationContext)CallContext).GetServerContext().RegisterOperation(settings);
                }
            }
            base.Run();
        }

        /// <summary>
        /// Items are copied into new items from the call context and stored rather than pushed, so
        /// Diff can group them on its own thread after the fetch.
        /// </summary>
        public override void FireItem(RSBItem xo) {
            RSBItem copy = CallContext.CreateItem();
            copy.CopyFrom(xo);
            Items.Add(copy);
        }
    }
}
