/*
 * Provides a stack of objects, a named list of XML attributes, a cookie record that can match
 * names with a domain prefix, and a writer that saves a tree of path nodes and their cookies to a
 * file. Save writes a two-byte format header and then walks the tree depth first from the context
 * root. Each node writes its own fields and cookies, then recurses into its children through
 * sibling links. Strings are written as an int prefix followed by encoded bytes, or as a lone zero
 * int. Several static helpers pass straight through to framework calls and ignore their extra
 * parameters.
 */
namespace FenreNix {
    internal sealed class ObjectStack {
        /// <summary>
        /// Pop and Peek raise this code when the stack holds nothing.
        /// </summary>
        public const int StackEmptyCode = 3501;
        /// <summary>
        /// Only the constructor assigns this holder. The last element of its Item list is the top
        /// of the stack.
        /// </summary>
        private ExtendedKeyUsage.UsageHolder holder;
        public void Push(object item) {
            CollectionHelper.Add<System.Collections.ArrayList, object>(holder.Item, item, 686, 733);
        }
        /// <summary>
        /// The top is read before it is removed, because removing first would lower Count and the
        /// read would land on the wrong element. For example, with three items index 2 is read and
        /// then removed, which leaves two.
        /// </summary>
        public object Pop() {
            if (IsEmpty()) {
                throw new CodecException(StackEmptyCode, "Stack is empty.");
            }
            object top = holder.Item.ValueAt(Count() - 1);
            holder.Item.RemoveIndex(Count() - 1);
            return top;
        }
        public object Peek() {
            if (IsEmpty()) {
                throw new CodecException(StackEmptyCode, "Stack is empty.");
            }
            return holder.Item.ValueAt(Count() - 1);
        }
        public int Count() {
            return holder.Item.CountItems();
        }
        public bool IsEmpty() {
            return Count() == 0;
        }
        public void Clear() {
            CommandDispatcher.ClearCollection<System.Collections.ArrayList>(holder.Item, 'ǹ', 'Ƒ');
        }
        /// <summary>
        /// Depth counts down from the top, so depth 0 matches Peek. With three items, depth 1 reads
        /// index 1. Unlike Peek, this method does no emptiness check.
        /// </summary>
        public object PeekAt(int depth) {
            return holder.Item.ValueAt(Count() - depth - 1);
        }
        public ObjectStack() {
            holder = new ExtendedKeyUsage.UsageHolder();
            holder.Item = new TrackedArrayList();
        }
        /// <summary>
        /// Only the length is used. The check and tag arguments have no effect.
        /// </summary>
        internal static void TruncateStream<T0>(T0 stream, long length, short check, int tag) where T0 : System.IO.Stream {
            stream.SetLength(length);
        }
        /// <summary>
        /// Count is passed by reference, so the value SaveExtra leaves in it reaches the caller.
        /// </summary>
        internal static void SaveExtraBuffers(byte[] data, nsoftware.Sys.Internal.Public.SecBuffer[] buffers, ref int count, char check, int tag) {
            nsoftware.Sys.Internal.Public.SSLSockFilter.SaveExtra(data, buffers, ref count);
        }
    }
    internal sealed class CookieJar {
        public string LocalName;
        public string Prefix;
        public string NamespaceUri;
        public bool IsRequired;
        /// <summary>
        /// All three names start as empty strings.
        /// </summary>
        public CookieJar() : this("", "", "") {
        }
        public TrackedArrayList Items = new TrackedArrayList();
        /// <summary>
        /// The parameter order (prefix, local name, namespace) differs from the order in which the
        /// fields are assigned.
        /// </summary>
        public CookieJar(string prefix, string localName, string namespaceUri) {
            LocalName = localName;
            NamespaceUri = namespaceUri;
            Prefix = prefix;
        }
        /// <summary>
        /// Prefix and a colon are put before LocalName only when GetHeaderIndex returns more than
        /// zero for Prefix. Otherwise the bare LocalName is returned.
        /// </summary>
        public string ResolveName() {
            if (ConfigurationRecord.GetHeaderIndex<string>(Prefix, 378, 368) > 0) {
                return RsaRawKey.ConcatStrings<string, string, string>(Prefix, ":", LocalName, 'ʟ', 644);
            }
            return LocalName;
        }
        /// <summary>
        /// The XmlAttribute constructor takes the value before the name. Adding a name that already
        /// exists appends a second attribute and leaves the first in place.
        /// </summary>
        public XmlAttribute Add(string name, string value) {
            XmlAttribute attribute = new XmlAttribute(value, name);
            CollectionHelper.Add<System.Collections.ArrayList, object>(Items, attribute, 213, 166);
            return attribute;
        }
        /// <summary>
        /// The search runs from the end of the list, so among duplicate names the attribute added
        /// last wins. It returns null when nothing matches.
        /// </summary>
        public XmlAttribute FindByName(string name) {
            for (int i = Items.CountItems() - 1; i >= 0; i--) {
                XmlAttribute attribute = (XmlAttribute)Items.ValueAt(i);
                if (StringMatcher.StringEquals<string, string>(attribute.GetFrameworkName(), name, '®', 'º')) {
                    return attribute;
                }
            }
            return null;
        }
        /// <summary>
        /// This passes straight to IOControl. The check and tag arguments are ignored.
        /// </summary>
        internal static int ControlSocket<T0>(T0 socket, int controlCode, byte[] input, byte[] output, short check, char tag) where T0 : System.Net.Sockets.Socket {
            return socket.IOControl(controlCode, input, output);
        }
    }
    internal sealed class Cookie : NodeBase {
        internal string Name;
        internal string Value;
        internal string Domain;
        internal string Path;
        public Cookie(string name, string value, string domain, string path) {
            Name = name;
            Value = value;
            Domain = domain;
            this.Path = path;
        }
        /// <summary>
        /// Empty strings, not nulls, so the getters and ToString get strings back.
        /// </summary>
        public Cookie() {
            Name = "";
            Value = "";
            Domain = "";
            this.Path = "";
        }
        public string GetName() {
            return Name;
        }
        public string GetValue() {
            return Value;
        }
        public string GetDomain() {
            return Domain;
        }
        public string GetPath() {
            return this.Path;
        }
        /// <summary>
        /// A name for which FindCharIndex returns more than zero for ':' is compared with Domain, a
        /// colon and Name joined together, as in "host:sid". A name without that gets a plain
        /// comparison with Name.
        /// </summary>
        public bool Matches(string name) {
            if (CertificateStore4.FindCharIndex<string>(name, ':', '`', 'h') > 0) {
                return StringMatcher.StringEquals<string, string>(name, RsaRawKey.ConcatStrings<string, string, string>(Domain, ":", Name, 'Ē', 265), '͢', 'Ͷ');
            }
            return name.Equals(Name);
        }
        /// <summary>
        /// A string is compared through Matches. Another Cookie counts as equal when Value and Name
        /// match, and Domain and Path play no part. Any other type falls back to the base
        /// comparison.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is string) {
                return Matches((string)obj);
            }
            if (obj is Cookie) {
                Cookie other = (Cookie)obj;
                return StringMatcher.StringEquals<string, string>(Value, other.Value, 'ā', 'ĕ') && StringMatcher.StringEquals<string, string>(Name, other.Name, 'ǥ', 'Ǳ');
            }
            return base.Equals(obj);
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
        /// <summary>
        /// Domain and a colon come first only when GetHeaderIndex for Domain is above zero. If
        /// FindCharIndex returns more than zero for a double quote in Path, Path is wrapped in
        /// single quotes; otherwise it is wrapped in double quotes.
        /// </summary>
        public override string ToString() {
            TextBuilder builder = new TextBuilder();
            if (ConfigurationRecord.GetHeaderIndex<string>(Domain, 347, 337) > 0) {
                builder.Append(MessageFormat.Concat<string, string>(Domain, ":", 'Ͻ', 'ϩ'));
            }
            char quote = CertificateStore4.FindCharIndex<string>(this.Path, '"', 'o', 'g') > 0 ? '\'' : '"';
            builder.Append(string.Concat(new object[] { Name, "=", quote, this.Path, quote }));
            return builder.ToString();
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy. The four fields are strings, so the copy has the
        /// same values.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }
        internal static bool IsTraceInfoEnabled<T0>(T0 traceSwitch, short check, short tag) where T0 : System.Diagnostics.TraceSwitch {
            return traceSwitch.TraceInfo;
        }
        internal static int GetPort<T0>(T0 endPoint, char check, char tag) where T0 : System.Net.IPEndPoint {
            return endPoint.Port;
        }
        internal static nsoftware.Sys.Internal.Public.CERT_TRUST_STATUS ReadTrustStatus(nint chainHandle, short check, char tag) {
            return nsoftware.Sys.Internal.Public.CertMgrLib.GetTrustStatus(chainHandle);
        }
        internal static System.IO.Stream OpenResponseStream<T0>(T0 response, char check, int tag) where T0 : System.Net.WebResponse {
            return response.GetResponseStream();
        }
        /// <summary>
        /// Auto layout lets the runtime choose the field order, so this struct has no fixed memory
        /// layout.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct CookieData {
            internal string Name;
            internal string Path;
            internal int Port;
            internal int Version;
        }
    }
    internal sealed class CookieSerializer {
        public const byte FormatMajor = 7;
        public const byte FormatMinor = 2;
        internal static char[] CharBuffer;
        /// <summary>
        /// FileMode.Create replaces any file that already exists. Every exception raised while
        /// opening or writing is rethrown wrapped in a CodecException. Root must be a PathNode, or
        /// the cast fails and that failure is wrapped too.
        /// </summary>
        public void Save(ParseContext context, string fileName) {
            ByteSink sink = null;
            bool written = false;
            try {
                try {
                    sink = (ByteSink)(System.IO.Stream)new System.IO.FileStream(fileName, System.IO.FileMode.Create);
                    WriteHeader(sink);
                    WriteNode(sink, (PathNode)context.Root);
                    // This is set only after the header and the whole tree are written, and the
                    // finally block below relies on it.
                    written = true;
                } catch (System.Exception ex) {
                    throw new CodecException(ex);
                }
            } finally {
                // An IOException from closing is swallowed only after a failed write, so it cannot
                // replace an exception already raised inside the try.
                if (sink != null) {
                    try {
                        sink.Close();
                    } catch (System.IO.IOException ex) {
                        if (written) {
                            throw new CodecException(ex);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The major and minor format bytes are written once, before the first node.
        /// </summary>
        private void WriteHeader(ByteSink sink) {
            byte[] header = new byte[2];
            header[0] = FormatMajor;
            header[1] = FormatMinor;
            sink.Write(header, 0, header.Length);
        }
        /// <summary>
        /// Fields are written in a fixed order: prefix, local name, text, cookie count, each
        /// cookie, size, then the children. Each child is written in full, including its own
        /// children, before the next sibling. The loop stops at the first link that is not a
        /// PathNode, and the recursion goes as deep as the tree.
        /// </summary>
        private void WriteNode(ByteSink sink, PathNode node) {
            WriteString(sink, node.GetPrefix());
            WriteString(sink, node.GetLocalName());
            WriteString(sink, DeflaterEngine.ToText<object>(node.TextBuffer, 'ʁ', 737));
            WriteInt(sink, node.Entries.CountItems());
            for (int i = 0; i < node.Entries.CountItems(); i++) {
                WriteCookie(sink, (Cookie)node.Entries.ValueAt(i));
            }
            WriteInt(sink, node.GetSize());
            NodeBase child = node.GetFrameworkName();
            while (child as PathNode != null) {
                WriteNode(sink, (PathNode)child);
                child = ((PathNode)child).GetNextSibling();
            }
        }
        /// <summary>
        /// A domain that GetHeaderIndex reports as above zero is joined to the name with a colon.
        /// This gives the same domain-colon-name form that Matches checks for. Value and Path
        /// follow, always in that order.
        /// </summary>
        private void WriteCookie(ByteSink sink, Cookie cookie) {
            string domain = cookie.GetDomain();
            if (domain != null && ConfigurationRecord.GetHeaderIndex<string>(domain, 356, 366) > 0) {
                WriteString(sink, RsaPrivateKey.ConcatValues<object, object, object>(domain, ':', cookie.GetName(), 'ɫ', 'Ț'));
            } else {
                WriteString(sink, cookie.GetName());
            }
            WriteString(sink, cookie.GetValue());
            WriteString(sink, cookie.GetPath());
        }
        /// <summary>
        /// A null string, or one for which GetHeaderIndex returns zero, is written as a single zero
        /// int with no bytes after it. Otherwise the value from GetHeaderIndex comes first,
        /// followed by the bytes from EncodeDefault.
        /// </summary>
        private void WriteString(ByteSink sink, string text) {
            if (text == null || ConfigurationRecord.GetHeaderIndex<string>(text, 615, 621) == 0) {
                WriteInt(sink, 0);
            } else {
                WriteInt(sink, ConfigurationRecord.GetHeaderIndex<string>(text, 382, 372));
                byte[] bytes = PemConverter.EncodeDefault(text);
                sink.Write(bytes, 0, bytes.Length);
            }
        }
        /// <summary>
        /// The byte order is whatever Int32ToBytes produces. Every integer in the file, string
        /// prefixes included, goes through this method.
        /// </summary>
        private void WriteInt(ByteSink sink, int value) {
            byte[] bytes = PemConverter.Int32ToBytes(value);
            sink.Write(bytes, 0, bytes.Length);
        }
        public CookieSerializer() {
        }
    }
}
