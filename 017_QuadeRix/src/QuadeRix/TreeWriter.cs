using System;
using System.IO;

namespace QuadeRix
{
    internal sealed class TreeWriter
    {
        public const byte SignatureFirst = 7;
        public const byte SignatureSecond = 2;

        /// <summary>
        /// Creates or truncates the file; any failure while writing is wrapped in a
        /// ConnectionException.
        /// </summary>
        public void Save(XmlParser parser, string path)
        {
            StreamWrapper stream = null;
            bool written = false;
            try
            {
                try
                {
                    stream = (StreamWrapper)FileWrapper.OpenStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    WriteSignature(stream);
                    WriteNode(stream, parser.rootNode as XmlNode);
                    written = true;
                }
                catch (Exception ex)
                {
                    throw new ConnectionException(ex);
                }
            }
            finally
            {
                // The stream is flushed but not closed here; flush errors are swallowed only after a
                // failed write, so they cannot hide the original exception.
                if (stream != null)
                {
                    try
                    {
                        stream.Flush();
                    }
                    catch (IOException ex)
                    {
                        if (written)
                        {
                            throw new ConnectionException(ex);
                        }
                    }
                }
            }
        }

        public void WriteBody(XmlParser parser, StreamWrapper stream)
        {
        }

        /// <summary>
        /// Must match the two bytes TreeReader.CheckSignature expects, 7 then 2.
        /// </summary>
        private void WriteSignature(StreamWrapper stream)
        {
            byte[] signature = new byte[2];
            signature[0] = 7;
            signature[1] = 2;
            stream.WriteBlock(signature, 0, signature.Length);
        }

        /// <summary>
        /// Layout per node: prefix, namespace, text, entry count, entries, child count, then
        /// children depth first; the reader consumes fields in exactly this order.
        /// </summary>
        private void WriteNode(StreamWrapper stream, XmlNode node)
        {
            WriteString(stream, node.GetPrefix());
            WriteString(stream, node.GetNamespace());
            WriteString(stream, node.text.ToText());
            WriteInt(stream, node.children.GetCount());
            for (int i = 0; i < node.children.GetCount(); i++)
            {
                WriteEntry(stream, (PropertyEntry)node.children.GetItem(i));
            }
            // The written child count has to equal the number of siblings walked below, or the
            // reader misaligns every field that follows.
            WriteInt(stream, node.GetChildTotal());
            for (XmlNode child = node.GetOsMajorVersion() as XmlNode; child != null; child = child.GetNextSibling() as XmlNode)
            {
                WriteNode(stream, child);
            }
        }

        private void WriteAttribute(StreamWrapper stream, XmlAttribute attribute)
        {
            WriteString(stream, attribute.GetName());
            WriteString(stream, attribute.GetValue());
        }

        /// <summary>
        /// A non-empty prefix is stored as prefix:key so the reader can split it back at the colon.
        /// </summary>
        private void WriteEntry(StreamWrapper stream, PropertyEntry entry)
        {
            string prefix = entry.GetPrefix();
            if (prefix != null && EncodeStream.GetStringLength<string>(prefix, 413, 426) > 0)
            {
                WriteString(stream, Asn1BitString.JoinValues<object, object, object>(prefix, ':', entry.GetKey(), 598, 566));
            }
            else
            {
                WriteString(stream, entry.GetKey());
            }
            WriteString(stream, entry.GetValue());
            WriteString(stream, entry.GetContent());
        }

        /// <summary>
        /// Strings are written as a length followed by bytes; null and empty both become length 0
        /// and read back as empty.
        /// </summary>
        private void WriteString(StreamWrapper stream, string value)
        {
            if (value == null || EncodeStream.GetStringLength<string>(value, 604, 619) == 0)
            {
                WriteInt(stream, 0);
            }
            else
            {
                // The length written is the string length, not the encoded byte count, so the
                // reader only lines up when each character encodes to one byte.
                WriteInt(stream, EncodeStream.GetStringLength<string>(value, 32, 23));
                byte[] bytes = EncodingHelper.EncodeDefault(value);
                stream.WriteBlock(bytes, 0, bytes.Length);
            }
        }

        private void WriteInt(StreamWrapper stream, int value)
        {
            byte[] bytes = EncodingHelper.GetBytesInt32(value);
            stream.WriteBlock(bytes, 0, bytes.Length);
        }

        internal static void PlaceControl<T0>(T0 control, System.Drawing.Point location, int key1, char key2) where T0 : System.Windows.Forms.Control
        {
            control.Location = location;
        }
    }
}
