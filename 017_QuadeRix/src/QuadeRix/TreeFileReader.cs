using System;

namespace QuadeRix
{
	/// <summary>
	/// Loads a tree TreeFileWriter saved into an XmlStreamParser, as the tree its parse with
	/// BuildDOM would have built.
	/// </summary>
	internal partial class TreeFileReader
	{
		public void Load(XmlStreamParser parser, string path)
		{
			StreamWrapper stream = null;
			try
			{
				stream = (StreamWrapper)FileWrapper.OpenStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
				byte[] signature = ReadBytes(stream, 2);
				if (signature[0] != TreeWriter.SignatureFirst || signature[1] != TreeWriter.SignatureSecond)
				{
					throw new ConnectionException(204, "Invalid signature found in file");
				}
				parser.Clear();
				parser.SetTreeEnabled(true);
				parser.documentRoot = ReadNode(stream, parser, null, new UntypedList());
			}
			catch (ConnectionException)
			{
				throw;
			}
			catch (Exception ex)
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

		private static XPathNode ReadNode(StreamWrapper stream, XmlStreamParser parser, XPathNode parent, UntypedList namespaces)
		{
			NodeData name = ReadName(stream, namespaces);
			XPathNode node = new XPathNode(parent, name, new UntypedList(), namespaces, 0, 0, parser, 0);
			node.textBuffer.Append(ReadString(stream));
			int attributes = ReadInt(stream);
			for (int i = 0; i < attributes; i++)
			{
				NodeData attribute = ReadName(stream, namespaces);
				node.Namespaces.Add(new ServerEntry(attribute.A, attribute.K, attribute.x, ReadString(stream)));
			}
			int children = ReadInt(stream);
			for (int i = 0; i < children; i++)
			{
				node.AppendChild(ReadNode(stream, parser, node, namespaces));
			}
			return node;
		}

		/// <summary>A written name and its namespace URI; each prefix and URI pair is kept once in the namespace list.</summary>
		private static NodeData ReadName(StreamWrapper stream, UntypedList namespaces)
		{
			string written = ReadString(stream);
			string uri = ReadString(stream);
			int colon = written.IndexOf(':');
			string prefix = colon > 0 ? written.Substring(0, colon) : "";
			for (int i = 0; i < namespaces.CountItems(); i++)
			{
				NodeAttribute known = (NodeAttribute)namespaces.GetAt(i);
				if (known.GetName() == uri && known.GetValue() == prefix)
				{
					return new NodeData(prefix, written.Substring(colon + 1), uri);
				}
			}
			namespaces.Add(new NodeAttribute(uri, prefix));
			return new NodeData(prefix, written.Substring(colon + 1), uri);
		}

		private static string ReadString(StreamWrapper stream)
		{
			byte[] bytes = ReadBytes(stream, ReadInt(stream));
			return EncodingHelper.DecodeRangeText(bytes, 0, bytes.Length);
		}

		private static int ReadInt(StreamWrapper stream)
		{
			int value = EncodingHelper.ReadBigEndianInt(ReadBytes(stream, 4), 0, 4);
			if (value < 0)
			{
				throw new ConnectionException(204, "Invalid length found in file");
			}
			return value;
		}

		private static byte[] ReadBytes(StreamWrapper stream, int count)
		{
			byte[] bytes = new byte[count];
			int total = 0;
			while (total < count)
			{
				int read = stream.ReadBlock(bytes, total, count - total);
				if (read <= 0)
				{
					throw new ConnectionException(204, "Unexpected end of file");
				}
				total += read;
			}
			return bytes;
		}
	}
}
