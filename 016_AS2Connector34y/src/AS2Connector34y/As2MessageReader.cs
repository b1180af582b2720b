/*
 * Reads a tree of nodes from a binary file into an XmlParser's DomRoot. The file holds two fixed
 * signature bytes and then nodes in depth-first order. Each node is a tag, a namespace and a text
 * string, an attribute count with three strings per attribute, and a child count. Every string is
 * a four-byte length from ReadInt followed by that many bytes, decoded by
 * CertificateCodec.DecodeDefault. Prefix/namespace pairs collect in payload.Meta, which every node
 * receives and which keeps growing across reads on one instance.
 */
using System;
using System.Collections;
using System.IO;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
    internal sealed class As2MessageReader
    {
        #region Private Declarations
        /// <summary>
        /// Data is the four-byte buffer ReadInt fills; Meta holds the distinct prefix/namespace
        /// pairs recorded by RegisterNamespace.
        /// </summary>
        private LockEntry.Payload payload;
        #endregion

        public As2MessageReader()
        {
            this.payload = new LockEntry.Payload();
            this.payload.Data = new byte[4];
            this.payload.Meta = new SegmentArrayList();
        }

        #region Public Methods
        /// <summary>
        /// A failure to open b is wrapped in ConnectorException2; the stream goes to Read with d
        /// true, so it is closed once parsing ends.
        /// </summary>
        public void LoadFile(XmlParser a, string b)
        {
            EdiStream d = null;
            try
            {
                d = (EdiStream)SafeFile.OpenStream(b, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception ex)
            {
                throw new ConnectorException2(ex);
            }
            Read(a, d, true);
        }

        /// <summary>
        /// The stream is closed afterwards only when d is true, whether or not reading succeeded.
        /// Every failure, including CheckSignature's own ConnectorException2, reaches the caller
        /// wrapped in a new ConnectorException2.
        /// </summary>
        public void Read(XmlParser a, EdiStream b, bool d)
        {
            try
            {
                try
                {
                    // The signature is checked before the parser is touched, so a file with the
                    // wrong header leaves a's DOM state unchanged.
                    CheckSignature(b);
                    a.GetException();
                    a.SetDomMode(true);
                    a.DomRoot = ReadNode(b, a, null);
                }
                catch (Exception ex)
                {
                    throw new ConnectorException2(ex);
                }
            }
            finally {
                if (d && b != null) {
                    // An IOException on close is dropped so it cannot replace an exception already
                    // leaving the try block.
                    try {
                        b.Close();
                    }
                    catch (IOException) {}
                }
            }
        }
        #endregion
        #region Private Methods
        private void CheckSignature(EdiStream a)
        {
            byte[] b = new byte[2];
            
            int d = a.ReadBytes(b, 0, b.Length);
            if ((d != b.Length) || (b[0] != 7) || (b[1] != 2))
            {
                throw new ConnectorException2(204, "Invalid signature found in file");
            }
        }

        private XmlNode2 ReadNode(EdiStream a, XmlParser b, XmlNode2 d)
        {
            // Children are read depth-first with an explicit stack
            int count;
            Stack nodes = new Stack();
            Stack remaining = new Stack();
            nodes.Push(this.ReadNodeContent(a, b, d, out count));
            remaining.Push(count);
            // Trace for a root with count 2 whose two children have count 0. Popping 2 pushes 1
            // and reads child A, then A's 0 pops A and attaches it to the root. Popping 1 pushes 0
            // and reads B the same way. The last 0 pops the root, the node stack is empty, and the
            // root is returned.
            while (true)
            {
                int left = (int)remaining.Pop();
                if (left > 0)
                {
                    remaining.Push(left - 1);
                    XmlNode2 child = this.ReadNodeContent(a, b, (XmlNode2)nodes.Peek(), out count);
                    nodes.Push(child);
                    remaining.Push(count);
                    continue;
                }
                // A node is attached through its parent's AppendTo only after its whole subtree
                // has been read.
                XmlNode2 done = (XmlNode2)nodes.Pop();
                if (nodes.Count == 0)
                {
                    return done;
                }
                ((XmlNode2)nodes.Peek()).AppendTo(done);
            }
        }

        private XmlNode2 ReadNodeContent(EdiStream a, XmlParser b, XmlNode2 d, out int num)
        {
            string tag = this.ReadString(a);
            
            // Get name, value, attributes
            ResourceAddress mapping = this.ResolveName(b, tag, this.ReadString(a));
            String test = this.ReadString(a);
            SegmentArrayList source = this.ReadAttributes(a, b);
            
            XmlNode2 fromCT = new XmlNode2(d, mapping, source, this.payload.Meta, 0, 0);
            fromCT.Text.AppendText(test);

            // Get number of children
            num = this.ReadInt(a);
            return fromCT;
        }

        private SegmentArrayList ReadAttributes(EdiStream a, XmlParser b)
        {
            int num = this.ReadInt(a);
            SegmentArrayList arrayList = new SegmentArrayList();
            int num2 = 0;
            while (num2 < num)
            {
                AdapterInfo.w<object, ArrayList>(arrayList, this.ReadAttribute(a, b), 304, 323);
                num2++;
            }
            return arrayList;
        }

        /// <summary>
        /// The resolved Prefix, BasePath and Namespace become HeaderParameter2's Name2, Section and
        /// Prefix, and the third string becomes Value.
        /// </summary>
        private HeaderParameter2 ReadAttribute(EdiStream a, XmlParser b)
        {
            string key = this.ReadString(a);
            string value = this.ReadString(a);
            ResourceAddress name = this.ResolveName(b, key, value);
            string test = this.ReadString(a);
            HeaderParameter2 fromMT = new HeaderParameter2(name.Prefix, name.BasePath, name.Namespace, test);
            return fromMT;
        }

        /// <summary>
        /// A negative length raises error 204, and zero returns without reading. A length of 20000
        /// requests 8192, 8192 and then 3616 bytes, and decodes the gathered bytes at once.
        /// </summary>
        private String ReadString(EdiStream a)
        {
            string result;
            
            int count = this.ReadInt(a);            
            if (count < 0)
            {
                throw new ConnectorException2(204, "Invalid string length found in file");
            }
            if (count == 0)
            {
                result = "";
            }
            else
            {
                MemoryStream buffer = new MemoryStream();
                byte[] chunk = new byte[Math.Min(count, 8192)];
                int left = count;
                while (left > 0)
                {
                    int read = a.ReadBytes(chunk, 0, Math.Min(left, chunk.Length));
                    if (read <= 0)
                    {
                        break;
                    }
                    buffer.Write(chunk, 0, read);
                    left -= read;
                }
                byte[] array = buffer.ToArray();
                result = CertificateCodec.DecodeDefault(array, 0, array.Length);
            };
            return result;
        }

        /// <summary>
        /// Only a colon above position zero splits: "xs:item" gives prefix "xs" and local part
        /// "item", while ":item" keeps the whole string with an empty prefix.
        /// </summary>
        private ResourceAddress ResolveName(XmlParser a, string b, string d)
        {
            string text = b;
            // Split off the prefix
            int num = EdiElementNode2.IndexOfChar<string>(b, ':', 608, 629);
            string key = "";
            if (num > 0)
            {
                key = CertificateCodec.SliceString(b, 0, num);
                text = CertificateCodec.SkipChars(b, num + 1);
            }
            this.RegisterNamespace(key, d);
            
            ResourceAddress flag = a.AddPrefixEntry(b, key, text, d) as ResourceAddress;
            return flag;
        }

        /// <summary>
        /// Linear scan: a declaration is added only when none stored has both the same prefix A_1
        /// and value A_2. It is constructed value first, prefix second.
        /// </summary>
        private void RegisterNamespace(string A_1, string A_2)
        {
            for (int i = 0; i < this.payload.Meta.CountItems(); i++)
            {
                XmlNamespaceDeclaration declaration = (XmlNamespaceDeclaration)this.payload.Meta.Get(i);
                if (ConnectorBase.AreEqual<string, string>(A_1, declaration.GetPrefixName(), 1001, '\u03d0') && ConnectorBase.AreEqual<string, string>(A_2, declaration.GetValue(), 976, '\u03e9'))
                {
                    return;
                }
            }
            this.payload.Meta.Add(new XmlNamespaceDeclaration(A_2, A_1));
        }

        /// <summary>
        /// Partial reads are accumulated until four bytes are in hand, and running out of input
        /// first raises error 204.
        /// </summary>
        private Int32 ReadInt(EdiStream a)
        {
            int total = 0;
            while (total < 4)
            {
                int read = a.ReadBytes(this.payload.Data, total, 4 - total);
                if (read <= 0)
                {
                    throw new ConnectorException2(204, "Unexpected end of file");
                }
                total += read;
            }
            return CertificateCodec.ReadBigEndianInt(this.payload.Data, 0, 4);
        }
        #endregion //Private Methods
    }
}
