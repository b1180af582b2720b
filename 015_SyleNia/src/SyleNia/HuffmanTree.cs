/*
 * Builds a table-driven Huffman decoder from one code length per symbol, and decodes symbols from
 * a bit input. Build checks that the lengths form a complete code, then fills a 512-slot primary
 * table indexed by 9 lookahead bits, with subtables appended for codes longer than 9 bits.
 * DecodeSymbol peeks bits, follows a subtable pointer when needed and consumes only the bits of
 * the matched code. Two factory methods build the fixed DEFLATE literal and distance trees.
 */
using System.Runtime.InteropServices;
namespace SyleNia
{
 internal sealed class HuffmanTree
 {
    /// <summary>
    /// Also used as a 4-bit mask that extracts the length stored in the low nibble of each table
    /// entry.
    /// </summary>
    public const int MaxCodeBits = 15;
    /// <summary>
    /// Non-negative entries hold symbol &lt;&lt; 4 | code length; negative entries hold -(subtable
    /// start) &lt;&lt; 4 | subtable width in bits.
    /// </summary>
    private short[] table;
    static HuffmanTree()
    {
      AsnResolverElement.RegisterResolver();
    }
    /// <summary>
    /// Returns null if the lengths are rejected with code 101; these fixed lengths sum to 144·256 +
    /// 112·128 + 24·512 + 8·256 = 65536, a complete code.
    /// </summary>
    internal static HuffmanTree CreateFixedLiteralTree()
    {
      HuffmanTree tree;
      try
      {
        byte[] lengths = new byte[288];
        int index = 0;
        while (index < 144)
          lengths[index++] = (byte)8;
        index = 144;
        while (index < 256)
          lengths[index++] = (byte)9;
        index = 256;
        while (index < 280)
          lengths[index++] = (byte)7;
        index = 280;
        while (index < 288)
          lengths[index++] = (byte)8;
        tree = new HuffmanTree(lengths);
      }
      catch (SslChainException ex)
      {
        if (ex.GetCode() == 101)
          return null;
        throw;
      }
      return tree;
    }
    internal static HuffmanTree CreateFixedDistanceTree()
    {
      HuffmanTree tree;
      try
      {
        // 32 codes of 5 bits: 32 × 2048 = 65536.
        byte[] lengths = new byte[32];
        int index = 0;
        while (index < 32)
          lengths[index++] = (byte)5;
        tree = new HuffmanTree(lengths);
      }
      catch (SslChainException ex)
      {
        if (ex.GetCode() == 101)
          return null;
        throw;
      }
      return tree;
    }
   
    internal HuffmanTree(byte[] lengths)
    {
      Build(lengths);
    }
    private void Build(byte[] lengths)
    {
      // blCount[n] counts symbols whose code is n bits long; length 0 marks an unused symbol.
      int[] blCount = new int[16];
      int index = 0;
      while (index < 16)
        blCount[index++] = 0;
    
      int[] nextCode = new int[16];
      for (index = 0; index < 16; index++)
        nextCode[index] = 0;
      for (index = 0; index < lengths.Length; index++)
      {
        if (lengths[index] > 0)
          blCount[(int) lengths[index]]++;
      }
    
      // Codes are kept left-aligned in 16 bits, so each n-bit code advances code by 1 << (16 - n)
      // and a complete set reaches 65536.
      int code = 0;
      int treeSize = 512;
      int bits = 1;
      while (bits <= MaxCodeBits)
      {
        nextCode[bits] = code;
        code += blCount[bits] << (16 - bits);
        // For lengths of 10 or more, the mask keeps the 9-bit prefix, and each new prefix adds
        // 2^(bits-9) subtable slots.
        if (bits >= 10)
        {
          int start = nextCode[bits] & 130944;
          int end = code & 130944;
          treeSize += (end - start) >> (16 - bits);
        }
        bits++;
      }
      // Only totals of 0, 32768 or 65536 pass; other totals mean the lengths oversubscribe or
      // leave the code incomplete.
      if ((code & 32767) != 0 || code > 65536)
        throw new SslChainException(101, "Code lengths don't add up ");
    
      table = new short[treeSize];
      int treePointer = 512;
      // Walking from the longest length down means each 9-bit prefix is first met with its longest
      // code, which fixes that subtable's width; index steps by 128, one prefix at a time.
      for (bits = MaxCodeBits; bits >= 10; bits--)
      {
        int end = code & 130944;
        code -= blCount[bits] << (16 - bits);
        int start = code & 130944;
        for (index = start; index < end; index += 128)
        {
          table[(int) HuffmanEncoder.ReverseBits(index)] = (short) ((-treePointer << 4) | bits);
          treePointer += 1 << (bits - 9);
        }
      }
    
      for (index = 0; index < lengths.Length; index++)
      {
        bits = lengths[index];
        if (bits != 0)
        {
          code = nextCode[bits];
          int reversed = HuffmanEncoder.ReverseBits(code);
          if (bits <= 9)
          {
            // An n-bit code with n ≤ 9 fills every slot whose low n bits match, 2^(9-n) slots; a
            // 7-bit code fills 4.
            do
            {
              table[reversed] = (short) ((index << 4) | bits);
              reversed += 1 << bits;
            } while (reversed < 512);
          }
          else
          {
            // Fetches the pointer stored for this code's 9-bit prefix; the bits above the ninth
            // pick the slots inside that subtable.
            int subTree = table[reversed & 511];
            int treeLength = 1 << (subTree & MaxCodeBits);
            subTree = -(subTree >> 4);
            do
            {
              table[subTree | (reversed >> 9)] = (short) ((index << 4) | bits);
              reversed += 1 << bits;
            } while (reversed < treeLength);
          }
          // Advances to the next left-aligned code of the same length.
          nextCode[bits] = code + (1 << (16 - bits));
        }
      }
    }
    /// <summary>
    /// Returns the next symbol, or -1 without consuming bits when the buffered input ends inside a
    /// code, so the caller can retry once more input arrives. A negative PeekBits result is treated
    /// as too few buffered bits.
    /// </summary>
    public int DecodeSymbol(HashFactory input)
    {
      int lookahead = input.PeekBits(9);
      int entry, subTree, bitLength, available, result;
      if (lookahead >= 0)
      {
        entry = (int) table[lookahead];
        if (entry >= 0)
        {
          input.ConsumeBits(entry & MaxCodeBits);
          result = entry >> 4;
        }
        else
        {
          subTree = -(entry >> 4);
          bitLength = entry & MaxCodeBits;
          lookahead = input.PeekBits(bitLength);
          if (lookahead >= 0)
          {
            entry = (int) table[subTree | (lookahead >> 9)];
            input.ConsumeBits(entry & MaxCodeBits);
            result = entry >> 4;
          }
          else
          {
            // Too few bits for the subtable width: look up with what is buffered and accept only
            // if the matched code fits.
            available = input.GetBitCount();
            lookahead = input.PeekBits(available);
            entry = (int) table[subTree | (lookahead >> 9)];
            if ((entry & MaxCodeBits) <= available)
            {
              input.ConsumeBits(entry & MaxCodeBits);
              result = entry >> 4;
            }
            else
            {
              result = -1;
            }
          }
        }
      }
      else
      {
        available = input.GetBitCount();
        lookahead = input.PeekBits(available);
        entry = (int) table[lookahead];
        if (entry >= 0 && (entry & MaxCodeBits) <= available)
        {
          input.ConsumeBits(entry & MaxCodeBits);
          result = entry >> 4;
        }
        else
        {
          result = -1;
        }
      }
      return result;
    }
    [StructLayout(LayoutKind.Auto)]
    internal struct ValueHolder
    {
      internal BigNumber Value;
    }
 }
}
