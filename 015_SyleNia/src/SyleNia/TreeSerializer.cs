namespace SyleNia
{
    internal sealed class TreeSerializer
    {
        public const byte SignatureFirst = 7;
        public const byte SignatureSecond = 2;

        public void Save(XmlTextParser parser, string path)
        {
            ByteStream stream = null;
            bool written = false;
            try
            {
                try
                {
                    stream = (ByteStream)(System.IO.Stream)new System.IO.FileStream(path, System.IO.FileMode.Create);
                    WriteSignature(stream);
                    WriteNode(stream, parser.rootNode as XmlTreeNode);
                    written = true;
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
                    catch (System.IO.IOException ex)
                    {
                        if (written)
                        {
                            throw new SslChainException(ex);
                        }
                    }
                }
            }
        }

        private void WriteSignature(ByteStream stream)
        {
            byte[] signature = { SignatureFirst, SignatureSecond };
            stream.e(signature, 0, signature.Length);
        }

        private void WriteNode(ByteStream stream, XmlTreeNode node)
        {
            WriteString(stream, node.GetLocalName());
            WriteString(stream, node.GetNamespaceUri());
            WriteString(stream, node.TextBuffer.ToString());
            WriteInt(stream, node.Attributes.GetCount());
            for (int i = 0; i < node.Attributes.GetCount(); i++)
            {
                WriteAttribute(stream, (XmlAttribute2)node.Attributes.GetValue(i));
            }
            WriteInt(stream, node.GetOrdinal());
            XmlTreeNode child = node.GetParent() as XmlTreeNode;
            while (!(child == null))
            {
                WriteNode(stream, child);
                child = child.GetNextSibling() as XmlTreeNode;
            }
        }

        private void WriteAttribute(ByteStream stream, XmlAttribute2 attribute)
        {
            string prefix = attribute.GetPrefix();
            if (prefix != null && prefix.Length > 0)
            {
                WriteString(stream, prefix + ":" + attribute.GetQuoteText());
            }
            else
            {
                WriteString(stream, attribute.GetQuoteText());
            }
            WriteString(stream, attribute.GetNamespaceUri());
            WriteString(stream, attribute.GetMajorVersion());
        }

        private void WriteString(ByteStream stream, string text)
        {
            if (text == null || text.Length == 0)
            {
                WriteInt(stream, 0);
            }
            else
            {
                WriteInt(stream, text.Length);
                byte[] bytes = ByteArrayHelper.xE(text);
                stream.e(bytes, 0, bytes.Length);
            }
        }

        private void WriteInt(ByteStream stream, int value)
        {
            byte[] bytes = ByteArrayHelper.tH(value);
            stream.e(bytes, 0, bytes.Length);
        }
    }
}
