using System;
using System.IO;

namespace shared30l
{
	internal sealed class PackageWriter
	{
		public const byte SignatureFirst = 7;
		public const byte SignatureSecond = 2;

        /// <summary>
        /// Any failure, including opening the file, is wrapped in a ServiceException; the stream is
        /// closed either way and close errors are dropped only after a failed write.
        /// </summary>
        public void Save(Archive archive, string path)
        {
            ByteStream stream = null;
            bool written = false;
            try
            {
                stream = (ByteStream)new FileStream(path, FileMode.Create);
                this.WriteSignature(stream);
                XPathNode root = archive.aqh;
                this.WriteNode(stream, root);
                written = true;
            }
            catch (Exception exc)
            {
                throw new ServiceException(exc);
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (IOException e) { if (written) throw new ServiceException(e); }
                }
            }
        }

        private void WriteSignature(ByteStream stream)
        {
            // Must match SignatureFirst and SignatureSecond and the check in
            // PackageReader.ReadSignature.
            byte[] signature = new byte[] { 7, 2 };
            stream.WriteBytesRange(signature, 0, signature.Length);
        }

        /// <summary>
        /// Layout per node: name, namespace, text, attribute count, attributes, child count, then
        /// each child in document order.
        /// </summary>
        private void WriteNode(ByteStream stream, XPathNode node)
        {
            this.WriteString(stream, node.GetLocalName());
            this.WriteString(stream, node.GetNamespaceUri());
            this.WriteString(stream, node.TextValue.h());
            this.WriteInt(stream, node.Attributes.nU());
            int index = 0;
            while (index < node.Attributes.nU())
            {
                PrefixedEntry attribute = (PrefixedEntry)node.Attributes.N(index);
                this.WriteAttribute(stream, attribute);
                index++;
            }
            // The reader trusts this count to know how many child records follow, so it must equal
            // the number of siblings walked below.
            this.WriteInt(stream, node.GetChildNodeCount());
            XPathNode child = node.GetFirstChild();
            while (child != null)
            {
                this.WriteNode(stream, child);
                child = child.GetNextSibling();
            }
        }

        /// <summary>
        /// Not called by Save, so namespace declarations are not written to the file.
        /// </summary>
        private void WriteNamespace(ByteStream stream, NamespaceDeclaration2 declaration)
        {
            this.WriteString(stream, declaration.GetPrefix());
            this.WriteString(stream, declaration.GetValue());
        }

        private void WriteAttribute(ByteStream stream, PrefixedEntry attribute)
        {
            string prefix = attribute.GetPrefix();
            if (prefix != null && StringChecks.e(prefix, 466, 433) > 0)
            {
                // A non-empty prefix is stored joined as "prefix:name"; the reader splits it again
                // at the colon.
                this.WriteString(stream, AsyncResult.ConcatValues(prefix, ':', attribute.GetName(), 677, 654));
            }
            else
            {
                this.WriteString(stream, attribute.GetName());
            }
            this.WriteString(stream, attribute.GetGroup());
            this.WriteString(stream, attribute.GetValue());
        }

        private void WriteString(ByteStream stream, string value)
        {
            // Null and empty strings are both written as length 0 and read back as "", so null
            // does not survive a round trip.
            if (value != null && StringChecks.e(value, 186, 217) != 0)
            {
                // The length field holds this count while the bytes come from a separate
                // conversion; the reader reads exactly this many bytes.
                this.WriteInt(stream, StringChecks.e(value, 101, 6));
                byte[] bytes = ArraySlicer.rU(value);
                stream.WriteBytesRange(bytes, 0, bytes.Length);
            }
            else
            {
                this.WriteInt(stream, 0);
            }
        }

        private void WriteInt(ByteStream stream, int value)
        {
            byte[] bytes = ArraySlicer.rf(value);
            stream.WriteBytesRange(bytes, 0, bytes.Length);
        }

        public PackageWriter()
		{
		}

        internal static void FreeCertChain(IntPtr chain, int key1, int key2)
        {
            while ((key2 ^ key1) != 14)
            {
            }
            nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateChain(chain);
        }
    }

}
