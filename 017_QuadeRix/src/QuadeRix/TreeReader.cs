using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace QuadeRix
{
    internal sealed class TreeReader
    {
        internal const int IntByteCount = 4;
        private KeyValueEntry.ByteBox buffers;

        /// <summary>
        /// Only the open is wrapped here; Read handles its own errors and flushes the stream
        /// because closeStream is true.
        /// </summary>
        public void Load(XmlParser parser, string path)
        {
            StreamWrapper stream = null;
            try
            {
                stream = (StreamWrapper)FileWrapper.OpenStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception ex)
            {
                throw new ConnectionException(ex);
            }
            Read(parser, stream, true);
        }

        public void Read(XmlParser parser, StreamWrapper stream, bool closeStream)
        {
            try
            {
                try
                {
                    // The signature is checked before the parser is reset, so a bad file leaves
                    // the parser's existing state alone.
                    CheckSignature(stream);
                    parser.FinalizeParser();
                    parser.SetBuildDom(true);
                    parser.rootNode = ReadNode(stream, parser, null);
                }
                catch (Exception ex)
                {
                    throw new ConnectionException(ex);
                }
            }
            finally
            {
                if (closeStream && stream != null)
                {
                    try
                    {
                        stream.Flush();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void CheckSignature(StreamWrapper stream)
        {
            byte[] signature = new byte[2];
            int read = stream.ReadBlock(signature, 0, signature.Length);
            bool valid = read == signature.Length && signature[0] == 7 && signature[1] == 2;
            if (!valid)
            {
                throw new ConnectionException(204, "Invalid signature found in file");
            }
        }

        /// <summary>
        /// Builds the tree with an explicit stack instead of recursion, so deep files cannot
        /// overflow the call stack. Each entry pairs a node with how many children it still has to
        /// read; when a node reaches 0 it is popped and appended to the node beneath it. The root
        /// is never appended and is returned as is.
        /// </summary>
        private XmlNode ReadNode(StreamWrapper stream, XmlParser parser, XmlNode parent)
        {
            Stack<KeyValuePair<XmlNode, int>> pending = new Stack<KeyValuePair<XmlNode, int>>();
            int childCount;
            XmlNode root = ReadSingleNode(stream, parser, parent, out childCount);
            pending.Push(new KeyValuePair<XmlNode, int>(root, childCount));
            while (pending.Count > 0)
            {
                KeyValuePair<XmlNode, int> top = pending.Pop();
                if (top.Value > 0)
                {
                    // The parent goes back on the stack with one less pending child before its
                    // child is pushed, so the child finishes first.
                    pending.Push(new KeyValuePair<XmlNode, int>(top.Key, top.Value - 1));
                    XmlNode child = ReadSingleNode(stream, parser, top.Key, out childCount);
                    pending.Push(new KeyValuePair<XmlNode, int>(child, childCount));
                }
                else if (pending.Count > 0)
                {
                    pending.Peek().Key.AppendChild(top.Key);
                }
            }
            return root;
        }

        /// <summary>
        /// Reads fields in the writer's order; the child count comes last, after the entries.
        /// </summary>
        private XmlNode ReadSingleNode(StreamWrapper stream, XmlParser parser, XmlNode parent, out int childCount)
        {
            string qualifiedName = ReadString(stream);
            string namespaceUri = ReadString(stream);
            NodeName name = ResolveName(parser, qualifiedName, namespaceUri);
            string text = ReadString(stream);
            ElementList entries = ReadEntries(stream, parser);
            XmlNode node = new XmlNode(parent, name, entries, buffers.items, 0, 0);
            node.text.AppendString(text);
            childCount = ReadLength(stream);
            return node;
        }

        private ElementList ReadEntries(StreamWrapper stream, XmlParser parser)
        {
            int count = ReadLength(stream);
            ElementList entries = new ElementList();
            for (int i = 0; i < count; i++)
            {
                SessionHandler.CollectState<ArrayList, object>(entries, ReadEntry(stream, parser), 566, 595);
            }
            return entries;
        }

        private PropertyEntry ReadEntry(StreamWrapper stream, XmlParser parser)
        {
            string qualifiedName = ReadString(stream);
            string namespaceUri = ReadString(stream);
            NodeName name = ResolveName(parser, qualifiedName, namespaceUri);
            string content = ReadString(stream);
            return new PropertyEntry(name.prefix, name.localName, name.namespaceUri, content);
        }

        private string ReadString(StreamWrapper stream)
        {
            int length = ReadLength(stream);
            if (length == 0)
            {
                return "";
            }
            // Buffers at most 8192 bytes at a time, so a large declared length does not allocate
            // that much before the data is shown to exist.
            byte[] chunk = new byte[Math.Min(length, 8192)];
            MemoryStream data = new MemoryStream();
            int remaining = length;
            while (remaining > 0)
            {
                int read = stream.ReadBlock(chunk, 0, Math.Min(remaining, chunk.Length));
                // A short read before the declared length is treated as a truncated file.
                if (read <= 0)
                {
                    throw new ConnectionException(204, "Unexpected end of file");
                }
                data.Write(chunk, 0, read);
                remaining -= read;
            }
            byte[] bytes = data.ToArray();
            return EncodingHelper.DecodeRangeText(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Negative lengths are rejected so corrupt data fails cleanly instead of causing bad
        /// allocations or loops.
        /// </summary>
        private int ReadLength(StreamWrapper stream)
        {
            int value = ReadInt(stream);
            if (value < 0)
            {
                throw new ConnectionException(204, "Invalid length found in file");
            }
            return value;
        }

        private NodeName ResolveName(XmlParser parser, string qualifiedName, string namespaceUri)
        {
            string localName = qualifiedName;
            string prefix = "";
            int colon = SocketSupport.IndexOfChar<string>(qualifiedName, ':', 546, 612);
            // Splits only when the colon is past the first character; a leading colon leaves the
            // whole string as the local name.
            if (colon > 0)
            {
                prefix = EncodingHelper.Substring(qualifiedName, 0, colon);
                localName = EncodingHelper.SubstringFrom(qualifiedName, colon + 1);
            }
            RegisterNamespace(prefix, namespaceUri);
            return (NodeName)parser.GetOrAddName(qualifiedName, prefix, localName, namespaceUri);
        }

        /// <summary>
        /// Adds each distinct prefix and URI pair once to the shared list handed to every node that
        /// is built.
        /// </summary>
        private void RegisterNamespace(string prefix, string namespaceUri)
        {
            for (int i = 0; i < buffers.items.GetCount(); i++)
            {
                XmlAttribute attribute = (XmlAttribute)buffers.items.GetItem(i);
                if (TextHelper2.Matches<string, string>(prefix, attribute.GetName(), 11, 60) && TextHelper2.Matches<string, string>(namespaceUri, attribute.GetValue(), 261, 306))
                {
                    return;
                }
            }
            buffers.items.Add(new XmlAttribute(namespaceUri, prefix));
        }

        /// <summary>
        /// Loops until all 4 bytes arrive, since one block read may return fewer; the value is then
        /// decoded big-endian.
        /// </summary>
        private int ReadInt(StreamWrapper stream)
        {
            int total = 0;
            while (total < IntByteCount)
            {
                int read = stream.ReadBlock(buffers.bytes, total, IntByteCount - total);
                if (read <= 0)
                {
                    throw new ConnectionException(204, "Unexpected end of file");
                }
                total += read;
            }
            return EncodingHelper.ReadBigEndianInt(buffers.bytes, 0, IntByteCount);
        }

        public TreeReader()
        {
            buffers = new KeyValueEntry.ByteBox();
            buffers.bytes = new byte[IntByteCount];
            buffers.items = new ElementList();
        }
    }
}
