/*
 * Reads the header of a dynamic-Huffman DEFLATE block and turns it into code lengths for the
 * literal/length and distance alphabets. First come three counts, then the 3-bit lengths of the 19
 * code-length codes in the fixed permuted order, then the run-length-coded lengths of both
 * alphabets. ReadHeader keeps its step in state, and DecodeSymbols keeps its progress in position,
 * mode and symbol, so a later call resumes from the saved step. After ReadHeader completes,
 * GetLiterals and GetDistances build trees from the two split arrays.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Runtime.InteropServices;
namespace SyleNia
{
 internal sealed class DynamicBlockReader
 {
    /// <summary>
    /// These name the values of state used by ReadHeader and of mode used by DecodeSymbols; the
    /// methods compare against the literal numbers.
    /// </summary>
    private const int StateLiteralCount = 0;
    private const int StateDistanceCount = 1;
    private const int StateCodeLengthCount = 2;
    private const int StateCodeLengths = 3;
    private const int StateLengths = 4;
    private const int StateDone = 5;
    private const int ModeReadSymbol = 6;
    private const int ModeRepeat = 7;
    /// <summary>
    /// Maps the i-th 3-bit length in the header to the code-length symbol it belongs to; static, so
    /// it is shared and rewritten by every constructor.
    /// </summary>
    private static int[] codeOrder;
    private int literalCount;
    private int distanceCount;
    private byte[] literalLengths;
    private byte[] distanceLengths;
    private byte[] allLengths;
    private byte[] codeLengthLengths;
    private HuffmanTree codeLengthTree;
    /// <summary>
    /// position is the next index to fill in the array being built; symbol survives across calls
    /// while mode is 7.
    /// </summary>
    internal int position, symbol, state, mode, codeLengthCount;
    internal byte spare = 0;
    static DynamicBlockReader()
    {
      AsnResolverElement.RegisterResolver();
      codeOrder = new int[19];
    }
    public int[] BuildCodeOrder()
    {
      int[] order;
      order = new int[]
      {
        16,
        17,
        18,
        0,
        8,
        7,
        9,
        6,
        10,
        5,
        11,
        4,
        12,
        3,
        13,
        2,
        14,
        1,
        15
      };
      return order;
    }
    public DynamicBlockReader()
    {
      codeOrder = BuildCodeOrder();
      state = 0;
    }
    
    /// <summary>
    /// Fills lengths from position onward; symbols 0–15 are lengths themselves, 16 repeats the
    /// previous length, and 17 and 18 write runs of zeros. Returns false when input runs short,
    /// leaving position, mode and symbol set so that the next call continues.
    /// </summary>
    internal bool DecodeSymbols(HashFactory input, byte[] lengths, HuffmanTree tree)
    {
      while (position < lengths.Length)
      {
        // In mode 7 the symbol was decoded earlier but its extra bits were missing, so only the
        // extra bits are read again.
        if (mode == 6)
        {
          symbol = tree.DecodeSymbol(input);
          if (symbol == -1)
            return false;
          mode = 7;
        }
        switch (symbol)
        {
          case 16:
          {
            byte previous = lengths[position - 1];
            // Two extra bits give 3–6 copies; a missing read yields -1, so count 2 signals no
            // input and mode stays 7.
            int count = 3 + input.TryReadBits(2);
            if (count == 2)
              return false;
            mode = 6;
            for (int i = 0; i < count; i++)
              lengths[position++] = previous;
            break;
          }
          case 17:
          {
            // Three extra bits give 3–10 zeros, for example bits 101 give 8.
            int count = 3 + input.TryReadBits(3);
            if (count == 2)
              return false;
            mode = 6;
            for (int i = 0; i < count; i++)
              lengths[position++] = 0;
            break;
          }
          case 18:
          {
            // Seven extra bits give 11–138 zeros; a missing read leaves count at 10.
            int count = 11 + input.TryReadBits(7);
            if (count == 10)
              return false;
            mode = 6;
            for (int i = 0; i < count; i++)
              lengths[position++] = 0;
            break;
          }
          default:
          {
            lengths[position++] = (byte)symbol;
            mode = 6;
            break;
          }
        }
      }
      return true;
    }
    public void ReadHeader(HashFactory input)
    {
      int bits;
      try
      {
        if (state == 0)
        {
          // Literal/length count ranges 257–288, distance count 1–32.
          literalCount = input.ReadBits(5) + 257;
          state = 1;
        }
        if (state == 1)
        {
          distanceCount = input.ReadBits(5) + 1;
          state = 2;
          // One combined array is used because a repeat run may cross from literal lengths into
          // distance lengths.
          allLengths = new byte[literalCount + distanceCount];
        }
        if (state == 2)
        {
          // Between 4 and 19 code-length lengths follow, 3 bits each.
          codeLengthCount = input.ReadBits(4) + 4;
          codeLengthLengths = new byte[19];
          position = 0;
          state = 3;
        }
        if (state == 3)
        {
          while (position < codeLengthCount)
          {
            bits = input.TryReadBits(3);
            if (bits == -1)
              throw new SslChainException(130, "Out of input");
            // Example: with codeLengthCount 4 the values go to symbols 16, 17, 18 and 0; symbols
            // never reached keep length 0.
            codeLengthLengths[codeOrder[position]] = (byte)bits;
            position++;
          }
          codeLengthTree = new HuffmanTree(codeLengthLengths);
          position = 0;
          state = 4;
          mode = 6;
        }
        if (state == 4)
        {
          if (!DecodeSymbols(input, allLengths, codeLengthTree))
            throw new SslChainException(130, "Out of input");
          // The first literalCount entries of allLengths are the literal/length lengths and the
          // remaining distanceCount entries the distance lengths.
          literalLengths = new byte[literalCount];
          distanceLengths = new byte[distanceCount];
          ArrayUtil.p(allLengths, 0, literalLengths, 0, literalLengths.Length);
          ArrayUtil.p(allLengths, literalLengths.Length, distanceLengths, 0, distanceLengths.Length);
        }
      }
      catch (Exception ex)
      {
        // Out-of-input (code 130) passes through unchanged so callers can retry; any other
        // failure, such as an index past an array from bad lengths, becomes code 101.
        if (ex is SslChainException)
          throw;
        throw new SslChainException(101, "Error in file header");
      }
    }
    /// <summary>
    /// Builds a new tree on each call from the lengths stored by ReadHeader.
    /// </summary>
    public HuffmanTree GetLiterals()
    {
      return new HuffmanTree(literalLengths);
    }
    public HuffmanTree GetDistances()
    {
      return new HuffmanTree(distanceLengths);
    }
 }
}
