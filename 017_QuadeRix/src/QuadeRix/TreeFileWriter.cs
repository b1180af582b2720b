namespace QuadeRix
{
	/// <summary>
	/// Saves the tree XmlStreamParser built while parsing (BuildDOM) to a file in the layout
	/// TreeWriter gives XmlParser's trees: the signature 7, 2, then per node its written name,
	/// namespace URI, text, attribute count, the attributes (written name, namespace URI, value),
	/// child count and the children depth first. Strings are a big-endian length and the bytes.
	/// </summary>
	internal sealed partial class TreeFileWriter
	{
		public void Save(XmlStreamParser parser, string path)
		{
			StreamWrapper stream = null;
			try
			{
				stream = (StreamWrapper)FileWrapper.OpenStream(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read);
				stream.WriteBlock(new byte[] { TreeWriter.SignatureFirst, TreeWriter.SignatureSecond }, 0, 2);
				WriteNode(stream, parser.documentRoot);
			}
			catch (System.Exception ex)
			{
				throw new ConnectionException(ex);
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		private static void WriteNode(StreamWrapper stream, XPathNode node)
		{
			WriteString(stream, node.GetName());
			WriteString(stream, node.GetNamespaceUri());
			WriteString(stream, node.textBuffer.ToString());
			WriteInt(stream, node.Namespaces.CountItems());
			for (int i = 0; i < node.Namespaces.CountItems(); i++)
			{
				ServerEntry attribute = (ServerEntry)node.Namespaces.GetAt(i);
				WriteString(stream, string.IsNullOrEmpty(attribute.Namespace) ? attribute.GetKey() : attribute.Namespace + ":" + attribute.GetKey());
				WriteString(stream, attribute.GetAddress());
				WriteString(stream, attribute.GetExtra());
			}
			WriteInt(stream, node.GetCount());
			for (XPathNode child = node.firstChild; child != null; child = child.nextSibling)
			{
				WriteNode(stream, child);
			}
		}

		private static void WriteString(StreamWrapper stream, string value)
		{
			byte[] bytes = EncodingHelper.EncodeDefault(value ?? "");
			WriteInt(stream, bytes.Length);
			stream.WriteBlock(bytes, 0, bytes.Length);
		}

		private static void WriteInt(StreamWrapper stream, int value)
		{
			byte[] bytes = EncodingHelper.GetBytesInt32(value);
			stream.WriteBlock(bytes, 0, bytes.Length);
		}

		/// <summary>Encryptor's buffers: the encrypted text (Target), its trace (Source) and the pending cipher bytes (Header).</summary>
		internal sealed class WriteContext
		{
			internal TextBuffer2 Target = new TextBuffer2();
			internal TextBuffer2 Source = new TextBuffer2();
			internal ByteBuffer Header = new ByteBuffer();
		}
	}
}
