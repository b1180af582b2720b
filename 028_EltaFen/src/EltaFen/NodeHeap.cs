/*
 * A binary min-heap of HuffmanNode ordered by Frequency, from which HuffmanTree repeatedly takes
 * the two rarest nodes. It starts with one leaf per nonzero frequency and rejects fewer than two
 * leaves with error 132, which HuffmanTree treats as the single-symbol case.
 */
namespace EltaFen
{
	internal sealed class NodeHeap
	{
		public int HeapSize = 0;

		internal HuffmanNode[] Nodes;

		/// <summary>
		/// capacity bounds Insert; each merge removes two nodes and adds one, so the length of
		/// frequencies suffices. The heap is built bottom-up from the last parent.
		/// </summary>
		public NodeHeap(short[] frequencies, int capacity)
		{
			this.Nodes = new HuffmanNode[capacity];
			this.HeapSize = 0;
			for (int i = 0; i < frequencies.Length; i++)
			{
				bool flag = frequencies[i] != 0;
				if (flag)
				{
					this.Nodes[this.HeapSize++] = new HuffmanNode((int)frequencies[i], i);
				}
			}
			bool flag2 = this.HeapSize < 2;
			if (flag2)
			{
				throw new ArchiveException(132, "Trivial heap exception.");
			}
			for (int j = this.HeapSize / 2 - 1; j >= 0; j--)
			{
				this.SiftDown(j);
			}
		}

		/// <summary>
		/// Missing children count as SentinelFrequency, so they are never chosen. On a tie, the
		/// parent stays in place.
		/// </summary>
		private void SiftDown(int index)
		{
			int left = (2 * index + 1 < this.HeapSize) ? this.Nodes[2 * index + 1].Frequency : NodeHeap.SentinelFrequency;
			int right = (2 * index + 2 < this.HeapSize) ? this.Nodes[2 * index + 2].Frequency : NodeHeap.SentinelFrequency;
			int smallest = index;
			bool flag = left < this.Nodes[index].Frequency;
			if (flag)
			{
				smallest = 2 * index + 1;
			}
			bool flag2 = right < this.Nodes[smallest].Frequency;
			if (flag2)
			{
				smallest = 2 * index + 2;
			}
			bool flag3 = smallest != index;
			if (flag3)
			{
				HuffmanNode node = this.Nodes[index];
				this.Nodes[index] = this.Nodes[smallest];
				this.Nodes[smallest] = node;
				this.SiftDown(smallest);
			}
		}

		/// <summary>
		/// Moves the last node to the root and sifts it down; an empty heap throws error 199.
		/// </summary>
		public HuffmanNode ExtractMin()
		{
			bool flag = this.HeapSize < 1;
			if (flag)
			{
				throw new ArchiveException(199, "extract attempted of empty heap");
			}
			HuffmanNode node = this.Nodes[0];
			this.Nodes[0] = this.Nodes[this.HeapSize - 1];
			this.HeapSize--;
			this.SiftDown(0);
			return node;
		}

		/// <summary>
		/// Sifts up, moving each larger parent down until the new node's slot is found.
		/// </summary>
		public void Insert(HuffmanNode node)
		{
			bool flag = this.HeapSize == this.Nodes.Length;
			if (flag)
			{
				throw new ArchiveException(199, "heap too large");
			}
			this.HeapSize++;
			int index = this.HeapSize - 1;
			while (index > 0 && this.Nodes[(index - 1) / 2].Frequency > node.Frequency)
			{
				this.Nodes[index] = this.Nodes[(index - 1) / 2];
				index = (index - 1) / 2;
			}
			this.Nodes[index] = node;
		}

		public static int SentinelFrequency = 50000000;
	}
}
