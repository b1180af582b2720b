/*
 * Tree node for building Huffman codes. Leaves carry a symbol and its frequency, while internal
 * nodes carry the sum of their children and symbol -1. AssignLengths records each leaf's depth as
 * its code length.
 */
namespace SFTPConnector10U
{
  internal sealed class HuffmanNode
  {
    public int Frequency;
    public int Symbol;
    public HuffmanNode Left;
    public HuffmanNode Right;

    public HuffmanNode(int a, int b)
    {
      this.Frequency = a;
      this.Symbol = b;
      this.Left = (HuffmanNode) null;
      this.Right = (HuffmanNode) null;
    }

    public HuffmanNode(HuffmanNode a, HuffmanNode b)
    {
      this.Left = a;
      this.Right = b;
      this.Frequency = a.Frequency + b.Frequency;
      this.Symbol = -1;
    }

    public void AssignLengths(byte[] a, int b)
    {
      if (this.Left == null)
      {
        a[this.Symbol] = (byte) b;
      }
      else
      {
        this.Left.AssignLengths(a, b + 1);
        this.Right.AssignLengths(a, b + 1);
      }
    }

    /// <summary>
    /// Returns the enumerator of a as an IDictionaryEnumerator; b and c are not used.
    /// </summary>
    internal static System.Collections.IDictionaryEnumerator GetEntryEnumerator<T>(T a, int b, char c) where T : System.Collections.Hashtable
    {
      System.Collections.IEnumerator enumerator = a.GetEnumerator();
      return (object) enumerator as System.Collections.IDictionaryEnumerator;
    }
  }
}
