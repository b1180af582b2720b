/*
 * Binary min-heap of HuffmanNode ordered by Frequency, built from the nonzero entries of a
 * frequency array, with each leaf keeping its array index as its symbol. Fewer than two such
 * entries throws error 132, which HuffmanEncoder treats as the single-symbol case. Capacity equals
 * the array length, and BuildTree removes two nodes before each insert, so that capacity is not
 * exceeded there.
 */
using System;

namespace SFTPConnector10U
{
  internal sealed class NodeHeap
  {
    internal HuffmanNode[] Nodes;
    public int Count = 0;
    public static int SentinelWeight = 50000000;

    public NodeHeap(short[] a, int b)
    {
      this.Nodes = new HuffmanNode[b];
      this.Count = 0;
      int index = 0;
      while (index < a.Length)
      {
        if (a[index] != (short) 0)
          this.Nodes[this.Count++] = new HuffmanNode((int) a[index], index);
        ++index;
      }
      if (this.Count < 2)
        throw new SftpException2(132, "Trivial heap exception.");
      // Heapifies from the last parent down to the root.
      int index2 = this.Count / 2 - 1;
      while (index2 >= 0)
      {
        this.SiftDown(index2);
        --index2;
      }
    }

    private void SiftDown(int a)
    {
      // A missing child counts as SentinelWeight so it never wins the comparison; with equal
      // weights the parent stays in place.
      int num1 = 2 * a + 1 < this.Count ? this.Nodes[2 * a + 1].Frequency : NodeHeap.SentinelWeight;
      int num2 = 2 * a + 2 < this.Count ? this.Nodes[2 * a + 2].Frequency : NodeHeap.SentinelWeight;
      int index1 = a;
      if (num1 < this.Nodes[a].Frequency)
        index1 = 2 * a + 1;
      if (num2 < this.Nodes[index1].Frequency)
        index1 = 2 * a + 2;
      if (index1 == a)
        return;
      HuffmanNode node = this.Nodes[a];
      this.Nodes[a] = this.Nodes[index1];
      this.Nodes[index1] = node;
      this.SiftDown(index1);
    }

    public HuffmanNode ExtractMin()
    {
      if (this.Count < 1)
        throw new SftpException2(199, "extract attempted of empty heap");
      object obj1 = (object) this.Nodes[0];
      this.Nodes[0] = this.Nodes[this.Count - 1];
      --this.Count;
      this.SiftDown(0);
      object obj2 = obj1;
      return (HuffmanNode) obj2;
    }

    public void Insert(HuffmanNode a)
    {
      if (this.Count == this.Nodes.Length)
        throw new SftpException2(199, "heap too large");
      ++this.Count;
      int index = this.Count - 1;
      // Sifts the new node up from the end while its parent is heavier.
      while (index > 0 && this.Nodes[(index - 1) / 2].Frequency > a.Frequency)
      {
        this.Nodes[index] = this.Nodes[(index - 1) / 2];
        index = (index - 1) / 2;
      }
      this.Nodes[index] = a;
    }
  }
}
