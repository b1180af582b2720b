/*
 * Turns the per-symbol code lengths held by the base encoder into a DEFLATE-style stream of
 * code-length symbols. Runs of a repeated nonzero length become symbol 16, and runs of zeros
 * become 17 or 18, each with extra bits. BuildCodeLengthSymbols must run first. CountFrequencies
 * then tallies the symbols into a second encoder, and WriteTree emits them with that encoder's
 * codes, each followed by any extra bits.
 */
namespace SFTPConnector10U
{
  internal sealed class CodeLengthEncoder : HuffmanEncoder
  {
    /// <summary>
    /// Parallel arrays indexed by output position hold the symbol, its extra-bit value and the
    /// extra-bit width; only the first SymbolCount entries are meaningful.
    /// </summary>
    internal byte[] CodeLengthSymbols;
    internal int[] ExtraBits;
    internal int[] ExtraBitLengths;
    internal int SymbolCount;

    public CodeLengthEncoder(int b, int d)
      : base(b, d)
    {
      this.SymbolCount = 0;
    }

    /// <summary>
    /// Counts how many consecutive entries starting at index d equal b, stopping after e matches or
    /// at the array end.
    /// </summary>
    private int CountRun(int b, int d, int e)
    {
      int num = 0;
      while (d < this.CodeLengths.Length && num < e && (int) this.CodeLengths[d++] == b)
        ++num;
      int num1 = num;
      return num1;
    }

    public void BuildCodeLengthSymbols()
    {
      int index = 0;
      this.CodeLengthSymbols = new byte[this.CodeLengths.Length];
      this.ExtraBits = new int[this.CodeLengths.Length];
      this.ExtraBitLengths = new int[this.CodeLengths.Length];
      while (index < this.CodeLengths.Length)
      {
        if ((int) this.CodeLengths[index] == 0)
        {
          // Zero runs are capped at 138 (1 + 137), the most symbol 18's seven extra bits can carry
          // as the count minus 11.
          int num1 = 1 + this.CountRun(0, index + 1, 137);
          // A zero run that reaches the end is dropped rather than emitted, so trailing unused
          // symbols cost nothing; a lone 0 is still written if nothing was emitted, so the output
          // is never empty.
          if (index + num1 == this.CodeLengths.Length)
          {
            if (this.SymbolCount == 0)
              this.CodeLengthSymbols[this.SymbolCount++] = (byte) 0;
            break;
          }
          if (num1 >= 11)
          {
            this.ExtraBitLengths[this.SymbolCount] = 7;
            this.ExtraBits[this.SymbolCount] = num1 - 11;
            this.CodeLengthSymbols[this.SymbolCount++] = (byte) 18;
            index += num1;
          }
          else if (num1 >= 3)
          {
            this.ExtraBitLengths[this.SymbolCount] = 3;
            this.ExtraBits[this.SymbolCount] = num1 - 3;
            this.CodeLengthSymbols[this.SymbolCount++] = (byte) 17;
            index += num1;
          }
          else
          {
            this.CodeLengthSymbols[this.SymbolCount++] = (byte) 0;
            ++index;
          }
        }
        else
        {
          // Example: lengths 3,3,3,3,3 give a run of 5, so the 3 is written as is, then 16 with
          // extra value 1 repeats it 4 more times; CountRun's cap of 6 limits one 16 to six
          // repeats.
          int num1 = 1 + this.CountRun((int) this.CodeLengths[index], index + 1, 6);
          this.CodeLengthSymbols[this.SymbolCount++] = this.CodeLengths[index];
          ++index;
          if (num1 >= 4)
          {
            this.ExtraBits[this.SymbolCount] = num1 - 4;
            this.ExtraBitLengths[this.SymbolCount] = 2;
            this.CodeLengthSymbols[this.SymbolCount++] = (byte) 16;
            index += num1 - 1;
          }
        }
      }
    }

    public void WriteTree(BitBuffer b, HuffmanEncoder d)
    {
      d.SetWriter(b);
      for (int index = 0; index < this.SymbolCount; ++index)
      {
        d.WriteSymbol((int) this.CodeLengthSymbols[index]);
        // Only symbols 16, 17 and 18 carry extra bits.
        if ((int) this.CodeLengthSymbols[index] > 15)
          b.WriteBits(this.ExtraBits[index], this.ExtraBitLengths[index]);
      }
    }

    public void CountFrequencies(HuffmanEncoder b)
    {
      for (int index = 0; index < this.SymbolCount; ++index)
        ++b.Frequencies[(int) this.CodeLengthSymbols[index]];
    }

    internal static bool AreStringsEqual<T0, T1>(T0 b, T1 d, char e, short f) where T0 : class where T1 : class
    {
      return ((string) (object) b).Equals((string) (object) d);
    }

    internal sealed class CodeState
    {
      internal bool IsSet;
      internal int Index;

      internal CodeState()
      {
      }
    }
  }
}
