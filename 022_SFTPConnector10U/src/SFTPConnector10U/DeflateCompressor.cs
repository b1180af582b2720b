/*
 * Compresses input with LZ77 over a 65535-byte window and hands literals and matches to a block
 * encoder. FillWindow copies input into the window. CompressWindow and CompressRemaining move
 * matchStart forward, find earlier occurrences of the next bytes through hash chains keyed on
 * three bytes, and pass each literal or (length, distance) pair to the block encoder. When that
 * encoder returns true, ProcessBlock writes the block into the pending bit buffer and drains it to
 * the caller. Once the window is full, FillWindow slides data and hash entries down, keeping 32768
 * bytes of history.
 */
namespace SFTPConnector10U
{
  internal sealed class DeflateCompressor : DeflaterBase
  {
    internal HashtableHelper blockEncoder;
    /// <summary>
    /// Upper limit on the chain entries examined per search; the constructor sets it to 80.
    /// </summary>
    internal int maxChainLength;
    internal int maxMatchLength;
    /// <summary>
    /// hashHead maps a 14-bit hash to the latest window position with that hash, and hashPrev maps
    /// a position to the previous position with the same hash, forming chains. Positions are stored
    /// as shorts and read masked with 0xFFFF; a masked value of 0xFFFF ends a chain.
    /// </summary>
    internal short[] hashHead;
    internal short[] hashPrev;
    /// <summary>
    /// Holds the result of FindMatch and also the length a new candidate must beat, so callers set
    /// it to 0 before a fresh search.
    /// </summary>
    internal int bestMatchLength;
    internal int bestMatchPosition;
    public static int HashSize = 16384;

    private int ComputeHash(int a, int d, int e)
    {
      // Mixes three bytes into 0..16383; for example, bytes 1,2,3 give 64 ^ 16 ^ 3 = 83.
      int num1 = (a << 6 ^ d << 3 ^ e) & 16383;
      int num2 = num1;
      return num2;
    }

    /// <summary>
    /// Pushes position f onto the front of the chain for the hash of a, d and e.
    /// </summary>
    private void InsertHash(int a, int d, int e, int f)
    {
      int num1 = (a << 6 ^ d << 3 ^ e) & 16383;
      short num2 = this.hashHead[num1];
      this.hashHead[num1] = (short) f;
      this.hashPrev[f] = num2;
    }

    /// <summary>
    /// Rebases stored positions after the window moved down by a bytes: with a at 30000, a head of
    /// 40000 becomes 10000, while positions below a no longer exist and become empty.
    /// </summary>
    private void SlideHashTables(int a)
    {
      int index1 = 0;
      while (index1 < DeflateCompressor.HashSize)
      {
        int num1 = (int) this.hashHead[index1] & (int) ushort.MaxValue;
        if (num1 != (int) ushort.MaxValue)
        {
          if (num1 < a)
            this.hashHead[index1] = DeflaterBase.NotSet;
          else
            this.hashHead[index1] -= (short) a;
        }
        ++index1;
      }
      int index2 = a;
      // The chain links are also shifted, so the entry for position index2 moves to index2 - a.
      while (index2 < this.matchStart)
      {
        int num1 = (int) this.hashPrev[index2] & (int) ushort.MaxValue;
        if (num1 == (int) ushort.MaxValue || num1 < a)
          this.hashPrev[index2 - a] = DeflaterBase.NotSet;
        else
          this.hashPrev[index2 - a] = (short) (num1 - a);
        ++index2;
      }
    }

    public DeflateCompressor()
    {
      this.heads = new int[6];
      this.maxChainLength = 80;
      this.heads[0] = 6;
      this.heads[1] = 20;
      this.heads[2] = 45;
      this.heads[3] = 80;
      this.heads[4] = 200;
      this.heads[5] = 1000;
      this.blockEncoder = new HashtableHelper();
      this.pending = new BitBuffer();
      this.state = 0;
      this.totalIn = 0L;
      // The window and hashPrev have 65535 slots, so every position fits in 16 bits without
      // equalling the 0xFFFF end marker.
      this.window = new byte[65535];
      this.matchStart = 0;
      this.blockStart = 0;
      this.hashHead = new short[HashSize];
      int index1 = 0;
      while (index1 < HashSize)
      {
        this.hashHead[index1] = DeflaterBase.NotSet;
        ++index1;
      }
      this.hashPrev = new short[(int) ushort.MaxValue];
      int index2 = 0;
      while (index2 < (int) ushort.MaxValue)
      {
        this.hashPrev[index2] = DeflaterBase.NotSet;
        ++index2;
      }
      this.Reset();
    }

    public override void Reset()
    {
      base.Reset();
      this.blockEncoder.n();
      int index1 = 0;
      while (index1 < HashSize)
      {
        this.hashHead[index1] = DeflaterBase.NotSet;
        ++index1;
      }
      int index2 = 0;
      while (index2 < (int) ushort.MaxValue)
      {
        this.hashPrev[index2] = DeflaterBase.NotSet;
        ++index2;
      }
    }

    /// <summary>
    /// Walks the chain from bucket a, comparing against the bytes at matchStart + d, and records
    /// the longest match found. The walk ends at a candidate more than 32768 bytes back or when the
    /// chain budget runs out.
    /// </summary>
    private void FindMatch(int a, int d)
    {
      int num1 = this.maxChainLength;
      int candidate = (int) this.hashHead[a] & (int) ushort.MaxValue;
      int num2 = this.matchStart + d;
      while (candidate != (int) ushort.MaxValue && candidate >= num2 - 32768 && num1-- > 0)
      {
        // Checks the byte just past the current best length first, because a candidate that
        // differs there cannot beat the best.
        if (this.window[candidate + this.bestMatchLength] == this.window[num2 + this.bestMatchLength])
        {
          int length = 0;
          while (length < this.maxMatchLength && this.window[candidate + length] == this.window[num2 + length])
            ++length;
          if (length > this.bestMatchLength)
          {
            this.bestMatchLength = length;
            this.bestMatchPosition = candidate;
            if (length == this.maxMatchLength)
              return;
          }
        }
        // When the budget runs out, the chain is cut at this candidate.
        if (--num1 == 0)
        {
          this.hashPrev[candidate] = DeflaterBase.NotSet;
          return;
        }
        candidate = (int) this.hashPrev[candidate] & (int) ushort.MaxValue;
      }
    }

    /// <summary>
    /// Handles only positions with at least 259 bytes ahead, which is enough for a 258-byte match
    /// checked one byte later. Returns true when the block encoder signals; if a is false, the
    /// remaining tail is also compressed and true is returned.
    /// </summary>
    private bool CompressWindow(bool a)
    {
      bool flag = false;
      int num1 = this.blockStart - 257 - 2;
      this.maxMatchLength = 258;
      while (this.matchStart < num1)
      {
        int num2 = this.ComputeHash((int) this.window[this.matchStart], (int) this.window[this.matchStart + 1], (int) this.window[this.matchStart + 2]);
        this.bestMatchLength = 0;
        if ((int) this.hashHead[num2] != (int) DeflaterBase.NotSet)
          this.FindMatch(num2, 0);
        // Lazy matching: before a match of 3 or more is used, the search is repeated one byte
        // further on. bestMatchLength is not reset, so only a strictly longer match there replaces
        // it.
        if (this.bestMatchLength > 2)
        {
          int f1 = this.bestMatchLength;
          num2 = this.ComputeHash((int) this.window[this.matchStart + 1], (int) this.window[this.matchStart + 2], (int) this.window[this.matchStart + 3]);
          if ((int) this.hashHead[num2] != (int) DeflaterBase.NotSet)
          {
            this.FindMatch(num2, 1);
            // The later match wins, so the current byte is emitted as a literal and the match is
            // taken from the next position.
            if (f1 < this.bestMatchLength)
            {
              this.InsertHash(this.window[this.matchStart], this.window[this.matchStart + 1], this.window[this.matchStart + 2], this.matchStart);
              if ((flag = this.blockEncoder.V(this.window[this.matchStart++] & (int) byte.MaxValue)))
                return true;
            }
          }
          this.InsertHash(this.window[this.matchStart], this.window[this.matchStart + 1], this.window[this.matchStart + 2], this.matchStart);
          flag = this.blockEncoder.M(this.bestMatchLength, this.matchStart - this.bestMatchPosition);
          int num3 = this.matchStart + this.bestMatchLength;
          ++this.matchStart;
          if (flag)
          {
            // If the encoder signalled, the covered bytes are skipped without hashing.
            this.matchStart = num3;
            return true;
          }
          // Otherwise every position covered by the match is still inserted into the hash chains,
          // so later searches can find it.
          while (this.matchStart < num3)
          {
            int num4 = ((int) this.window[this.matchStart] << 6 ^ (int) this.window[this.matchStart + 1] << 3 ^ (int) this.window[this.matchStart + 2]) & 16383;
            int num5 = (int) this.hashHead[num4];
            this.hashHead[num4] = (short) this.matchStart;
            this.hashPrev[this.matchStart] = (short) num5;
            ++this.matchStart;
          }
        }
        else
        {
          int num10 = ((int) this.window[this.matchStart] << 6 ^ (int) this.window[this.matchStart + 1] << 3 ^ (int) this.window[this.matchStart + 2]) & 16383;
          int num11 = (int) this.hashHead[num10];
          this.hashHead[num10] = (short) this.matchStart;
          this.hashPrev[this.matchStart] = (short) num11;
          if ((flag = this.blockEncoder.V(this.window[this.matchStart++] & (int) byte.MaxValue)))
            return true;
        }
      }
      if (a)
        return false;
      this.CompressRemaining();
      return true;
    }

    /// <summary>
    /// Finishes the last bytes once fewer than 259 remain. The match length is clipped to what is
    /// left, and the final two bytes, too few to hash, are emitted as literals.
    /// </summary>
    private void CompressRemaining()
    {
      bool flag = true;
      while (this.matchStart < this.blockStart - 2)
      {
        int num1 = this.ComputeHash((int) this.window[this.matchStart], (int) this.window[this.matchStart + 1], (int) this.window[this.matchStart + 2]);
        this.bestMatchLength = 0;
        if ((int) this.hashHead[num1] != (int) DeflaterBase.NotSet)
        {
          this.maxMatchLength = this.blockStart - this.matchStart >= 258 ? 258 : this.blockStart - this.matchStart;
          this.FindMatch(num1, 0);
        }
        this.InsertHash(this.window[this.matchStart], this.window[this.matchStart + 1], this.window[this.matchStart + 2], this.matchStart);
        if (this.bestMatchLength >= 3)
        {
          flag = this.blockEncoder.M(this.bestMatchLength, this.matchStart - this.bestMatchPosition);
          int num2 = this.matchStart + this.bestMatchLength;
          ++this.matchStart;
          while (this.matchStart < num2)
          {
            if (this.matchStart < this.blockStart - 2)
              this.InsertHash(this.window[this.matchStart], this.window[this.matchStart + 1], this.window[this.matchStart + 2], this.matchStart);
            ++this.matchStart;
          }
        }
        else
        {
          flag = this.blockEncoder.V(this.window[this.matchStart++] & (int) byte.MaxValue);
        }
        if (flag)
          return;
      }
      while (this.matchStart < this.blockStart)
      {
        flag = this.blockEncoder.V(this.window[this.matchStart++] & (int) byte.MaxValue);
        if (flag)
          return;
      }
    }

    private void FillWindow()
    {
      // When the unread input would not fit and more than 32768 bytes precede matchStart,
      // everything older than matchStart - 32768 is dropped; for example, matchStart 40000 shifts
      // the window by 7232.
      if (this.blockStart + this.inputEnd - this.inputPos >= (int) ushort.MaxValue && this.matchStart > 32768)
      {
        int length = this.matchStart - 32768;
        NetworkHelpers.CopyArray(this.window, length, this.window, 0, this.blockStart - length);
        this.SlideHashTables(length);
        this.matchStart -= length;
        this.blockStart -= length;
      }
      // Appends the smaller of the free window space and the unread input.
      int num = MelmeTro.SftpconnectorOps.Util.GetMinimum((int) ushort.MaxValue - this.blockStart, this.inputEnd - this.inputPos, 339, 'ē');
      NetworkHelpers.CopyArray(this.inputBuffer, this.inputPos, this.window, this.blockStart, num);
      this.blockStart += num;
      this.inputPos += num;
    }

    /// <summary>
    /// Returns the number of output bytes written into a at offset d, at most e. Buffered output is
    /// drained first. Otherwise input is compressed, and a block is written to pending when the
    /// encoder signals or when state is 1 or 3.
    /// </summary>
    public override int ProcessBlock(byte[] a, int d, int e)
    {
      int num;
      if (!this.pending.IsEmpty())
      {
        num = this.ReadOutput(a, d, e);
      }
      else
      {
        if (this.inputPos < this.inputEnd)
          this.FillWindow();
        if (this.matchStart + 257 <= this.blockStart && this.CompressWindow(true))
        {
          this.blockEncoder.H(this.pending, false);
          this.blockEncoder.n();
          num = this.ReadOutput(a, d, e);
        }
        else if (this.state == 1 || this.state == 3)
        {
          this.CompressWindow(false);
          // Not all input was consumed, so a block is emitted and the state is kept for the next
          // call.
          if (this.matchStart != this.blockStart)
          {
            this.blockEncoder.H(this.pending, false);
            this.blockEncoder.n();
            num = this.ReadOutput(a, d, e);
          }
          else
          {
            // The second argument is true only in state 1; afterwards state 1 moves to 2 and state
            // 3 moves to 0.
            this.blockEncoder.H(this.pending, this.state == 1);
            this.blockEncoder.n();
            if (this.state == 1)
              this.pending.FlushBits();
            this.state = this.state == 1 ? 2 : 0;
            num = this.ReadOutput(a, d, e);
          }
        }
        else
        {
          // Only state 2 still calls ReadOutput here; every other state returns 0.
          num = this.state != 2 ? 0 : this.ReadOutput(a, d, e);
        }
      }
      return num;
    }
  }
}
