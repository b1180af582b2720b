#pragma warning disable 1591
#pragma warning disable 0472
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Runtime.Serialization;
namespace EltaFen
{
    /// <summary>
    /// Reads a node tree saved in binary form.
    /// </summary>
    internal sealed class BinaryDocumentReader
    {
        internal const int HeaderLength = 4;
        private int ReadInt32(StreamAdapter2 stream)
        {
            stream.Read(lengthBuffer.Data, 0, 4);
            int value = CertificateCodec.ReadIntLittleEndian(lengthBuffer.Data, 0, 4);
            return value;
        }
        private int ReadCount(StreamAdapter2 stream)
        {
            int count = ReadInt32(stream);
            if (count < 0 || count > streamLength)
                throw new ArchiveException(204, "Invalid count found in file");
            return count;
        }
        private string ReadString(StreamAdapter2 stream)
        {
            int length = ReadCount(stream);
            string s;
            if (length == 0)
                s = "";
            else
            {
                byte[] bytes = new byte[length];
                length = stream.Read(bytes, 0, length);
                s = CertificateCodec.DecodeDefaultRange(bytes, 0, length);
            }
            return s;
        }
        public BinaryDocumentReader()
        {
            lengthBuffer = new AttributeValueSet.ByteHolder();
            lengthBuffer.Data = new byte[4];
            namespaces = new ObjectList();
        }
        internal sealed class TokenState
        {
            internal string Text;
            internal int Index;
            internal char Separator;
            internal TokenState() { }
        }

        private ResourcePath ResolveName(SgmlMarkupReader reader, string name, string namespaceUri)
        {
            string localName = name;
            string prefix = "";
            int index = ItemFilter.IndexOfChar<string>(name, ':', 657, 667);
            if (index > 0)
            {
                prefix = ByteConverter.SubstringRange(name, 0, index);
                localName = ByteConverter.SubstringFrom(name, index + 1);
            }
            AddNamespace(prefix, namespaceUri);
            object path = reader.GetOrAddName(name, prefix, localName, namespaceUri);
            return (ResourcePath)path;
        }
        private void AddNamespace(string prefix, string namespaceUri)
        {
            int i = 0;
            while (i < namespaces.t())
            {
                ConfigAttribute attribute = (ConfigAttribute)namespaces.G(i);
                if (S3FileService.S3Location.StringEquals<string, string>(prefix, attribute.GetPrefix(), 275, 361) && S3FileService.S3Location.StringEquals<string, string>(namespaceUri, attribute.GetValue(), 405, 495))
                    break;
                i++;
            }
            if (i >= namespaces.t())
                namespaces.Add((object)new ConfigAttribute(namespaceUri, prefix));
        }

        private void CheckSignature(StreamAdapter2 stream)
        {
            byte[] signature = new byte[2];
            bool complete = stream.Read(signature, 0, signature.Length) == signature.Length;
            if (!complete || signature[0] != 7 || signature[1] != 2)
                throw new ArchiveException(204, "Invalid signature found in file");
        }
        private ConfigNode ReadNode(StreamAdapter2 stream, SgmlMarkupReader reader, ConfigNode parent)
        {
            ConfigNode root = ReadNodeContent(stream, reader, parent);
            Stack pending = new Stack();
            pending.Push(new object[] { root, ReadCount(stream) });
            while (pending.Count > 0)
            {
                object[] entry = (object[])pending.Peek();
                int left = (int)entry[1];
                if (left == 0)
                {
                    pending.Pop();
                    continue;
                }
                entry[1] = left - 1;
                ConfigNode node = (ConfigNode)entry[0];
                ConfigNode child = ReadNodeContent(stream, reader, node);
                node.AppendChild(child);
                pending.Push(new object[] { child, ReadCount(stream) });
            }
            return root;
        }
        private ConfigNode ReadNodeContent(StreamAdapter2 stream, SgmlMarkupReader reader, ConfigNode parent)
        {
            string name = ReadString(stream);
            string namespaceUri = ReadString(stream);
            ResourcePath path = ResolveName(reader, name, namespaceUri);
            string text = ReadString(stream);
            ObjectList bindings = ReadAttributes(stream, reader);
            ConfigNode node = new ConfigNode(parent, path, bindings, namespaces, 0, 0, reader, -1);
            node.textBuffer.Append(text);
            return node;
        }
        private ObjectList ReadAttributes(StreamAdapter2 stream, SgmlMarkupReader reader)
        {
            int count = ReadCount(stream);
            ObjectList list = new ObjectList(count);
            for (int i = 0; i < count; i++)
                ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(list, ReadAttribute(stream, reader), 367, 361);
            return list;
        }

        private Cookie ReadAttribute(StreamAdapter2 stream, SgmlMarkupReader reader)
        {
            string name = ReadString(stream);
            string namespaceUri = ReadString(stream);
            ResourcePath path = ResolveName(reader, name, namespaceUri);
            string value = ReadString(stream);
            Cookie attribute = new Cookie(path.Name, path.Root, path.Host, value);
            return attribute;
        }

        private ObjectList namespaces;
        private AttributeValueSet.ByteHolder lengthBuffer;
        private long streamLength;
        /// <summary>
        /// Loads the node tree stored in the given file into the reader.
        /// </summary>
        public void Load(SgmlMarkupReader reader, string path)
        {
            StreamAdapter2 stream = null;
            try
            {
                try
                {
                    System.IO.FileStream file = new System.IO.FileStream(path, System.IO.FileMode.Open);
                    stream = (StreamAdapter2)(System.IO.Stream)file;
                    streamLength = file.Length;

                    CheckSignature(stream);
                    reader.te();
                    reader.QA(true);
                    reader.currentNode = ReadNode(stream, reader, null);
                }
                catch (Exception ex)
                {
                    throw new ArchiveException(ex);
                }
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }
        internal sealed class ChunkState
        {
            internal byte[] Data;
            internal bool IsComplete;
            internal ChunkState() { }
        }
    }

    /// <summary>
    /// Represents a prefixed attribute value.
    /// </summary>
    internal sealed class ConfigAttribute : MessageBase
    {
        public ConfigAttribute() : this("", "") { }
        private Utf8StringValue.ContentHolder content = new Utf8StringValue.ContentHolder();
        private bool readOnly;

        public ConfigAttribute(string value, string prefix)
        { this.content.Content = value; Method = prefix; }
        public string GetValue()
        {
            string gp = this.content.Content;
            return gp;
        }
        public string GetPrefix()
        {
            string rd = (string)Method;
            return rd;
        }
        public bool IsReadOnly()
        {
            bool qo = readOnly;
            return qo;
        }
        public void SetValue(string value)
        {
            this.content.Content = value;
        }
        public void SetPrefix(string prefix)
        {
            Method = prefix;
        }
        public void SetReadOnly(bool value)
        {
            readOnly = value;
        }
        public override bool Equals(object o)
        {
            if (o is string)
            {
                var yz = (string)o;
                return ItemFilter.IndexOfChar<string>(yz, ':', 528, 538) > 0 ? S3FileService.S3Location.StringEquals<string, string>(AttributeEncoder.JoinText<string, string, string>(Method, ":", yz, 'P', 6), AttributeEncoder.JoinText<string, string, string>(Method, ":", this.content.Content, 'ǁ', 407), 274, 360) : yz.Equals(this.content.Content);
            }
            else return base.Equals(o);
        }
        public override int GetHashCode()
        {
            int vs = base.GetHashCode();
            return vs;
        }
        public override string ToString()
        {
            var I = new TextBuffer();
            I.Append("");
            if (!S3FileService.S3Location.StringEquals<string, string>(Method, "", 779, 881))
                I.Append(EventDispatcher.JoinPair<string, string>(":", Method, 175, 235));
            I.Append(AttributeEncoder.JoinText<string, string, string>("=\"", this.content.Content, "\"", 'Ϻ', 940));
            return I.ToString();
        }
        public override object Clone()
        {
            var gt = MemberwiseClone();
            return gt;
        }
        public bool ValueEquals(string s)
        {
            return CertificateCodec.TextEqualsZero(this.content.Content, s);
        }
        internal sealed class AttributeState
        {
            internal ConfigNode owner;
            internal Formatter context;
            internal ObjectList children;
            internal MelmeTro.RSBException error;
            internal string label;
            internal string summary;
            internal bool isValid;
            internal Handler source;
            internal ExceptionFilter options;
            internal AttributeState() { }
        }
    }

    internal sealed class ConfigNode : MessageBase
    {
        private ConfigNode previous;
        private bool ownsData;
        private ZipWriterFacade.BitBuffer links;
        internal int endIndex;
        internal int position;
        internal ObjectList attributes;
        internal int lineNumber;
        internal object tag = null;
        internal SgmlMarkupReader source = null;
        internal TextBuffer textBuffer = new TextBuffer(16);
        internal ObjectList childNodes = new ObjectList();
        internal ObjectList bindings;
        internal int rank;
        internal int order;
        public ConfigNode()
        {
            attributes = new ObjectList();
            bindings = new ObjectList();
            Body = new ResourcePath();
            ownsData = true;
        }
        public ConfigNode(ConfigNode parent, string name, string namespaceUri, string prefix, string localName, ObjectList bindings, ObjectList attributes, int order, int endIndex, SgmlMarkupReader source, int lineNumber)
        {
            this.links.Cipher = parent;
            Body = new ResourcePath(prefix, localName, name, namespaceUri);
            ownsData = true;
            this.bindings = bindings;
            this.attributes = attributes;
            this.order = order;
            this.endIndex = endIndex;
            this.source = source;
            this.lineNumber = lineNumber;
        }
        internal ConfigNode(ConfigNode parent, ResourcePath path, ObjectList bindings, ObjectList attributes, int order, int endIndex, SgmlMarkupReader source, int lineNumber)
        {
            this.links.Cipher = parent;
            Body = path;
            ownsData = false;
            this.bindings = bindings;
            this.attributes = attributes;
            this.order = order;
            this.endIndex = endIndex;
            this.lineNumber = lineNumber;
            this.source = source;
        }

        /// <summary>
        /// Return true if the given node is a child of this node.
        /// </summary>
        public bool ContainsNode(ConfigNode node)
        {
            ConfigNode current = Response;
            while (current != null)
            {
                if (current == node) return true;
                current = (ConfigNode)current.Request;
            }
            return false;
        }
        /// <summary>
        /// Return the local name of this node.
        /// </summary>
        public string GetLocalName()
        {
            var i = Body.Target;
            return i as string;
        }
        /// <summary>
        /// Return the value of this node.
        /// </summary>
        public string GetValue()
        {
            object C = Body.Root;
            return (string)C;
        }
        public void SetValue(string v) { EnsureOwnData().Root = v; }
        /// <summary>
        /// Returns the namespace URI of this node.
        /// </summary>
        public string GetNamespaceUri()
        {
            object T = Body.Host;
            return (string)T;
        }
        public void SetNamespaceUri(string vd)
        {
            EnsureOwnData().SetHost(vd);
        }
        public string GetPrefix()
        {
            object yf = Body.BuildPath();
            return yf as string;
        }
        public string GetSourceText()
        {
            object o = Body.Name;
            return o as string;
        }
        public void SetPrefix(string l)
        {
            EnsureOwnData().SetName(l);
        }
        /// <summary>
        /// Return the path of this node.
        /// </summary>
        public string GetPath()
        {
            string qK = "";
            if (this.links.Cipher != null)
                qK = this.links.Cipher.GetPath();
            var d = AttributeEncoder.JoinText<string, string, string>(qK, "/", GetLocalName(), 'ʖ', 704);
            return d;
        }
        /// <summary>
        /// Return the number of children of this node.
        /// </summary>
        public int GetCount()
        {
            return this.links.bit;
        }
        /// <summary>
        /// Return the first child of this node.
        /// </summary>
        public ConfigNode GetFirstChild() { object qx = Response; return qx as ConfigNode; }
        /// <summary>
        /// Return the last child of this node.
        /// </summary>
        public ConfigNode GetLastChild() { object ZL = Proxy; return (ConfigNode)ZL; }
        /// <summary>
        /// Return the next sibling of this node.
        /// </summary>
        public ConfigNode GetNextSibling() { object uC = Request; return (ConfigNode)uC; }
        /// <summary>
        /// Return the previous sibling of this node.
        /// </summary>
        public ConfigNode GetPreviousSibling() { var a = previous; return a; }
        /// <summary>
        /// Return the parent of our current node.
        /// </summary>
        public ConfigNode GetParent() { var P = this.links.Cipher; return (ConfigNode)P; }
        /// <summary>
        /// Set the parent of our current node.
        /// </summary>
        public void SetParent(ConfigNode y) { this.links.Cipher = y; }
        internal ResourcePath EnsureOwnData()
        { ResourcePath g; if (Body == null || !ownsData) { Body = new ResourcePath(Body); ownsData = true; } g = Body; return g; }
        /// <summary>
        /// Replace the name of this node.
        /// </summary>
        public void SetQualifiedName(string n, string Ir, string K)
        {
            Body = new ResourcePath(n, Ir, K);
            ownsData = true;
        }
        /// <summary>
        /// Return the number of children of this node.
        /// </summary>
        public int GetDepth() { return this.links.bit; }
        /// <summary>
        /// Return a list of the children of this node.
        /// </summary>
        public ObjectList ListChildren()
        {
            var y = new ObjectList(this.links.bit);
            ConfigNode w = Response;
            while (w != null)
            {
                ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(y, w, 772, 770);
                w = (ConfigNode)w.Request;
            }
            return y;
        }
        /// <summary>
        /// Return the number of children of the parent node.
        /// </summary>
        public int GetParentCount(string w) { return this.links.Cipher != null ? this.links.Cipher.links.bit : 0; }
        /// <summary>
        /// Return the namespace URI bound to the given prefix or URI, searching the parents as well.
        /// </summary>
        public string GetAttributeValue(string vz)
        {
            for (var x = 0; x < attributes.t(); x++)
            {
                var G = (ConfigAttribute)attributes.G(x);
                if (S3FileService.S3Location.StringEquals<string, string>(G.GetPrefix(), vz, 307, 329) ||
                    S3FileService.S3Location.StringEquals<string, string>(G.GetValue(), vz, 869, 799))
                    return G.GetValue();
            }

            return this.links.Cipher != null ? this.links.Cipher.GetAttributeValue(vz) : "";
        }

        /// <summary>
        /// Locate an element from a string.
        /// </summary>
        public ConfigNode SelectNode(string s)
        {
            var k = SelectNodeFromPath(new StringTokenizer(s, "/"));
            return k;
        }
        /// <summary>
        /// Locate an element from a parsed path.
        /// </summary>
        public ConfigNode SelectNodeFromPath(StringTokenizer o)
        {
            var u = (object)ResolvePath(o, false);
            return u as ConfigNode;
        }
        /// <summary>
        /// Resolves the next step of the path and continues with the remaining steps.
        /// A step may carry a position, an attribute test or last() in brackets.
        /// </summary>
        /// <param name="o">The path (already parsed).</param>
        /// <param name="X">True to test this node itself instead of its children.</param>
        /// <returns>The node found, or null.</returns>
        public ConfigNode ResolvePath(StringTokenizer o, bool X)
        {
            ConfigNode cj = null;
            string c = o.NextToken();
            if (S3FileService.S3Location.StringEquals<string, string>(c, ".", 723, 681))
            {
                cj = this;
            }
            else if (S3FileService.S3Location.StringEquals<string, string>(c, "..", 171, 209))
            {
                cj = this.links.Cipher;
            }
            else
            {
                int cb = 0, a = 0;
                string f = "";
                if ((cb = ItemFilter.IndexOfChar<string>(c, '[', 614, 620)) > -1)
                {
                    a = RsbPanel.IndexOfChar<string>(c, ']', cb, 'ȏ', 'Ȗ');
                    f = AssemblyNames.M<string>(ByteConverter.SubstringRange(c, cb + 1, a), 969, 946);
                    c = AssemblyNames.M<string>(ByteConverter.SubstringRange(c, 0, cb), 1014, 909);
                }
                if ((cb = ItemFilter.IndexOfChar<string>(c, ':', 74, 64)) != -1)
                {
                    string uri = GetAttributeValue(AssemblyNames.M<string>(ByteConverter.SubstringRange(c, 0, cb), 58, 65));
                    if (ConnectionBase.MeasureLength<string>(uri, 68, 'P') == 0)
                        return null;
                    if (!Matcher.R<string, string>(uri, "/", 606, 619))
                        uri = EventDispatcher.JoinPair<string, string>(uri, "/", 304, 372);
                    c = EventDispatcher.JoinPair<string, string>(uri, AssemblyNames.M<string>(ByteConverter.SubstringFrom(c, cb + 1), 707, 696), 795, 863);
                }
                if (ConnectionBase.MeasureLength<string>(c, 793, '̍') > 0 && X && !MatchesName(c))
                    return null;
                if (ConnectionBase.MeasureLength<string>(f, 443, 'Ư') > 0 && Response != null)
                {
                    if (IsNumber(f))
                    {
                        cb = ParseNumber(f);
                        if (cb < 1 || cb > this.links.bit)
                            return null;

                        if (!X)
                        {
                            cj = Response;
                            while (cj != null)
                            {
                                if (cj.MatchesName(c))
                                    --cb;
                                if (cb == 0)
                                    break;
                                cj = (ConfigNode)cj.Request;
                            }
                        }
                        else if (cb != 1)
                            return null;
                    }
                    else if (CertificateCodec2.StartsWithText<string, string>(f, "@", 598, 600))
                    {
                        string k = "", j = "";
                        if ((cb = RsbPanel.IndexOfChar<string>(f, '=', 1, 'ʰ', 'ʩ')) > 1)
                        {
                            k = AssemblyNames.M<string>(ByteConverter.SubstringRange(f, 1, cb), 389, 510);
                            cb++;
                            a = ConnectionBase.MeasureLength<string>(f, 51, '\'') - 1;
                            char quote = CharAccessor.V<string>(f, a, 'Ʃ', 482);
                            if (quote == '"' || quote == '\'')
                                while (CharAccessor.V<string>(f, cb, 'ͥ', 814) == quote)
                                    cb++;

                            quote = CharAccessor.V<string>(f, a, 'Ɇ', 525);
                            if (quote == '"' || quote == '\'')
                                while (CharAccessor.V<string>(f, a, 'Φ', 1005) == quote)
                                    a--;

                            j = AssemblyNames.M<string>(ByteConverter.SubstringRange(f, cb, a + 1), 895, 772);
                        }
                        else k = AssemblyNames.M<string>(ByteConverter.SubstringFrom(f, 1), 840, 819);
                        if (!X)
                        {
                            cj = Response;
                            while (cj != null)
                            { if (cj.MatchesName(c) && cj.HasBinding(k, j)) break; cj = (ConfigNode)cj.Request; }
                        }
                        else if (!this.HasBinding(k, j))
                            return null;
                    }
                    else if (CertificateCodec2.StartsWithText<string, string>(f, "last()", 778, 772))
                    {
                        a = 0;
                        if ((cb = ItemFilter.IndexOfChar<string>(f, '-', 610, 616)) > -1)
                        {
                            string offset = AssemblyNames.M<string>(ByteConverter.SubstringFrom(f, cb + 1), 852, 815);
                            if (IsNumber(offset))
                                a = ParseNumber(offset);
                            else return null;
                        }
                        cj = (ConfigNode)Proxy;
                        while (cj != null)
                        {
                            if (cj.MatchesName(c))
                            { if (a == 0) break; a--; }
                            cj = cj.previous;
                        }
                    }
                    else
                        return null;
                }
                else if (!X)
                {
                    cj = Response;
                    while (cj != null)
                    { if (cj.MatchesName(c)) break; cj = (ConfigNode)cj.Request; }
                }
            }
            if (X)
                cj = this;
            if (o.HasMoreTokens() && cj != null)
                cj = cj.ResolvePath(o, false);
            return cj;
        }
        /// <summary>
        /// Return true if our current node has the given name.
        /// </summary>
        public bool MatchesName(string j)
        {
            return ConnectionBase.MeasureLength<string>(j, 580, 'ɐ') == 0 || S3FileService.S3Location.StringEquals<string, string>(j, "", 159, 229) ? true : Body.Matches(j);
        }
        /// <summary>
        /// Return true if the given string is an integer
        /// </summary>
        private static bool IsNumber(string z)
        {
            for (var C = 0; C < ConnectionBase.MeasureLength<string>(z, 218, 'Î'); ++C)
                if (!HuffmanNode.IsDigitChar(CharAccessor.V<string>(z, C, 'φ', 909), '̾', 863))
                    return false;
            return true;
        }
        /// <summary>
        /// Return an integer from a string.
        /// </summary>
        private static int ParseNumber(string x)
        {
            var o = 0;
            for (var t = 0; t < ConnectionBase.MeasureLength<string>(x, 17, '\u0005'); ++t)
                o = o * 10 + ((int)CharAccessor.V<string>(x, t, 'ǟ', 404) - 48);
            return o;
        }


        /// <summary>
        /// Return true if this node has an attribute with the given name and value.
        /// </summary>
        public bool HasBinding(string s, string _)
        {
            string hj = "";

            var qc = ItemFilter.IndexOfChar<string>(s, ':', 755, 761);
            if (qc >= 0)
            {
                hj = ByteConverter.SubstringRange(s, 0, qc);
                s = ByteConverter.SubstringFrom(s, qc + 1);
            }
            for (var z = 0; z < bindings.t(); z++)
            {
                var P = (Cookie)bindings.v(z);
                if (ConnectionBase.MeasureLength<string>(hj, 202, 'Þ') > 0 && !S3FileService.S3Location.StringEquals<string, string>(P.GetPath(), hj, 417, 475))
                    continue;
                if (S3FileService.S3Location.StringEquals<string, string>(P.GetName(), s, 972, 950) &&
                    S3FileService.S3Location.StringEquals<string, string>(P.GetValue(), _, 819, 841))
                    return true;
            }
            return false;
        }
        public void AppendChild(ConfigNode a)
        {
            a.links.Cipher = this;
            InsertAfter((ConfigNode)Proxy, a);
        }
        private void InsertAfter(ConfigNode O, ConfigNode R)
        {
            if (DateTimeFormatter.IndexOfItem<System.Collections.ArrayList, object>(childNodes, R, 'ˬ', 719) != -1) return;
            this.links.bit++;

            if (Response == null || Proxy == null || O == null) { PrependChild(R); return; }
            var j = (ConfigNode)O.Request;
            O.Request = R;
            R.previous = O;
            R.Request = j;
            if (j == null)
                Proxy = R;
            else
                j.previous = R;
        }
        /// <summary>
        /// Insert the given item at the beginning of the list.
        /// </summary>
        private void PrependChild(ConfigNode j)
        {
            if (Response == null)
            {
                Proxy = j;
                Response = j;
                j.Request = null;
                j.previous = null;
            }
            else
            {
                j.Request = Response;
                Response.previous = j;
                Response = j;
            }
        }

        /// <summary>
        /// Remove the node at the given path from this node.
        /// </summary>
        public void RemoveSelectedNode(string w)
        {
            object F = SelectNode(w);
            if (F as ConfigNode != null)
                RemoveChild(F as ConfigNode);
        }
        public void RemoveChild(ConfigNode t)
        {
            if ((object)t.links.Cipher != (object)this) return;

            if (!ContainsNode(t))
            {
                ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(childNodes, t, 854, 848);
                return;
            }
            this.links.bit = this.links.bit - 1;
            ConfigNode f = t.previous;
            ConfigNode IC = (ConfigNode)t.Request;
            if (f == null)
                Response = IC;
            else
                f.Request = IC;

            if (IC == null)
                Proxy = f;
            else IC.previous = f;
        }
        
        /// <summary>
        /// Detach a node at the given index.
        /// </summary>
        public void RemoveAt(int u) { var J = GetChildAt(u); if (J != null) RemoveChild(J); }
        /// <summary>
        /// Find a child with the given name.
        /// </summary>
        public ConfigNode FindChild(string v)
        {
            ConfigNode x = Response;
            while (x != null)
            {
                if (x.MatchesName(v)) return x;
                x = (ConfigNode)x.Request;
            }
            return null;
        }
        /// <summary>
        /// Locate a child by its index.
        /// </summary>
        public ConfigNode GetChildAt(int _)
        {
            ConfigNode jr = Response;
            while (_-- > 0 && jr != null) jr = (ConfigNode)jr.Request;
            var Gv = jr;
            return Gv;
        }
        /// <summary>
        /// Insert a node after the child at the given index.
        /// </summary>
        public void InsertAt(ConfigNode d, int PT)
        {
            d.links.Cipher = this;
            var f = GetChildAt(PT);
            InsertAfter(f, d);
        }
        public void AddAt(ConfigNode c, int Q) { InsertAt(c, Q); }
        public string GetText()
        {
            object dOh = AesCounter.FormatValue<object>(textBuffer, 115, 54);
            return dOh as string;
        }
        public void SetText(string Ja)
        {
            textBuffer.SetLength(0);
            textBuffer.Append(Ja);
        }
        public override object Clone()
        {
            var Y = MemberwiseClone();
            return (object)Y;
        }
    }
}
