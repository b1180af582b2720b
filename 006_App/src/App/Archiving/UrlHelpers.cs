/*
 * Static helpers for the request pipeline: converting call names between a dotted Ops form and a
 * colon form, splitting and joining query strings, escaping XML text, checking item names and
 * parsing item addresses, resolving '~'-prefixed and relative paths, picking an IItemProcessor for
 * a URL, and sniffing mobile user agents. Most methods work only on their arguments. A '~' path is
 * looked up through the session from AppHost.jm() when one exists, and is otherwise resolved by
 * ResolveUrlPath against a base directory. CreateHandlerForUrl, ResolveAppPath and
 * ResolveRelativeUrl all send path resolution through ResolveUrlPath. The only shared state is the
 * style and parser-state constants and two regexes that IsMobileUserAgent creates on first use.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using MelmeTro;

namespace App.Archiving {
	/// <summary>
	/// All members are static, so callers use them through the class name without an instance.
	/// </summary>
	internal sealed class UrlHelpers {

		/// <summary>
		/// Only null and zero-length strings count as empty; a string of spaces does not. HasText
		/// gives the opposite answer.
		/// </summary>
		public static bool IsEmpty(string s)
		{
			bool bRet = true;
			
			if (s != null && s.Length > 0)
				bRet = false;

			return bRet;
		}

        /// <summary>
        /// Example: "getData" becomes "GetOps.Data". Names that ConvertCallName cannot split give
        /// null.
        /// </summary>
        public static string ToOpsForm(string s)
        {
            string bRet = UrlHelpers.ConvertCallName(s, UrlHelpers.OpsStyle);

            return bRet;
        }

        /// <summary>
        /// Example: "getData" becomes "get:data". Names that ConvertCallName cannot split give
        /// null.
        /// </summary>
        public static string ToColonForm(string s)
        {
            string bRet = UrlHelpers.ConvertCallName(s, UrlHelpers.ColonStyle);

            return bRet;
        }

        /// <summary>
        /// Splits a camel-case call name at its first upper-case letter and rebuilds it in the
        /// style that m selects. Returns null for null or empty input, for any name containing a
        /// dot, a name starting with A-Z, or a name with no A-Z letter, and for an m that matches
        /// neither OpsStyle nor ColonStyle.
        /// </summary>
        internal static string ConvertCallName(string s, int m)
        {
            string bRet = null;

            if (s != null && s.Length > 0)
            {
                int i = s.LastIndexOf('.');
                char[] ch = s.ToCharArray();
                // A dot anywhere, or an upper-case first letter, means the name is not a
                // camel-case call name, so it is rejected.
                if (i == -1 && (ch[0] < 'A' || ch[0] > 'Z'))
                {
                    int iUpper = -1;
                    for (int j = 0; j < ch.Length; j++)
                    {
                        char ch2 = ch[j];
                        if (ch2 >= 'A' && ch2 <= 'Z')
                        {
                            iUpper = j;
                            break;
                        }
                    }

                    // iUpper stays -1 for an all-lower-case name such as "getdata", which has no
                    // split point.
                    if (iUpper != -1 && iUpper != 0)
                    {
                        // Subtracting 32 turns an ASCII lower-case letter into its upper-case
                        // form, e.g. 'g' (103) into 'G' (71).
                        ch[0] = (char)(ch[0] - 32); //toUpper

                        if (m == UrlHelpers.OpsStyle)
                        {
                            // For "getData", iUpper is 3, so "Get" + "Ops." + "Data" gives
                            // "GetOps.Data". The tail keeps its original case.
                            bRet = new string(ch, 0, iUpper) + "Ops." + s.Substring(iUpper);
                        }
                        else if (m == UrlHelpers.ColonStyle)
                        {
                            // Both halves are lower-cased here, so the upper-casing above has no
                            // effect on this form: "getData" gives "get:data".
                            bRet = (new string(ch, 0, iUpper)).ToLower() + ":" + s.Substring(iUpper).ToLower();
                        }
                        else
                        {
                            bRet = null;
                        }
                    }
                    else
                    {
                        bRet = null;
                    }
                }
                else
                {
                    bRet = null;
                }
            }
            else
            {
                bRet = null;
            }

            return bRet;
        }

        /// <summary>
        /// Reverses the Ops form. When the next-to-last dotted part contains "Ops", the text before
        /// "Ops" is lower-cased at its first letter and joined to the last part. Example: parts
        /// "GetOps" and "Data" give "getData". For modes 2 to 4, the text after
        /// "MelmeTro.Formatters." is then cut out and lower-cased.
        /// </summary>
        public static string NormalizeFormatterName(string s, int m)
        {
            // When there is no dotted Ops part, the input passes unchanged to the mode step below.
            string bRet = s;

            string[] ss = StringUtil.mR(s, ".");
            if (ss.Length > 1)
            {
                int i = ss[ss.Length - 2].IndexOf("Ops");
                if (i != -1)
                {
                    char[] ch = ss[ss.Length - 2].Substring(0, i).ToCharArray();
                    // If the text before "Ops" is shorter than two characters or does not start
                    // with A-Z, bRet stays as the input.
                    if (ch.Length > 1 && ch[0] >= 'A' && ch[0] <= 'Z')
                    {
                        // Adding 32 reverses the shift used in ConvertCallName: 'G' (71) becomes
                        // 'g' (103).
                        ch[0] = (char)(ch[0] + 32); //tolower

                        bRet = (new string(ch)) + ss[ss.Length - 1];
                    }
                }
            }

            int index = 0;
            if ((m == 2 || m == 3 || m == 4) && (index = bRet.IndexOf("MelmeTro.Formatters.")) != -1)
            {
                bRet = StringUtil.mD(bRet, index + "MelmeTro.Formatters.".Length).ToLower();
            }

            return bRet;
        }

        /// <summary>
        /// Appends s to f.u after a tab, creating f.u on first use; a null argument makes the call
        /// do nothing. Appending "a" and then "b" to a holder with a null u gives "\ta\tb", so even
        /// the first entry starts with a tab.
        /// </summary>
        internal static void AppendHeaderLine(string s, HeaderHolder f)
        {
            if (s == null || f == null)
                return;

            if (f.u == null)
            {
                f.u = "";
            }

            f.u = f.u + "\t" + s;
        }

        /// <summary>
        /// Runs a case-insensitive substring test over the whole tab-joined string built by
        /// AppendHeaderLine. A query can therefore match part of one entry, or run across the tab
        /// between two entries. Returns false when any input is null.
        /// </summary>
        internal static bool HeaderContains(string q, HeaderHolder holder)
        {
            bool bRet = false;

            if (q != null && holder != null && holder.u != null)
            {
                string stack = holder.u.ToLower();
                if (stack.IndexOf(q.ToLower()) != -1)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }
            else
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Puts esc before every character listed in c and doubles every esc already in q. Example
        /// with c = {'.'} and esc = '!': "a.b!" becomes "a!.b!!".
        /// </summary>
        internal static string ReplaceCharsWith(string q, char[] c, char esc)
        {
            string res = "";

            for (int i = 0; i < q.Length; i++)
            {
                char ch = q[i];
                // esc is tested first, so listing esc in c as well still writes it only twice.
                if (ch == esc)
                {
                    res = res + esc;
                }
                else
                {
                    for (int y = 0; y < c.Length; y++)
                    {
                        if (ch == c[y])
                        {
                            res = res + esc;
                            break;
                        }
                    }
                }
                res = res + ch;
            }

            return res;
        }

        /// <summary>
        /// Returns text for XML content, or null for null input. Characters 128-255 become numeric
        /// references ("é" gives "&amp;#233;"), and so does any character above 255 that does not
        /// start a valid surrogate pair with the next character. A valid surrogate pair is copied
        /// as is, tab, newline and carriage return pass through, and the five markup characters
        /// become entity references.
        /// </summary>
        internal static string EscapeXml(string q)
        {
            string bRet;

            if (q == null)
            {
                bRet = null;
            }
            else
            {
                StringBuilder buf = new StringBuilder(q.Length);
                int len = q.Length;
                for (int i = 0; i < len; i++)
                {
                    char ch = q[i];
                    if (ch > 127)
                    {
                        // The second test keeps q[i + 1] from being read past the end. A character
                        // above 255 in the last position is always written as a reference.
                        if (ch < 256 || i >= q.Length - 1)
                        {
                            buf.Append("&#" + (int)ch + ";");
                        }
                        else if (i < q.Length - 1)
                        {
                            char ch2 = q[i + 1];
                            if (Char.IsSurrogatePair(ch, ch2))
                            {
                                buf.Append(ch).Append(ch2);
                                // Skips the low surrogate, which was already appended with its
                                // pair.
                                i++;
                            }
                            else
                            {
                                buf.Append("&#" + (int)ch + ";");
                            }
                        }
                    }
                    else if (ch < 32 && (ch == '\t' || ch == '\n' || ch == '\r'))
                    {
                        // Only tab, newline and carriage return take this branch. Other characters
                        // below 32 reach the switch and are appended by its default case.
                        buf.Append(ch);
                    }
                    else
                    {
                        // Example: "a<b & c" becomes "a&lt;b &amp; c".
                        switch (ch)
                        {
                            case '<': buf.Append("&lt;"); break;
                            case '>': buf.Append("&gt;"); break;
                            case '\'': buf.Append("&apos;"); break;
                            case '"': buf.Append("&quot;"); break;
                            case '&': buf.Append("&amp;"); break;
                            default: buf.Append(ch); break;
                        }
                    }
                }

                bRet = buf.ToString();
            }

            return bRet;
        }

        /// <summary>
        /// Returns whatever SystemScripts.GetScript gives for q. CreateHandlerForUrl calls
        /// GetScript with the upper-cased name to decide whether a bare name is a script.
        /// </summary>
        public static string LookupKeyword(string q)
        {
            string bRet = SystemScripts.GetScript(q);

            return bRet;
        }

        /// <summary>
        /// Splits q into a base part, a fragment and a query. e is an optional output array: e[0]
        /// receives the base and, when e has a second slot, e[1] receives the fragment. Each query
        /// pair with a non-empty key is handed to m.ml, with '#' appended to the key.
        /// </summary>
        public static void ParseQueryString(string q, ItemEventArgs m, string[] e)
        {

            string query = "";

            // e[0] starts as all of q, so it stays the whole input when q has no '?'.
            if (e != null && e.Length > 0)
            {
                e[0] = q;
            }

            int f = q.IndexOf('?');
            int k = q.IndexOf('#');

            // A fragment counts only when '#' comes before '?' with at least one character between
            // them. For "x#t?a=1", k is 1 and f is 3, so it passes; "x?a=1#t" and "x#?a" fail this
            // test.
            if (k != -1 && k + 1 < f)
            {
                string fragment = StringUtil.l(q, k + 1, f);
                if (e != null && e.Length > 1)
                {
                    e[1] = fragment;
                }
            }
            else
            {
                // Setting k to -1 tells the branch below to cut e[0] at '?' instead of at '#'.
                k = -1;
            }

            if (f != -1)
            {
                if (e != null && e.Length > 0)
                {
                    if (k != -1 && e.Length > 1)
                    {
                        // With a fragment and two output slots, e[0] ends at '#'. With only one
                        // slot it ends at '?', so it still holds the '#' part.
                        e[0] = StringUtil.l(q, 0, k);
                    }
                    else
                    {
                        e[0] = StringUtil.l(q, 0, f);
                    }
                }

                query = StringUtil.mD(q, f + 1);
                string[] pairs = query.Split('&');
                for (int i = 0; i < pairs.Length; i++)
                {
                    string pair = pairs[i];
                    // Each pair splits at its first '=' only, so for "a=b=c" the value part is
                    // "b=c". A pair without '=' gets an empty value.
                    string[] keyValue = pair.Split(new char[] { '=' }, 2);

                    string key = EncodingUtils.mD(3, keyValue[0]);
                    string value = "";

                    if (!key.Equals(""))
                    {
                        if (keyValue.Length > 1)
                        {
                            value = EncodingUtils.mF(3, keyValue[1]);
                        }

                        m.ml(key + "#", value);
                    }
                }
            }
        }

        /// <summary>
        /// Local time followed by its UTC offset, in the form yyyy-MM-ddTHH:mm:ss plus an offset
        /// such as +02:00.
        /// </summary>
        internal static string GetTimestamp()
        {
            string t = "";
            t = System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
            return t;
        }

        /// <summary>
        /// Joins the keys that em.mI(null, false) yields, in the order left by al.Sort(), as
        /// key=value pairs. Each value comes from em.mw(key, false), and both key and value go
        /// through EncodingUtils.mE with mode 3.
        /// </summary>
        internal static string BuildQueryString(ItemEventArgs em)
        {
            TextBuilder sb = new TextBuilder();
            AttributeDictionary al = em.mI(null, false);
            al.Sort();

            for (int i = 0; i < al.mp(); i++)
            {
                string key = (string)al.mB(i);
                string value = em.mw(key, false);

                // The separator goes before every pair except the first, so the result has no
                // leading or trailing '&'. With no keys, nothing is added to the builder.
                if (i != 0)
                {
                    sb.mA('&');
                }

                sb.mA(EncodingUtils.mE(3, key));
                sb.mA('=');
                sb.mA(EncodingUtils.mE(3, value));
            }

            return sb.jQ();
        }

        /// <summary>
        /// The argument order differs from CreateHandlerForUrl: the URL comes first here and is
        /// passed last there, with no RequestProcessor.
        /// </summary>
        public static IItemProcessor CreateHandler(string rss, string sTmpResFPath)
        {
            return UrlHelpers.CreateHandlerForUrl(null, sTmpResFPath, rss);
        }

        /// <summary>
        /// Picks StrictResourceHandler only when u exists and the ahw flag of its response is true.
        /// A null u always gets DefaultResourceHandler.
        /// </summary>
        public static IItemProcessor CreateHandlerFor(RequestProcessor u, string item)
        {
            IItemProcessor hcl = null;

            if (u != null && u.GetResponse().ahw == true)
            {
                hcl = new StrictResourceHandler(item);
            }
            else
            {
                hcl = new DefaultResourceHandler(item);
            }

            return hcl;
        }

        public static IItemProcessor CreateHandlerForUrl(RequestProcessor u, string tmpResFPath, string rss)
        {
            IItemProcessor hcl = null;

            // Null or empty URLs throw before any parsing.
            if (rss == null || rss.Length <= 0)
            {
                throw new RSBException("rsb:url_check", "The URL was null or empty.");
            }

            int api = rss.IndexOf("?");
            int z = rss.IndexOf("#");
            // w is the cut point used for matching: '#' when it comes before '?', otherwise '?'.
            // Both "a.rsb#t?x" and "a.rsb?x=1#t" give 5. With no '?', w is -1 and ms keeps any '#'
            // part.
            int w = (z != -1 && z < api) ? (z) : (api);
            // ms is the lower-cased copy used for matching. rss keeps the caller's case and query,
            // and every branch except the file branch builds its handler from rss.
            string ms = rss.ToLower();

            if (w != -1)
            {
                ms = StringUtil.l(ms, 0, w);
            }

            if (u != null && u.GetResponse().ahv)
            {
                bool bIsResRef = false;
                if (u.GetResponse().w != null && u.GetResponse().w.Length > 0)
                {
                    string us = UrlHelpers.ResolveRelativeUrl(u.GetResponse().w, ms);
                    FilterExpression cuu = new FilterExpression(us);
                    if (cuu.mv())
                    {
                        bIsResRef = true;
                    }
                }

                if (!bIsResRef)
                {
                    if (SystemScripts.GetScript(ms.ToUpper()) != null)
                    {
                        // rss is upper-cased and ms is rebuilt from it, so the prefix checks below
                        // see the rewritten name.
                        rss = "resource://" + rss.ToUpper();
                        ms = rss.ToLower();
                    }
                }
            }

            if (ms.StartsWith("http://") || ms.StartsWith("https://"))
            {
                throw new RSBException("rsb:engine", "This version of the MelmeTro Engine does not support remote (http) calls.");
            }
            else if (ms.StartsWith(ContextFactory.LocalCachePrefix))
            {
                hcl = new OperationHandler(rss);
            }
            else if (ms.StartsWith("file://"))
            {
                string sF = UrlHelpers.ResolveUrlPath(u, tmpResFPath, StringUtil.mD(ms, "file://".Length));
                hcl = new FileResourceHandler("file://" + sF);
            }
            else if (ms.StartsWith("resource://"))
            {
                // Extensions are tested on ms after the cut at w, not on the full rss.
                if (!ms.EndsWith(".rsb") && !ms.EndsWith(".rsd"))
                {
                    throw new RSBException("rsb:call", "Only .rsb resources can be executed using a resource:// call.");
                }
                else
                {
                    hcl = UrlHelpers.CreateHandlerFor(u, rss);
                }

            }
            else if (ms.EndsWith(".rsb") || ms.EndsWith(".rst") || ms.EndsWith(".rsd") || ms.EndsWith(".torratia"))
            {
                // The script path is resolved from rss, so its case stays as given.
                string sF = UrlHelpers.ResolveUrlPath(u, tmpResFPath, rss);
                if (hcl == null)
                {
                    hcl = UrlHelpers.CreateHandlerFor(u, sF);
                }
            }
            else
            {
                hcl = new StaticResourceHandler(rss);
            }

            return hcl;
        }

        /// <summary>
        /// Takes the directory part of q and makes it absolute against the process's current
        /// directory; "data/in.csv" gives the full path of "data".
        /// </summary>
        public static string GetDirectoryFullPath(string q)
        {
            string temp = q;

            temp = System.IO.Path.GetDirectoryName(q);
            temp = System.IO.Path.GetFullPath(temp);

            return temp;
        }

        public static string GetCurrentBaseUrl()
        {
            string r = "";
            
            if (AppHost.jm() != null)
            {
                try
                {
                    IColumnInfo g = AppHost.jm().Columns();
                    UriParts uri = new UriParts(g.GetSource());
                    string port = uri.mO() ? "" : ":" + uri.mY();
                    r = uri.mX() + "://" + uri.mB() + port + uri.ml();
                }
                catch (Exception)
                {
                }
            }
            return r;
        }

        /// <summary>
        /// Returns FileService.GetMimeType for s, or null if that call throws. No file content is
        /// read in this method.
        /// </summary>
        public static string ReadFileOrNull(string s)
        {
            IExcelFileService b = new FileService(null);
            string res;

            try
            {
                res = b.GetMimeType(s);
            }
            catch (Exception)
            {
                res = null;
            }
            return res;
        }

        /// <summary>
        /// Reads the whole file in chunks of 10240 bytes and decodes the collected bytes as text
        /// once. An IOException is rethrown as RSBException. The stream is closed in every case,
        /// and errors from closing are ignored.
        /// </summary>
        public static string ReadTextFile(RSBContext c, string s)
        {
            string result = "";
            Stream fis = null;

            try
            {
                RequestProcessor rssContext = null;
                if (c != null)
                {
                    // c must be null or a ContextAdapter. Any other RSBContext fails this cast
                    // with InvalidCastException, which the IOException handler below does not
                    // catch.
                    rssContext = ((ContextAdapter)c).mh();
                }

                RSBFileService rfs = new FileService(rssContext);
                fis = rfs.Open(s, "r", false);

                byte[] b = new byte[10240];
                int read = 0;
                MemoryStream buffer = new MemoryStream();

                // Keeps reading until Read returns 0, so the whole file is collected before it is
                // decoded.
                while ((read = fis.Read(b, 0, 10240)) > 0)
                {
                    buffer.Write(b, 0, read);
                }

                if (buffer.Length > 0)
                {
                    // GetBuffer exposes the stream's backing array, which can be longer than the
                    // data, so the length is passed explicitly. An empty file leaves result as "".
                    result = EncodingUtils.h(buffer.GetBuffer(), 0, (int)buffer.Length);
                }
            }
            catch (IOException e)
            {
                throw new RSBException("CDortaRo", "Could not read the file " + s + ". " + ExceptionFormatter.ml(e));
            }
            finally
            {
                try
                {
                    if (fis != null)
                    {
                        fis.Close();
                    }
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// A name starting with '~' is first mapped through the session's GetOption, when a session
        /// exists. Then only the last path segment is kept, e.g. "jobs/run.rsb" gives "run.rsb".
        /// </summary>
        public static String GetFileNameFromPath(String s)
        {
            ISession session = AppHost.jm();
            if (session != null && s.StartsWith("~"))
            {
                s = session.GetOption(s);
            }

            s = System.IO.Path.GetFileName(s);

            return s;
        }

        public static string GetFullPath(string s)
        {
            s = System.IO.Path.GetFullPath(s);
            return s;
        }

        /// <summary>
        /// Any parse failure gives 0, whether the input is null, non-numeric or outside the Int32
        /// range, so "0" and "abc" cannot be told apart.
        /// </summary>
        internal static int ParseIntOrZero(String s)
        {
            int t = 0;

            try
            {
                t = Int32.Parse(s);
            }
            catch (Exception)
            {
            }

            return t;
        }

        /// <summary>
        /// Works on the file name only, so the directory part is dropped. Returns null unless that
        /// name ends in ".rsb". The length given to StringUtil.l is the name's length minus 4, the
        /// length of ".rsb", before '.' and ext are appended.
        /// </summary>
        public static string ChangeExtension(string path, string ext)
        {
            string newTmpFPath = null;

            string tmpFilePath = UrlHelpers.GetFileNameFromPath(path);
            if (tmpFilePath != null && tmpFilePath.EndsWith(".rsb"))
            {
                newTmpFPath = StringUtil.l(tmpFilePath, 0, tmpFilePath.Length - 4) + "." + ext;
            }

            return newTmpFPath;
        }

        /// <summary>
        /// rs comes back unchanged when it has no '?'. A '#' is not looked for here.
        /// </summary>
        public static string StripQuery(string rs)
        {
            int k = rs.IndexOf("?");
            if (k != -1)
            {
                rs = StringUtil.l(rs, 0, k);
            }
            return rs;
        }

        /// <summary>
        /// Uses mode 8 of EncodingUtils.mE, unlike the mode 3 used for query strings elsewhere in
        /// this class. DecodeValue below uses mode 1 of mD.
        /// </summary>
        internal static String EncodeValue(String s)
        {
            return EncodingUtils.mE(8, s);
        }

        internal static String DecodeValue(String s)
        {
            return EncodingUtils.mD(1, s);
        }

        /// <summary>
        /// Lower-cases A-Z and keeps a-z and 0-9. Any other character, including '_' and '-', makes
        /// the whole result null. "Abc9" gives "abc9", and an empty string gives an empty string.
        /// </summary>
        public static string ToSafeIdentifier(string s)
        {
            if (s == null)
            {
                return null;
            }

            String bRet = "";
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];

                if (ch >= 'A' && ch <= 'Z')
                    bRet = bRet + (char)(ch + 32);
                else if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9'))
                    bRet = bRet + ch;
                else return null;
            }

            return bRet;
        }

        /// <summary>
        /// int.Parse with its default style accepts surrounding whitespace and a leading sign, so "
        /// -42 " counts. Null, empty and out-of-range text give false.
        /// </summary>
        internal static bool IsInteger(string str)
        {
            bool bFlag = false;

            try
            {
                int.Parse(str);
                bFlag = true;
            }
            catch (Exception)
            {
                bFlag = false;
            }

            return bFlag;
        }

        internal static bool HasText(string s)
        {
            bool v = false;

            if (s != null && !s.Equals(""))
            {
                v = true;
            }

            return v;
        }

        /// <summary>
        /// Parser states used by ParseItemAddressCore. StateNone and OpsStyle share the value 0,
        /// but they belong to different methods.
        /// </summary>
        internal static int StateName = 2;
        internal static int StateValue = 1;
        internal static int StateAtSign = 3;
        internal static int StateNone = 0;
        /// <summary>
        /// Style selectors for ConvertCallName, passed as its m argument.
        /// </summary>
        internal static int OpsStyle = 0;
        internal static int ColonStyle = 1;

        /// <summary>
        /// Parses with upper-case letters folded to lower case, except in '@' mode.
        /// </summary>
        internal static ItemAddress ParseItemAddress(string q)
        {
            ItemAddress t = UrlHelpers.ParseItemAddressCore(q, false);
            return t;
        }

        /// <summary>
        /// Parses an address of the form [prefix:]name[#index] and returns null for anything
        /// outside that grammar. Letters, digits, '_', '-' and '*' make up the name, and ':' ends
        /// an optional prefix, which is stored in rn.K. '#' ends the name, which is stored in rn.j,
        /// and only digits may follow it. A leading '@' switches to StateAtSign, where almost any
        /// character is collected until ':', and the collected text is parsed again at the end.
        /// </summary>
        internal static ItemAddress ParseItemAddressCore(string q, bool preserveCase)
        {
            TextBuilder sb = new TextBuilder(32);
            ItemAddress rn = new ItemAddress();

            // The state moves only forward: from None or AtSign to Value at ':', and from None or
            // Value to Name at '#'. A second ':', or anything other than digits after '#', returns
            // null.
            int state = UrlHelpers.StateNone;

            if (q == null || q.Equals(""))
            {
                return null;
            }

            for (int j = 0; j < q.Length; j++)
            {
                char c = q[j];
                // Lower-case letters, '_', '-' and a non-leading '@' are name characters. In
                // StateName they are rejected, because only digits may follow '#'.
                if (c >= 'a' && c <= 'z' || c == '_' || c == '-' || c == '@')
                {
                    if (j == 0 && c == '@')
                    {
                        state = UrlHelpers.StateAtSign;
                        rn.ahk = true;
                    }
                    else
                    {
                        if (state == UrlHelpers.StateName)
                        {
                            return null;
                        }

                        sb.mA(c);
                    }
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    if (state == UrlHelpers.StateName)
                    {
                        return null;
                    }

                    // Upper-case letters are folded unless preserveCase is set or '@' mode is
                    // active. In '@' mode the text is kept for the recursive parse at the end.
                    if (state != UrlHelpers.StateAtSign)
                    {
                        sb.mA((char)(preserveCase ? c : ((int)c + 32)));
                    }
                    else
                    {
                        sb.mA(c);
                    }
                }
                else if (c >= '0' && c <= '9')
                {
                    sb.mA(c);
                }
                else if (c == ':')
                {
                    // Only one prefix is allowed. An empty prefix, as in ":abc", leaves rn.K null,
                    // so the address has no prefix part.
                    if (state == UrlHelpers.StateNone || state == UrlHelpers.StateAtSign)
                    {
                        rn.K = (sb.mv() > 0) ? (sb.jQ()) : (null);
                        sb.i(0);
                        state = UrlHelpers.StateValue;
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (c == '#')
                {
                    if (state == UrlHelpers.StateAtSign)
                    {
                        sb.mA(c);
                        continue;
                    }

                    // '#' needs some name before it, and it is refused after '*' (rn.ahm), so a
                    // wildcard name cannot take an index.
                    if (sb.mv() == 0)
                    {
                        return null;
                    }

                    if (state == UrlHelpers.StateName)
                    {
                        return null;
                    }

                    if (rn.ahm)
                    {
                        return null;
                    }

                    rn.j = sb.jQ();
                    rn.ahl = true;

                    // A new builder collects the index digits; the name was already stored in
                    // rn.j.
                    sb = new TextBuilder();
                    state = UrlHelpers.StateName;
                }
                else if (c == '*')
                {
                    // '*' sets rn.ahm and stays in the name. After '#' it is rejected.
                    if (state == UrlHelpers.StateName)
                    {
                        return null;
                    }

                    if (state == UrlHelpers.StateAtSign)
                    {
                        sb.mA(c);
                        continue;
                    }

                    rn.ahm = true;
                    sb.mA(c);
                }
                else
                {
                    // In '@' mode any other character, such as '.' or '/', is kept. Outside '@'
                    // mode the whole input is rejected.
                    if (state == UrlHelpers.StateAtSign)
                    {
                        sb.mA(c);
                        continue;
                    }

                    return null;
                }
            }

            if (sb.mv() > 0)
            {
                if (state == UrlHelpers.StateAtSign)
                {
                    // The collected text is parsed again by ParseItemAddress, with case folding,
                    // and only qq.j is kept behind the '@'. An index inside that text, as in
                    // "@a#1", never reaches rn.ahj.
                    ItemAddress qq = UrlHelpers.ParseItemAddress(sb.jQ());
                    if (qq == null)
                    {
                        return null;
                    }

                    rn.j = '@' + qq.j;
                }
                else if (state == UrlHelpers.StateName)
                {
                    // The index must parse as a nonzero Int32. Index 0 and digit strings beyond
                    // the Int32 range return null. When nothing follows '#', this block is skipped
                    // and the address has no index.
                    rn.ahj = sb.jQ();

                    try
                    {
                        rn.Q = Int32.Parse(rn.ahj);
                        if (rn.Q == 0)
                        {
                            return null;
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                else
                {
                    rn.j = sb.jQ();
                }

            }

            // The parse fails when there is no name, e.g. for "ns:", where only a prefix was
            // given.
            if (rn.j != null)
            {
                // rn.m joins rn.K and ':', then rn.j, then '#' and rn.ahj, leaving out the prefix
                // or index when absent. For "Ns:Item_1#3", every upper-case letter is folded, the
                // state goes None, Value, Name, and rn.Q becomes 3.
                rn.m = ((rn.K == null) ? ("") : (rn.K + ":"));
                rn.m += rn.j;
                rn.m += ((rn.ahj == null) ? ("") : ("#" + rn.ahj));
                return rn;
            }

            return null;
        }

        /// <summary>
        /// Lower-cases A-Z and accepts a-z, 0-9 and '_'. Null or empty input, or any other
        /// character such as '-', throws RSBException with rsb:name_check. Unlike ToSafeIdentifier,
        /// it allows '_' and throws instead of returning null.
        /// </summary>
        internal static string ToItemName(string q)
        {
            TextBuilder b = new TextBuilder();

            if (q == null || q.Equals(""))
            {
                throw new RSBException("rsb:name_check", "The item name was null or empty.");
            }

            for (int i = 0; i < q.Length; i++)
            {
                char c = q[i];
                if (c >= 'A' && c <= 'Z')
                {
                    b.mA((char)((int)c + 32));
                }
                else if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                {
                    b.mA(c);
                }
                else if (c == '_')
                {
                    b.mA(c);
                }
                else
                {
                    throw new RSBException("rsb:name_check", "The item name '" + q + "' is not a valid MelmeTro item name.");
                }
            }

            String s = b.jQ();
            return s;
        }

        /// <summary>
        /// Collects each path from FilterExpression.jI() for which PatternMatcher.mD(path, m) is
        /// true. A null path list gives an empty dictionary rather than null.
        /// </summary>
        public static AttributeDictionary FilterByPattern(string sc, string m)
        {
            AttributeDictionary o = new AttributeDictionary();
            FilterExpression rssURLPath = new FilterExpression(sc);
            String[] paths = rssURLPath.jI();
            if (paths == null)
            {
                return o;
            }
            for (int i = 0; i < paths.Length; i++)
            {
                String s = paths[i];
                if (PatternMatcher.mD(s, m))
                {
                    o.Add(s);
                }
            }
            return o;
        }

        /// <summary>
        /// Turns tp into an absolute path, and gives "" for null or empty input. A '~' path goes to
        /// the session's GetOption or, without a session, to ResolveUrlPath against
        /// u.rootStack.jQ(). Other non-http paths are resolved the same way when u is given. Any
        /// non-http result that is still relative is made absolute against the current directory.
        /// </summary>
        public static string ResolveAppPath(RequestProcessor u, string tp)
        {
            String bRet = tp;
            if (bRet == null || bRet.Length <= 0)
            {
                return "";
            }
            if (bRet[0] == '~')
            {
                ISession session = AppHost.jm();
                if (session != null)
                {
                    bRet = session.GetOption(bRet);
                }
                else if (u != null)
                {
                    bRet = UrlHelpers.ResolveUrlPath(u, (String)u.rootStack.jQ(), bRet);
                }
            }
            else if (u != null)
            {
                if (!tp.StartsWith("http://") && !tp.StartsWith("https://"))
                {
                    bRet = UrlHelpers.ResolveUrlPath(u, (String)u.rootStack.jQ(), bRet);
                }
            }
            // The http test uses the original tp, so http and https URLs are returned exactly as
            // given.
            if (!tp.StartsWith("http://") && !tp.StartsWith("https://"))
            {
                if (!System.IO.Path.IsPathRooted(bRet))
                {
                    bRet = System.IO.Path.GetFullPath(bRet);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Cuts the first occurrence of the application root out of s; the root comes from the
        /// session's "~" option or from AppPathProvider.jT(). Empty s gives "", and an empty root
        /// returns s as is. When the root does not occur in s, result stays empty and "" is
        /// returned.
        /// </summary>
        public static string RemoveAppRoot(String s)
        {
            String result = "";
            ISession f = AppHost.jm();
            if (s.Length > 0)
            {
                String absPathDir = "";
                if (f != null)
                {
                    absPathDir = f.GetOption("~");
                }
                else
                {
                    absPathDir = AppPathProvider.jT();
                }
                if (absPathDir.Length > 0)
                {
                    int ind = s.IndexOf(absPathDir);
                    if (ind != -1)
                    {
                        result = StringUtil.l(s, 0, ind) + StringUtil.mD(s, ind + absPathDir.Length);
                    }
                    return result;
                }
                else
                {
                    return s;
                }
            }
            return result;
        }

        /// <summary>
        /// Calls ResolveUrlPath with no RequestProcessor. A '~' path is mapped only when a session
        /// exists; otherwise a relative p is combined with basePath.
        /// </summary>
        public static String ResolveRelativeUrl(String basePath, String p)
        {
            return ResolveUrlPath((RequestProcessor)null, basePath, p);
        }

        /// <summary>
        /// Returns null for null p. A '~' path with a session is mapped by GetOption, with any
        /// query kept aside and appended again. Without a session but with u, the path is resolved
        /// against u.Response.h. Otherwise a relative p is joined to a non-empty basePath with
        /// Path.Combine, and a rooted p comes back unchanged.
        /// </summary>
        public static String ResolveUrlPath(RequestProcessor u, String basePath, String p)
        {
            String res = null;
            if (p == null)
            {
                return null;
            }
            else
            {
                res = p;
                if (res[0] == '~')
                {
                    ISession f = AppHost.jm();
                    if (f != null)
                    {
                        String qp = "";
                        int i;
                        // The query is split off so that GetOption sees only the part before '?'.
                        // The rest is appended to the mapped path afterwards.
                        if ((i = res.IndexOf("?")) != -1)
                        {
                            qp = StringUtil.mD(res, i);
                            res = StringUtil.l(res, 0, i);
                        }
                        res = f.GetOption(res);
                        res += qp;
                        return res;
                    }
                    else if (u != null && p.Length > 1)
                    {
                        // Replace removes every "~/" in p, not only the leading one. A '~' not
                        // followed by '/' stays and, since the recursive call has no session or u,
                        // reaches Path.Combine.
                        return UrlHelpers.ResolveUrlPath(null, u.Response.h, p.Replace("~/", ""));
                    }
                }
                // Tests p, not res, so a '~' path that reaches here unresolved is treated as
                // relative and combined.
                if (!System.IO.Path.IsPathRooted(p) && !UrlHelpers.IsEmpty(basePath))
                {
                    res = System.IO.Path.Combine(basePath, p);
                }
            }
            return res;
        }

        public static String ToForwardSlashes(String p)
        {
            return p.Replace("\\", "/");
        }

        /// <summary>
        /// Builds the xmlns declarations needed for the keys that df.mI(null, false) yields, each
        /// preceded by a space. Each new prefix is registered in dt through dt.mR. The "rss"
        /// prefix, and any prefix for which dt.mA(prefix) is non-null, are skipped.
        /// </summary>
        public static String BuildXmlnsAttributes(ItemEventArgs df, TableDefinition2 dt, bool m)
        {
            String bRet = "";
            NamespaceDeclaration rn = new NamespaceDeclaration();
            AttributeDictionary al = df.mI(null, false);
            for (int i = 0; i < al.mp(); i++)
            {
                String key = (String)al.mB(i);
                int ind = 0;
                if ((ind = key.IndexOf(":")) != -1)
                {
                    String prefix = StringUtil.l(key, 0, ind);

                    if (!prefix.Equals("rss") && dt.mA(prefix) == null)
                    {
                        // its a new namespace
                        String nsURI = "";
                        // When m is set, every new prefix gets NoValueMarker.j as its namespace;
                        // otherwise df.mm(prefix) supplies it.
                        if (m)
                        {
                            nsURI = NoValueMarker.j;
                        }
                        else
                        {
                            nsURI = df.mm(prefix);
                        }

                        if (nsURI != null)
                        {
                            rn.O(prefix, nsURI);

                            dt.mR(prefix, rn.m);
                            bRet = bRet + " " + rn.m;
                        }
                        else
                        {
                            // A prefix with no known namespace is bound to
                            // ContextFactory.AnonymousNamespace. For the key "ns:a", this adds '
                            // xmlns:ns="' followed by that namespace and a closing quote.
                            dt.mR(prefix, "xmlns:" + prefix + "=\"" + ContextFactory.AnonymousNamespace + "\"");
                            bRet = bRet + " xmlns:" + prefix + "=\"" + ContextFactory.AnonymousNamespace + "\"";
                        }
                    }
                }
                else
                {
                    // Keys without a prefix use the "x" prefix with XmlDefaults.ayb, added only
                    // while dt.mA("x") is null.
                    if (dt.mA("x") == null)
                    {
                        dt.mR("x", XmlDefaults.ayb);

                        bRet = bRet + " " + XmlDefaults.ayb;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Splits cs on any character in d (by default space, comma and tab) into trimmed tokens
        /// and never adds an empty one. Example: "a, b,,c" yields "a", "b" and "c"; the space after
        /// the first comma and the second comma each meet an empty token.
        /// </summary>
        public static AttributeDictionary SplitTokens(String cs, String d)
        {
            AttributeDictionary at;
            if (d == null)
            {
                d = " ,\t";
            }
            at = new AttributeDictionary();
            String st = "";
            for (int i = 0; i < cs.Length; i++)
            {
                char c = cs[i];
                int j;
                for (j = 0; j < d.Length; j++)
                {
                    char dx = d[j];
                    if (c == dx)
                    {
                        if (!st.Equals(""))
                        {
                            // Trim matters only when d leaves out whitespace: with d = ",", "a ,
                            // b" still yields "a" and "b".
                            at.Add(st.Trim());
                            st = "";
                        }
                        break;
                    }
                }
                // j reaches d.Length only when no delimiter matched, so the character belongs to
                // the current token.
                if (j == d.Length)
                {
                    st = st + c;
                }
            }
            // Adds the last token, which has no delimiter after it.
            if (!st.Equals(""))
            {
                at.Add(st.Trim());
            }
            return at;
        }

        /// <summary>
        /// Sets Content-Type from u.Response.j; the recognized values are rss, json, jsonp, atom,
        /// html, csv, tsv, infoxml, iqy, wsdl, soap and their Constants aliases. Nothing is set
        /// when u.FindItem(HeaderNames.Q) is null, when u.Response.A is non-null, or when the type
        /// is null or unlisted.
        /// </summary>
        internal static void SetContentType(RequestProcessor u)
        {
            //set content-type based on rss suffix
            if (u.FindItem(HeaderNames.Q) != null)
            {
                if (u.Response.A != null)
                {
                }
                else
                {
                    String type = u.Response.j;
                    if (type != null)
                    {
                        if (type.Equals("rss"))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", RssContentTypes.m);
                        }
                        else if (type.Equals("json") || type.Equals(Constants.jQ) || type.Equals(Constants.jm))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", JsonContentTypes.Q);
                        }
                        else if (type.Equals("jsonp"))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", JsonpContentTypes.Q);
                        }
                        else if (type.Equals("atom") || type.Equals(Constants.mn))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", AtomContentTypes.Q);
                        }
                        else if (type.Equals("html") || type.Equals(Constants.jj) || type.Equals(Constants.jK))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", HtmlContentTypes.Q);
                        }
                        else if (type.Equals("csv"))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", TextContentTypes.q);
                        }
                        else if (type.Equals("tsv"))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", TextContentTypes.f);
                        }
                        else if (type.Equals("infoxml") || type.Equals(Constants.mv) || type.Equals(Constants.mz))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", "application/xml");
                        }
                        else if (type.Equals("iqy"))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", "application/force-download");
                        }
                        else if (type.Equals("wsdl"))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", "text/xml");
                        }
                        else if (type.Equals("soap"))
                        {
                            u.FindItem(HeaderNames.Q).mc("Content-Type", "text/xml");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null and empty strings are returned as is, without calling EncodingUtils.mF; others go
        /// through mode 3.
        /// </summary>
        public static String DecodeIfPresent(String s)
        {
            if (s != null && s.Length > 0)
            {
                return EncodingUtils.mF(3, s);
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Uses the same guard as DecodeIfPresent, with EncodingUtils.mG in mode 3.
        /// </summary>
        public static String EncodeIfPresent(String s)
        {
            if (s != null && s.Length > 0)
            {
                return EncodingUtils.mG(3, s);
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Without ':' the input comes back unchanged. Otherwise the position just past the first
        /// ':' goes to StringUtil.mD, so only the first colon counts.
        /// </summary>
        public static String StripPrefix(String em)
        {
            String bRet = em;
            int ind = em.IndexOf(":");
            if (ind > -1)
            {
                bRet = StringUtil.mD(em, ind + 1);
            }
            return bRet;
        }

        /// <summary>
        /// Reads the arguments between the last '(' and the last ')' of ATVal into o through o.mY.
        /// Returns true only when both exist in that order with at least one character between
        /// them, so "f()" and "f" give false. Example: "f(a='1',b=2)" loses its quotes to become
        /// "a=1,b=2", and o.mY then receives ("a","1") and ("b","2").
        /// </summary>
        public static bool ParseFunctionArguments(string ATVal, ItemEventArgs o)
        {
            bool bRet = false;

            if (ATVal == null)
            {
                return false;
            }

            int bind;
            int eind;
            if ((bind = ATVal.LastIndexOf("(")) != -1 && (eind = ATVal.LastIndexOf(")")) != -1 && eind > bind + 1)
            {
                bRet = true;
                string in1 = StringUtil.l(ATVal, bind + 1, eind);
                // All single quotes are removed before splitting, so a comma inside quotes still
                // separates arguments. Spaces are not trimmed: "a=1, b=2" gives the key " b".
                if (in1.IndexOf('\'') > -1)
                {
                    string[] args = in1.Split(new char[] { '\'' });
                    in1 = "";
                    for (int j = 0; j < args.Length; j++)
                    {
                        in1 = in1 + args[j];
                    }
                }

                string[] pairs = null;
                if (in1.IndexOf(',') > -1)
                {
                    pairs = in1.Split(new char[] { ',' });
                }
                else
                {
                    pairs = new string[] { in1 };
                }

                for (int j = 0; j < pairs.Length; j++)
                {
                    // Each piece splits at its first '='. A piece without '=' is passed under
                    // "_defaultVALUE", once for each such piece.
                    eind = pairs[j].IndexOf("=");
                    if (eind != -1)
                    {
                        o.mY(pairs[j].Substring(0, eind), pairs[j].Substring(eind + 1));
                    }
                    else
                    {
                        // its the default option
                        o.mY("_defaultVALUE", pairs[j]);
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Parses qs into o, with ODataPostParser when m is set and FormPostParser otherwise, then
        /// moves fields written as meta:name under their bare name. An RSBException from either
        /// step is passed to u.Router.mX with a reason label, and processing continues. A null or
        /// empty qs does nothing.
        /// </summary>
        public static void ApplyPostData(RequestProcessor u, ItemEventArgs o, String qs, bool m)
        {
            if (qs != null && !qs.Equals(""))
            {
                try
                {
                    if (m)
                    {
                        ODataPostParser parser = new ODataPostParser();
                        parser.G(o, qs);
                    }
                    else
                    {
                        FormPostParser rn = new FormPostParser();
                        rn.R(o, qs);
                    }
                }
                catch (RSBException e)
                {
                    u.Router.mX("InvalidPOSTData", e);
                }

                try
                {
                    KeyEnumerator entry = o.mG().mz();

                    while (entry.mn())
                    {
                        string meta = (string)entry.mp();
                        string v = o.mm(meta);
                        // Only keys whose value equals NoValueMarker.j act as containers. Each
                        // field from o.mc("*") that starts with that key and ':' is given to o.mQ,
                        // and its value is given to o.mY under the name after the colon.
                        if (v.Equals(NoValueMarker.j))
                        {
                            AttributeDictionary fields = o.mc("*");
                            for (int i = 0; i < fields.mp(); i++)
                            {
                                string f = (string)fields.mB(i);
                                if (f.StartsWith(meta + ":"))
                                {
                                    AttributeDictionary val = o.mA(f, false);
                                    // The offset meta.Length + 1 points just past "meta:", e.g. 2
                                    // for meta "d" and field "d:Name".
                                    string suff = StringUtil.mD(f, meta.Length + 1);
                                    o.mQ(f);
                                    o.mY(suff, val);
                                }
                            }
                        }
                    }
                }
                catch (RSBException e)
                {
                    u.Router.mX("FailedToMapOdataProperties", e);
                }
            }
        }

        /// <summary>
        /// Both sides are lower-cased before PatternMatcher.mD, so letter case never changes the
        /// result.
        /// </summary>
        public static bool EqualsIgnoreCase(String a, String b)
        {
            bool bRet = PatternMatcher.mD(a.ToLower(), b.ToLower());
            return bRet;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public static bool IsDisabled()
        {
            bool dm = false;
            return dm;
        }

        /// <summary>
        /// The surrounding .* lets a token match anywhere in the user agent. No
        /// RegexOptions.IgnoreCase is given, so the tokens match only in lower case.
        /// </summary>
        private static string MobilePattern = @".*(android|avantgo|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od|ad)|iris|kindle|lge |maemo|midp|mmp|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\/|plucker|pocket|psp|symbian|treo|up\.(browser|link)|vodafone|wap|windows (ce|phone)|xda|xiino).*";
        /// <summary>
        /// IsMobileUserAgent applies this only to the first six characters of the user agent. The
        /// pattern is not anchored, so a token anywhere in those six characters counts.
        /// </summary>
        private static string MobilePrefixPattern = @"(htc|lg|mot|nokia|samsun|sonyer|zte).*";

        /// <summary>
        /// Built on first use by IsMobileUserAgent and reused afterwards; mobilePrefixRegex below
        /// works the same way.
        /// </summary>
        private static System.Text.RegularExpressions.Regex mobileRegex = null;
        private static System.Text.RegularExpressions.Regex mobilePrefixRegex = null;

        public static bool mobileOverride = false;

        /// <summary>
        /// Returns false for null or empty ua. Otherwise returns true when MobilePattern matches,
        /// or when ua is longer than six characters and its first six match MobilePrefixPattern,
        /// e.g. "nokia6300/..." through "nokia6".
        /// </summary>
        public static bool IsMobileUserAgent(string ua)
        {
            bool bRet = false;

            if (UrlHelpers.IsEmpty(ua)) return false;

            if (UrlHelpers.mobileRegex == null)
            {
                UrlHelpers.mobileRegex = new System.Text.RegularExpressions.Regex(UrlHelpers.MobilePattern, RegexOptions.Multiline | RegexOptions.Compiled);
            }

            if (UrlHelpers.mobileRegex.IsMatch(ua))
            {
                bRet = true;
            }
            else if (ua.Length > 6)
            {
                if (UrlHelpers.mobilePrefixRegex == null)
                {
                    UrlHelpers.mobilePrefixRegex = new System.Text.RegularExpressions.Regex(UrlHelpers.MobilePrefixPattern, RegexOptions.Multiline | RegexOptions.Compiled);
                }

                // The six-character window fits the longest prefixes, "samsun" and "sonyer". A ua
                // of exactly six characters never reaches this check, because the length test
                // above is strict.
                ua = ua.Substring(0, 6);
                if (UrlHelpers.mobilePrefixRegex.IsMatch(ua))
                {
                    bRet = true;
                }
            }

            return bRet;
        }

    }
}
