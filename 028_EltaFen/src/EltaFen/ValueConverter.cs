/*
 * Static helpers for the feed engine: name and string conversion, XML and query-string encoding,
 * URL parsing, path resolution, script loading from files or the application database, hashing for
 * cache keys, content-type selection and CORS headers. Many methods are plain string functions.
 * The path helpers read the current session through SessionHost.W() and fall back to the
 * BusContext's Options.Context when no Session is active, so their results depend on the caller's
 * session. CreateLoader routes a URL to a loader by scheme or extension and uses CombinePath to
 * anchor relative script paths. Static state is shared by every caller: the lazily built mobile
 * regexes, the DebugEnabled switch and the connectionFailed latch.
 */
namespace EltaFen {
    using System;
    using System.Collections;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using MelmeTro;
    
    internal sealed class ValueConverter {
        public const string OperationTypeName = "RSBOperation";
        
        public const string AppDbName = "AppDb";
        
        public const int CompareLess = -1;
        
        public const int CompareGreater = 1;
        
        public const int CompareEqual = 0;
        
        /// <summary>
        /// Parser states used by ParseReferenceCore: StateStart before any ':' or '#', StateName
        /// after a ':', StateIndex after a '#', and StateReference once a leading '@' has been
        /// seen.
        /// </summary>
        internal static int StateIndex = 2;
        
        internal static int StateName = 1;
        
        internal static int StateReference = 3;
        
        internal static int StateStart = 0;
        
        /// <summary>
        /// Regex expression for determining mobile browsers.
        /// </summary>
        private const string MobileBrowserPattern = ".*(android|avantgo|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od|ad)|iris|kindle|lge " +
            "|maemo|midp|mmp|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\\/|plucker|pocket|psp|symbian|treo|up\\.(browser|link)|vodafone|wap|windo" +
            "ws (ce|phone)|xda|xiino).*";
        
        private const string MobileVendorPattern = "(htc|lg|mot|nokia|samsun|sonyer|zte).*";
        
        /// <summary>
        /// Style selectors for ConvertOperationName: StyleOps builds a "PrefixOps.Rest" class name
        /// and StyleColon builds a "prefix:rest" name.
        /// </summary>
        internal static int StyleOps = 0;
        
        internal static int StyleColon = 1;
        
        /// <summary>
        /// When false, DebugWrite returns at once and writes nothing.
        /// </summary>
        public static bool DebugEnabled = false;
        
        internal static ArgumentTable Arguments = new ArgumentTable();
        
        internal static ObjectList Items = new ObjectList();
        
        /// <summary>
        /// Both regexes are built on first use by IsMobileUserAgent and then reused by every later
        /// call.
        /// </summary>
        private static Regex mobileBrowserRegex = null;
        
        private static Regex mobileVendorRegex = null;
        
        /// <summary>
        /// Set once GetAppDbConnection has seen a connection failure; from then on it returns null
        /// without trying again, for the life of the process.
        /// </summary>
        private static bool connectionFailed = false;
        
        public static bool IsEmpty(string f) {
            // Null and zero-length strings both count as empty, so callers need no separate null
            // check.
            return (f == null) || (f.Length <= 0);
        }
        
        public static bool NameEquals(string f, string j) {
            // Two nulls compare equal, and a null first argument never equals a non-null second
            // one; otherwise ByteConverter.EqualsIgnoreCase decides.
            if ((f == null)) {
                return (j == null);
            }
            return ByteConverter.EqualsIgnoreCase(f, j);
        }
        
        public static bool TextEquals(string f, string j) {
            return LogSettings.qO(f, j);
        }
        
        public static string TransformName(string f) {
            return ((string)(LogSettings.EF(f)));
        }
        
        public static string TransformNameAlt(string f) {
            return (LogSettings.EA(f) as string);
        }
        
        public static string ToOpsClassName(string f) {
            return ConvertOperationName(f, StyleOps);
        }
        
        public static string ToColonName(string f) {
            return ConvertOperationName(f, StyleColon);
        }
        
        /// <summary>
        /// Splits a camel-case name at its first upper-case letter. Only non-empty names with no
        /// '.' whose first char is not 'A'..'Z' and that contain an upper-case letter are
        /// converted; every other input returns null.
        /// </summary>
        internal static string ConvertOperationName(string f, int j) {
            if ((f != null) 
                        && (f.Length != 0)) {
                // Any '.' means the name is already qualified, so it is left alone.
                int w = f.LastIndexOf('.');
                char[] y = f.ToCharArray();
                // Only names without periods that start in lower case are converted.
                if ((w == -1) 
                            && ((y[0] < 'A') 
                            || (y[0] > 'Z'))) {
                    // z records the index of the first upper-case char; it stays -1 when there is
                    // none.
                    int z = -1;
                    for (int ab = 0; (ab < y.Length); ab++) {
                        char ad = y[ab];
                        // Stop at the first upper case character.
                        if (((ad >= 'A') 
                                    && (ad <= 'Z'))) {
                            z = ab;
                            break;
                        }
                    }
                    if (((z != -1) 
                                && (z != 0))) {
                        // Upper-cases the first char by subtracting 32. Example "customerGet": z
                        // is 8, so the prefix becomes "Customer" and the rest is "Get".
                        y[0] = ((char)((y[0] - 32)));
                        if ((j == StyleOps)) {
                            // Example: "customerGet" becomes "CustomerOps.Get".
                            return (new string(y, 0, z) + ("Ops." + ByteConverter.SubstringFrom(f, z)));
                        }
                        else if ((j == StyleColon)) {
                            // The prefix goes through PushElement.EncodeValue and the rest is
                            // lower-cased, so "customerGet" yields the encoded "Customer", then
                            // ":get".
                            return (PushElement.EncodeValue(new string(y, 0, z), 'È', 180) + (":" + ByteConverter.SubstringFrom(f, z).ToLower()));
                        }
                    }
                }
                return null;
            }
            return null;
        }
        
        /// <summary>
        /// Maps an "XxxOps.name" class name back toward a script name, then strips the
        /// MelmeTro.Formatters. prefix for j values 2 to 4. Example: "CustomerOps.Get" gives
        /// "customerGet".
        /// </summary>
        public static string ToScriptName(string f, int j) {
            string w = f;
            string[] y = ByteConverter.SplitStringArray(f, ".");
            if ((y.Length > 1)) {
                // Only the second-to-last dot segment is examined for "Ops"; names with a single
                // segment pass through unchanged.
                int z = y[(y.Length - 2)].IndexOf("Ops");
                if ((z != -1)) {
                    char[] ab = y[(y.Length - 2)].Substring(0, z).ToCharArray();
                    // The part before "Ops" must be at least two chars long and start upper case;
                    // only its first char is lowered (+32), and it is joined directly to the last
                    // segment.
                    if (((ab.Length > 1) 
                                && ((ab[0] >= 'A') 
                                && (ab[0] <= 'Z')))) {
                        ab[0] = ((char)((ab[0] + 32)));
                        w = (new string(ab) + y[(y.Length - 1)]);
                    }
                }
            }
            int ad = 0;
            // For j of 2, 3 or 4, any text up to and including "MelmeTro.Formatters." is dropped
            // and the rest is lower-cased, so "MelmeTro.Formatters.Json" becomes "json".
            if (((j == 2) 
                        || ((j == 3) 
                        || (j == 4))) 
                        && ((ad = w.IndexOf("MelmeTro.Formatters.")) != -1)) {
                w = ByteConverter.SubstringFrom(w, (ad + "MelmeTro.Formatters.".Length)).ToLower();
            }
            return w;
        }
        
        public static string GetOperationTypeName(RSBOperation f) {
            return f.GetType().Name;
        }
        
        /// <summary>
        /// Appends a column name to the tab-separated list held in j.Body, starting the list when
        /// Body is null. Null arguments are ignored.
        /// </summary>
        public static void AppendColumn(string f, RequestContext j) {
            if ((f != null) 
                        && (j != null)) {
                if (j.Body == null) {
                    j.Body = "";
                }
                j.Body = (j.Body + ("\t" + f));
            }
        }
        
        // Return true if the column f is in the columns specification.
        internal static bool HasColumn(string f, RequestContext j) {
            if (((f != null) 
                        && ((j != null) 
                        && (j.Body != null)))) {
                // This is a case-insensitive substring test on the whole tab-joined list, so "id"
                // also matches a column named "userid".
                if (j.Body.ToLower().IndexOf(f.ToLower()) != -1) {
                    return true;
                }
                else {
                    return false;
                }
            }
            else {
                return false;
            }
        }
        
        /// <summary>
        /// Puts escape char w in front of every occurrence of w and of any char listed in j.
        /// Example: with j = {'\''} and w = '\\', the input a'b\ becomes a\'b\\. f must not be
        /// null.
        /// </summary>
        internal static string EscapeChars(string f, char[] j, char w) {
            string y = "";
            for (int z = 0; (z < f.Length); z++) {
                char ab = f[z];
                // The escape char itself is always doubled, so the output can be read back without
                // ambiguity.
                if ((ab == w)) {
                    y = (y + w);
                }
                else {
                    for (int ad = 0; (ad < j.Length); ad++) {
                        if ((ab == j[ad])) {
                            y = (y + w);
                            break;
                        }
                    }
                }
                y = (y + ab);
            }
            return y;
        }
        
        /// <summary>
        /// Escapes text for XML. The five markup chars below 128 become entities; chars 128..255
        /// become numeric references; higher chars are kept raw when they open a valid surrogate
        /// pair and otherwise become numeric references. Null returns null.
        /// </summary>
        internal static string XmlEncode(string f) {
            if ((f == null)) {
                return null;
            }
            StringBuilder j = new StringBuilder(f.Length);
            for (int w = 0; (w < f.Length); w++) {
                char y = f[w];
                if ((y > 127)) {
                    if (((y < 256) 
                                || (w >= (f.Length - 1)))) {
                        j.Append((("&#" 
                                        + (((int)(y)) + ";"))));
                    }
                    else {
                        char ae = f[(w + 1)];
                        if (char.IsSurrogatePair(y, ae)) {
                            j.Append(y).Append(ae);
                            // Skips the low surrogate that was just appended with its high
                            // surrogate.
                            w++;
                        }
                        else {
                            j.Append((("&#" 
                                            + (((int)(y)) + ";"))));
                        }
                    }
                }
                else if (((y >= ' ') 
                            || ((y != '\t') 
                            && ((y != '\n') 
                            && (y != '\r'))))) {
                    char af = y;
                    switch (af) {
                        case '<':
                            j.Append("&lt;");
                            continue;
                        case '>':
                            j.Append("&gt;");
                            continue;
                        case '\'':
                            j.Append("&apos;");
                            continue;
                        case '"':
                            j.Append("&quot;");
                            continue;
                        case '&':
                            j.Append("&amp;");
                            continue;
                        // '=' is written as is, like every other ASCII char not listed above.
                        case '=':
                            break;
                    }
                    j.Append(y);
                }
                else {
                    j.Append(y);
                }
            }
            return j.ToString();
        }
        
        /// <summary>
        /// Splits URL f into parts and query parameters. When w has room, w[0] receives the URL
        /// without its query (and without a '#' part that comes before the '?') and w[1] receives
        /// the text between '#' and '?'. Each query pair is stored into j. f must not be null.
        /// </summary>
        public static void ParseUrl(string f, FeedData j, string[] w) {
            int z;
            int ab;
            string ad;
            if ((w != null) 
                        && (w.Length > 0)) {
                w[0] = f;
            }
            z = f.IndexOf('?');
            ab = f.IndexOf('#');
            // A '#' counts only when it comes before the '?' with at least one char between them.
            // Otherwise ab is reset to -1, and with no '?' at all (z = -1) this test always fails.
            if (((ab != -1) 
                        && ((ab + 1) < z))) {
                if (((w != null) 
                            && (w.Length > 1))) {
                    w[1] = ByteConverter.SubstringRange(f, (ab + 1), z);
                }
            }
            else {
                ab = -1;
            }
            if ((z != -1)) {
                if (((w != null) 
                            && (w.Length > 0))) {
                    // When no w[1] slot exists, w[0] keeps the '#' part. Example "a.rsb#f?x=1":
                    // with two slots w[0] = "a.rsb" and w[1] = "f"; with one slot w[0] =
                    // "a.rsb#f".
                    if (((ab != -1) 
                                && (w.Length > 1))) {
                        w[0] = ByteConverter.SubstringRange(f, 0, ab);
                    }
                    else {
                        w[0] = ByteConverter.SubstringRange(f, 0, z);
                    }
                }
                ad = ByteConverter.SubstringFrom(f, (z + 1));
                string[] pairs = ad.Split('&');
                for (int bq = 0; (bq < pairs.Length); bq++) {
                    // Splits on the first '=' only, so "x=a=b" gives name x and value "a=b"; a
                    // pair without '=' gets the value "".
                    string[] nameValue = pairs[bq].Split(new char[] {
                                '='}, 2);
                    string bs;
                    string bt;
                    bs = CertificateCodec.EncodeFormatText(3, nameValue[0]);
                    bt = "";
                    // Pairs whose name converts to "" (such as a stray "&&") are skipped. Names
                    // are stored with a '#' appended.
                    if (!bs.Equals("")) {
                        if ((nameValue.Length > 1)) {
                            bt = CertificateCodec.DecodeFormatText(3, nameValue[1]);
                        }
                        j.yP((bs + "#"), bt);
                    }
                }
            }
        }
        
        internal static string GetTimestamp() {
            string f = "";
            // Local time with the UTC offset, e.g. 2000-01-02T03:04:05+01:00.
            f = DateTime.Now.ToString("yyyy-MM-dd\'T\'HH:mm:sszzz");
            return f;
        }
        
        /// <summary>
        /// f is first converted by DosTimeConverter.i, and the result is used as DateTime ticks;
        /// the output has the same format as GetTimestamp.
        /// </summary>
        internal static string FormatTimestamp(long f) {
            string j = "";
            DateTime w = new DateTime(DosTimeConverter.i(f));
            j = w.ToString("yyyy-MM-dd\'T\'HH:mm:sszzz");
            return j;
        }
        
        /// <summary>
        /// Builds "name=value&amp;..." from the feed's keys in sorted order, so two feeds with
        /// equal content always give the same string. Names and values both go through
        /// CertificateCodec.TransformTextComparable with mode 3.
        /// </summary>
        internal static string BuildQueryString(FeedData f) {
            System.Text.StringBuilder j = new System.Text.StringBuilder();
            ArrayList w = f.yF(null, false);
            w.Sort();
            for (int y = 0; (y < w.Count); y++) {
                string z = ((string)(w[y]));
                string ab = f.yC(z, false);
                if ((y != 0)) {
                    j.Append('&');
                }
                j.Append(CertificateCodec.TransformTextComparable(3, z));
                j.Append('=');
                j.Append(CertificateCodec.TransformTextComparable(3, ab));
            }
            return j.ToString();
        }
        
        public static LoaderBase CreateLoader(string f, string j) {
            return CreateLoader(null, f, j);
        }
        
        /// <summary>
        /// A context whose options are retryable gets an InfoExecutor; a null context or a
        /// non-retryable one gets a ResourceExecutor.
        /// </summary>
        public static LoaderBase CreateExecutor(BusContext f, string j) {
            if (((f != null) 
                        && f.GetOptions().IsRetryable)) {
                return new InfoExecutor(f, j);
            }
            else {
                return new ResourceExecutor(f, j);
            }
        }
        
        public static LoaderBase CreateExecutor(BusContext f, string j, string w) {
            if (((f != null) 
                        && f.GetOptions().IsRetryable)) {
                return new InfoExecutor(f, j, w);
            }
            else {
                return new ResourceExecutor(f, j, w);
            }
        }
        
        public static LoaderBase CreateLoader(BusContext f, string j, string w) {
            LoaderBase y = null;
            if (((w == null) 
                        || (w.Length <= 0))) {
                throw new RSBException("rsb:url_check", "The URL was null or empty.");
            }
            int z = w.IndexOf('?');
            int ab = w.IndexOf('#');
            int ad = -1;
            // The cut point is the '?', or the '#' when a '#' comes before the '?'. With no '?' at
            // all, ad stays -1 and nothing is cut.
            if (((ab != -1) 
                        && (ab < z))) {
                ad = ab;
            }
            else {
                ad = z;
            }
            string ae = w.ToLower();
            if ((ad != -1)) {
                ae = ByteConverter.SubstringRange(ae, 0, ad);
            }
            if ((ae.StartsWith("http://") 
                        || ae.StartsWith("https://"))) {
                y = new RemoteFeed(w);
            }
            else if (ae.StartsWith("rsbcache://local/")) {
                y = new CachedFeedSource(w);
            }
            else if (ae.StartsWith("file://")) {
                string af = CombinePath(f, j, ByteConverter.SubstringFrom(ae, "file://".Length));
                y = new FeedFileReader(("file://" + af));
            }
            else if (ae.StartsWith("resource://")) {
                if ((ae.EndsWith(".rsb") 
                            || ae.EndsWith(".rsd"))) {
                    y = CreateExecutor(f, w);
                }
                else {
                    throw new RSBException("rsb:call", "Only .rsb resources can be executed using a resource:// call.");
                }
            }
            else if ((ae.StartsWith("compiled://") 
                        || (ae.StartsWith("template://") 
                        || ae.EndsWith(".xlsx")))) {
                y = CreateExecutor(f, w, j);
            }
            else if (ae.StartsWith("database://")) {
                y = CreateExecutor(f, w);
            }
            else if ((ae.EndsWith(".rsb") 
                        || (ae.EndsWith(".rst") 
                        || (ae.EndsWith(".rsd") 
                        || (ae.EndsWith(".torratia") 
                        || ae.EndsWith(".rse")))))) {
                // A script path given by extension is resolved against j (or the session root when
                // it starts with '~') before the executor is built.
                string af = CombinePath(f, j, w);
                if ((y == null)) {
                    y = CreateExecutor(f, af);
                }
            }
            else {
                y = new OperationCall(w);
            }
            return y;
        }
        
        /// <summary>
        /// Whitespace is trimmed before PathNormalizer.NormalizePath runs.
        /// </summary>
        public static string NormalizeFilePath(string f) {
            string j = f;
            j = j.Trim();
            j = PathNormalizer.NormalizePath(j, 1023, 'ϣ');
            return j;
        }
        
        /// <summary>
        /// Locates the file behind a script path. The query is set aside and re-added to the
        /// returned Label. When the path does not exist, directories whose names start with "@@"
        /// are searched for a file of the same relative name, first inside the path's top-level
        /// folder and then beside the context folder. If nothing is found, or an IOException
        /// occurs, Label keeps the original path plus query.
        /// </summary>
        public static DiagnosticHelpers ResolveScript(BusContext f, string j) {
            string w = j;
            string y = "";
            int z = j.IndexOf('?');
            if ((z != -1)) {
                j = ByteConverter.SubstringRange(w, 0, z);
                y = ByteConverter.SubstringFrom(w, z);
            }
            j = j.Replace("\\", "/");
            string ab = f.Options.Context.Replace("\\", "/");
            if (!ab.EndsWith("/")) {
                ab = (ab + "/");
            }
            FileServiceRouter ad = new FileServiceRouter(f);
            DiagnosticHelpers ae = new DiagnosticHelpers();
            ae.Label = (j + y);
            // Description always holds the normalized requested path, even when Label is
            // redirected later.
            ae.Description = NormalizeFilePath(j);
            bool af = false;
            try {
                if (!ad.Exists(j, "")) {
                    if (!new EntryInfo(j).nU()) {
                        j = ResolveFullPath(f, j);
                    }
                    string al = j;
                    // Makes the path relative to the context folder and drops a leading "~/", so
                    // the first segment is a folder name directly under the context. Example:
                    // context "/app/", path "/app/sales/a.rsb" gives al = "sales/a.rsb" and the
                    // folder "sales".
                    if (al.StartsWith(ab)) {
                        al = ByteConverter.SubstringFrom(al, ab.Length);
                    }
                    if (al.StartsWith("~/")) {
                        al = ByteConverter.SubstringFrom(al, 2);
                    }
                    int an = al.IndexOf('/');
                    // A path with no folder segment (an > 0 fails) skips this search and goes
                    // straight to the fallback below.
                    if ((an > 0)) {
                        string aw = CombinePath(f, f.Options.Context, ByteConverter.SubstringRange(al, 0, an));
                        RequestInfo[] ba = ad.ListEntries(aw, "*", "file") as RequestInfo[];
                        if ((ba != null)) {
                            for (int bc = 0; (bc < ba.Length); bc++) {
                                if (ba[bc].Host.StartsWith("@@")) {
                                    string be = CombinePath(f, f.Options.Context, ba[bc].Host);
                                    // Keeps the part of j after that folder and re-roots it under
                                    // the "@@" entry, so ".../sales/a.rsb" is tried as
                                    // ".../sales/@@x/a.rsb".
                                    string bf = CombinePath(f, be, ByteConverter.SubstringFrom(j, (aw.Length + 1)));
                                    if (ad.Exists(bf, "")) {
                                        ae.Label = (bf + y);
                                        af = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (!af) {
                        string gs = f.Options.Context;
                        RequestInfo[] gt = ad.ListEntries(gs, "*", "file") as RequestInfo[];
                        if ((gt != null)) {
                            for (int bw = 0; (bw < gt.Length); bw++) {
                                if (gt[bw].Host.StartsWith("@@")) {
                                    // The fallback anchors each "@@" entry of the context folder
                                    // one level up, at the context's parent, and appends the part
                                    // of j after the context path.
                                    string k = CombinePath(f, CombinePath(f.Options.Context, ".."), gt[bw].Host);
                                    string l = CombinePath(f, k, ByteConverter.SubstringFrom(j, gs.Length));
                                    if (ad.Exists(l, "")) {
                                        ae.Label = (l + y);
                                        af = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (IOException) {
            }
            return ae;
        }
        
        public static string GetRequestUrl() {
            string f = "";
            if (SessionHost.W() != null) {
                try {
                    Channel j = ((Channel)(SessionHost.W().qD()));
                    UriInfo w = new UriInfo(j.qF());
                    string y = ((w.IsAbsolute() ? "" : (":" + w.Port())));
                    f = string.Concat(w.Scheme(), "://", w.Host(), y, w.AbsolutePath());
                }
                catch (Exception) {
                }
            }
            return f;
        }
        
        /// <summary>
        /// Like GetRequestUrl, but ends with the channel's qh() value instead of the request path.
        /// The channel cast happens outside the try, so a failure there propagates to the caller.
        /// </summary>
        public static string GetApplicationUrl() {
            string f = "";
            if (SessionHost.W() != null) {
                Channel j = ((Channel)(SessionHost.W().qD()));
                try {
                    UriInfo w = new UriInfo(j.qF());
                    string y = ((w.IsAbsolute() ? "" : (":" + w.Port())));
                    f = string.Concat(w.Scheme(), "://", w.Host(), y, j.qh());
                }
                catch (Exception) {
                }
            }
            return f;
        }
        
        public static string NormalizeServicePath(string f) {
            // Uses a router with no context, and turns any failure in qT into a null result.
            RSBFileService j = new FileServiceRouter(null);
            try {
                return ((IFileService)(j)).qT(f);
            }
            catch (Exception) {
            }
            return null;
        }
        
        /// <summary>
        /// Two nulls count as equal and one null as unequal; otherwise the arrays must match in
        /// length and in every byte. Example: {1,2} vs {1,3} is false at index 1.
        /// </summary>
        public static bool BytesEqual(byte[] f, byte[] j) {
            if ((f == null) 
                        && (j == null)) {
                return true;
            }
            if ((f == null) 
                        || (j == null)) {
                return false;
            }
            if ((f.Length != j.Length)) {
                return false;
            }
            for (int w = 0; (w < f.Length); w++) {
                if ((f[w] != j[w])) {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// The string is turned into bytes with CertificateCodec.EncodeAsciiBytes before hashing.
        /// Any failure, including in creating the algorithm, is rethrown as RSBException
        /// rsbSignScript.
        /// </summary>
        public static byte[] ComputeHash(string f) {
            byte[] j = CertificateCodec.EncodeAsciiBytes(f);
            byte[] w = null;
            try {
                HashAlgorithm y = ((HashAlgorithm)(DigestFactory.CreateSha1(493, 483)));
                w = y.ComputeHash(j);
            }
            catch (Exception) {
                throw new RSBException("rsbSignScript", "Could not compute hash.");
            }
            return w;
        }
        
        public static byte[] ComputeHash(byte[] f) {
            byte[] j = null;
            try {
                HashAlgorithm w = ((HashAlgorithm)(DigestFactory.CreateSha1(723, 733)));
                j = w.ComputeHash(f);
            }
            catch (Exception) {
                throw new RSBException("rsbSignScript", "Could not compute hash.");
            }
            return j;
        }
        
        public static string ReadFile(MelmeTro.RSBContext f, string j, bool w) {
            // true selects the default decoding (empty encoding name); false selects UTF-8.
            return ReadFile(f, j, (w ? "" : "utf-8"));
        }
        
        /// <summary>
        /// Reads the whole file through a FileServiceRouter bound to the context's session, or to
        /// no session when f is null, in 10 KB chunks, then decodes it with the named encoding or
        /// the default one when w is empty. An IOException becomes RSBException CDortaRo naming the
        /// file; errors while closing are ignored.
        /// </summary>
        public static string ReadFile(MelmeTro.RSBContext f, string j, string w) {
            ByteBuffer3 y = new ByteBuffer3();
            System.IO.Stream z = null;
            try {
                BusContext ab = null;
                if ((f != null)) {
                    // f must be an OperationContext when non-null, or this cast throws.
                    ab = ((BusContext)(((OperationContext)(f)).GetSession()));
                }
                FileServiceRouter ad = new FileServiceRouter(ab);
                z = ad.Open(j, "r", false);
                byte[] ae = new byte[10240];
                int af;
                while (((af = z.Read(ae, 0, 10 * 1024)) 
                            > 0)) {
                    y.AppendRange(ae, 0, af);
                }
            }
            catch (IOException aj) {
                {
                    throw new RSBException("CDortaRo", ("Could not read the file " 
                                    + (j + (". " + ArchiveException.k(aj)))));
                }
            }
            finally {
                try {
                    if ((z != null)) {
                        z.Close();
                    }
                }
                catch (Exception) {
                }
            }
            if (IsEmpty(w)) {
                return CertificateCodec.DecodeDefaultText(y.ToArray());
            }
            else {
                return CertificateCodec.DecodeWithNamedEncoding(y.ToArray(), w);
            }
        }
        
        public static string ReadFile(MelmeTro.RSBContext f, string j) {
            // Reads as UTF-8, since false maps to "utf-8" in the overload above.
            return ReadFile(f, j, false);
        }
        
        /// <summary>
        /// Hashes j + w with the algorithm from CertificateHelper.CreateMd5 and renders the digest
        /// through EncodeBytes, so equal path and suffix always give the same key.
        /// </summary>
        internal static string ComputeCacheKey(BusContext f, string j, string w) {
            string y = (j + w);
            HashAlgorithm ad = ((HashAlgorithm)(CertificateHelper.CreateMd5(800, 775)));
            byte[] ab = ad.ComputeHash(WildcardMatcher.GetEncoding(506, 378).GetBytes(y));
            return EncodeBytes(ab);
        }
        
        /// <summary>
        /// Appends the file's last-modified value to the path before hashing, so the key changes
        /// when the file changes. If the lookup throws, the key depends on the path alone.
        /// </summary>
        internal static string GetFileCacheKey(BusContext f, string j) {
            string w = "";
            RSBFileService y = ((RSBFileService)(f.CreateServiceByName("file.service")));
            try {
                w = (w + y.GetLastModified(j));
            }
            catch (Exception) {
            }
            string ab = ComputeCacheKey(f, j, w);
            return ab;
        }
        
        public static string ExtractKey(string f) {
            // Returns null when EmptyChecker.T rejects the input; otherwise the text from
            // LastProcessor.TransformText.
            if (EmptyChecker.T(f, 'ȡ', 617)) {
                return LastProcessor.TransformText(f, 537, 535);
            }
            else {
                return null;
            }
        }
        
        public static string MapPath(string f) {
            // With an active Session, the path is first mapped through Session.qV; it is always
            // normalized afterwards.
            object j = SessionHost.W();
            if (((j is Session) 
                        && f.StartsWith(""))) {
                f = ((Session)(j)).qV(f);
            }
            f = PathNormalizer.NormalizePath(f, 1001, 'ϴ');
            return f;
        }
        
        public static string NormalizePath(string f) {
            f = PathNormalizer.NormalizePath(f, 481, 'ǽ');
            return f;
        }
        
        /// <summary>
        /// Any parse failure yields 0, so "0" and an invalid string cannot be told apart by the
        /// result.
        /// </summary>
        internal static int ParseIntOrZero(string f) {
            int j = 0;
            try {
                j = PacketHandler.ParseInt(f, 895, 842);
            }
            catch (Exception) {
            }
            return j;
        }
        
        /// <summary>
        /// Replaces a trailing ".rsb" of the mapped path with the given extension, e.g. "a/b.rsb"
        /// and "xml" give "a/b.xml". Any other ending returns null; the test is case-sensitive.
        /// </summary>
        public static string ChangeScriptExtension(string f, string j) {
            string w = null;
            string y = MapPath(f);
            if (((y != null) 
                        && y.EndsWith(".rsb"))) {
                w = (ByteConverter.SubstringRange(y, 0, (y.Length - 4)) + ("." + j));
            }
            return w;
        }
        
        public static string TrimSuffix(string f) {
            f = LastProcessor.TransformText(f, 895, 880);
            return f;
        }
        
        /// <summary>
        /// Example: "a.rsb?x=1" gives "a.rsb"; a string without '?' is returned unchanged. f must
        /// not be null.
        /// </summary>
        public static string StripQuery(string f) {
            int j = f.IndexOf('?');
            if ((j != -1)) {
                f = ByteConverter.SubstringRange(f, 0, j);
            }
            return f;
        }
        
        /// <summary>
        /// Thin wrappers over CertificateCodec that pass fixed mode numbers through unchanged;
        /// EncodeText and EncodeBytes use mode 8, the rest use mode 1.
        /// </summary>
        internal static string EncodeText(string f) {
            return CertificateCodec.TransformTextComparable(8, f);
        }
        
        internal static string EncodeBytes(byte[] f) {
            return CertificateCodec.DecodeDefaultText(CertificateCodec.TransformBytesDefault(8, f));
        }
        
        internal static string EncodeValue(string f) {
            return CertificateCodec.TransformTextComparable(1, f);
        }
        
        internal static string DecodeValue(string f) {
            return CertificateCodec.EncodeFormatText(1, f);
        }
        
        public static string EncodeBytesToText(byte[] f) {
            return CertificateCodec.DecodeDefaultText(CertificateCodec.TransformBytesDefault(1, f));
        }
        
        public static byte[] TransformBytes(byte[] f) {
            return CertificateCodec.TransformBytes(1, f);
        }
        
        /// <summary>
        /// Lower-cases A..Z and keeps a..z and 0..9; any other char makes the whole result null.
        /// Example: "Ab1" gives "ab1", "a-b" gives null, "" gives "".
        /// </summary>
        public static string ToIdentifier(string f) {
            string j = null;
            if ((f == null)) {
                return null;
            }
            j = "";
            for (int w = 0; (w < f.Length); w++) {
                char y = f[w];
                if (((y >= 'A') 
                            && (y <= 'Z'))) {
                    j = (j + ((char)((y + 32))));
                }
                else if ((((y >= 'a') 
                            && (y <= 'z')) 
                            || ((y >= '0') 
                            && (y <= '9')))) {
                    j = (j + y);
                }
                else {
                    return null;
                }
            }
            return j;
        }
        
        /// <summary>
        /// Like ToIdentifier, but never fails: an invalid first char becomes 'a' and any later
        /// invalid char becomes '_'. Example: "_x-Y" gives "ax_y".
        /// </summary>
        public static string ToSafeIdentifier(string f) {
            string j = null;
            char w = '\0';
            if ((f == null)) {
                return null;
            }
            j = "";
            for (int y = 0; (y < f.Length); y++) {
                w = f[y];
                if (((w >= 'A') 
                            && (w <= 'Z'))) {
                    j = (j + ((char)((w + 32))));
                }
                else if ((((w >= 'a') 
                            && (w <= 'z')) 
                            || ((w >= '0') 
                            && (w <= '9')))) {
                    j = (j + w);
                }
                else if ((y == 0)) {
                    j = (j + 'a');
                }
                else {
                    j = (j + '_');
                }
            }
            return j;
        }
        
        /// <summary>
        /// True exactly when PacketHandler.ParseInt accepts the string without throwing.
        /// </summary>
        internal static bool IsInteger(string f) {
            bool j = false;
            try {
                PacketHandler.ParseInt(f, 501, 448);
                j = true;
            }
            catch (Exception) {
            }
            bool y = j;
            return y;
        }
        
        internal static bool HasValue(string f) {
            if (((f != null) 
                        && (f.Length > 0))) {
                return true;
            }
            else {
                return false;
            }
        }
        
        internal static StreamInfo ParseReference(string f) {
            return ParseReference(f, false);
        }
        
        internal static StreamInfo ParseReference(string f, bool j) {
            return ParseReferenceCore(f, j);
        }
        
        /// <summary>
        /// Parses a reference of the form [source:]tag[#index] into a StreamInfo, returning null on
        /// any malformed input. Letters are lowered unless j is true. A leading '@' marks a nested
        /// reference whose remainder is parsed again. Example "ns:Title#2": Source "ns", Tag
        /// "title", Name "2", Text "ns:title#2".
        /// </summary>
        internal static StreamInfo ParseReferenceCore(string f, bool j) {
            if (((f != null) 
                        && (f.Length > 0))) {
                // One shared buffer collects the current segment; y is its length and is reset to
                // 0 each time a ':' or '#' ends a segment.
                char[] w = new char[f.Length];
                int y = 0;
                StreamInfo z = new StreamInfo();
                int ab = StateStart;
                for (int ad = 0; (ad < f.Length); ad++) {
                    char ae = f[ad];
                    if ((((ae >= 'a') 
                                && (ae <= 'z')) 
                                || ((ae == '_') 
                                || ((ae == '-') 
                                || (ae == '@'))))) {
                        // '@' is special only at index 0. It is not copied, switches to
                        // StateReference and sets IsCompressed; elsewhere it is an ordinary name
                        // char.
                        if (((ad == 0) 
                                    && (ae == '@'))) {
                            ab = StateReference;
                            z.IsCompressed = true;
                        }
                        else if ((ab == StateIndex)) {
                            // Only digits may follow '#', so a letter, '_', '-' or '@' there
                            // rejects the whole input.
                            return null;
                        }
                        else {
                            w[y++] = ae;
                        }
                    }
                    else if (((ae >= 'A') 
                                && (ae <= 'Z'))) {
                        if ((ab == StateIndex)) {
                            return null;
                        }
                        else if ((ab != StateReference)) {
                            // Upper-case letters are lowered by +32 unless j asks to keep case;
                            // inside a reference they are always kept as written.
                            w[y++] = (j ? ae : ((char)((ae + 32))));
                        }
                        else {
                            w[y++] = ae;
                        }
                    }
                    else if (((ae >= '0') 
                                && (ae <= '9'))) {
                        w[y++] = ae;
                    }
                    else if ((ae == ':')) {
                        // A ':' is accepted only once, before any '#', or inside a reference; what
                        // was collected so far becomes Source (null when empty) and parsing moves
                        // to StateName.
                        if (((ab == StateStart) 
                                    || (ab == StateReference))) {
                            z.Source = (((y > 0) ? new string(w, 0, y) : null));
                            y = 0;
                            ab = StateName;
                        }
                        else {
                            return null;
                        }
                    }
                    else if ((ae == '#')) {
                        if ((ab == StateReference)) {
                            w[y++] = ae;
                        }
                        else if ((y == 0)) {
                            return null;
                        }
                        else if ((ab == StateIndex)) {
                            return null;
                        }
                        else if (z.IsClosed) {
                            return null;
                        }
                        else {
                            z.Tag = new string(w, 0, y);
                            z.IsReady = true;
                            y = 0;
                            ab = StateIndex;
                        }
                    }
                    else if ((ae == '*')) {
                        if ((ab == StateIndex)) {
                            return null;
                        }
                        else if ((ab == StateReference)) {
                            w[y++] = ae;
                        }
                        else {
                            // A '*' in a name marks the StreamInfo as closed, which later forbids
                            // an index.
                            z.IsClosed = true;
                            w[y++] = ae;
                        }
                    }
                    else if ((ab == StateReference)) {
                        w[y++] = ae;
                    }
                    else {
                        return null;
                    }
                }
                if ((y > 0)) {
                    if ((ab == StateReference)) {
                        // The text after '@' is parsed again with default settings, and its Tag is
                        // stored with '@' in front, e.g. "@abc" gives Tag "@abc".
                        StreamInfo cc = ParseReference(new string(w, 0, y));
                        if (cc == null) {
                            return null;
                        }
                        z.Tag = ("@" + cc.Tag);
                    }
                    else if ((ab == StateIndex)) {
                        z.Name = new string(w, 0, y);
                        try {
                            // The index must parse as a number other than zero; "#0" and
                            // non-numeric text both return null.
                            z.Position = PacketHandler.ParseInt(z.Name, 527, 570);
                            if ((z.Position == 0)) {
                                return null;
                            }
                        }
                        catch (Exception) {
                            return null;
                        }
                    }
                    else {
                        z.Tag = new string(w, 0, y);
                    }
                }
                // A result needs a Tag: input such as "ns:" alone gives null. Text is rebuilt from
                // the parsed parts, so it shows the lowered tag rather than the raw input.
                if ((z.Tag != null)) {
                    z.Text = ((z.Source == null) ? "" : (z.Source + ":"));
                    z.Text = (z.Text + z.Tag);
                    z.Text = (z.Text 
                                + ((z.Name == null) ? "" : ("#" + z.Name)));
                    return z;
                }
                else {
                    return null;
                }
            }
            else {
                return null;
            }
        }
        
        /// <summary>
        /// Lower-cases A..Z and allows digits and '_'; any other char throws rsb:name_check, as
        /// does a null or empty name. Example: "Order_ID" gives "order_id".
        /// </summary>
        internal static string ValidateItemName(string f) {
            System.Text.StringBuilder j = new System.Text.StringBuilder();
            if (((f == null) 
                        || (f.Length == 0))) {
                throw new RSBException("rsb:name_check", "The item name was null or empty.");
            }
            for (int w = 0; (w < f.Length); w++) {
                char y = f[w];
                if (((y >= 'A') 
                            && (y <= 'Z'))) {
                    j.Append(((char)((y + 32))));
                }
                else if ((((y >= 'a') 
                            && (y <= 'z')) 
                            || ((y >= '0') 
                            && (y <= '9')))) {
                    j.Append(y);
                }
                else if ((y == '_')) {
                    j.Append(y);
                }
                else {
                    throw new RSBException("rsb:name_check", ("The item name \'" 
                                    + (f + "\' is not a valid RSSBus item name.")));
                }
            }
            return j.ToString();
        }
        
        /// <summary>
        /// Keeps the names from EntryInfo(f).np() that match wildcard pattern j, in the order np()
        /// returns them; a null list gives an empty result.
        /// </summary>
        public static ObjectList FindMatches(string f, string j) {
            ObjectList w = new ObjectList();
            EntryInfo y = new EntryInfo(f);
            string[] z = y.np();
            if ((z != null)) {
                for (int ab = 0; (ab < z.Length); ab++) {
                    if (WildcardMatcher2.MatchCore(z[ab], j)) {
                        w.Add(z[ab]);
                    }
                }
            }
            return w;
        }
        
        /// <summary>
        /// Resolves a path: null or empty returns "". A leading '~' is mapped through the active
        /// Session, or without a Session is combined with the context's current PathStack entry.
        /// </summary>
        public static string ResolveFullPath(BusContext f, string j) {
            string w = j;
            if (((w == null) 
                        || (w.Length <= 0))) {
                return "";
            }
            if ((w[0] == '~')) {
                Session y = ((Session)(SessionHost.W()));
                if ((y != null)) {
                    w = y.qV(w);
                }
                else if ((f != null)) {
                    w = CombinePath(f, ((string)(f.PathStack.m())), w);
                }
            }
            else if (((f != null) 
                        && (!j.StartsWith("") 
                        && !j.StartsWith("fs://")))) {
                w = CombinePath(f, ((string)(f.PathStack.m())), w);
            }
            if ((!j.StartsWith("") 
                        && (!j.StartsWith("fs://") 
                        && !Path.IsPathRooted(w)))) {
                w = Path.GetFullPath(w);
            }
            return w;
        }
        
        /// <summary>
        /// Converts to forward slashes and removes the application root prefix (from the Session,
        /// or BufferSink.Z() without one) and one leading '/'. Example: root "C:/app" and
        /// "C:\app\x\a.rsb" give "x/a.rsb". The prefix test is case-sensitive.
        /// </summary>
        public static string ToRelativePath(string f) {
            Session j = ((Session)(SessionHost.W()));
            if (!IsEmpty(f)) {
                f = ToForwardSlashes(f);
                string w = "";
                if ((j != null)) {
                    w = j.qV("~");
                }
                else {
                    w = BufferSink.Z();
                }
                if (!IsEmpty(w)) {
                    w = ToForwardSlashes(w);
                    if (f.StartsWith(w)) {
                        f = ByteConverter.SubstringFrom(f, w.Length);
                    }
                    if (f.StartsWith("/")) {
                        f = ((f.Length > 1) ? ByteConverter.SubstringFrom(f, 1) : "");
                    }
                }
            }
            return f;
        }
        
        public static string CombinePath(string f, string j) {
            return CombinePath(null, f, j);
        }
        
        /// <summary>
        /// Joins w onto base j. A null w returns null and an empty w returns j. A leading '~' is
        /// mapped through the Session with any query kept aside and re-appended, or without a
        /// Session is joined to the context folder ("~" alone gives the folder). A rooted w, or an
        /// empty j, returns w unchanged.
        /// </summary>
        public static string CombinePath(BusContext f, string j, string w) {
            string y = w;
            if ((w != null)) {
                if ((y.Length == 0)) {
                    return j;
                }
                if (((y[0]) == '~')) {
                    object z = SessionHost.W();
                    if ((z is Session)) {
                        string ab = "";
                        int ad = -1;
                        if ((ad = y.IndexOf('?')) != -1) {
                            ab = ByteConverter.SubstringFrom(y, ad);
                            y = ByteConverter.SubstringRange(y, 0, ad);
                        }
                        y = ((Session)(z)).qV(y);
                        y = (y + ab);
                        return y;
                    }
                    else if ((f != null)) {
                        if ((w.Length <= 1)) {
                            return f.Options.Context;
                        }
                        // Every "~/" in w is removed, not just the leading one, before joining to
                        // the context folder.
                        return CombinePath(null, f.Options.Context, w.Replace("~/", ""));
                    }
                }
                if ((!Path.IsPathRooted(w) 
                            && !IsEmpty(j))) {
                    y = Path.Combine(j, w);
                }
            }
            return y;
        }
        
        public static string ToForwardSlashes(string f) {
            return f.Replace("\\", "/");
        }
        
        /// <summary>
        /// Returns the " xmlns:..." declarations for feed-key prefixes that table j does not yet
        /// hold, and records each new one in j, so repeated calls declare a prefix only once. Keys
        /// without a prefix ensure that an "x" namespace is declared.
        /// </summary>
        public static string BuildNamespaceDeclarations(FeedData f, ArgumentTable j, bool w) {
            string y = "";
            NamespaceDeclaration z = new NamespaceDeclaration();
            ArrayList ab = f.yF(null, false);
            for (int ad = 0; (ad < ab.Count); ad++) {
                string ae = ((string)(ab[ad]));
                int af = 0;
                if (((af = ae.IndexOf(':')) != -1)) {
                    string aj = ae.Substring(0, af);
                    // The "rss" prefix is never declared here; when w is true every other prefix
                    // gets the fixed data-services URI instead of the one the feed maps it to.
                    if (((aj.Equals("rss") == false) 
                                && (j.X(aj) == null))) {
                        string al = "http://schemas.microsoft.com/ado/2007/08/dataservices";
                        if ((w == false)) {
                            al = f.qF(aj);
                        }
                        if ((al != null)) {
                            z.GetDeclaration(aj, al);
                            j.p(aj, z.Declaration);
                            y = (y + (" " + z.Declaration));
                        }
                        else {
                            j.p(aj, ("xmlns:" 
                                            + (aj + "=\"http://www.vendor.example/ns?BeldeVio/v2/anonymous/\"")));
                            y = (y + (" xmlns:" 
                                        + (aj + "=\"http://www.vendor.example/ns?BeldeVio/v2/anonymous/\"")));
                        }
                    }
                }
                else {
                    if ((j.X("x") == null)) {
                        j.p("x", "xmlns:x=\"http://www.vendor.example/ns?BeldeVio/v2/anonymous/\"");
                        y = (y + " xmlns:x=\"http://www.vendor.example/ns?BeldeVio/v2/anonymous/\"");
                    }
                }
            }
            return y;
        }
        
        /// <summary>
        /// Splits f at any separator char (default space, comma and tab), trimming each piece and
        /// dropping empty pieces. Example: "a, b,,c" gives a, b, c. f must not be null.
        /// </summary>
        public static ObjectList SplitList(string f, string j) {
            if ((j == null)) {
                j = " ,\t";
            }
            ObjectList w = new ObjectList();
            string y = "";
            for (int z = 0; (z < f.Length); z++) {
                char ab = f[z];
                int ad = 0;
                for (ad = 0; (ad < j.Length); ad++) {
                    char ae = j[ad];
                    if ((ab == ae)) {
                        if (!y.Equals("")) {
                            w.Add(y.Trim());
                            y = "";
                        }
                        break;
                    }
                }
                // ad reaches j.Length only when the inner loop found no separator, so only then is
                // the char kept.
                if ((ad == j.Length)) {
                    y = (y + ab);
                }
            }
            if (!y.Equals("")) {
                w.Add(y.Trim());
            }
            return w;
        }
        
        /// <summary>
        /// Sets the Content-Type of the "" item from the endpoint name. Nothing happens when that
        /// item is missing, when Options.Version is set, or when the endpoint is not a string or
        /// not listed.
        /// </summary>
        internal static void SetContentType(BusContext f) {
            if ((f.FindItem("") != null)) {
                if ((f.Options.Version != null)) {
                    return;
                }
                string j = f.Options.Endpoint as string;
                if ((j != null)) {
                    if (j.Equals("rss")) {
                        f.FindItem("").yO("Content-Type", "application/xml");
                    }
                    else if ((j.Equals("json") 
                                || (j.Equals("odata_json") 
                                || (j.Equals("dsdefault_json") 
                                || j.Equals("odata_action_json")))))
                    {
                        f.FindItem("").yO("Content-Type", "application/json;charset=utf-8");
                    }
                    else if (j.Equals("jsonp"))
                    {
                        f.FindItem("").yO("Content-Type", "application/javascript");
                    }
                    else if ((j.Equals("atom") 
                                || (j.Equals("odata") 
                                || j.Equals("odata_action"))))
                    {
                        f.FindItem("").yO("Content-Type", "application/atom+xml");
                    }
                    else if ((j.Equals("html") 
                                || (j.Equals("phone") 
                                || j.Equals("phoneinfo")))) {
                        f.FindItem("").yO("Content-Type", "text/html");
                    }
                    else if (j.Equals("csv"))
                    {
                        f.FindItem("").yO("Content-Type", "application/vnd.ms-excel");
                    }
                    else if (j.Equals("tsv"))
                    {
                        f.FindItem("").yO("Content-Type", "text/tsv");
                    }
                    else if ((j.Equals("infoxml") 
                                || (j.Equals("dsmetadata") 
                                || j.Equals("dsdefault"))))
                    {
                        f.FindItem("").yO("Content-Type", "application/xml");
                    }
                    else if (j.Equals("iqy"))
                    {
                        f.FindItem("").yO("Content-Type", "application/force-download");
                    }
                    else if (j.Equals("wsdl"))
                    {
                        f.FindItem("").yO("Content-Type", "text/xml");
                    }
                    else if (j.Equals("soap"))
                    {
                        f.FindItem("").yO("Content-Type", "text/xml");
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds "name=value&amp;..." from every feed key and every value stored under it, so a
        /// key with two values appears twice. Names and values are encoded with EncodeComponent,
        /// and an empty encoded value is written as a single space.
        /// </summary>
        internal static string BuildAttributeQuery(FeedData f) {
            ArrayList j = f.yF("*", true);
            StringBuilder w = new StringBuilder();
            for (int y = 0; (y < j.Count); y++) {
                string z = ((string)(j[y]));
                if ((y != 0)) {
                    w.Append("&");
                }
                ArrayList y2 = f.yw(z, true);
                for (int ab = 0; (ab < y2.Count); ab++) {
                    if ((ab != 0)) {
                        w.Append("&");
                    }
                    w.Append(EncodeComponent(z));
                    string ad = EncodeComponent(((string)(y2[ab])));
                    if ((ad == "")) {
                        ad = " ";
                    }
                    if ((ad != "")) {
                        w.Append("=");
                        w.Append(ad);
                    }
                }
            }
            return w.ToString();
        }
        
        /// <summary>
        /// Null and empty input are returned unchanged; other text is decoded with mode 3.
        /// </summary>
        public static string DecodeComponent(string f) {
            string j;
            if (((f != null) 
                        && (f.Length > 0))) {
                j = CertificateCodec.DecodeFormatText(3, f);
            }
            else {
                j = f;
            }
            return j;
        }
        
        public static string EncodeComponent(string f) {
            string j;
            if (((f != null) 
                        && (f.Length > 0))) {
                j = CertificateCodec.TransformTextComparer(3, f);
            }
            else {
                j = f;
            }
            return j;
        }
        
        internal static string ToSafeFileName(string f) {
            char[] j = new char[] {
                    '"',
                    '/',
                    '*',
                    '<',
                    '>',
                    '?',
                    '\\',
                    '|'};
            int w = 0;
            if (((f == null) 
                        || f.Equals(""))) {
                return "";
            }
            if (((w = f.IndexOf("\\")) != -1)) {
                f = (ByteConverter.SubstringRange(f, 0, w) + ("." + ByteConverter.SubstringFrom(f, (w + 1))));
            }
            string y = "";
            for (int z = 0; (z < f.Length); z++) {
                int ab;
                for (ab = 0; (ab < j.Length); ab++) {
                    if ((f[z] == j[ab])) {
                        break;
                    }
                }
                // ab is below j.Length only when the inner loop found the char in the list.
                if ((ab != j.Length)) {
                    y = (y + "_");
                }
                else {
                    y = (y + f[z]);
                }
            }
            return y;
        }
        
        /// <summary>
        /// Compiles pattern f on every call and searches j for a match anywhere; an invalid pattern
        /// throws the ArgumentException that Regex raises.
        /// </summary>
        public static bool RegexMatches(string f, string j) {
            bool w = false;
            Regex y = new Regex(f);
            Match z = y.Match(j);
            if (z.Success) {
                w = true;
            }
            return w;
        }
        
        /// <summary>
        /// Appends one line to \debug.txt at the root of the current drive. Any error while writing
        /// or closing is ignored.
        /// </summary>
        public static void DebugWrite(string f) {
            if (!DebugEnabled) {
                return;
            }
            byte[] j = CertificateCodec.EncodeDefaultBytes((f + "\n"));
            StreamAdapter2 w = null;
            try {
                w = ((StreamAdapter2)((System.IO.Stream)(new System.IO.FileStream("\\debug.txt", System.IO.FileMode.Append, System.IO.FileAccess.Write))));
                w.WriteBytes(j, 0, j.Length);
            }
            catch (Exception) {
            }
            finally {
                if ((w != null)) {
                    try {
                        w.Close();
                    }
                    catch (Exception) {
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the text after the first ':', e.g. "d:Name" gives "Name"; text without ':' is
        /// returned unchanged.
        /// </summary>
        public static string StripPrefix(string f) {
            string j = f;
            int w = f.IndexOf(':');
            if ((w > -1)) {
                j = ByteConverter.SubstringFrom(f, (w + 1));
            }
            return j;
        }
        
        /// <summary>
        /// Reads "name(args)" argument text into j. Only the text between the first '(' and the
        /// last ')' is used; it must be non-empty, so "f()" returns false. Quotes are removed,
        /// whitespace outside quotes is dropped, and each "k=v" is stored with a lower-cased key; a
        /// value without '=' is stored under "_defaultVALUE".
        /// </summary>
        public static bool ParseArguments(string f, FeedData j) {
            bool w = false;
            if ((f == null)) {
                return false;
            }
            int y = f.IndexOf('(');
            int z = f.LastIndexOf(')');
            if (((y != -1) 
                        && ((z != -1) 
                        && (z > (y + 1))))) {
                w = true;
                f = ByteConverter.SubstringRange(f, (y + 1), z);
                StringBuilder list = new StringBuilder();
                bool inStr = false;
                char quote = '\'';
                // Example: "a = 1, 'x y'" becomes "a=1,x y", which yields a = "1" and
                // _defaultVALUE = "x y".
                for (int i = 0; (i < f.Length); i++) {
                    char ch = f[i];
                    if (inStr) {
                        if ((ch == quote)) {
                            inStr = false;
                        }
                        else {
                            list.Append(ch);
                        }
                    }
                    else if (((ch == '\'') 
                                || (ch == '"'))) {
                        quote = ch;
                        inStr = true;
                    }
                    else if (!((ch == ' ') 
                                || (ch == '\t'))) {
                        list.Append(ch);
                    }
                }
                string qp = list.ToString();
                string[] parameters = null;
                if ((qp.IndexOf(',') > -1)) {
                    parameters = LogSettings.wU(qp, true, ',');
                }
                else {
                    parameters = new string[] {
                            qp};
                }
                // Only the first '=' splits a parameter, so "k=a=b" stores "a=b".
                for (int i = 0; (i < parameters.Length); i++) {
                    int w2 = parameters[i].IndexOf('=');
                    if ((w2 != -1)) {
                        j.yV(parameters[i].Substring(0, w2).ToLower(), parameters[i].Substring((w2 + 1)));
                    }
                    else {
                        j.yV("_defaultVALUE", parameters[i]);
                    }
                }
            }
            return w;
        }
        
        /// <summary>
        /// Parses script file f and, when its root is an OperationInfo, writes its title,
        /// description, methods, properties, URLs, date and file name to j's outputs and pushes one
        /// item. Any exception, including a parse failure, is swallowed, so a bad script adds no
        /// item.
        /// </summary>
        public static void AddScriptInfo(string f, MelmeTro.RSBContext j, bool w) {
            string y = f;
            BusContext z = ((BusContext)(((OperationContext)(j)).GetSession()));
            bool phoneInfo = false;
            try {
                string ad = z.Options.Endpoint as string;
                if (!IsEmpty(ad)) {
                    phoneInfo = ad.Equals("phone");
                }
                if (!phoneInfo) {
                    // A phone endpoint or a mobile user agent makes the info links point at
                    // "phoneinfo" instead of "infoxml".
                    phoneInfo = IsMobileUserAgent(z.PopOutput().o("data:useragent"));
                }
            }
            catch (Exception) {
            }
            string ab = z.Options.Context;
            string aj = GetApplicationUrl();
            if (aj.EndsWith("/")) {
                aj = ByteConverter.SubstringRange(aj, 0, (aj.Length - 1));
            }
            try {
                EntryInfo af = new EntryInfo(y);
                ScriptXmlHandler an = new ScriptXmlHandler(y);
                an.ParseScriptFile();
                OperationInfo al = an.RootNode.v() as OperationInfo;
                if (al != null) {
                    string ba = null;
                    bool aw = false;
                    for (int be = 0; (be < al.Inputs.t()); be++) {
                        FilterOptions bc = ((FilterOptions)(al.Inputs.v(be)));
                        // An input whose separator ends in '*' or '#', or which is quoted, makes
                        // rss:link point to the info page instead of the script URL.
                        if ((bc.Separator.EndsWith("*") 
                                    || (bc.Separator.EndsWith("#") 
                                    || bc.Quoted)))
                        {
                            aw = true;
                            break;
                        }
                    }
                    if (!IsEmpty(al.Link)) {
                        ba = al.Url;
                    }
                    else {
                        // Without an explicit link, the URL is the application URL plus the script
                        // path after the context folder, with forward slashes; a path outside the
                        // context gives "".
                        int bg = y.ToLower().IndexOf(ab.ToLower());
                        if ((bg != -1)) {
                            ba = (aj + ("/" + ByteConverter.SubstringFrom(y, ab.Length).Replace('\\', '/')));
                        }
                        else {
                            ba = "";
                        }
                    }
                    j.SetOutput("title", al.Title);
                    j.SetOutput("rss:title", al.Title);
                    j.SetOutput("description", al.GetDescription());
                    j.SetOutput("methods", al.Methods);
                    j.SetOutput("properties", al.Properties);
                    if ((w == true)) {
                        j.SetOutput("infoxml", al.BuildInfoXml());
                    }
                    j.SetOutput("url", ba);
                    j.SetOutput("mdate", ("" + FormatTimestamp(af.k())));
                    j.SetOutput("infourl", ba + "?@" + (phoneInfo ? "phoneinfo" : "infoxml"));
                    j.SetOutput("filename", MapPath(y));
                    // Overwrites the rss:title set above, falling back to af.n() when the title is
                    // the empty string.
                    if ((al.Title != "")) {
                        j.SetOutput("rss:title", al.Title);
                    }
                    else {
                        j.SetOutput("rss:title", af.n());
                    }
                    if ((aw == true)) {
                        j.SetOutput("rss:link", ba + "?@" + (phoneInfo ? "phoneinfo" : "infoxml"));
                    }
                    else {
                        j.SetOutput("rss:link", ba);
                    }
                    j.PushItem();
                }
            }
            catch (Exception) {
            }
        }
        
        /// <summary>
        /// Parses a POST body into j as JSON when y is true, or as a feed otherwise; null or empty
        /// bodies are ignored. Parse errors are recorded on the session and processing continues.
        /// Keys whose prefix maps to a data-services namespace, or is "d" or "data", are moved to
        /// their unprefixed names, e.g. "d:Name" becomes "Name".
        /// </summary>
        public static void ParsePostData(BusContext f, FeedData j, string w, bool y) {
            if ((w != null) 
                        && !w.Equals("")) {
                try {
                    if (y) {
                        new FeedParser().ParseJsonItem(j, w, j.t());
                    }
                    else {
                        new FeedReader().ParseFeed(j, w);
                    }
                }
                catch (RSBException z) {
                    f.Session.p("InvalidPOSTData", z);
                }
                try {
                    ArrayList ab = j.a("*");
                    for (int ad = 0; (ad < ab.Count); ad++) {
                        string ae = ((string)(ab[ad]));
                        string af = ae;
                        string aj = "";
                        int al = ae.IndexOf(":");
                        if ((al > 0)) {
                            af = ByteConverter.SubstringFrom(ae, (al + 1));
                            aj = ByteConverter.SubstringRange(ae, 0, al);
                        }
                        string an = ((string)(j.qq().X(aj)));
                        if (((an != null) 
                                    && (an.Equals("http://schemas.microsoft.com/ado/2007/08/dataservices") 
                                    || an.Equals("http://docs.oasis-open.org/odata/ns/data")))
                                    || (aj.Equals("d") 
                                    || aj.Equals("data")))
                        {
                            ArrayList aw = j.yw(ae, false);
                            // The prefixed key is removed before its values are stored under the
                            // bare name.
                            j.qw(ae);
                            j.yV(af, ((ObjectList)(aw)));
                        }
                    }
                }
                catch (RSBException ba) {
                    f.Session.p("FailedToMapOdataProperties", ba);
                }
            }
        }
        
        public static bool Matches(string f, string j) {
            bool w = WildcardMatcher2.MatchCore(f, j);
            return w;
        }
        
        public static bool MatchesIgnoreCase(string f, string j) {
            // Both pattern and text are lower-cased first, so the match ignores case.
            bool w = WildcardMatcher2.MatchCore(f.ToLower(), j.ToLower());
            return w;
        }
        
        public static bool IsEnabled() {
            bool f = false;
            bool j = f;
            return j;
        }
        
        /// <summary>
        /// Throws when any of the fixed inputs below, or any input named in j, is a non-empty
        /// string; other values are ignored.
        /// </summary>
        public static void CheckUnsupportedInputs(MelmeTro.RSBContext f, string[] j) {
            string[] w = new string[] {
                    "cachefile",
                    "proxy_server",
                    "proxy_user",
                    "proxy_password",
                    "proxy_port"};
            for (int y = 0; (y < w.Length); y++) {
                object z = f.GetInput(w[y]);
                if (((z is string) 
                            && !((string)(z)).Equals(""))) {
                    throw new RSBException("", (w[y] + " doesn\'t support in GAE platform."));
                }
            }
            if ((j != null)) {
                for (int y = 0; (y < j.Length); y++) {
                    object z = f.GetInput(j[y]);
                    if (((z is string) 
                                && !((string)(z)).Equals(""))) {
                        throw new RSBException("", (j[y] + " doesn\'t support in GAE platform."));
                    }
                }
            }
        }
        
        /// <summary>
        /// Matches the whole user agent against the browser pattern, then only its first six chars
        /// against the vendor pattern, and only for agents longer than six chars. Matching is
        /// case-sensitive. Example: "nokia6300/2.0" is cut to "nokia6", which matches the vendor
        /// pattern.
        /// </summary>
        public static bool IsMobileUserAgent(string f) {
            if (IsEmpty(f)) {
                return false;
            }
            if ((mobileBrowserRegex == null)) {
                mobileBrowserRegex = new Regex(MobileBrowserPattern, (RegexOptions.Multiline | RegexOptions.Compiled));
            }
            if (mobileBrowserRegex.IsMatch(f)) {
                return true;
            }
            if ((f.Length > 6)) {
                if ((mobileVendorRegex == null)) {
                    mobileVendorRegex = new Regex(MobileVendorPattern, (RegexOptions.Multiline | RegexOptions.Compiled));
                }
                f = f.Substring(0, 6);
                if (mobileVendorRegex.IsMatch(f)) {
                    return true;
                }
            }
            return false;
        }
        
        public static string GetNamespace(object f) {
            return f.GetType().Namespace;
        }
        
        public static ListCursor GetCursor(ArgumentTable f) {
            return (f.i() as ListCursor);
        }
        
        public static System.Data.Common.DbConnection GetAppDbConnection() {
            if (connectionFailed) {
                return null;
            }
            // Only an RSBException sets the latch. GetConnection wraps every failure in one, so
            // any failed attempt disables later calls.
            try {
                return GetConnection(AppDbName);
            }
            catch (RSBException) {
                connectionFailed = true;
                throw;
            }
        }
        
        /// <summary>
        /// Builds an unopened connection for the named connection string. Returns null when the
        /// entry is missing, has no provider name, or the provider has no factory; any exception is
        /// rethrown as RSBException DatabaseConnection.
        /// </summary>
        public static System.Data.Common.DbConnection GetConnection(string f) {
            try {
                var obj = System.Configuration.ConfigurationManager.ConnectionStrings[f];
                if (obj == null)
                {
                    return null;
                }
                var value = obj.ProviderName;
                if (((value == null) 
                            || ((value as System.String) == "")))
                {
                    return null;
                }
                var factory = DbProviderFactories.GetFactory(value);
                if (factory == null)
                {
                    return null;
                }
                System.Data.IDbConnection connection = factory.CreateConnection();
                connection.ConnectionString = obj.ConnectionString;
                return connection as System.Data.Common.DbConnection;
            }
            catch (Exception z) {
                throw new RSBException("DatabaseConnection", ArchiveException.k(z));
            }
        }
        
        /// <summary>
        /// Returns the "script" column of the first APP_SCRIPTS row with the given name, or null
        /// when there is none. Name is passed as parameter p1. A missing connection throws
        /// databaseconn, other errors are wrapped, and the connection is closed in every case.
        /// </summary>
        public static string LoadScriptFromDb(string f) {
            DbConnection j = GetAppDbConnection();
            if ((j == null)) {
                throw new RSBException("databaseconn", "Unable to load the specified driver.");
            }
            try {
                j.Open();
                DbCommand w = j.CreateCommand();
                DbParameter y = w.CreateParameter();
                y.ParameterName = "p1";
                y.Value = f;
                w.Parameters.Add(y);
                w.CommandText = "SELECT * FROM APP_SCRIPTS WHERE name=@p1";
                DbDataReader z = w.ExecuteReader();
                if ((z != null)) {
                    try {
                        if (z.Read()) {
                            return z["script"].ToString();
                        }
                    }
                    finally {
                        z.Close();
                    }
                }
                return null;
            }
            catch (Exception ab) {
                throw new RSBException("databaseconn", ArchiveException.k(ab));
            }
            finally {
                // An error while closing is also thrown, and it replaces a result that was already
                // being returned.
                try {
                    j.Close();
                }
                catch (Exception aj) {
                    {
                        throw new RSBException("databaseconn", ArchiveException.k(aj));
                    }
                }
            }
        }
        
        /// <summary>
        /// Checks and applies CORS for item j. y[0] receives the status to send (0, 403 or 405).
        /// Returns true only for OPTIONS requests, after switching the output to raw bytes;
        /// otherwise it returns false or throws.
        /// </summary>
        public static bool ApplyCors(RSBLanguageService f, RSBItem j, OperationContext w, int[] y) {
            y[0] = 0;
            if (!(LogSettings.qs(j.GetAttr("EnableCORS"), false))) {
                return false;
            }
            Channel z = ((Channel)(SessionHost.W().qD()));
            string ab = z.qe();
            string ad = z.Ty("Origin");
            string ae = j.GetAttr("CORSAllowOrigin");
            string af = j.GetAttr("CORSAllowMethods");
            bool aj = LogSettings.qs(j.GetAttr("CORSAllowAllDomains"), false);
            // The checks run only when the request has an Origin header. A configured allow-all
            // skips the origin test, but the method test always runs.
            if (!(LogSettings.EX(ad)))
            {
                // Check Origin
                if (!aj)
                {
                    if (LogSettings.EX(ae))
                    {
                        y[0] = 403;
                        throw new RSBException("CORS Error", "The Access-Control-Allow-Origin Is Empty");
                    }
                    // The origin passes when the allowed origin is "*" or equals the request
                    // origin ignoring case; any other value gives 403.
                    if (!(ae.Equals("*") 
                                || ByteConverter.EqualsIgnoreCase(ad, ae)))
                    {
                        y[0] = 403;
                        throw new RSBException("CORS Error", "403 Forbidden error.");
                    }
                }
                // Check Method.
                if (!(LogSettings.EX(af) 
                            || MelmeTro.BeldeVio.GetProfile.ContainsText(af, ab, 655, 730)))
                {
                    y[0] = 405;
                    throw new RSBException("CORS Error", "Method not allowed");
                }
            }
            bool al = LogSettings.qs(j.GetAttr("CORSAllowAllDomains"), false);
            string an = j.GetAttr("CORSAllowCredentials");
            // With allow-all, the request's own Origin is echoed back; otherwise the configured
            // allowed origin is sent.
            string aw = (al ? ad : j.GetAttr("CORSAllowOrigin"));
            RSBItem ba = f.GetItem("_context");
            RSBItem bc = f.GetItem("_httpheaders");
            if (!(LogSettings.EX(aw)))
            {
                bc.SetAttr("Access-Control-Allow-Origin", aw);
            }
            if (!(LogSettings.EX(j.GetAttr("CORSAllowMethods"))))
            {
                bc.SetAttr("Access-Control-Allow-Methods", j.GetAttr("CORSAllowMethods"));
            }
            if (!(LogSettings.EX(j.GetAttr("CORSAllowHeaders"))))
            {
                bc.SetAttr("Access-Control-Allow-Headers", j.GetAttr("CORSAllowHeaders"));
            }
            if (!(LogSettings.EX(j.GetAttr("CORSMaxAge"))))
            {
                // Vary: Origin is added only together with a max-age header.
                bc.SetAttr("Access-Control-Max-Age", j.GetAttr("CORSMaxAge"));
                bc.SetAttr("Vary", "Origin");
            }
            // The credentials header is sent only for GET requests, when CORSAllowCredentials is
            // "true" and LogSettings.EX holds for the Cookie header, the same test that flags an
            // empty allowed origin above.
            if ((LogSettings.qO(ab, "get") 
                        && (LogSettings.EX(z.Ty("Cookie")) 
                        && ByteConverter.EqualsIgnoreCase(an, "true"))))
            {
                bc.SetAttr("Access-Control-Allow-Credentials", "true");
            }
            if (LogSettings.qO(ab, "options"))
            {
                ba.SetAttr("settings:outputFormat", "raw_response_bytes");
                return true;
            }
            return false;
        }
    }
}
