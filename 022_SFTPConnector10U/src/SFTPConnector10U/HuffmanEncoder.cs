/*
 * Builds length-limited canonical Huffman codes from symbol frequencies and writes symbols through
 * a bit buffer. EncodeTree builds a tree with NodeHeap, takes the leaf depths as lengths, caps
 * them at MaxBits and then assigns codes. SetWriter must be called before WriteSymbol.
 */
namespace SFTPConnector10U
{
  internal class HuffmanEncoder
  {
    /// <summary>
    /// Maps each 4-bit value to its bit-reversed value, such as 1 (0001) to 8 (1000); the static
    /// constructor derives entries 4 to 15 from the first four by adding 2, 1 or 3.
    /// </summary>
    private static byte[] bitReverseNibbles;
    public byte MaxBits = (byte) 15;
    public short[] Frequencies;
    public short[] Codes;
    public byte[] CodeLengths;
    private BitBuffer writer = null;

    static HuffmanEncoder()
    {
      HuffmanEncoder.bitReverseNibbles = new byte[16];
      HuffmanEncoder.bitReverseNibbles[0] = (byte) 0;
      HuffmanEncoder.bitReverseNibbles[1] = (byte) 8;
      HuffmanEncoder.bitReverseNibbles[2] = (byte) 4;
      HuffmanEncoder.bitReverseNibbles[3] = (byte) 12;
      for (int index = 0; index < 4; ++index)
      {
        HuffmanEncoder.bitReverseNibbles[4 + index] = (byte) ((int) HuffmanEncoder.bitReverseNibbles[index] + 2 & 15);
        HuffmanEncoder.bitReverseNibbles[8 + index] = (byte) ((int) HuffmanEncoder.bitReverseNibbles[index] + 1 & 15);
        HuffmanEncoder.bitReverseNibbles[12 + index] = (byte) ((int) HuffmanEncoder.bitReverseNibbles[index] + 3 & 15);
      }
    }

    /// <summary>
    /// Reverses the low 16 bits of a one nibble at a time; for example, 0x0001 becomes 0x8000.
    /// </summary>
    public static short ReverseBits(int a)
    {
      short num = (short) ((int) HuffmanEncoder.bitReverseNibbles[a & 15] << 12 | (int) HuffmanEncoder.bitReverseNibbles[a >> 4 & 15] << 8 | (int) HuffmanEncoder.bitReverseNibbles[a >> 8 & 15] << 4 | (int) HuffmanEncoder.bitReverseNibbles[a >> 12] & 15);
      return num;
    }

    public HuffmanEncoder(int a, int b)
    {
      this.MaxBits = (byte) b;
      this.Frequencies = new short[a];
      this.Codes = new short[a];
      this.CodeLengths = new byte[a];
      int index = 0;
      while (index < a)
      {
        this.Frequencies[index] = (short) 0;
        this.Codes[index] = (short) 0;
        this.CodeLengths[index] = (byte) 0;
        ++index;
      }
    }

    public void EncodeTree()
    {
      try
      {
        HuffmanNode root = this.BuildTree(this.Frequencies);
        root.AssignLengths(this.CodeLengths, 0);
        short[] lengthCounts = this.LimitCodeLengths(this.CodeLengths);
        this.AssignCodes(this.CodeLengths, lengthCounts);
      }
      catch (SftpException2 ex)
      {
        // Code 132 comes from NodeHeap when fewer than two symbols have a nonzero frequency; any
        // other error is rethrown.
        if (ex.a() != 132)
          throw ex;
        this.AssignSingleCode();
      }
    }

    public void SetWriter(BitBuffer a)
    {
      this.writer = a;
    }

    public void WriteSymbol(int a)
    {
      this.writer.WriteBits(this.Codes[a], this.CodeLengths[a]);
    }

    /// <summary>
    /// Returns one past the last symbol with a nonzero length, with a minimum of 1; for example,
    /// lengths 3,0,2,0 give 3.
    /// </summary>
    public int CountUsedCodes()
    {
      int num = this.CodeLengths.Length - 1;
      while (this.CodeLengths[num] == (byte) 0 && num > 0)
        --num;
      int num1 = num + 1;
      return num1;
    }

    /// <summary>
    /// Repeatedly merges the two lightest nodes until only the root remains.
    /// </summary>
    private HuffmanNode BuildTree(short[] a)
    {
      NodeHeap heap = new NodeHeap(a, a.Length);
      while (heap.Count > 1)
      {
        HuffmanNode ldNode1 = heap.ExtractMin();
        HuffmanNode ldNode2 = heap.ExtractMin();
        heap.Insert(new HuffmanNode(ldNode1, ldNode2));
      }
      HuffmanNode ldNode = heap.ExtractMin();
      return ldNode;
    }

    /// <summary>
    /// Moves codes between lengths in the counts b until the d units of overflow are absorbed. It
    /// then reassigns lengths from a fresh heap: symbols come out lightest first, and the lightest
    /// get the longest lengths, starting at MaxBits.
    /// </summary>
    private void RedistributeOverflow(byte[] a, short[] b, int d)
    {
      int index = (int) this.MaxBits;
      while (true)
      {
        if (b[--index] != (short) 0)
        {
          do
          {
            --b[index];
            ++b[index + 1];
            d -= 1 << (int) this.MaxBits - index;
            ++index;
          }
          while (d > 0 && index < (int) this.MaxBits);
          if (d <= 0)
            break;
        }
      }
      if (d < 0)
      {
        b[(int) this.MaxBits] += (short) (d / 2);
        b[(int) this.MaxBits - 1] -= (short) (d / 2);
      }
      try
      {
        NodeHeap heap = new NodeHeap(this.Frequencies, this.Frequencies.Length);
        int length = (int) this.MaxBits;
        while (length >= 1)
        {
          for (int count = 0; count < (int) b[length]; ++count)
            a[heap.ExtractMin().Symbol] = (byte) length;
          --length;
        }
      }
      catch (SftpException2 ex)
      {
        if (ex.a() == 132)
          throw new SftpException2(199, "Unexpected trivial heap.");
        throw ex;
      }
    }

    /// <summary>
    /// Walks the overlong depths from the deepest up to MaxBits + 1, halving a carry at each level
    /// and adding each level's count plus the carry. An odd carry throws.
    /// </summary>
    private int CountOverflow(byte[] a)
    {
      int num1 = 0;
      int num2 = 0;
      for (int index = (int) this.MaxBits + 100 - 1; index >= (int) this.MaxBits + 1; --index)
      {
        if (num2 % 2 != 0)
          throw new SftpException2(199, "Uneven overflow.");
        num2 /= 2;
        num1 += (int) a[index] + num2;
        num2 += (int) a[index];
      }
      int num3 = num1;
      return num3;
    }

    /// <summary>
    /// Clamps each length above MaxBits to MaxBits and returns the per-length counts. Index 0
    /// counts unused symbols and is cleared in AssignCodes.
    /// </summary>
    private short[] LimitCodeLengths(byte[] a)
    {
      byte[] numArray = new byte[(int) this.MaxBits + 100];
      for (int index = 0; index < (int) this.MaxBits + 100; ++index)
        numArray[index] = (byte) 0;
      bool flag = false;
      short[] numArray1 = new short[(int) this.MaxBits + 1];
      for (int index = 0; index <= (int) this.MaxBits; ++index)
        numArray1[index] = (short) 0;
      for (int index = 0; index < a.Length; ++index)
      {
        if ((int) a[index] > (int) this.MaxBits)
        {
          ++numArray[(int) a[index]];
          a[index] = this.MaxBits;
          flag = true;
        }
        ++numArray1[(int) a[index]];
      }
      if (flag)
        this.RedistributeOverflow(a, numArray1, this.CountOverflow(numArray));
      return numArray1;
    }

    /// <summary>
    /// Assigns canonical codes left-aligned in 16 bits, with each length starting where the shorter
    /// ones ended. For example, lengths 1,2,2 start at 0 and 0x8000 and total 65536, the total a
    /// complete code must reach. Reversing the 16-bit value leaves each l-bit code bit-reversed in
    /// its low l bits.
    /// </summary>
    private void AssignCodes(byte[] a, short[] b)
    {
      int val1 = 0;
      b[0] = (short) 0;
      int[] numArray = new int[(int) this.MaxBits + 1];
      for (int index = 1; index <= (int) this.MaxBits; ++index)
      {
        numArray[index] = val1;
        val1 += (int) b[index] << 16 - index;
      }
      if (val1 != 65536)
        throw new SftpException2(199, "Codes do not add up");
      for (int index = 0; index < a.Length; ++index)
      {
        if ((int) a[index] != 0)
        {
          this.Codes[index] = HuffmanEncoder.ReverseBits(numArray[(int) a[index]]);
          numArray[(int) a[index]] += 1 << 16 - (int) a[index];
        }
      }
    }

    /// <summary>
    /// Fallback when fewer than two symbols are used: the first used symbol, or symbol 0 if none is
    /// used, gets length 1, and Codes is left unchanged.
    /// </summary>
    private void AssignSingleCode()
    {
      int index = 0;
      while (index < this.Frequencies.Length && (int) this.Frequencies[index] == 0)
        ++index;
      if (index != this.Frequencies.Length)
        this.CodeLengths[index] = (byte) 1;
      else
        this.CodeLengths[0] = (byte) 1;
    }
  }
}
