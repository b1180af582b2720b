using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace EltaFen
{
    /// <summary>
    /// Holds one CryptoAPI provider context and at most one key handle, and frees both together.
    /// </summary>
    internal sealed class CryptKeyContainer
    {
        internal const uint FlagOne = 1u;
        internal const uint FlagTwo = 2u;
        internal const uint FlagThree = 3u;
        internal const uint FlagFour = 4u;
        internal const uint FlagFive = 5u;
        internal const uint FlagSix = 6u;
        internal const uint FlagTwelve = 12u;
        internal const uint FlagThirteen = 13u;
        internal const uint FlagFourteen = 14u;
        internal const uint FlagFifteen = 15u;
        internal const uint DeleteKeysetFlag = 16u;
        internal const uint FlagSeventeen = 17u;
        internal const uint FlagEighteen = 18u;
        internal const uint FlagTwenty = 20u;
        internal const uint FlagTwentyOne = 21u;
        internal const uint FlagTwentyTwo = 22u;

        private IntPtr contextHandle;
        private JsonDomReader.NativeHandle keyHandle = new JsonDomReader.NativeHandle();
        
        internal CryptKeyContainer()
        {
            this.contextHandle = IntPtr.Zero;
            this.keyHandle.H = IntPtr.Zero;
        }
        
        /// <summary>
        /// The finalizer frees the native context and key if Release was never called.
        /// </summary>
        ~CryptKeyContainer()
        {
            this.Release();
        }
        
        internal IntPtr GetContextHandle()
        {
            IntPtr result = this.contextHandle;
            return result;
        }
        
        internal IntPtr GetKeyHandle()
        {
            IntPtr result = this.keyHandle.H;
            return result;
        }
        
        /// <summary>
        /// Release can be called many times; each handle is zeroed after it is freed, so it is
        /// never freed twice.
        /// </summary>
        internal void Release()
        {
            this.ReleaseContext();
            this.DestroyKey();
        }
        
        private void ReleaseContext()
        {
            if (this.contextHandle != IntPtr.Zero)
            {
                WinSSL.CryptReleaseContext(this.contextHandle, 0u);
                this.contextHandle = IntPtr.Zero;
            }
        }
        
        private void DestroyKey()
        {
            if (this.keyHandle.H != IntPtr.Zero)
            {
                WinSSL.CryptDestroyKey(this.keyHandle.H);
                this.keyHandle.H = IntPtr.Zero;
            }
        }
        
        internal void OpenContext(string providerName)
        {
            this.AcquireContextCore(providerName, null, 0u);
        }
        
        internal void OpenContextWithContainer(string providerName, string containerName)
        {
            this.AcquireContextCore(providerName, containerName, 0u);
        }
        
        internal void AcquireContextCore(string providerName, string containerName, uint flags)
        {
            // Any context or key already held is released first, so one instance never owns more
            // than one context at a time.
            this.Release();
            // An empty provider name is turned into null so CryptAcquireContext picks the default
            // provider rather than looking for a provider named "".
            if (providerName != null && providerName.Length == 0)
            {
                providerName = null;
            }
            uint providerType = 1u;
            // The provider type is fixed at 1, so every context is opened against that provider
            // type whatever name is passed.
            bool flag = WinSSL.CryptAcquireContext(ref this.contextHandle, containerName, providerName, providerType, flags);
            if (!flag)
            {
                // When the caller asked for keyset deletion, a failed acquire is not treated as an
                // error here and no exception is thrown.
                bool deleting = (flags & DeleteKeysetFlag) == DeleteKeysetFlag;
                if (!deleting)
                {
                    // This HRESULT is NTE_BAD_KEYSET: the named key container does not exist yet,
                    // so the code retries once with the create flag instead of failing.
                    bool badKeyset = -2146893802 == Marshal.GetLastWin32Error();
                    if (badKeyset)
                    {
                        // Flag 8 is CRYPT_NEWKEYSET; it is OR-ed with the caller's flags so any
                        // other requested bits still apply to the retry.
                        flag = WinSSL.CryptAcquireContext(ref this.contextHandle, containerName, providerName, providerType, 8u | flags);
                        bool failed = !flag;
                        if (failed)
                        {
                            throw new ArchiveException(221, string.Format("Could not create new keyset: {0}", MelmeTro.BeldeVio.AuthenticateUser.k(182, '¦')));
                        }
                    }
                    else
                    {
                        throw new ArchiveException(221, string.Format("Could not acquire CSP: {0}", NSSystem.FormatLastError()));
                    }
                }
            }
        }
        
        internal IntPtr GetUserKey(int keySpec)
        {
            // Unlike TryGetUserKey, this throws when the key cannot be found, so callers get a
            // handle or an exception.
            bool flag = !this.TryGetUserKey(keySpec);
            if (flag)
            {
                throw new ArchiveException(221, "Cannot find user key.");
            }
            IntPtr result = this.keyHandle.H;
            return result;
        }
        
        internal bool TryGetUserKey(int keySpec)
        {
            // Any key held earlier is destroyed first so its handle is not overwritten and lost.
            this.DestroyKey();
            bool result = WinSSL.CryptGetUserKey(this.contextHandle, keySpec, ref this.keyHandle.H);
            return result;
        }
        
        internal void GenerateKey(int algorithmId, uint keyLength)
        {
            // Flag 1 is passed in the low word, which CryptGenKey reads as CRYPT_EXPORTABLE.
            this.GenerateKeyWithFlags(algorithmId, keyLength, 1);
        }
        
        internal void GenerateKeyWithFlags(int algorithmId, uint keyLength, int keyFlags)
        {
            // CryptGenKey takes the key length in bits in the upper 16 bits of its flags word and
            // option flags in the lower 16; for example a 2048-bit key with flag 1 becomes
            // 0x08000001.
            uint shiftedLength = keyLength << 16;
            int lowFlags = keyFlags;
            int combined = (int)(shiftedLength | (uint)lowFlags);
            uint generateFlags = (uint)combined;
            bool flag = !WinSSL.CryptGenKey(this.contextHandle, algorithmId, generateFlags, ref this.keyHandle.H);
            if (flag)
            {
                throw new ArchiveException(222, "Could not generate key.");
            }
        }
        
        internal void ImportDefaultKey(byte[] keyBlob)
        {
            // Flag 1 is passed to CryptImportKey, which reads it as CRYPT_EXPORTABLE.
            this.ImportKey(keyBlob, 1u);
        }
        
        internal void ImportKey(byte[] keyBlob, uint flags)
        {
            // The imported key handle is written straight into the held key slot without
            // destroying a key already there.
            bool flag = !WinSSL.CryptImportKey(this.contextHandle, keyBlob, keyBlob.Length, IntPtr.Zero, flags, ref this.keyHandle.H);
            if (flag)
            {
                throw new CryptoApiException(Marshal.GetLastWin32Error(), "Could not import key.");
            }
        }

        internal sealed class ByteSourceFour
        {
            internal OperationInfo Owner;

            internal ByteSourceFour()
            {
            }
        }
    }
    
    
    internal sealed class FilterOptions
    {
        
        public bool Recursive;
        
        public bool IncludeSubfolders;
        
        public string Name;
        
        public string Prefix;
        
        public string Suffix;
        
        public string Pattern;
        
        public string Separator;
        
        public bool Quoted;
        
        public string Header;
        
        public string Footer;
        
        public string Format;
        
        public string Template;
        
        public string Label;
        
        public string Infix;
        
        public string Extension;
        
        public string LeadingText;
        
        public string TrailingText;
        
        public ObjectList Items;
        
        public bool Visible;
        
        public bool Enabled;
        
        public int Index;
        
        public ArgumentTable Details;
        
        /// <summary>
        /// Defaults: no name, match-all pattern "*", empty text parts, visible and enabled, and
        /// index -1 meaning no position is set.
        /// </summary>
        public FilterOptions()
        {
            this.Name = null;
            this.Prefix = "";
            this.Suffix = "";
            this.Pattern = "*";
            this.Separator = "";
            this.Quoted = false;
            this.Header = "";
            this.Footer = "";
            this.Format = "";
            this.Template = "";
            this.Label = "";
            this.Infix = "";
            this.Extension = "";
            this.LeadingText = "";
            this.TrailingText = "";
            this.Items = new ObjectList();
            this.Visible = true;
            this.Enabled = true;
            this.Index = -1;
            this.Details = new ArgumentTable();
        }
    }
    
    /// <summary>
    /// One name=value entry; names compare case-insensitively, and ToString writes the value in
    /// double quotes.
    /// </summary>
    internal sealed class NameValuePair
    {
        private const int StateName = 0;

        private const int StateValue = 1;

        private string value;

        private Utf8StringValue.ContentHolder r;
        
        /// <summary>
        /// Cuts chars[start, end) out of the array, optionally trimming whitespace and then
        /// removing one leading and one trailing double quote. Trimming happens first, so quotes
        /// inside outer spaces are still removed.
        /// </summary>
        private static string Slice(char[] chars, int start, int end, bool trim, bool unquote)
        {
            if (trim)
            {
                while (start < chars.Length && NameValuePair.IsSpace(chars[start]))
                {
                    start++;
                }
                while (end > start && NameValuePair.IsSpace(chars[end - 1]))
                {
                    end--;
                }
            }
            if (unquote)
            {
                // Each end is unquoted on its own, so a value like "abc keeps only abc and a lone
                // quote becomes empty.
                if (start < end && chars[start] == '"')
                {
                    start++;
                }
                if (start < end && chars[end - 1] == '"')
                {
                    end--;
                }
            }
            string result = new string(chars, start, end - start);
            return result;
        }
        
        private static bool IsSpace(char c)
        {
            bool result = char.IsWhiteSpace(c);
            return result;
        }
        
        public static ObjectList ParseLine(string text, char separator)
        {
            ObjectList pairs = new ObjectList();
            NameValuePair.ParseInto(pairs, text, separator);
            ObjectList result = pairs;
            return result;
        }
        
        /// <summary>
        /// Splits text such as a=1; b="x;y"; c into pairs appended to the given list. A name with
        /// no '=' gets an empty value, and separators inside double quotes in a value do not end
        /// the pair.
        /// </summary>
        public static ObjectList ParseInto(ObjectList pairs, string text, char separator)
        {
            int state = StateName;
            int start = 0;
            int position = 0;
            string name = "";
            string pairValue = "";
            bool inQuotes = false;
            char[] chars = text.ToCharArray();
            start = 0;
            position = 0;
            while (position < chars.Length)
            {
                char charValue = chars[position];
                switch (state)
                {
                    case StateName:
                        // Only the first '=' ends the name; later '=' characters stay part of the
                        // value.
                        if (charValue == '=')
                        {
                            name = NameValuePair.Slice(chars, start, position, true, false);
                            start = position + 1;
                            state = StateValue;
                        }
                        else if (charValue == separator)
                        {
                            name = NameValuePair.Slice(chars, start, position, true, false);
                            pairs.c(new NameValuePair(name, ""));
                            start = position + 1;
                        }
                        break;
                    case StateValue:
                        // Quotes are toggled only while reading a value, so quotes in a name have
                        // no special meaning.
                        if (charValue == '"')
                        {
                            inQuotes = !inQuotes;
                        }
                        else if (charValue == separator && !inQuotes)
                        {
                            pairValue = NameValuePair.Slice(chars, start, position, true, true);
                            pairs.c(new NameValuePair(name, pairValue));
                            start = position + 1;
                            state = StateName;
                        }
                        break;
                }
                position++;
            }
            // The text may end without a trailing separator, so the last value or bare name is
            // flushed here.
            if (state == StateValue)
            {
                pairValue = NameValuePair.Slice(chars, start, position, true, true);
                pairs.c(new NameValuePair(name, pairValue));
            }
            else if (position > start)
            {
                name = NameValuePair.Slice(chars, start, position, true, false);
                pairs.c(new NameValuePair(name, ""));
            }
            ObjectList result = pairs;
            return result;
        }
        
        public static string ToDelimitedString(ObjectList pairs)
        {
            string result = NameValuePair.JoinPairs(pairs, ";");
            return result;
        }
        
        /// <summary>
        /// Separators go only between items, so an empty list gives an empty string and a single
        /// item has none.
        /// </summary>
        public static string JoinPairs(ObjectList pairs, string separator)
        {
            TextBuffer buffer = new TextBuffer();
            for (int i = 0; i < pairs.t(); i++)
            {
                buffer.Append(Convert.ToString((NameValuePair)pairs.v(i)));
                if (i < pairs.t() - 1)
                {
                    buffer.Append(separator);
                }
            }
            string result = Convert.ToString(buffer);
            return result;
        }
        
        /// <summary>
        /// Returns the value of the first pair whose name matches, ignoring case; an empty string
        /// is returned both when nothing matches and when the match has an empty value.
        /// </summary>
        public static string FindValue(ObjectList pairs, string name)
        {
            for (int j = 0; j < pairs.t(); j++)
            {
                NameValuePair pair = (NameValuePair)pairs.v(j);
                if (pair.MatchesName(name))
                {
                    string result = pair.GetValue();
                    return result;
                }
            }
            string result2 = "";
            return result2;
        }
        
        public NameValuePair(string name, string value)
        {
            this.r = new Utf8StringValue.ContentHolder();
            this.r.Content = "";
            this.value = "";
            this.r.Content = name;
            this.value = value;
        }
        
        public void SetName(string name)
        {
            this.r.Content = name;
        }
        
        public string GetName()
        {
            string result = this.r.Content;
            return result;
        }
        
        public void SetValue(string value)
        {
            this.value = value;
        }
        
        public string GetValue()
        {
            string result = this.value;
            return result;
        }
        
        public bool MatchesName(string name)
        {
            bool result = ByteConverter.EqualsIgnoreCase(name, this.r.Content);
            return result;
        }
        
        public override string ToString()
        {
            string result = this.r.Content + "=\"" + this.value + "\"";
            return result;
        }

        internal sealed class ParseState
        {
            internal TextBuffer Buffer;
            internal string Key;
            internal ObjectList Pairs;
            internal string Value;

            internal ParseState()
            {
            }
        }
    }
    

    
    /// <summary>
    /// Builds generated source text. Indentation is tracked as a level, and each new line is padded
    /// with two spaces per level.
    /// </summary>
    internal sealed class CodeWriter
    {
        private ResourceNode.Snapshot state;
        
        private int indentLevel;
        
        private int tempCounter;
        
        private const string Indentation = "  ";
        
        private const string ContextPrefix = "ctxi";
        
        public CodeWriter()
        {
            this.state = new ResourceNode.Snapshot();
            TextBuffer text = new TextBuffer();
            this.state.Text = text;
            this.indentLevel = 0;
            this.tempCounter = 0;
            this.state.Label = new Box<string>();
            this.state.Label.H(ContextPrefix);
        }
        
        public override string ToString()
        {
            string result = Convert.ToString(this.state.Text);
            return result;
        }
        
        public string GetContents()
        {
            string result = this.state.Label.E() as string;
            return result;
        }
        
        public string NextContextName()
        {
            string text = ContextPrefix + "_" + this.state.Label.i();
            this.state.Label.H(text);
            string result = text;
            return result;
        }
        
        public string CurrentContextName()
        {
            string result = this.state.Label.d() as string;
            return result;
        }
        
        public CodeWriter Pop()
        {
            CodeWriter result = this.Write(this.GetContents());
            return result;
        }
        
        /// <summary>
        /// Indent raises the level and also adds one indent unit at the current position, so a line
        /// already begun is indented at once.
        /// </summary>
        public CodeWriter Indent()
        {
            this.indentLevel++;
            this.state.Text.Append(Indentation);
            CodeWriter result = this;
            return result;
        }
        
        /// <summary>
        /// Outdent never lets the level drop below zero, and it removes one trailing indent unit
        /// only when the buffer really ends with one, so it can undo padding just written by
        /// NewLine.
        /// </summary>
        public CodeWriter Outdent()
        {
            this.indentLevel--;
            if (this.indentLevel < 0)
            {
                this.indentLevel = 0;
            }
            if (this.state.Text.Length >= Indentation.Length && ByteConverter.TailFrom(this.state.Text, this.state.Text.Length - Indentation.Length) == Indentation)
            {
                TextBuffer text = this.state.Text;
                text.SetLength(text.Length - Indentation.Length);
            }
            CodeWriter result = this;
            return result;
        }
        
        public CodeWriter NewLine()
        {
            this.state.Text.Append(LogSettings.caq);
            int remaining = this.indentLevel;
            while (remaining > 0)
            {
                this.state.Text.Append(Indentation);
                remaining--;
            }
            CodeWriter result = this;
            return result;
        }
        
        public CodeWriter EndStatement()
        {
            CodeWriter result = this.Write(";").NewLine();
            return result;
        }
        
        public CodeWriter Write(string code)
        {
            if (code != null)
            {
                this.state.Text.Append(code);
            }
            CodeWriter result = this;
            return result;
        }
        
        public CodeWriter WriteComment(string comment)
        {
            this.WriteEscaped(comment, "//", "//", "");
            CodeWriter result = this;
            return result;
        }
        
        public CodeWriter WriteLocationComment(ConfigNode node)
        {
            CodeWriter result = this.WriteComment(node.source.n(node.order, node.rank));
            return result;
        }
        
        public CodeWriter WriteFormat(string format, params string[] args)
        {
            this.state.Text.Append(LogSettings.EG(format, args));
            CodeWriter result = this;
            return result;
        }
        
        public CodeWriter WriteString(string value)
        {
            CodeWriter result = this.WriteEscaped(value, "\"", "  + \"", "\"");
            return result;
        }
        
        /// <summary>
        /// Names come from the lower-cased type name plus a counter that is shared by all types,
        /// e.g. Foo then Bar give foo_0 and bar_1.
        /// </summary>
        public string CreateTempName(string typeName)
        {
            string lowerName = typeName.ToLower();
            int index = this.tempCounter;
            this.tempCounter = index + 1;
            string result = lowerName + "_" + index;
            return result;
        }
        
        public string WriteDeclaration(string typeName, params object[] args)
        {
            string variableName = this.CreateTempName(typeName);
            this.state.Text.Append(typeName).Append(" ").Append(variableName).Append(" = ");
            this.WriteCall(typeName, args);
            string result = variableName;
            return result;
        }
        
        /// <summary>
        /// Emits a constructor call with "new", except for this and super, which are written as
        /// plain calls.
        /// </summary>
        public CodeWriter WriteCall(string typeName, params object[] args)
        {
            bool flag = typeName != "this" && typeName != "super";
            if (flag)
            {
                this.state.Text.Append("new ");
            }
            this.state.Text.Append(typeName).Append("(");
            bool flag2 = args != null && args.Length > 0;
            if (flag2)
            {
                int i = 0;
                while (i < args.Length)
                {
                    bool flag3 = i > 0;
                    if (flag3)
                    {
                        this.state.Text.Append(", ");
                    }
                    object obj = args[i];
                    bool flag4 = obj == null;
                    if (flag4)
                    {
                        this.state.Text.Append("null");
                    }
                    else
                    {
                        bool flag5 = obj is string || obj is Formatter;
                        if (flag5)
                        {
                            string text = Convert.ToString(obj);
                            // These two texts are emitted as expressions and not as string
                            // literals, so they reach the generated code as method calls.
                            bool flag6 = text == "getFileBeingParsed()" || text == "getWorkingDirectory()";
                            if (flag6)
                            {
                                this.Write(Convert.ToString(obj));
                            }
                            else
                            {
                                this.WriteString(Convert.ToString(obj));
                            }
                        }
                        else
                        {
                            bool flag7 = obj is bool;
                            if (flag7)
                            {
                                // Booleans are lower-cased because bool.ToString gives True and
                                // False.
                                this.Write(Convert.ToString(obj).ToLower());
                            }
                            else
                            {
                                bool flag8 = obj is FileHelpers;
                                if (flag8)
                                {
                                    this.Write(((FileHelpers)obj).Delimiter);
                                }
                                else
                                {
                                    this.state.Text.Append(obj);
                                }
                            }
                        }
                    }
                    i++;
                }
            }
            this.state.Text.Append(")");
            CodeWriter result = this;
            return result;
        }
        
        /// <summary>
        /// Removes the last count characters; count must not exceed the current length, since no
        /// check is made here.
        /// </summary>
        public CodeWriter Backtrack(int count)
        {
            TextBuffer text = this.state.Text;
            text.SetLength(text.Length - count);
            CodeWriter result = this;
            return result;
        }
        
        public static string ToClassPath(string path)
        {
            string result = CodeWriter.ToDottedName(path, false);
            return result;
        }
        
        /// <summary>
        /// Turns a script path into a dotted package name under a fixed root. The last part, the
        /// file name, is left out, and ".." drops the previous part, e.g. a/b/../c/x.rsb becomes
        /// RSSBus.a.c.
        /// </summary>
        public static string ToDottedName(string path, bool lowerCaseRoot)
        {
            path = LogSettings.wA(path, "/", "\\");
            string[] parts = (string[])LogSettings.wc(path, true, "\\");
            ObjectList names = new ObjectList();
            if (lowerCaseRoot)
            {
                names.Add("rssbus");
            }
            else
            {
                names.Add("RSSBus");
            }
            int i = 0;
            while (i < parts.Length - 1)
            {
                if (parts[i] == "..")
                {
                    // The root name is also a list entry, so enough ".." parts can remove it too.
                    if (names.t() > 0)
                    {
                        names.m(names.t() - 1);
                    }
                }
                else
                {
                    names.Add(CodeWriter.ToIdentifier(parts[i]));
                }
                i++;
            }
            string result = LogSettings.Ev(".", (string[])names.ToArray(typeof(string)));
            return result;
        }
        
        public static string GetClassName(string path)
        {
            path = LogSettings.wA(path, "/", "\\");
            string[] parts = (string[])LogSettings.wc(path, true, "\\");
            bool flag = parts.Length > 0;
            if (!flag)
            {
                throw new RSBException("", "Cannot get class name from filename: " + path);
            }
            string result = CodeWriter.ToIdentifier(parts[parts.Length - 1]);
            return result;
        }
        
        /// <summary>
        /// Writes value as an escaped literal. A newline in the value closes the current piece,
        /// starts a new indented line and continues with the continuation text, so multi-line
        /// strings become a chain of joined literals or a run of comment lines.
        /// </summary>
        private CodeWriter WriteEscaped(string value, string prefix, string continuation, string suffix)
        {
            CodeWriter result;
            bool flag = value == null;
            if (flag)
            {
                // A null value is written as the bare word null, without any prefix or suffix.
                result = this.Write("null");
            }
            else
            {
                this.state.Text.Append(prefix);
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];
                    switch (c)
                    {
                        case '"':
                        case '\\':
                            this.state.Text.Append('\\').Append(c);
                            break;
                        case '\b':
                            this.state.Text.Append("\\b");
                            break;
                        case '\t':
                            this.state.Text.Append("\\t");
                            break;
                        case '\n':
                            this.state.Text.Append("\\n").Append(suffix);
                            this.NewLine();
                            this.state.Text.Append(continuation);
                            break;
                        case '\f':
                            this.state.Text.Append("\\f");
                            break;
                        case '\r':
                            this.state.Text.Append("\\r");
                            break;
                        default:
                            this.state.Text.Append(c);
                            break;
                    }
                }
                this.state.Text.Append(suffix);
                result = this;
            }
            return result;
        }
        
        /// <summary>
        /// Replaces '.', ':' and '-' with '_', e.g. my-file.v2 becomes my_file_v2; other characters
        /// that are not valid in identifiers are left as they are.
        /// </summary>
        private static string ToIdentifier(string name)
        {
            name = LogSettings.wA(name, ".", "_");
            name = LogSettings.wA(name, ":", "_");
            name = LogSettings.wA(name, "-", "_");
            string result = name;
            return result;
        }

        internal sealed class WriterState
        {
            internal object Value;
            internal Logger Writer;

            internal WriterState()
            {
            }
        }
    }
}
