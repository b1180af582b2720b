/*
 * Implements IItemMatcher. A value matches when an IndexFinder built from finder.rr() and the
 * value reports rh(), and ErrorMatcher.MY accepts the value against the stored pattern. The
 * pattern is "*" unless one is passed to the constructor. The static helpers forward to a native
 * call that adds a certificate context to a store, HttpResponse.AddHeader, HttpContext.Session,
 * IPAddress.Address and Type.BaseType.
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

namespace shared30l
{
    internal sealed class ItemFilter : IItemMatcher
    {
        private string pattern = "*";

        public ItemFilter()
        {
        }

        public ItemFilter(string pattern)
        {
            this.pattern = pattern;
        }

        public bool Matches(IndexFinder finder, string value)
        {
            IndexFinder match = new IndexFinder(finder.rr(), value);
            // && short-circuits, so the pattern is tested only when rh() returns true.
            return match.rh() && ErrorMatcher.MY(value, this.pattern);
        }

        internal static bool AddCertificateToStore(nint store, nint context, int disposition, int key, int check)
        {
            // Store and context are passed through as raw handles, and the native call's boolean
            // result is returned unchanged.
            return nsoftware.Sys.Internal.Public.WinSSL.CertAddCertificateContextToStore(store, context, disposition);
        }

        internal static void AddResponseHeader(sysfrmwrk30.HttpResponse response, string name, string value, int key, int check)
        {
            response.AddHeader(name, value);
        }

        internal static sysfrmwrk30.SessionState.HttpSessionState GetSession(sysfrmwrk30.HttpContext context, int key, int check)
        {
            return context.Session;
        }

        internal static long GetAddressValue(sysnet30.IPAddress address, int key, int check)
        {
            return address.Address;
        }

        internal static sys30.Type GetBaseType(sys30.Type type, int key, int check)
        {
            return type.BaseType;
        }
    }
}
