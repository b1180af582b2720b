/*
 * A node of a Huffman tree built from frequencies: leaves carry a symbol, while inner nodes sum
 * their children's frequencies and use symbol -1. AssignCodeLengths walks the tree and records
 * each leaf's depth as its code length.
 */
namespace App.Metadata
{
    internal sealed class HuffmanNode
    {
        public int frequency;
        public int symbol;
        public HuffmanNode left;
        public HuffmanNode right;
        public HuffmanNode(int frequency, int symbol)
        {
            this.frequency = frequency;
            this.symbol = symbol;
            left = null;
            right = null;
        }
        public HuffmanNode(HuffmanNode left, HuffmanNode right)
        {
            this.left = left;
            this.right = right;
            this.frequency = left.frequency + right.frequency;
            this.symbol = -1;
        }
        public void AssignCodeLengths(byte[] lengths, int depth)
        {
            // Leaves are recognised by a null left child.
            if (left == null)
                lengths[this.symbol] = (byte)depth;
            else
            {
                left.AssignCodeLengths(lengths, depth + 1);
                right.AssignCodeLengths(lengths, depth + 1);
            }
        }
    }
}
