/*
 * A priority queue of HuffmanNode ordered by frequency, kept as an array binary heap in which node
 * i has children 2i+1 and 2i+2. The constructor makes a leaf for each nonzero frequency, using the
 * array index as its symbol, and heapifies. ExtractMin and Insert keep the smallest frequency at
 * the root.
 */
namespace App.Metadata
{
    internal sealed class MinHeap
    {
        internal HuffmanNode[] nodes;
        public int count = 0;
        /// <summary>
        /// Frequency assumed for a child index at or past count, high enough that such a child is
        /// never chosen.
        /// </summary>
        public static int MaxFrequency = 50000000;
        public MinHeap(short[] frequencies, int capacity)
        {
            nodes = new HuffmanNode[capacity];
            this.count = 0;
            for (int i = 0; i < frequencies.Length; i++)
            {
                if (frequencies[i] != 0)
                    nodes[this.count++] = new HuffmanNode(frequencies[i], i);
            }
            // Fewer than two used symbols cannot form a tree, which is signalled with code 132.
            if (this.count < 2)
                throw new ArchiveException(132, "Trivial heap exception.");
            // Sifts down from the last parent to the root to build the heap.
            for (int i = (this.count / 2) - 1; i >= 0; i--)
                SiftDown(i);
        }
        private void SiftDown(int index)
        {
            int leftFrequency = (2 * index + 1 < this.count) ? nodes[2 * index + 1].frequency : MinHeap.MaxFrequency;
            int rightFrequency = (2 * index + 2 < this.count) ? nodes[2 * index + 2].frequency : MinHeap.MaxFrequency;
            int smallest = index;
            if (leftFrequency < nodes[index].frequency)
                smallest = 2 * index + 1;
            if (rightFrequency < nodes[smallest].frequency)
                smallest = 2 * index + 2;
            if (smallest != index)
            {
                HuffmanNode temp = nodes[index];
                nodes[index] = nodes[smallest];
                nodes[smallest] = temp;
                SiftDown(smallest);
            }
        }
        /// <summary>
        /// The last node moves to the root and sinks to restore order; an empty heap throws 199.
        /// </summary>
        public HuffmanNode ExtractMin()
        {
            if (this.count < 1)
                throw new ArchiveException(199, "extract attempted of empty heap");
            HuffmanNode min = nodes[0];
            nodes[0] = nodes[this.count - 1];
            this.count--;
            SiftDown(0);
            return min;
        }
        /// <summary>
        /// Moves larger parents down into the hole and then places node; a full array throws 199.
        /// </summary>
        public void Insert(HuffmanNode node)
        {
            if (count == nodes.Length)
                throw new ArchiveException(199, "heap too large");
            int index = count++;
            while (index > 0 && nodes[(index - 1) / 2].frequency > node.frequency)
            {
                nodes[index] = nodes[(index - 1) / 2];
                index = (index - 1) / 2;
            }
            nodes[index] = node;
        }
    }
}
