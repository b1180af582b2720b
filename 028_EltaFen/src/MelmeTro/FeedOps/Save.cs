/*
 * Writes feed items, received through a callback, to a response writer up to an item limit.
 * FireItem counts each incoming item. While the count has not passed maxitem, it unwraps the item
 * as an MelmeTroItem and passes its feed data to handler.WriteResult together with ctxi. The
 * static helpers are thin wrappers over string, char, SortedList and CultureInfo members.
 * CompareValues is the text comparison the item sorter uses.
 */
using System.Collections;
using System.Globalization;
using EltaFen;

namespace MelmeTro.FeedOps
{
    public partial class Save : RSBOperation, RSBCallback
    {
        /// <summary>
        /// Counts every item received, including those past the limit.
        /// </summary>
        private int items = 0;
        /// <summary>
        /// A value of -1 means no limit.
        /// </summary>
        private long maxitem = -1L;
        /// <summary>
        /// handler and ctxi start null and must be assigned before the first FireItem call, or
        /// calling WriteResult on a null handler throws NullReferenceException.
        /// </summary>
        private RssResponseWriter handler = null;
        private BusContext ctxi = null;

        public Save()
        {
        }

        public string Info()
        {
            string info = "<rsb:info desc='Saves a feed to a file.'><ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/><input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of the feed to save.' required=true/><input name=file desc='The file that the feed will be saved to.' required='true'/><input name=maxitems desc='Maximum number of items to save to the file.' default='-1'/><output name=file desc='The name of the file that the feed was saved to.'/><output name=items desc='The number of items saved in the file.'/><output name=size desc='The size of the file.'/></rsb:info>";
            return info;
        }

        public void FireItem(RSBItem item)
        {
            items++;
            // Example: with maxitem=3, items 1 to 3 are written; for the 4th, 3 < 4 holds and the
            // item is skipped.
            bool overLimit = maxitem != -1L && maxitem < items;
            if (!overLimit)
            {
                // The cast assumes every item passed to this callback is an MelmeTroItem; any other
                // item type throws.
                FeedData feedItem = ((MelmeTroItem)item).GetItem();
                handler.WriteResult(ctxi, feedItem);
            }
        }

        internal static char ToUpperChar(char value, int seed, char salt)
        {
            // char.ToUpper uses the current culture's casing rules.
            return char.ToUpper(value);
        }

        internal static int CompareValues<T0, T1>(T0 first, T1 second, short seed, char salt) where T0 : class where T1 : class
        {
            // String.CompareTo compares under the current culture and ranks a null second argument
            // as smaller. A null first argument throws NullReferenceException.
            return ((string)(object)first).CompareTo((string)(object)second);
        }

        internal static object GetSortedValue<T0, T1>(T1 list, T0 key, int seed, char salt) where T1 : SortedList
        {
            // The SortedList indexer returns null for an absent key and throws
            // ArgumentNullException for a null key.
            return list[key];
        }

        internal static NumberFormatInfo GetNumberFormat<T0>(T0 culture, char seed, short salt) where T0 : CultureInfo
        {
            return culture.NumberFormat;
        }
    }
}
