/*
 * A node of a Huffman tree merged from a frequency heap. Leaves carry a symbol index, and internal
 * nodes sum their children's frequencies. AssignLengths writes each leaf's depth as its code
 * length.
 */
namespace EltaFen
{
	internal sealed class HuffmanNode
	{
		internal sealed class ScratchState
		{
			internal long[] Values;

			internal int Count;

			internal ScratchState()
			{
			}
		}

		public int Frequency;

		public int LeafIndex;

		public HuffmanNode Left;

		public HuffmanNode Right;

		public HuffmanNode(int frequency, int leafIndex)
		{
			this.Frequency = frequency;
			this.LeafIndex = leafIndex;
			this.Left = null;
			this.Right = null;
		}

		public HuffmanNode(HuffmanNode left, HuffmanNode right)
		{
			this.Left = left;
			this.Right = right;
			this.Frequency = left.Frequency + right.Frequency;
			this.LeafIndex = -1;
		}

		/// <summary>
		/// Any node with a null Left counts as a leaf; internal nodes always have both children.
		/// </summary>
		public void AssignLengths(byte[] lengths, int depth)
		{
			bool flag = this.Left == null;
			if (flag)
			{
				lengths[this.LeafIndex] = (byte)depth;
			}
			else
			{
				this.Left.AssignLengths(lengths, depth + 1);
				this.Right.AssignLengths(lengths, depth + 1);
			}
		}
	}
}
