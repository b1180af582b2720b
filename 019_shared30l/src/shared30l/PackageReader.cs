using System;
using System.Collections.Generic;
using System.IO;

namespace shared30l
{
	internal sealed class PackageReader
	{
		/// <summary> The number of bytes in an integer </summary>
		internal const int LengthFieldSize = 4;


		/// <summary>
		/// Opening with FileMode.Open fails on a missing file; the archive is reset before the tree
		/// is read, so a failed read after the signature leaves it partly filled.
		/// </summary>
		public void Load(Archive archive, string path)
		{
			ByteStream stream = null;
			try
			{
				stream = (ByteStream)new FileStream(path, FileMode.Open);
				this.ReadSignature(stream);
				archive.Ye();
				archive.YW(true);
				archive.aqh = this.ReadNode(stream, archive, null);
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
					catch (IOException e)
					{
					} // ignore
				}
			}
		}

        private void ReadSignature(ByteStream stream)
        {
            byte[] signature = new byte[2];
            int read = stream.ReadRange(signature, 0, signature.Length);
            bool valid = read == signature.Length;
            if (valid)
            {
                // The file must begin with bytes 7 then 2, as written by PackageWriter.
                valid = signature[0] == 7 && signature[1] == 2;
            }
            if (!valid)
            {
                throw new ServiceException(204, "Invalid signature found in file");
            }
        }

        /// <summary>
        /// Walks the tree with explicit stacks instead of recursion, so deep nesting cannot
        /// overflow the call stack. Each remaining count says how many children of the node below
        /// it are still to be read.
        /// </summary>
        private XPathNode ReadNode(ByteStream stream, Archive archive, XPathNode parent)
        {
            int count;
            XPathNode root = this.ReadNodeContent(stream, archive, parent, out count);
            Stack<XPathNode> nodes = new Stack<XPathNode>();
            Stack<int> remaining = new Stack<int>();
            nodes.Push(root);
            remaining.Push(count);
            while (nodes.Count > 0)
            {
                XPathNode node = nodes.Peek();
                int left = remaining.Pop();
                if (left > 0)
                {
                    remaining.Push(left - 1);
                    // Children are read in file order, which is the depth-first order the writer
                    // used.
                    XPathNode child = this.ReadNodeContent(stream, archive, node, out count);
                    nodes.Push(child);
                    remaining.Push(count);
                }
                else
                {
                    // A node is attached to its parent only after all its own children are read.
                    nodes.Pop();
                    if (nodes.Count > 0)
                    {
                        nodes.Peek().AppendChild(node);
                    }
                }
            }
            return root;
        }

        private XPathNode ReadNodeContent(ByteStream stream, Archive archive, XPathNode parent, out int count)
        {
            string qualifiedName = this.ReadString(stream);
            string namespaceUri = this.ReadString(stream);
            ResourcePath path = this.ResolveName(archive, qualifiedName, namespaceUri);
            string text = this.ReadString(stream);
            StringList attributes = this.ReadAttributes(stream, archive);
            // All nodes share the one namespace list, so declarations collected later still show
            // in nodes built earlier.
            XPathNode node = new XPathNode(parent, path, attributes, this.namespaces, 0, 0, archive, -1);
            node.TextValue.nq(text);
            count = this.ReadInt(stream);
            return node;
        }

        private StringList ReadAttributes(ByteStream stream, Archive archive)
        {
            int count = this.ReadInt(stream);
            StringList attributes = new StringList(count);
            int index = 0;
            while (index < count)
            {
                Asn1Object.AddOrIndexOf(attributes, this.ReadAttribute(stream, archive), 466, 478);
                index++;
            }
            return attributes;
        }

        private PrefixedEntry ReadAttribute(ByteStream stream, Archive archive)
        {
            string qualifiedName = this.ReadString(stream);
            string namespaceUri = this.ReadString(stream);
            ResourcePath path = this.ResolveName(archive, qualifiedName, namespaceUri);
            string value = this.ReadString(stream);
            PrefixedEntry attribute = new PrefixedEntry(path.Host, path.Prefix, path.Path, value);
            return attribute;
        }

        private string ReadString(ByteStream stream)
        {
            int length = this.ReadInt(stream);
            byte[] bytes;
            string result;
            // A negative length can only come from a damaged file.
            if (length < 0)
            {
                throw new ServiceException(204, "Invalid string length found in file");
            }
            if (length == 0)
            {
                result = "";
            }
            else
            {
                bytes = this.ReadBytes(stream, length);
                result = ArraySlicer.G(bytes, 0, bytes.Length);
            }
            return result;
        }

        private byte[] ReadBytes(ByteStream stream, int length)
        {
            MemoryStream buffer = new MemoryStream();
            // Reads in chunks of at most 8192 bytes so a huge length from a bad file does not
            // allocate the whole buffer at once. Example: length 20000 reads 8192, 8192, 3616.
            byte[] chunk = new byte[Math.Min(length, 8192)];
            int remaining = length;
            while (remaining > 0)
            {
                int read = stream.ReadRange(chunk, 0, Math.Min(remaining, chunk.Length));
                // Stops at end of stream, so the result can be shorter than the length asked for.
                if (read <= 0)
                {
                    break;
                }
                buffer.Write(chunk, 0, read);
                remaining -= read;
            }
            return buffer.ToArray();
        }

        private ResourcePath ResolveName(Archive archive, string qualifiedName, string namespaceUri)
        {
            string localName = qualifiedName;
            int index = AlternatePacket.FindCharIndex(qualifiedName, ':', 945, 957);
            string prefix = "";
            // A colon at index 0 is not treated as a prefix separator, so ":a" keeps the whole
            // text as its local name.
            if (index > 0)
            {
                prefix = AttributeNameMatcher.o(qualifiedName, 0, index);
                localName = AttributeNameMatcher.rm(qualifiedName, index + 1);
            }
            this.AddNamespace(prefix, namespaceUri);
            ResourcePath path = archive.r(qualifiedName, prefix, localName, namespaceUri);
            return path;
        }

        private void AddNamespace(string prefix, string namespaceUri)
        {
            int index = 0;
            while (index < this.namespaces.nU())
            {
                NamespaceDeclaration2 declaration = (NamespaceDeclaration2)this.namespaces.N(index);
                // A pair is added only when no existing declaration has both the same prefix and
                // the same URI.
                if (StringChecks.p(prefix, declaration.GetPrefix(), 926, 1021) && StringChecks.p(namespaceUri, declaration.GetValue(), 755, 656))
                {
                    return;
                }
                index++;
            }
            this.namespaces.Add((object)new NamespaceDeclaration2(namespaceUri, prefix));
        }

        private int ReadInt(ByteStream stream)
        {
            int offset = 0;
            // Loops because a single read may return fewer than 4 bytes; a short file throws here
            // instead of returning a partial value.
            while (offset < 4)
            {
                int read = stream.ReadRange(this.intBuffer, offset, 4 - offset);
                if (read <= 0)
                {
                    throw new ServiceException(204, "Unexpected end of file");
                }
                offset += read;
            }
            int value = ArraySlicer.T(this.intBuffer, 0, 4);
            return value;
        }

        internal static DateTime ToUtcTime(ref DateTime time, int key1, int key2)
        {
            while ((key2 ^ key1) != 104)
            {
            }
            return time.ToUniversalTime();
        }

        private byte[] intBuffer = new byte[4];
		private StringList namespaces = new StringList();
	}

}
