/*
 * Huffman tree node: leaves hold a symbol and its weight, internal nodes hold -1 and the sum of
 * their children's weights. WriteCodes stores each leaf's depth, its code length, at its symbol
 * index.
 */
using SyleNia;

namespace SyleNia
{
	internal sealed class HuffmanNode
	{
		public int Weight;

		public int Symbol;

		public HuffmanNode Left;

		public HuffmanNode Right;

		public HuffmanNode(int a, int b)
		{
			this.Weight = a;
			this.Symbol = b;
			this.Left = null;
			this.Right = null;
		}

		public HuffmanNode(HuffmanNode a, HuffmanNode b)
		{
			this.Left = a;
			this.Right = b;
			this.Weight = a.Weight + b.Weight;
			this.Symbol = -1;
		}

		public void WriteCodes(byte[] a, int b)
		{
			bool c = this.Left == null;
			if (c)
			{
				a[this.Symbol] = (byte)b;
			}
			else
			{
				this.Left.WriteCodes(a, b + 1);
				this.Right.WriteCodes(a, b + 1);
			}
		}

		static HuffmanNode()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
