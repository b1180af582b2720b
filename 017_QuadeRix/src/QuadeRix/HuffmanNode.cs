/*
 * Huffman tree node. Leaves carry a symbol and its weight, while internal nodes sum their
 * children's weights and use symbol -1. WriteCodes walks the finished tree and stores each leaf's
 * depth as that symbol's code length.
 */
namespace QuadeRix
{
    internal sealed class HuffmanNode
    {
        internal sealed class NodeInfo {
            internal string Alias, Comment, Name;
            internal int Length, Order;
        }
        public int Weight;
        public int Symbol;
        public HuffmanNode Left;
        public HuffmanNode Right;
        public HuffmanNode(int weight, int symbol)
        {
            this.Weight = weight;
            this.Symbol = symbol;
            this.Left = null;
            this.Right = null;
        }

        public HuffmanNode(HuffmanNode left, HuffmanNode right)
        {
            this.Left = left;
            this.Right = right;
            this.Weight = left.Weight + right.Weight;
            this.Symbol = -1;
        }

        /// <summary>
        /// A node without Left is a leaf; merged nodes always get both children.
        /// </summary>
        public void WriteCodes(byte[] lengths, int depth)
        {
            if (this.Left == null)
            {
                lengths[this.Symbol] = (byte)depth;
            }
            else
            {
                this.Left.WriteCodes(lengths, depth + 1);
                this.Right.WriteCodes(lengths, depth + 1);
            }
        }
    }
}
