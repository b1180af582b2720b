/*
 * Static helpers for the engine, covering name formatting, text escaping, query and path handling,
 * request dispatch and identifier parsing. A call URL enters CreateRequestHandler, which drops the
 * query, may redirect it to a built-in script, and then picks an OperationSpec by scheme or
 * extension. Relative paths in that flow go through ResolveRelativePath and CombinePath. Query
 * text moves into an AttributeItem through ParseQueryInto and back out through BuildQueryString.
 * Paths starting with '~' go through the object returned by AppInfo.fU when there is one, and
 * otherwise through the FeedContext. The shared static state is the integer State and Format codes
 * read by the parsers, plus two regexes that IsMobileAgent builds on first use.
 */
namespace FormulaEngine
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;

    internal sealed class RequestHelpers
    {
        /// <summary>
        /// Mode codes for the ParseIdentifierWithCase state machine. StateStart is the initial
        /// mode, StateName follows a ':', StateEnd follows a '#', and StateAt is entered by a
        /// leading '@'. The numbers only need to stay distinct from each other.
        /// </summary>
        internal static int StateEnd = 2;
        internal static int StateName = 1;
        internal static int StateAt = 3;
        internal static int StateStart = 0;
        /// <summary>
        /// Selector codes passed to FormatName. FormatName returns null for any other value.
        /// </summary>
        internal static int FormatOps = 0;
        internal static int FormatColon = 1;
        public static bool MobileFlag = false;

        /// <summary>
        /// Matched against a whole user agent string. RegexOptions.IgnoreCase is not set, so the
        /// listed tokens match only as written here, in lowercase.
        /// </summary>
        private static string mobileAgentPattern = ".*(android|avantgo|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od|ad)|iris|kindle|lge |maemo|midp|mmp|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\\/|plucker|pocket|psp|symbian|treo|up\\.(browser|link)|vodafone|wap|windows (ce|phone)|xda|xiino).*";
        /// <summary>
        /// Tested only against the first six characters of a user agent, so each alternative has to
        /// fit inside that span to ever match.
        /// </summary>
        private static string mobilePrefixPattern = "(htc|lg|mot|nokia|samsun|sonyer|zte).*";
        /// <summary>
        /// Both regexes stay null until IsMobileAgent first needs them, and are then kept for every
        /// later call.
        /// </summary>
        private static Regex mobileAgentRegex = null;
        private static Regex mobilePrefixRegex = null;

        /// <summary>
        /// True for null or "". Whitespace-only text counts as not empty. HasValue is the exact
        /// opposite.
        /// </summary>
        public static bool IsEmpty(string value)
        {
            return value == null || !(value.Length > 0);
        }

        public static string ToOpsName(string name)
        {
            return FormatName(name, FormatOps);
        }

        public static string ToColonName(string name)
        {
            return FormatName(name, FormatColon);
        }

        /// <summary>
        /// Splits a camel-case name at its first uppercase letter. It returns null for null, empty
        /// or dotted names, for names that start with an uppercase letter, and for names with no
        /// uppercase letter at all. Example: for "fooBar" the split is 3 and the head becomes
        /// "Foo". The Ops format joins "Foo", "Ops." and the tail from index 3. The Colon format
        /// lowercases both parts around a ':'.
        /// </summary>
        internal static string FormatName(string name, int format)
        {
            if (name == null || name.Length == 0)
            {
                return null;
            }

            int dot = name.LastIndexOf('.');
            char[] chars = name.ToCharArray();
            // Only names with no '.' whose first character is not an uppercase ASCII letter get
            // past this check.
            if (!(dot == -1 && (chars[0] < 'A' || chars[0] > 'Z')))
            {
                return null;
            }

            int split = -1;
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] >= 'A' && chars[i] <= 'Z')
                {
                    split = i;
                    break;
                }
            }

            // A split at 0 cannot happen after the check above. It is rejected anyway so that the
            // head is never empty.
            if (split == -1 || split == 0)
            {
                return null;
            }

            // Subtracting 32 turns an ASCII lowercase letter into its uppercase form. The first
            // character is not checked to be a letter, so a leading digit or '_' is shifted to
            // some other character.
            chars[0] = (char)(chars[0] - 32);
            if (format == FormatOps)
            {
                return new string(chars, 0, split) + "Ops." + TextHelper.Tail(name, split);
            }

            if (format == FormatColon)
            {
                return new string(chars, 0, split).ToLower() + ":" + TextHelper.Tail(name, split).ToLower();
            }

            return null;
        }

        /// <summary>
        /// Reverses the Ops naming. Example: "X.FooOps.Bar" has the owner part "FooOps", and the
        /// text before "Ops" is "Foo". That becomes "foo", which is joined to the last part to give
        /// "fooBar". For modes 2 to 4 the result is then cut after the formatter namespace literal,
        /// if it appears, and lowercased.
        /// </summary>
        public static string NormalizeFormatterName(string name, int mode)
        {
            string result = name;
            string[] parts = TextHelper.Split(name, ".");
            if (parts.Length > 1)
            {
                string owner = parts[parts.Length - 2];
                int opsIndex = owner.IndexOf("Ops");
                if (opsIndex != -1)
                {
                    char[] chars = owner.Substring(0, opsIndex).ToCharArray();
                    // Heads of length 0 or 1, or heads that do not start with an uppercase ASCII
                    // letter, leave the name unchanged. In that case result still holds the full
                    // dotted input.
                    if (!(chars.Length <= 1 || chars[0] < 'A' || chars[0] > 'Z'))
                    {
                        chars[0] = (char)(chars[0] + 32);
                        result = new string(chars) + parts[parts.Length - 1];
                    }
                }
            }

            // index is assigned inside the condition, so it holds the match position only when the
            // mode test has passed.
            int index = 0;
            if ((mode == 2 || mode == 3 || mode == 4) && (index = result.IndexOf("MelmeTro.Formatters.")) != -1)
            {
                result = TextHelper.Tail(result, index + "MelmeTro.Formatters.".Length).ToLower();
            }

            return result;
        }

        /// <summary>
        /// Uses the Author field as a running log. Each call appends a tab and then the text, so a
        /// null Author first becomes "" and the log always begins with a tab. A null text or a null
        /// item leaves everything unchanged.
        /// </summary>
        internal static void AppendTrace(string text, FeedItem item)
        {
            if (text != null && item != null)
            {
                if (item.Author == null)
                {
                    item.Author = "";
                }

                item.Author = item.Author + "\t" + text;
            }
        }

        /// <summary>
        /// Case-insensitive substring test against the log built by AppendTrace. It returns false
        /// when any input or the Author field is null.
        /// </summary>
        internal static bool ContainsText(string text, FeedItem item)
        {
            if (text == null || item == null || item.Author == null)
            {
                return false;
            }

            string author = item.Author.ToLower();
            return author.IndexOf(text.ToLower()) != -1;
        }

        /// <summary>
        /// Puts the escape character in front of every character found in chars, and in front of
        /// the escape character itself, so the result can be read back unambiguously. Example: with
        /// value "a,b\", chars {','} and escape '\', the result is "a\,b\\". Strings are joined one
        /// character at a time, so the cost grows with the square of the length.
        /// </summary>
        internal static string ReplaceCharsWith(string value, char[] chars, char escape)
        {
            string result = "";
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == escape)
                {
                    result += escape;
                }
                else
                {
                    for (int j = 0; j < chars.Length; j++)
                    {
                        if (c == chars[j])
                        {
                            result += escape;
                            break;
                        }
                    }
                }

                result += c;
            }

            return result;
        }

        /// <summary>
        /// Escapes text for XML content. Every non-ASCII character becomes a decimal character
        /// reference, except that a valid surrogate pair is copied through as two raw chars. Tab,
        /// newline and carriage return are kept as they are, and the five XML special characters
        /// become named entities. Null input returns null.
        /// </summary>
        internal static string EscapeXmlText(string text)
        {
            if (text == null)
            {
                return null;
            }

            TextBuilder builder = new TextBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c > 127)
                {
                    // The pair check needs a following character, so a char from 256 upward that
                    // sits last in the string, or a lone surrogate, falls through to a numeric
                    // reference. Chars from 128 to 255 always become references.
                    if (c >= 256 && i < text.Length - 1)
                    {
                        char next = text[i + 1];
                        if (char.IsSurrogatePair(c, next))
                        {
                            builder.Append(c).Append(next);
                            // Skips the low surrogate, which has already been appended.
                            i++;
                        }
                        else
                        {
                            builder.Append("&#" + (int)c + ";");
                        }
                    }
                    else
                    {
                        builder.Append("&#" + (int)c + ";");
                    }
                }
                else if (c < ' ' && (c == '\t' || c == '\n' || c == '\r'))
                {
                    builder.Append(c);
                }
                else
                {
                    switch (c)
                    {
                        case '<':
                            builder.Append("&lt;");
                            break;
                        case '>':
                            builder.Append("&gt;");
                            break;
                        case '\'':
                            builder.Append("&apos;");
                            break;
                        case '"':
                            builder.Append("&quot;");
                            break;
                        case '&':
                            builder.Append("&amp;");
                            break;
                        default:
                            builder.Append(c);
                            break;
                    }
                }
            }

            return builder.Text();
        }

        public static string ResolveName(string name)
        {
            return SystemScripts.GetScript(name);
        }

        /// <summary>
        /// Splits a call URL into its parts and stores each query pair on item. On return, parts[0]
        /// holds the URL with the query removed. parts[1] is set only when a '#' comes before the
        /// '?' and something lies between them, and in that case parts[0] holds the text before
        /// the '#'. A URL without '?' leaves parts[0] as the full URL.
        /// </summary>
        public static void ParseQueryInto(string url, AttributeItem item, string[] parts)
        {
            if (parts != null && parts.Length > 0)
            {
                parts[0] = url;
            }

            int query = url.IndexOf('?');
            int hash = url.IndexOf('#');
            // The fragment counts only when '#' comes before '?' with at least one character in
            // between. Example: "a#f?x=1" gives hash 1 and query 3, so the fragment is "f". When
            // there is no '?', query is -1 and this test always fails.
            if (hash != -1 && hash + 1 < query)
            {
                string fragment = TextHelper.Slice(url, hash + 1, query);
                if (parts != null && parts.Length > 1)
                {
                    parts[1] = fragment;
                }
            }
            else
            {
                // Resetting hash makes the slice below cut at '?' instead of '#' whenever no
                // usable fragment was found.
                hash = -1;
            }

            if (query == -1)
            {
                return;
            }

            if (parts != null && parts.Length > 0)
            {
                if (hash != -1 && parts.Length > 1)
                {
                    parts[0] = TextHelper.Slice(url, 0, hash);
                }
                else
                {
                    parts[0] = TextHelper.Slice(url, 0, query);
                }
            }

            // The split limit of 2 keeps later '=' characters inside the value. Example:
            // "?x=1&y=2=3&z" gives x="1", y="2=3" and z="", each after conversion. Pairs whose
            // converted key is empty, such as those from "&&", are skipped. Keys are stored with a
            // '#' suffix.
            string[] pairs = TextHelper.Tail(url, query + 1).Split('&');
            foreach (string pair in pairs)
            {
                string[] keyValue = pair.Split(new char[] { '=' }, 2);
                string key = TextConverter.EncodeString(3, keyValue[0]);
                string value = "";
                if (!key.Equals(""))
                {
                    if (keyValue.Length > 1)
                    {
                        value = TextConverter.EncodeUtf8String(3, keyValue[1]);
                    }

                    item.TrySetAttr(key + "#", value);
                }
            }
        }

        /// <summary>
        /// Local time with the UTC offset in the zzz form (+hh:mm), so two timestamps taken in
        /// different zones can still be compared.
        /// </summary>
        internal static string GetTimestamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        }

        /// <summary>
        /// Joins attributes as name=value with '&amp;' in sorted name order, so the output is the
        /// same whatever order the attributes were set in. Only the first value of each name is
        /// written. An item with no attributes yields "".
        /// </summary>
        internal static string BuildQueryString(AttributeItem item)
        {
            TextBuilder builder = new TextBuilder();
            ObjectList3 names = item.ListAttributeNames(null, false);
            names.Sort();
            for (int i = 0; i < names.CountItems(); i++)
            {
                string name = (string)names.GetObject(i);
                string value = item.FindFirstValue(name, false);
                if (i != 0)
                {
                    builder.Append('&');
                }

                builder.Append(TextConverter.DecodeString(3, name));
                builder.Append('=');
                builder.Append(TextConverter.DecodeString(3, value));
            }

            return builder.Text();
        }

        /// <summary>
        /// Dispatch without a FeedContext, so the option-driven branches in CreateRequestHandler
        /// are skipped.
        /// </summary>
        public static OperationSpec CreateHandler(string basePath, string url)
        {
            return CreateRequestHandler(null, basePath, url);
        }

        public static OperationSpec CreateDefaultHandler(FeedContext context, string url)
        {
            // A null context always gets the plain ResourceTemplate.
            if (context != null && context.GetOutputOptions().aku)
            {
                return new ResourceLoopTemplate(url);
            }

            return new ResourceTemplate(url);
        }

        /// <summary>
        /// Chooses a handler for a call URL. Routing works on a lowercased copy with the query
        /// removed, but the handlers receive the original-case url, or a path resolved from it.
        /// Null or empty URLs and http(s) URLs throw RSBException.
        /// </summary>
        public static OperationSpec CreateRequestHandler(FeedContext context, string basePath, string url)
        {
            OperationSpec handler = null;
            if (!(url != null && url.Length > 0))
            {
                throw new MelmeTro.RSBException("rsb:url_check", "The URL was null or empty.");
            }

            int query = url.IndexOf("?");
            int hash = url.IndexOf("#");
            // The cut falls at '#' only when it comes before '?'. With no '?' at all, end is -1
            // and a '#' fragment stays in lower. Example: "a.rsb#x" keeps "#x", so the extension
            // tests below do not match it.
            int end = hash != -1 && hash < query ? hash : query;
            string lower = url.ToLower();
            if (end != -1)
            {
                lower = TextHelper.Slice(lower, 0, end);
            }

            if (context != null && context.GetOutputOptions().akt)
            {
                bool found = false;
                if (context.GetOutputOptions().g != null && context.GetOutputOptions().g.Length > 0)
                {
                    string path = CombinePath(context.GetOutputOptions().g, lower);
                    FileEntry2 file = new FileEntry2(path);
                    if (file.ExistsOnDisk())
                    {
                        found = true;
                    }
                }

                if (!found && SystemScripts.GetScript(lower.ToUpper()) != null)
                {
                    url = "resource://" + url.ToUpper();
                    lower = url.ToLower();
                }
            }

            if (lower.StartsWith("http://") || lower.StartsWith("https://"))
            {
                throw new MelmeTro.RSBException("rsb:engine", "This version of the MelmeTro Engine does not support remote (http) calls.");
            }

            if (lower.StartsWith(FeedProvider.LocalCacheScheme))
            {
                handler = new SavedFeedSource(url);
            }
            else if (lower.StartsWith("file://"))
            {
                string path = ResolveRelativePath(context, basePath, TextHelper.Tail(lower, "file://".Length));
                handler = new FileFeedSource("file://" + path);
            }
            else if (lower.StartsWith("resource://"))
            {
                if (lower.EndsWith(".rsb") || lower.EndsWith(".rsd"))
                {
                    handler = CreateDefaultHandler(context, url);
                }
                else
                {
                    throw new MelmeTro.RSBException("rsb:call", "Only .rsb resources can be executed using a resource:// call.");
                }
            }
            else if (lower.EndsWith(".rsb") || lower.EndsWith(".rst") || lower.EndsWith(".rsd") || lower.EndsWith(".torratia"))
            {
                string path = ResolveRelativePath(context, basePath, url);
                handler = CreateDefaultHandler(context, path);
            }
            else
            {
                // Anything that is not a known scheme or script extension is handed to
                // OperationTag with the url unchanged.
                handler = new OperationTag(url);
            }

            return handler;
        }

        public static string GetDirectoryFullPath(string path)
        {
            string result = Path.GetDirectoryName(path);
            result = Path.GetFullPath(result);
            return result;
        }

        public static string GetServerBaseUrl()
        {
            string result = "";
            if (AppInfo.fU() != null)
            {
                try
                {
                    HttpRequestReader request = AppInfo.fU().M();
                    UriInfo uri = new UriInfo(request.k());
                    string port = uri.IsDefaultPort() ? "" : ":" + uri.GetPort();
                    result = uri.GetScheme() + "://" + uri.GetHost() + port + uri.GetAbsolutePath();
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Any exception from the file service turns into null, so callers cannot tell a failure
        /// apart from a null result.
        /// </summary>
        public static string TryLoadContent(string path)
        {
            IFileService service = new FileServiceRouter(null);
            try
            {
                return service.ResolvePath(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the whole file in 10240-byte chunks into memory and converts the bytes to a string
        /// with BytesToUtf8Range. A non-null context must be a ScriptContext, because the cast is
        /// not guarded. Only IOException is rewrapped, with the path in the message. The stream is
        /// closed in every case, and errors from Close are swallowed.
        /// </summary>
        public static string ReadFileText(MelmeTro.RSBContext context, string path)
        {
            string result = "";
            Stream stream = null;
            try
            {
                FeedContext feedContext = null;
                if (context != null)
                {
                    feedContext = ((ScriptContext)context).GetHost();
                }

                MelmeTro.RSBFileService service = new FileServiceRouter(feedContext);
                stream = service.Open(path, "r", false);
                byte[] buffer = new byte[10240];
                MemoryStream bytes = new MemoryStream();
                int read;
                while ((read = stream.Read(buffer, 0, 10240)) > 0)
                {
                    bytes.Write(buffer, 0, read);
                }

                result = TextConverter.BytesToUtf8Range(bytes.ToArray(), 0, (int)bytes.Length);
            }
            catch (IOException e)
            {
                throw new MelmeTro.RSBException("CDortaRo", "Could not read the file " + path + ". " + CodedException.GetExceptionMessage(e));
            }
            finally
            {
                try
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Returns only the file-name part. Paths starting with '~' are first passed through http.M
        /// when an HTTP context is present.
        /// </summary>
        public static string GetResolvedFileName(string path)
        {
            HttpContextInfo http = AppInfo.fU();
            if (http != null && path.StartsWith("~"))
            {
                path = http.M(path);
            }

            return Path.GetFileName(path);
        }

        public static string GetAbsolutePath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Returns 0 when the text is null, is not an integer, or overflows int, so a real "0"
        /// cannot be told apart from a failure.
        /// </summary>
        internal static int ParseIntOrZero(string value)
        {
            int result = 0;
            try
            {
                result = int.Parse(value);
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Example: "page.rsb" with extension "html" gives "page.html", because the last four
        /// characters are the ".rsb" that was checked for. Any other extension returns null.
        /// </summary>
        public static string ReplaceRsbExtension(string path, string extension)
        {
            string result = null;
            string fileName = GetResolvedFileName(path);
            if (fileName != null && fileName.EndsWith(".rsb"))
            {
                result = TextHelper.Slice(fileName, 0, fileName.Length - 4) + "." + extension;
            }

            return result;
        }

        /// <summary>
        /// Cuts at the first '?'. A '#' fragment that comes before it is kept.
        /// </summary>
        public static string StripQueryString(string url)
        {
            int index = url.IndexOf("?");
            if (index != -1)
            {
                url = TextHelper.Slice(url, 0, index);
            }

            return url;
        }

        internal static string EncodeValue(string value)
        {
            return TextConverter.DecodeString(8, value);
        }

        internal static string ExtractTail(string value)
        {
            return TextConverter.EncodeString(1, value);
        }

        /// <summary>
        /// Builds a lowercase ASCII key. Uppercase letters are shifted by 32, and lowercase letters
        /// and digits are kept. Any other character makes the whole result null. Example: "Ab9"
        /// gives "ab9" and "a-b" gives null. An empty input gives "".
        /// </summary>
        public static string ToSafeKey(string value)
        {
            if (value == null)
            {
                return null;
            }

            string result = "";
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c >= 'A' && c <= 'Z')
                {
                    result += (char)(c + 32);
                }
                else if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                {
                    result += c;
                }
                else
                {
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Uses int.Parse with the current culture, which accepts leading and trailing whitespace
        /// and a sign. Overflow and null both give false.
        /// </summary>
        internal static bool IsInteger(string value)
        {
            bool result = false;
            try
            {
                int.Parse(value);
                result = true;
            }
            catch (Exception)
            {
            }

            return result;
        }

        internal static bool HasValue(string value)
        {
            return !(value == null || value.Equals(""));
        }

        internal static FeedItemState ParseIdentifier(string text)
        {
            return ParseIdentifierWithCase(text, false);
        }

        /// <summary>
        /// Parses identifiers of the form [author:]name[#index] into a FeedItemState. Example:
        /// "ns:Item#2" gives Author "ns", Content "item" (lowercased because keepCase is false),
        /// Title "2", Index 2 and Link "ns:item#2". A leading '@' switches to a raw mode that takes
        /// any character. Any malformed input returns null rather than throwing.
        /// </summary>
        internal static FeedItemState ParseIdentifierWithCase(string text, bool keepCase)
        {
            TextBuilder buffer = new TextBuilder(32);
            FeedItemState state = new FeedItemState();
            int mode = StateStart;
            if (text == null || text.Equals(""))
            {
                return null;
            }

            // In StateEnd, only digits are accepted. Letters, '*', '#', ':' and other characters
            // all return null, so the text after '#' is numeric.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if ((c >= 'a' && c <= 'z') || c == '_' || c == '-' || c == '@')
                {
                    // Only an '@' at position 0 starts raw mode. An '@' later in the text is
                    // treated like a name character.
                    if (i == 0 && c == '@')
                    {
                        mode = StateAt;
                        state.IsComplete = true;
                    }
                    else
                    {
                        if (mode == StateEnd)
                        {
                            return null;
                        }

                        buffer.Append(c);
                    }
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    if (mode == StateEnd)
                    {
                        return null;
                    }

                    if (mode != StateAt)
                    {
                        buffer.Append(keepCase ? c : (char)(c + 32));
                    }
                    else
                    {
                        buffer.Append(c);
                    }
                }
                else if (c >= '0' && c <= '9')
                {
                    buffer.Append(c);
                }
                else if (c == ':')
                {
                    // Only one ':' is allowed, and it must come before any '#'. Example: "a:b:c"
                    // fails on the second colon because the mode is already StateName.
                    if (mode == StateStart || mode == StateAt)
                    {
                        state.Author = buffer.GetLength() > 0 ? buffer.Text() : null;
                        buffer.Truncate(0);
                        mode = StateName;
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (c == '#')
                {
                    if (mode == StateAt)
                    {
                        buffer.Append(c);
                    }
                    else
                    {
                        // A '#' needs a name in front of it, and it is refused once a '*' has set
                        // IsClosed, so a wildcard name cannot carry an index.
                        if (buffer.GetLength() == 0)
                        {
                            return null;
                        }

                        if (mode == StateEnd)
                        {
                            return null;
                        }

                        if (state.IsClosed)
                        {
                            return null;
                        }

                        state.Content = buffer.Text();
                        state.IsDirty = true;
                        buffer = new TextBuilder();
                        mode = StateEnd;
                    }
                }
                else if (c == '*')
                {
                    if (mode == StateEnd)
                    {
                        return null;
                    }

                    if (mode == StateAt)
                    {
                        buffer.Append(c);
                    }
                    else
                    {
                        state.IsClosed = true;
                        buffer.Append(c);
                    }
                }
                else
                {
                    if (mode == StateAt)
                    {
                        buffer.Append(c);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            // A trailing buffer is read according to the final mode. In raw mode it is parsed
            // again without the '@'. Example: "@Foo" parses "Foo" to "foo" and stores "@foo". In
            // StateEnd the buffer must be a non-zero int, so "x#0" and indexes that overflow int
            // return null.
            if (buffer.GetLength() > 0)
            {
                if (mode == StateAt)
                {
                    FeedItemState inner = ParseIdentifier(buffer.Text());
                    if (inner == null)
                    {
                        return null;
                    }

                    state.Content = "@" + inner.Content;
                }
                else if (mode == StateEnd)
                {
                    state.Title = buffer.Text();
                    try
                    {
                        state.Index = int.Parse(state.Title);
                        if (state.Index == 0)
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
                    state.Content = buffer.Text();
                }
            }

            // An author with no name, such as "ns:", leaves Content null and is rejected here.
            if (state.Content == null)
            {
                return null;
            }

            // Link is rebuilt from the parts, so it shows the lowercased name. It does not
            // reproduce the raw input text.
            state.Link = state.Author == null ? "" : state.Author + ":";
            state.Link += state.Content;
            state.Link += state.Title == null ? "" : "#" + state.Title;
            return state;
        }

        /// <summary>
        /// Lowercases ASCII letters and keeps digits and '_'. Any other character, and null or
        /// empty input, throws RSBException naming the item. Example: "My_Item2" gives "my_item2".
        /// </summary>
        internal static string NormalizeItemName(string name)
        {
            TextBuilder builder = new TextBuilder();
            if (!(name != null && !name.Equals("")))
            {
                throw new MelmeTro.RSBException("rsb:name_check", "The item name was null or empty.");
            }

            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c >= 'A' && c <= 'Z')
                {
                    builder.Append((char)(c + 32));
                }
                else if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                {
                    builder.Append(c);
                }
                else if (c == '_')
                {
                    builder.Append(c);
                }
                else
                {
                    throw new MelmeTro.RSBException("rsb:name_check", "The item name '" + name + "' is not a valid MelmeTro item name.");
                }
            }

            return builder.Text();
        }

        /// <summary>
        /// Keeps only the entry names for which WildcardMatcher2.IsMatch is true. A directory that
        /// yields no name list gives an empty list.
        /// </summary>
        public static ObjectList3 FilterKeysNotMatching(string directory, string pattern)
        {
            ObjectList3 result = new ObjectList3();
            FileEntry2 entry = new FileEntry2(directory);
            string[] names = entry.ListEntryNames();
            if (names != null)
            {
                foreach (string name in names)
                {
                    if (WildcardMatcher2.IsMatch(name, pattern))
                    {
                        result.Add(name);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns "" for null or empty input. When there is no HTTP context, '~' paths and other
        /// non-http paths with a context are resolved against the value returned by
        /// context.rootStack.Mz(). A result that is still relative and not an http(s) URL is made
        /// absolute against the process working directory by Path.GetFullPath.
        /// </summary>
        public static string ResolvePath(FeedContext context, string path)
        {
            string result = path;
            if (!(result != null && result.Length > 0))
            {
                return "";
            }

            if (result[0] == '~')
            {
                HttpContextInfo http = AppInfo.fU();
                if (http != null)
                {
                    result = http.M(result);
                }
                else if (context != null)
                {
                    result = ResolveRelativePath(context, (string)context.rootStack.Mz(), result);
                }
            }
            else if (!(context == null || path.StartsWith("http://") || path.StartsWith("https://")))
            {
                result = ResolveRelativePath(context, (string)context.rootStack.Mz(), result);
            }

            if (!(path.StartsWith("http://") || path.StartsWith("https://") || Path.IsPathRooted(result)))
            {
                result = Path.GetFullPath(result);
            }

            return result;
        }

        /// <summary>
        /// Removes the first occurrence of the application path from path. An empty path gives "".
        /// An empty application path returns path unchanged. When the application path does not
        /// occur in path, result stays "".
        /// </summary>
        public static string RemoveAppPath(string path)
        {
            string result = "";
            HttpContextInfo http = AppInfo.fU();
            if (path.Length <= 0)
            {
                return result;
            }

            string appPath;
            if (http != null)
            {
                appPath = http.M("~");
            }
            else
            {
                appPath = SolviTiaion.GetVersion();
            }

            if (appPath.Length <= 0)
            {
                return path;
            }

            int index = path.IndexOf(appPath);
            if (index != -1)
            {
                result = TextHelper.Slice(path, 0, index) + TextHelper.Tail(path, index + appPath.Length);
            }

            return result;
        }

        public static string CombinePath(string basePath, string path)
        {
            return ResolveRelativePath(null, basePath, path);
        }

        /// <summary>
        /// A '~' path with an HTTP context is passed through http.M with the query split off and
        /// added back afterwards, so the mapping never sees the query. Without an HTTP context, but
        /// with a context, "~/" is removed and the rest is resolved against
        /// context.OutputOptions.B. Otherwise a relative path is combined with a non-empty
        /// basePath. Null path returns null.
        /// </summary>
        public static string ResolveRelativePath(FeedContext context, string basePath, string path)
        {
            if (path == null)
            {
                return null;
            }

            string result = path;
            if (result.Length > 0 && result[0] == '~')
            {
                HttpContextInfo http = AppInfo.fU();
                if (http != null)
                {
                    string query = "";
                    int index = result.IndexOf("?");
                    if (index != -1)
                    {
                        query = TextHelper.Tail(result, index);
                        result = TextHelper.Slice(result, 0, index);
                    }

                    result = http.M(result);
                    result += query;
                    return result;
                }

                // The recursion passes a null context and a path that no longer starts with "~/",
                // so it cannot come back to this branch. A bare "~" does not enter it because of
                // the length check.
                if (context != null && path.Length > 1)
                {
                    return ResolveRelativePath(null, context.OutputOptions.B, path.Replace("~/", ""));
                }
            }

            // A rooted path, or an empty base, returns path unchanged.
            if (!(Path.IsPathRooted(path) || IsEmpty(basePath)))
            {
                result = Path.Combine(basePath, path);
            }

            return result;
        }

        public static string ToForwardSlashes(string path)
        {
            return path.Replace("\\", "/");
        }

        /// <summary>
        /// Builds the xmlns attributes for the prefixes used in attribute names, and records each
        /// one in declared so that later calls do not repeat it. The "rss" prefix is never
        /// declared. A prefix with no known URI is bound to FeedProvider.AnonymousNamespace. The
        /// first unprefixed name adds FeedWriter.XmlnsX once, under the key "x". The returned
        /// string starts each declaration with a space.
        /// </summary>
        public static string AddNamespaceDeclarations(AttributeItem item, ObjectTable declared, bool useDataServices)
        {
            string result = "";
            NamespaceDeclaration declaration = new NamespaceDeclaration();
            ObjectList3 names = item.ListAttributeNames(null, false);
            for (int i = 0; i < names.CountItems(); i++)
            {
                string name = (string)names.GetObject(i);
                int colon = name.IndexOf(":");
                if (colon != -1)
                {
                    string prefix = TextHelper.Slice(name, 0, colon);
                    if (!(prefix.Equals("rss") || declared.Lookup(prefix) != null))
                    {
                        string uri;
                        // With useDataServices set, every new prefix is bound to the data services
                        // namespace, whatever URI the item has for it.
                        if (useDataServices)
                        {
                            uri = ODataWriterBase.DataServicesNamespace;
                        }
                        else
                        {
                            uri = item.GetNamespaceUri(prefix);
                        }

                        if (uri != null)
                        {
                            declaration.Declare(prefix, uri);
                            declared.Exchange(prefix, declaration.Declaration);
                            result = result + " " + declaration.Declaration;
                        }
                        else
                        {
                            declared.Exchange(prefix, "xmlns:" + prefix + "=\"" + FeedProvider.AnonymousNamespace + "\"");
                            result = result + " xmlns:" + prefix + "=\"" + FeedProvider.AnonymousNamespace + "\"";
                        }
                    }
                }
                else if (declared.Lookup("x") == null)
                {
                    declared.Exchange("x", FeedWriter.XmlnsX);
                    result = result + " " + FeedWriter.XmlnsX;
                }
            }

            return result;
        }

        /// <summary>
        /// Splits on any separator character, which defaults to space, comma and tab, and trims
        /// each piece. Runs of separators give no empty entries. Example: "a, b,,c" gives
        /// ["a","b","c"]. Whitespace that is not a separator stays inside a piece, and a piece made
        /// only of it is added as "" after trimming.
        /// </summary>
        public static ObjectList3 SplitTrimmed(string text, string separators)
        {
            if (separators == null)
            {
                separators = " ,\t";
            }

            ObjectList3 result = new ObjectList3();
            string current = "";
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int j;
                for (j = 0; j < separators.Length; j++)
                {
                    if (c == separators[j])
                    {
                        if (!current.Equals(""))
                        {
                            result.Add(current.Trim());
                            current = "";
                        }

                        break;
                    }
                }

                // j reaches separators.Length only when the inner loop found no match, so only
                // non-separator characters are collected.
                if (j == separators.Length)
                {
                    current += c;
                }
            }

            if (!current.Equals(""))
            {
                result.Add(current.Trim());
            }

            return result;
        }

        /// <summary>
        /// Sets Content-Type from the output format name. It does nothing when the context has no
        /// HTTP headers item, when OutputOptions.e is set, or when the format is null. An unknown
        /// format leaves the header as it was.
        /// </summary>
        internal static void SetContentType(FeedContext context)
        {
            if (context.GetItem(HttpHeadersItem.HttpHeadersLabel) == null)
            {
                return;
            }

            if (context.OutputOptions.e != null)
            {
                return;
            }

            string format = context.OutputOptions.f;
            if (format == null)
            {
                return;
            }

            if (format.Equals("rss"))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", RssFormatter.ContentType);
            }
            else if (format.Equals("json") || format.Equals(ConfigKeys.OdataJson) || format.Equals(ConfigKeys.DsDefaultJson))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", JsonWriter.JsonContentType);
            }
            else if (format.Equals("jsonp"))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", JsonTableWriter.JavaScriptContentType);
            }
            else if (format.Equals("atom") || format.Equals(ConfigKeys.Odata))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", AtomFeedWriter.AtomContentType);
            }
            else if (format.Equals("html") || format.Equals(ConfigKeys.Phone) || format.Equals(ConfigKeys.PhoneInfo))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", HtmlResponseWriter.ContentType);
            }
            else if (format.Equals("csv"))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", CsvResponseWriter.ContentType);
            }
            else if (format.Equals("tsv"))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", CsvResponseWriter.AlternateContentType);
            }
            else if (format.Equals("infoxml") || format.Equals(ConfigKeys.DsMetadata) || format.Equals(ConfigKeys.DsDefault))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", "application/xml");
            }
            else if (format.Equals("iqy"))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", "application/force-download");
            }
            else if (format.Equals("wsdl"))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", "text/xml");
            }
            else if (format.Equals("soap"))
            {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", "text/xml");
            }
        }

        /// <summary>
        /// Null and "" are returned unchanged. Anything else goes to TextConverter.EncodeUtf8String
        /// with mode 3, the same call ParseQueryInto uses for values.
        /// </summary>
        public static string DecodeComponent(string value)
        {
            if (!(value != null && value.Length > 0))
            {
                return value;
            }

            return TextConverter.EncodeUtf8String(3, value);
        }

        /// <summary>
        /// Null and "" are returned unchanged. Anything else goes to TextConverter.DecodeUtf8String
        /// with mode 3.
        /// </summary>
        public static string EncodeComponent(string value)
        {
            if (!(value != null && value.Length > 0))
            {
                return value;
            }

            return TextConverter.DecodeUtf8String(3, value);
        }

        /// <summary>
        /// Cuts at the first ':'. Example: "ns:a:b" gives "a:b".
        /// </summary>
        public static string StripPrefix(string name)
        {
            string result = name;
            int colon = name.IndexOf(":");
            if (colon > -1)
            {
                result = TextHelper.Tail(name, colon + 1);
            }

            return result;
        }

        /// <summary>
        /// Reads the arguments between the last '(' and the last ')', which need at least one
        /// character between them. Example: "f(a='1',b=2)" gives "a=1,b=2" once the quotes are
        /// removed, and sets a="1" and b="2". Pieces are not trimmed, so "a=1, b=2" stores the key
        /// " b". Pieces without '=' go to "_defaultVALUE". It returns true whenever the brackets
        /// were found.
        /// </summary>
        public static bool ParseCallArguments(string call, AttributeItem item)
        {
            bool found = false;
            if (call == null)
            {
                return false;
            }

            int open = call.LastIndexOf("(");
            int close = call.LastIndexOf(")");
            if (!(open == -1 || close == -1 || !(close > open + 1)))
            {
                found = true;
                string arguments = TextHelper.Slice(call, open + 1, close);
                // All single quotes are removed, not just the outer pair. Commas inside quotes
                // still split values.
                if (arguments.IndexOf('\'') != -1)
                {
                    string[] pieces = arguments.Split('\'');
                    arguments = "";
                    foreach (string piece in pieces)
                    {
                        arguments += piece;
                    }
                }

                string[] values;
                if (arguments.IndexOf(',') > -1)
                {
                    values = arguments.Split(',');
                }
                else
                {
                    values = new string[] { arguments };
                }

                foreach (string value in values)
                {
                    int equals = value.IndexOf("=");
                    if (equals != -1)
                    {
                        item.ReplaceAttr(value.Substring(0, equals), value.Substring(equals + 1));
                    }
                    else
                    {
                        item.ReplaceAttr("_defaultVALUE", value);
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Parses the posted data into item as JSON or XML. Then, for a prefix bound to
        /// ODataWriterBase.DataServicesNamespace, each attribute named prefix:local is moved to
        /// local with its values, so callers can read plain property names. A parse failure is
        /// passed to context.CacheManager.MV and the mapping step still runs. Empty data skips both
        /// steps.
        /// </summary>
        public static void ApplyODataMapping(FeedContext context, AttributeItem item, string data, bool isJson)
        {
            if (data == null || data.Equals(""))
            {
                return;
            }

            try
            {
                if (isJson)
                {
                    new JsonFeedParser().Parse(item, data);
                }
                else
                {
                    new FeedParser().ParseItem(item, data);
                }
            }
            catch (MelmeTro.RSBException e)
            {
                context.CacheManager.MV("InvalidPOSTData", e);
            }

            try
            {
                ArrayListCursor cursor = item.GetNamespaceMap().KeyList();
                while (cursor.IsAtEnd())
                {
                    string prefix = (string)cursor.NextItem();
                    string uri = item.GetNamespaceUri(prefix);
                    if (uri.Equals(ODataWriterBase.DataServicesNamespace))
                    {
                        ObjectList3 names = item.SelectValues("*");
                        for (int i = 0; i < names.CountItems(); i++)
                        {
                            string name = (string)names.GetObject(i);
                            if (name.StartsWith(prefix + ":"))
                            {
                                // The values are read before ClearAttr, so they survive the move
                                // to the local name.
                                ObjectList3 values = item.FindValues(name, false);
                                string localName = TextHelper.Tail(name, prefix.Length + 1);
                                item.ClearAttr(name);
                                item.ReplaceAttrValues(localName, values);
                            }
                        }
                    }
                }
            }
            catch (MelmeTro.RSBException e)
            {
                context.CacheManager.MV("FailedToMapOdataProperties", e);
            }
        }

        /// <summary>
        /// Lowercases both sides and then does a wildcard match, so pattern wildcards still apply.
        /// It is not a plain equality test. Null arguments throw.
        /// </summary>
        public static bool EqualsIgnoreCase(string value, string pattern)
        {
            return WildcardMatcher2.IsMatch(value.ToLower(), pattern.ToLower());
        }

        public static bool GetDefaultFlag()
        {
            return false;
        }

        /// <summary>
        /// Returns true when the user agent contains one of the tokens in mobileAgentPattern.
        /// Otherwise, for agents longer than six characters, it tests the first six characters
        /// against the prefix pattern. Example: an agent of exactly six characters skips the prefix
        /// test. Empty or null agents return false.
        /// </summary>
        public static bool IsMobileAgent(string userAgent)
        {
            if (IsEmpty(userAgent))
            {
                return false;
            }

            if (mobileAgentRegex == null)
            {
                mobileAgentRegex = new Regex(mobileAgentPattern, RegexOptions.Multiline | RegexOptions.Compiled);
            }

            if (mobileAgentRegex.IsMatch(userAgent))
            {
                return true;
            }

            if (userAgent.Length > 6)
            {
                if (mobilePrefixRegex == null)
                {
                    mobilePrefixRegex = new Regex(mobilePrefixPattern, RegexOptions.Multiline | RegexOptions.Compiled);
                }

                // Only the first six characters are passed on, so a prefix token found later in
                // the agent does not count.
                userAgent = TextHelper.Slice(userAgent, 0, 6);
                if (mobilePrefixRegex.IsMatch(userAgent))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
