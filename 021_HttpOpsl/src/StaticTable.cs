/*
 * Holds an ordered list of header name/value pairs addressed by position, and a binary tree that
 * maps bit sequences to characters. StaticTable fills its list when constructed, with a blank
 * entry at index 0 followed by the header fields listed in Initialize. Its lookups scan from index
 * 1, so the blank entry is never found. HuffmanDecoder builds its tree once from HuffmanCodec's
 * code list, then resolves one code at a time and reports whether the bits reached a symbol.
 */
using System.Collections;

namespace HttpOpsl
{
	internal sealed class StaticTable
	{
		internal sealed class EntryFlags
		{
			internal bool IsStatic;

			internal bool IsReferenced;

			internal EntryFlags()
			{
			}
		}

		/// <summary>
		/// entries.KeyMaterial is the list itself. An entry's position in it is the index used by
		/// GetEntry, InsertEntry and both Find methods.
		/// </summary>
		private XxteaAlgorithm.KeyHolder entries;

		internal StaticTable()
		{
			entries = new XxteaAlgorithm.KeyHolder();
			entries.KeyMaterial = new BracketList();
			// Initialize runs inside the constructor, so a new StaticTable is ready for lookups
			// right away.
			Initialize();
		}

		/// <summary>
		/// Order is the contract here, because each entry's position becomes its index. Reordering,
		/// adding or removing a line shifts every later index. Index 0 is a blank name and value
		/// that the Find methods never return.
		/// </summary>
		public void Initialize()
		{
			Sha224Hash.ClearCollection<ArrayList>(entries.KeyMaterial, 'ϩ', 'ϻ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("", ""), 559, 'Ȍ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":authority", ""), 136, '«');
			// If each call adds one entry, :method GET sits at index 2 and :method POST at index
			// 3.
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":method", "GET"), 519, 'Ȥ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":method", "POST"), 555, 'Ȉ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":path", "/"), 10, ')');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":path", "/index.html"), 392, 'ƫ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":scheme", "http"), 512, 'ȣ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":scheme", "https"), 602, 'ɹ');
			// The seven :status pairs fill indexes 8 through 14, counted the same way from the
			// blank entry at 0.
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":status", "200"), 463, 'Ǭ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":status", "204"), 869, '͆');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":status", "206"), 367, 'Ō');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":status", "304"), 724, '˷');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":status", "400"), 598, 'ɵ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":status", "404"), 12, '/');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField(":status", "500"), 341, 'Ŷ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("accept-charset", ""), 50, '\u0011');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("accept-encoding", "gzip, deflate"), 262, 'ĥ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("accept-language", ""), 870, 'ͅ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("accept-ranges", ""), 559, 'Ȍ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("accept", ""), 6, '%');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("access-control-allow-origin", ""), 698, 'ʙ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("age", ""), 139, '¨');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("allow", ""), 609, 'ɂ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("authorization", ""), 892, '͟');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("cache-control", ""), 447, 'Ɯ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("content-disposition", ""), 509, 'Ǟ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("content-encoding", ""), 916, 'η');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("content-language", ""), 636, 'ɟ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("content-length", ""), 52, '\u0017');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("content-location", ""), 393, 'ƪ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("content-range", ""), 345, 'ź');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("content-type", ""), 932, '·');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("cookie", ""), 160, '\u0083');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("date", ""), 967, 'Ϥ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("etag", ""), 149, '¶');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("expect", ""), 746, 'ˉ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("expires", ""), 823, '̔');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("from", ""), 820, '̗');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("host", ""), 986, 'Ϲ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("if-match", ""), 351, 'ż');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("if-modified-since", ""), 587, 'ɨ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("if-none-match", ""), 236, 'Ï');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("if-range", ""), 560, 'ȓ');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("if-unmodified-since", ""), 21, '6');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("last-modified", ""), 70, 'e');
			SequencePipeline.AddUnique<object, ArrayList>(entries.KeyMaterial, new HeaderField("link", ""), 296, 'ċ');
			// From here entries are appended with plain Add. Counting from the blank at 0,
			// location lands at index 46 and www-authenticate at 61, provided each earlier call
			// added exactly one entry.
			entries.KeyMaterial.Add(new HeaderField("location", ""));
			entries.KeyMaterial.Add(new HeaderField("max-forwards", ""));
			entries.KeyMaterial.Add(new HeaderField("proxy-authenticate", ""));
			entries.KeyMaterial.Add(new HeaderField("proxy-authorization", ""));
			entries.KeyMaterial.Add(new HeaderField("range", ""));
			entries.KeyMaterial.Add(new HeaderField("referer", ""));
			entries.KeyMaterial.Add(new HeaderField("refresh", ""));
			entries.KeyMaterial.Add(new HeaderField("retry-after", ""));
			entries.KeyMaterial.Add(new HeaderField("server", ""));
			entries.KeyMaterial.Add(new HeaderField("set-cookie", ""));
			entries.KeyMaterial.Add(new HeaderField("strict-transport-security", ""));
			entries.KeyMaterial.Add(new HeaderField("transfer-encoding", ""));
			entries.KeyMaterial.Add(new HeaderField("user-agent", ""));
			entries.KeyMaterial.Add(new HeaderField("vary", ""));
			entries.KeyMaterial.Add(new HeaderField("via", ""));
			entries.KeyMaterial.Add(new HeaderField("www-authenticate", ""));
		}

		/// <summary>
		/// The index must lie within the list because it goes straight to GetItem, and index 0
		/// yields the blank entry. The cast expects a HeaderField, which is what Initialize and
		/// InsertEntry pass in.
		/// </summary>
		public HeaderField GetEntry(int index)
		{
			return (HeaderField)entries.KeyMaterial.GetItem(index);
		}

		/// <summary>
		/// If InsertAtIndex behaves like a list insert, later entries move up by one. Indexes
		/// obtained earlier for those entries then point at a different field.
		/// </summary>
		public void InsertEntry(int index, string name, string value)
		{
			entries.KeyMaterial.InsertAtIndex(index, new HeaderField(name, value));
		}

		/// <summary>
		/// A linear scan from 1 that skips the placeholder. An entry counts only when both the name
		/// check and the value check pass, and the first such index is returned. The result is -1
		/// when none pass, including when the list holds only the placeholder.
		/// </summary>
		public int FindExactIndex(HeaderField field)
		{
			int index = 1;
			while (index < entries.KeyMaterial.GetCount())
			{
				if (CharsetComparer.y<string, string>(((HeaderField)entries.KeyMaterial.GetItem(index)).GetName(), field.GetName(), '\u0014', 87) && CharsetComparer.y<string, string>(((HeaderField)entries.KeyMaterial.GetItem(index)).GetValue(), field.GetValue(), 'ǈ', 395))
				{
					return index;
				}
				index++;
			}
			return -1;
		}

		/// <summary>
		/// Works like FindExactIndex but checks only the name. A name listed several times, such as
		/// :status, gives its lowest index, which is 8 in the initial table.
		/// </summary>
		public int FindNameIndex(string name)
		{
			int result = -1;
			int index = 1;
			while (index < entries.KeyMaterial.GetCount())
			{
				if (CharsetComparer.y<string, string>(((HeaderField)entries.KeyMaterial.GetItem(index)).GetName(), name, 'm', 46))
				{
					result = index;
					return result;
				}
				index++;
			}
			return result;
		}
	}

	/// <summary>
	/// A node of the decode tree. Left follows a non-1 bit, Right follows a 1 bit and Parent points
	/// back up. Symbol is read only from nodes that have no children.
	/// </summary>
	internal sealed class HuffmanNode
	{
		internal sealed class CodeInfo
		{
			internal int Length;

			internal int Bits;

			internal int Count;

			internal string Label;

			internal bool IsLeaf;

			internal CodeInfo()
			{
			}
		}

		public HuffmanNode Left;

		public HuffmanNode Right;

		public HuffmanNode Parent;

		public char Symbol;

		internal HuffmanNode(HuffmanNode parent, HuffmanNode left, HuffmanNode right)
		{
			Left = left;
			Right = right;
			Parent = parent;
		}
	}

	internal sealed class HuffmanDecoder
	{
		/// <summary>
		/// The root always exists, even before any code is added, and every decode walk starts from
		/// it.
		/// </summary>
		private HuffmanNode root;

		internal HuffmanDecoder()
		{
			root = new HuffmanNode(null, null, null);
			BuildTree();
		}

		/// <summary>
		/// Adds each of HuffmanCodec's codes in index order. AddCode overwrites Symbol, so a later
		/// code with identical bits would replace an earlier code's symbol.
		/// </summary>
		private void BuildTree()
		{
			int index = 0;
			while (true)
			{
				if (index >= HuffmanCodec.CodeCount())
				{
					return;
				}
				AddCode(HuffmanCodec.GetCode(index), HuffmanCodec.GetCharacter(index));
				index++;
			}
		}

		/// <summary>
		/// Takes one step per element of code, going right on 1 and left on any other value, and
		/// creates missing nodes along the way. The symbol is stored on the node reached at the
		/// end. If one code is a prefix of another, its node gains children, and TryDecodeSymbol
		/// then treats it as incomplete.
		/// </summary>
		private void AddCode(byte[] code, char symbol)
		{
			HuffmanNode node = root;
			for (int i = 0; i < code.Length; i++)
			{
				if (code[i] == 1)
				{
					if (node.Right == null)
					{
						node.Right = new HuffmanNode(node, null, null);
					}
					node = node.Right;
				}
				else
				{
					if (node.Left == null)
					{
						node.Left = new HuffmanNode(node, null, null);
					}
					node = node.Left;
				}
			}
			node.Symbol = symbol;
		}

		/// <summary>
		/// Follows the bits from the root the same way AddCode built the tree. For bits {1,0} the
		/// walk reaches root.Right.Left. If that node has no children, its Symbol is appended and
		/// the result is true.
		/// </summary>
		public bool TryDecodeSymbol(byte[] code, TextBuilder2 output)
		{
			HuffmanNode node = root;
			for (int i = 0; i < code.Length; i++)
			{
				node = ((code[i] == 1) ? node.Right : node.Left);
			}
			bool result;
			// A node with any child means the bits are only a prefix of longer codes, so nothing
			// is appended and the result is false. An empty code stays at the root, which has
			// children once BuildTree has added any code.
			if (node.Left != null || node.Right != null)
			{
				result = false;
			}
			else
			{
				output.Append(node.Symbol);
				result = true;
			}
			return result;
		}
	}
}
