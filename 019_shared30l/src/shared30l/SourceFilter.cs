/*
 * Implements IItemMatcher. A value is accepted when an IndexFinder built from finder.rr() and the
 * value reports rK(), and ErrorMatcher.MY accepts the value against the pattern, which is "*" by
 * default. It differs from ItemFilter only in calling rK instead of rh.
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
    internal sealed class SourceFilter : IItemMatcher
    {
        private string pattern = "*";

        public SourceFilter()
        {
        }

        public SourceFilter(string pattern)
        {
            this.pattern = pattern;
        }

        public bool Matches(IndexFinder finder, string value)
        {
            IndexFinder match = new IndexFinder(finder.rr(), value);
            // The pattern is tested only when rK() returns true.
            return match.rK() && ErrorMatcher.MY(value, this.pattern);
        }
    }
}
