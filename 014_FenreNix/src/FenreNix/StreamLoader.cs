/*
 * Reads a tree of PathNode elements from a binary file that starts with a two-byte signature. Each
 * element follows in depth-first order: a name, a namespace URI and a text string, then an
 * attribute count with its attributes, then a child count followed by those children. Integers
 * take four bytes and strings are length-prefixed, with lengths and attribute counts bounded by
 * the file size. ReadNode drives the walk with two stacks instead of recursion. ReadElement builds
 * each node, and CreateName records every prefix/URI pair in one namespaces list that all nodes of
 * the loader share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace FenreNix
{
    internal sealed class StreamLoader
    {
        internal const int IntSize = 4;
        private byte[] intBuffer = new byte[4];
        /// <summary>
        /// Never cleared, so a loader reused for a second file keeps the pairs from the first.
        /// </summary>
        private TrackedArrayList namespaces = new TrackedArrayList();
        /// <summary>
        /// File length, used as the upper bound for string lengths and attribute counts.
        /// </summary>
        private long dataLength;

        public void LoadFile(ParseContext context, string fileName)
        {
            ByteSink stream = null;
            try
            {
                FileStream fileStream = new FileStream(fileName, FileMode.Open);
                stream = (ByteSink)(Stream)fileStream;
                dataLength = fileStream.Length;
                CheckSignature(stream);

                // The context is reset only after the signature check passes, so a file with a bad
                // signature leaves it as it was.
                context.Clear();
                context.SetFilled(true);

                context.root = ReadNode(stream, context, null);
            }
            catch (Exception ex)
            {
                // Every failure, including a CodecException thrown by the readers, is wrapped in a
                // new CodecException.
                throw new CodecException(ex);
            }
            finally
            {
                if (stream != null)
                {
                    // An IOException from Close is swallowed, so it never replaces the result or
                    // exception of the load.
                    try
                    {
                        stream.Close();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void CheckSignature(ByteSink stream)
        {
            byte[] signature = new byte[2];
            int read = stream.Read(signature, 0, signature.Length);
            bool invalid = read != signature.Length;
            // The first two bytes must be 7 and 2; a shorter read or any other values throw.
            if (!invalid)
                invalid = signature[0] != 7 || signature[1] != 2;
            if (!invalid)
                return;

            throw new CodecException(204, "Invalid signature found in file");
        }

        private PathNode ReadNode(ByteSink stream, ParseContext context, PathNode parent)
        {
            PathNode root = ReadElement(stream, context, parent);
            Stack<PathNode> nodes = new Stack<PathNode>();
            Stack<int> remaining = new Stack<int>();
            nodes.Push(root);
            // The two stacks stay the same height: remaining holds how many children are still to
            // be read for the node at the same depth. For a root with children A (which has child
            // A1) and B, the stream order is root, 2, A, 1, A1, 0, B, 0.
            remaining.Push(ReadInt(stream));
            while (nodes.Count > 0)
            {
                int left = remaining.Pop();
                // A count of zero or less finishes that node, and the loop ends when the root is
                // popped.
                if (left <= 0)
                {
                    nodes.Pop();
                    continue;
                }

                remaining.Push(left - 1);
                PathNode node = nodes.Peek();
                PathNode child = ReadElement(stream, context, node);
                node.AppendChild(child);
                nodes.Push(child);
                remaining.Push(ReadInt(stream));
            }

            return root;
        }

        private PathNode ReadElement(ByteSink stream, ParseContext context, PathNode parent)
        {
            string qualifiedName = ReadString(stream);
            string namespaceUri = ReadString(stream);
            QualifiedName name = CreateName(context, qualifiedName, namespaceUri);
            string text = ReadString(stream);

            TrackedArrayList attributes = ReadAttributes(stream, context);
            // Entries receive the attributes and Attributes receive the shared namespaces list;
            // the file supplies no offsets, so 0, 0 and level -1 are passed.
            PathNode node = new PathNode(parent, name, attributes, namespaces, 0, 0, context, -1);
            node.TextBuffer.Append(text);
            return node;
        }

        private TrackedArrayList ReadAttributes(ByteSink stream, ParseContext context)
        {
            // A count below 0 or above the file length throws before any list is allocated.
            int count = ReadInt(stream);
            if (count < 0 || count > dataLength)
                throw new CodecException(204, "Invalid attribute count found in file");

            TrackedArrayList attributes = new TrackedArrayList(count);

            int i = 0;
            while (i < count)
            {
                CollectionHelper.K<ArrayList, object>(attributes, ReadAttribute(stream, context), 931, 976);
                i++;
            }

            return attributes;
        }

        private Cookie ReadAttribute(ByteSink stream, ParseContext context)
        {
            string qualifiedName = ReadString(stream);
            string namespaceUri = ReadString(stream);
            QualifiedName name = CreateName(context, qualifiedName, namespaceUri);
            string value = ReadString(stream);

            Cookie attribute = new Cookie(name.LocalName, name.NamespaceUri, name.Prefix, value);
            return attribute;
        }

        private string ReadString(ByteSink stream)
        {
            int length = ReadInt(stream);
            // A zero length returns an empty string without reading. The decode uses the byte
            // count that this single Read returned, so a short read gives a shorter string rather
            // than an error.
            if (length == 0)
                return "";
            if (length < 0 || length > dataLength)
                throw new CodecException(204, "Invalid string length found in file");

            byte[] bytes = new byte[length];
            length = stream.Read(bytes, 0, length);
            return PemConverter.DecodeRange(bytes, 0, length);
        }

        private QualifiedName CreateName(ParseContext context, string qualifiedName, string namespaceUri)
        {
            string localName = qualifiedName;
            int colon = CertificateStore4.FindCharIndex<string>(qualifiedName, ':', 'ƙ', 'Ƒ');
            string prefix = "";
            // Splits at the first colon only when it is past position 0, so :x keeps the whole
            // text as the local name with an empty prefix.
            if (colon > 0)
            {
                prefix = TextConverter.Substring(qualifiedName, 0, colon);
                localName = TextConverter.TailOf(qualifiedName, colon + 1);
            }

            RegisterNamespace(prefix, namespaceUri);
            object name = context.GetName(qualifiedName, prefix, localName, namespaceUri);

            return (QualifiedName)name;
        }

        private void RegisterNamespace(string prefix, string namespaceUri)
        {
            // Skips a pair that is already present; new pairs store the URI as value and the
            // prefix as name, the layout LookupAttributeValue reads.
            int i = 0;
            while (i < namespaces.CountItems())
            {
                XmlAttribute entry = (XmlAttribute)namespaces.ValueAt(i);
                if (StringMatcher.StringEquals<string, string>(prefix, entry.GetFrameworkName(), '÷', 'ã') &&
                    StringMatcher.StringEquals<string, string>(namespaceUri, entry.GetValue(), 'Τ', 'ΰ'))
                {
                    return;
                }

                i++;
            }

            namespaces.Add(new XmlAttribute(namespaceUri, prefix));
        }

        private int ReadInt(ByteSink stream)
        {
            // Loops because Read may return fewer bytes than asked; a return of zero or less
            // before four bytes are read throws.
            int read = 0;
            while (read < IntSize)
            {
                int n = stream.Read(intBuffer, read, IntSize - read);
                if (n <= 0)
                    throw new CodecException(204, "Unexpected end of file");
                read += n;
            }

            return PemConverter.ReadInt(intBuffer, 0, 4);
        }

        internal static DateTime OffsetDateTime(ref DateTime value, double seconds, int key1, short key2)
        {
            // Returns value.AddSeconds(seconds) only when key1 XOR key2 is 90, otherwise
            // default(DateTime); the ref argument itself is not changed.
            if ((key1 ^ key2) - 90 == 0)
                return value.AddSeconds(seconds);

            return default(DateTime);
        }
    }
}
