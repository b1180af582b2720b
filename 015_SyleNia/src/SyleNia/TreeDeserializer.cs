namespace SyleNia
{
    internal sealed class TreeDeserializer
    {
        internal const int IntSize = 4;
        private const int MinAttributeSize = 3 * IntSize;
        private const int MinNodeSize = 5 * IntSize;

        public void Load(XmlTextParser parser, string path)
        {
            ByteStream stream = null;
            try
            {
                try
                {
                    System.IO.FileStream file = new System.IO.FileStream(path, System.IO.FileMode.Open);
                    remaining = file.Length;
                    stream = (ByteStream)(System.IO.Stream)file;
                    ReadSignature(stream);
                    parser.ResetParser();
                    parser.SetBuildDom(true);
                    parser.rootNode = ReadNode(stream, parser, null);
                }
                catch (System.Exception ex)
                {
                    throw new SslChainException(ex);
                }
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.b();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        private void ReadSignature(ByteStream stream)
        {
            byte[] signature = new byte[2];
            int read = ReadBytes(stream, signature, signature.Length);
            if (read != signature.Length || signature[0] != TreeSerializer.SignatureFirst || signature[1] != TreeSerializer.SignatureSecond)
            {
                throw new SslChainException(204, "Invalid signature found in file");
            }
        }

        private XmlTreeNode ReadNode(ByteStream stream, XmlTextParser parser, XmlTreeNode parent)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            string qualifiedName = ReadString(stream);
            string namespaceUri = ReadString(stream);
            ServerAddress name = ResolveName(parser, qualifiedName, namespaceUri);
            string text = ReadString(stream);
            ObjectList attributes = ReadAttributes(stream, parser);
            XmlTreeNode node = new XmlTreeNode(parent, name, attributes, namespaces, 0, 0, parser, -1);
            node.TextBuffer.MM(text);
            int childCount = ReadInt(stream);
            if (childCount < 0 || childCount > remaining / MinNodeSize)
            {
                throw new SslChainException(204, "Invalid child count found in file");
            }
            for (int i = 0; i < childCount; i++)
            {
                XmlTreeNode child = ReadNode(stream, parser, node);
                node.AppendChild(child);
            }
            return node;
        }

        private ObjectList ReadAttributes(ByteStream stream, XmlTextParser parser)
        {
            int count = ReadInt(stream);
            if (count < 0 || count > remaining / MinAttributeSize)
            {
                throw new SslChainException(204, "Invalid attribute count found in file");
            }
            ObjectList attributes = new ObjectList(count);
            for (int i = 0; i < count; i++)
            {
                attributes.Add(ReadAttribute(stream, parser));
            }
            return attributes;
        }

        private XmlAttribute2 ReadAttribute(ByteStream stream, XmlTextParser parser)
        {
            string qualifiedName = ReadString(stream);
            string namespaceUri = ReadString(stream);
            ServerAddress name = ResolveName(parser, qualifiedName, namespaceUri);
            string value = ReadString(stream);
            XmlAttribute2 attribute = new XmlAttribute2(name.Name, name.BasePath, name.Address, value);
            return attribute;
        }

        private string ReadString(ByteStream stream)
        {
            int length = ReadInt(stream);
            if (length == 0)
            {
                return "";
            }
            if (length < 0 || length > remaining)
            {
                throw new SslChainException(204, "Invalid string length found in file");
            }
            byte[] bytes = new byte[length];
            length = ReadBytes(stream, bytes, length);
            return ByteArrayHelper.G(bytes, 0, length);
        }

        private ServerAddress ResolveName(XmlTextParser parser, string qualifiedName, string namespaceUri)
        {
            string localName = qualifiedName;
            int colon = qualifiedName.IndexOf(':');
            string prefix = "";
            if (colon > 0)
            {
                prefix = TextCodec.Slice(qualifiedName, 0, colon);
                localName = TextCodec.SubstringFrom(qualifiedName, colon + 1);
            }
            RegisterNamespace(prefix, namespaceUri);
            return parser.RegisterElement(qualifiedName, prefix, localName, namespaceUri);
        }

        private void RegisterNamespace(string prefix, string namespaceUri)
        {
            for (int i = 0; i < namespaces.GetCount(); i++)
            {
                XmlAttribute known = (XmlAttribute)namespaces.GetValue(i);
                if (prefix.Equals(known.GetRuntimeName()) && namespaceUri.Equals(known.GetValue()))
                {
                    return;
                }
            }
            namespaces.Add(new XmlAttribute(namespaceUri, prefix));
        }

        private int ReadInt(ByteStream stream)
        {
            if (ReadBytes(stream, intBuffer, IntSize) != IntSize)
            {
                throw new SslChainException(204, "Unexpected end of file");
            }
            int value = ByteArrayHelper.p(intBuffer, 0, IntSize);
            return value;
        }

        private int ReadBytes(ByteStream stream, byte[] buffer, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.K(buffer, total, count - total);
                if (read <= 0)
                {
                    break;
                }
                total += read;
            }
            remaining -= total;
            return total;
        }

        private byte[] intBuffer = new byte[IntSize];
        private long remaining;
        private ObjectList namespaces = new ObjectList();
    }
}
