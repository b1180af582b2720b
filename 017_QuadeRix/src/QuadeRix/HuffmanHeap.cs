/*
 * Array-backed binary min-heap of HuffmanNode by Weight, which CodeBuilder uses both to build
 * trees and to rank symbols by frequency. The constructor keeps only symbols with nonzero weight.
 * It throws error 132 when fewer than two remain, which CodeBuilder treats as the one-symbol case.
 */
namespace QuadeRix
{
    internal sealed class HuffmanHeap
    {
        /// <summary>
        /// Used as the weight of a missing child in SiftDown. It is above the 286 × 32767 total
        /// that short frequencies can reach, so an absent child never wins.
        /// </summary>
        public static int SentinelWeight = 50000000;
        internal HuffmanNode[] Nodes;
        public int Count = 0;
        /// <summary>
        /// Swaps pos with its lighter child while that child is strictly lighter, recursing down;
        /// on equal weights the parent stays.
        /// </summary>
        private void SiftDown(int pos)
        {
            int num = (2 * pos + 1 < this.Count) ? this.Nodes[2 * pos + 1].Weight : HuffmanHeap.SentinelWeight;
            int num2 = (2 * pos + 2 < this.Count) ? this.Nodes[2 * pos + 2].Weight : HuffmanHeap.SentinelWeight;
            int num3 = pos;
            if (num < this.Nodes[pos].Weight)
            {
                num3 = 2 * pos + 1;
            }

            if (num2 < this.Nodes[num3].Weight)
            {
                num3 = 2 * pos + 2;
            }

            if (num3 != pos)
            {
                HuffmanNode swap = this.Nodes[pos];
                this.Nodes[pos] = this.Nodes[num3];
                this.Nodes[num3] = swap;
                this.SiftDown(num3);
            }
        }

        public HuffmanHeap(short[] weights, int size)
        {
            this.Nodes = new HuffmanNode[size];
            this.Count = 0;
            for (int num = 0; num < weights.Length; num++)
            {
                if (weights[num] != 0)
                {
                    this.Nodes[this.Count++] = new HuffmanNode((int)weights[num], num);
                }
            }

            if (this.Count < 2)
            {
                throw new ProtocolException(132, "Trivial heap exception.");
            }

            // Heapifies bottom-up from the last parent.
            for (int num = this.Count / 2 - 1; num >= 0; num--)
            {
                this.SiftDown(num);
            }
        }

        /// <summary>
        /// Moves the last node to the root and sifts it down; an empty heap raises error 199.
        /// </summary>
        public HuffmanNode ExtractMin()
        {
            if (this.Count < 1)
            {
                throw new ProtocolException(199, "extract attempted of empty heap");
            }

            HuffmanNode result = this.Nodes[0];
            this.Nodes[0] = this.Nodes[this.Count - 1];
            this.Count--;
            this.SiftDown(0);
            return result;
        }

        /// <summary>
        /// Sifts up by moving heavier parents down into the gap and placing the node where it
        /// stops. BuildTree never hits the full case, since each merge first extracts two nodes.
        /// </summary>
        public void Insert(HuffmanNode node)
        {
            if (this.Count == this.Nodes.Length)
            {
                throw new ProtocolException(199, "heap too large");
            }

            this.Count++;
            int num = this.Count - 1;
            while (num > 0 && this.Nodes[(num - 1) / 2].Weight > node.Weight)
            {
                this.Nodes[num] = this.Nodes[(num - 1) / 2];
                num = (num - 1) / 2;
            }

            this.Nodes[num] = node;
        }
    }
}
