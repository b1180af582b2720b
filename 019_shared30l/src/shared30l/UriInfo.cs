/*
 * Wraps a System.Uri parsed from a string and exposes parts of it through static helpers on other
 * classes. Each accessor passes the stored Uri plus two int arguments to its helper and returns
 * the helper's result unchanged. Two further static helpers forward to HttpRequest.InputStream and
 * Convert.ToInt32.
 */
using sysnet30 = System.Net;
using sysio30 = System.IO;
using sys30 = System;
using sbscore30 = MelmeTro;
using sysRSBTML30 = MelmeTro.RSBTemplatePanel;
using sysc30 = System.Collections;
using sysu30 = System.Uri;
using sysconv30 = System.Convert;
using sysglb30 = System.Globalization;
using sysrand30 = System.Random;
using sysrflx30 = System.Reflection;
using sysstring30 = System.String;
using sysstrings30 = System.Collections.Specialized;
using systext30 = System.Text;
using sysnint30 = System.IntPtr;
using sysfrmwrk30 = System.Web;
using sysime30 = System.DateTime;
using sysscp30 = System.IO.Stream;
using sysreq30 = System.Web.HttpRequest;

using System;

namespace shared30l
{
    internal sealed class UriInfo
    {
        private sys30.Uri uri;

        public UriInfo(string url)
        {
            // The Uri(string) constructor throws ArgumentNullException for null and
            // UriFormatException for a string that is not a valid absolute URI.
            this.uri = new sys30.Uri(url);
        }

        public string Host()
        {
            return OperationRegistry.GetHost(this.uri, 665, 668);
        }

        public string PathAndQuery()
        {
            return sysRSBTML30.ArgArrayTypeConverter.GetUriPart(this.uri, 756, 761);
        }

        public string UserInfo()
        {
            return SavedFeedSource.GetLocalPath(this.uri, 190, 252);
        }

        public int Port()
        {
            return OidConstants.ResolvePort(this.uri, 1000, 961);
        }

        public string Scheme()
        {
            return NotNullElement.GetScheme(this.uri, 649, 660);
        }

        public bool IsAbsolute()
        {
            return PemCertificateStore.IsDefaultPortUri(this.uri, 825, 839);
        }

        internal static sysscp30 GetInputStream(sysreq30 request, int key, int check)
        {
            return request.InputStream;
        }

        internal static int ConvertToInt(object value, int key, int check)
        {
            // Convert.ToInt32 returns 0 for null. It throws for values that cannot be converted or
            // that fall outside the int range.
            return sysconv30.ToInt32(value);
        }
    }
}
