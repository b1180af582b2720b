/*
 * Computes a RIPEMD-160 digest as a .NET HashAlgorithm: HashCore adds counts and bytes to a
 * 64-byte buffer, and each full buffer becomes sixteen little-endian words for ProcessBlock.
 * ProcessBlock runs two parallel lines of 80 steps over copies of the five-word chaining state,
 * then folds both lines back into that state. HashFinal pads whatever is still buffered, appends
 * the 64-bit bit length, runs one or two last blocks and writes the state out as 20 bytes.
 * Initialize must reset the counters and state before a new message, because HashCore and
 * HashFinal both change them in place.
 */
using System;
using System.Security.Cryptography;

namespace App.Metadata
{
  /// <summary>
  /// Holds one running digest at a time; Clone copies the whole mid-stream state so a prefix can be
  /// hashed once and finished along several paths.
  /// </summary>
  sealed class RipeMd160Algorithm : HashAlgorithm, ICloneable
  {
    /// <summary>
    /// Counts how many times byteCount has passed 2^32 bytes; HashFinal shifts it left by 3 to form
    /// the high bits of the message bit length.
    /// </summary>
    private int lengthHigh = 0;
    /// <summary>
    /// Low 32 bits of the total byte count, kept in 0..4294967295 by HashCore; because 2^32 is a
    /// multiple of 64, its low six bits always match bufferOffset.
    /// </summary>
    private long byteCount = 0L;
    /// <summary>
    /// Number of bytes in buffer that are still waiting for a full 64-byte block; between calls it
    /// stays in 0..63.
    /// </summary>
    private int bufferOffset = 0;
    /// <summary>
    /// One 64-byte block of input, filled by HashCore and read as sixteen words by ProcessBuffer.
    /// </summary>
    private byte[] buffer = new byte[64];
    /// <summary>
    /// The five 32-bit chaining words; ProcessBlock updates them after each block and HashFinal
    /// serialises them as the digest.
    /// </summary>
    private uint[] state = new uint[5];

    public RipeMd160Algorithm()
    {
      // 160 bits gives the 20-byte HashValue array allocated in HashFinal.
      HashSizeValue = 160;
      try
      {
        Initialize();
      }
      catch (Exception ex)
      {
        // Suppress exceptions
      }
    }

    /// <summary>
    /// Builds a fresh instance, whose constructor runs Initialize first, and then overwrites every
    /// counter and array entry with this object's values.
    /// </summary>
    public object Clone()
    {
      var HashAlgorithm = new RipeMd160Algorithm();
      HashAlgorithm.lengthHigh = this.lengthHigh;
      HashAlgorithm.byteCount = this.byteCount;
      HashAlgorithm.bufferOffset = this.bufferOffset;
      // Element-wise copies give the clone its own buffer and state arrays, so feeding more data
      // to either object leaves the other unchanged.
      for (int i = 0; i < this.buffer.Length; i++)
      {
        HashAlgorithm.buffer[i] = this.buffer[i];
      }

      for (int j = 0; j < this.state.Length; j++)
      {
        HashAlgorithm.state[j] = this.state[j];
      }

      return HashAlgorithm;
    }

    /// <summary>
    /// Returns the object to the empty-message state: no buffered bytes, zero length and the fixed
    /// starting chaining words.
    /// </summary>
    public override void Initialize()
    {
      this.bufferOffset = 0;
      this.lengthHigh = 0;
      this.byteCount = 0L;
      // Fixed starting values of the five chaining words; every digest begins from these, so
      // changing any of them changes every output.
      this.state[0] = 1732584193u;
      this.state[1] = 4023233417u;
      this.state[2] = 2562383102u;
      this.state[3] = 271733878u;
      this.state[4] = 3285377520u;
    }

    /// <summary>
    /// The buffered tail is the low six bits of byteCount; it is copied into a zeroed word block,
    /// followed by a single 0x80 byte and then the 64-bit little-endian bit length in words 14 and
    /// 15. For the 3-byte input "abc", X[0] gets the three bytes plus 0x80 in its top byte, X[14] =
    /// 24 and X[15] = 0, and a single block is processed.
    /// </summary>
    protected override byte[] HashFinal()
    {
      uint[] X = new uint[16];
      // Packs each buffered byte little-endian into its word: byte i goes to word i/4 at bit
      // offset 8*(i%4), so bytes 00 01 02 give X[0] = 0x00020100.
      for (int i = 0; i < ((int)this.byteCount & 63); i++)
      {
        X[i >> 2] |= (uint)(((int)this.buffer[i] & 255) << 8 * (i & 3));
      }

      // Addition binds tighter than shift, so the shift count is 8*(n%4)+7; the set bit is the top
      // bit of byte n, which is the 0x80 pad byte placed right after the data. With n = 5, X[1]
      // gets 1 << 15, which is byte 5 = 0x80.
      X[(int)(unchecked((uint)this.byteCount >> 2)) & 15] |= 1u << 8 * ((int)this.byteCount & 3) + 7;
      // The length needs bytes 56..63. If 56 or more data bytes are buffered, the pad byte already
      // sits in word 14 or 15, so that block is processed on its own and the length goes into a
      // fresh all-zero block.
      if (((int)this.byteCount & 63) > 55)
      {
        this.ProcessBlock(X);
        X = new uint[16];
      }

      // Low 32 bits of the bit count: the byte count times 8, with the top three bits dropped by
      // the int cast and shift.
      X[14] = (uint)((int)this.byteCount << 3);
      // High 32 bits of the bit count: the three bits shifted out of the low word plus lengthHigh
      // times 8. For 2^32 bytes, byteCount is 0 and lengthHigh is 1, so X[15] = 8 and X[14] = 0.
      X[15] = (uint)((uint)this.byteCount >> 29 | (uint)this.lengthHigh << 3);
      this.ProcessBlock(X);
      // Each chaining word is written little-endian in state order, so state[0] fills bytes 0..3
      // of the 20-byte result.
      HashValue = new byte[HashSizeValue / 8];
      RipeMd160Algorithm.WriteUInt32(this.state[0], HashValue, 0);
      RipeMd160Algorithm.WriteUInt32(this.state[1], HashValue, 4);
      RipeMd160Algorithm.WriteUInt32(this.state[2], HashValue, 8);
      RipeMd160Algorithm.WriteUInt32(this.state[3], HashValue, 12);
      RipeMd160Algorithm.WriteUInt32(this.state[4], HashValue, 16);
      return HashValue;
    }

    /// <summary>
    /// Counts the bytes first and then consumes them in 64-byte pieces, topping up any partly
    /// filled buffer before processing. Leftover bytes stay in buffer for the next call or for
    /// HashFinal.
    /// </summary>
    protected override void HashCore(byte[] array, int ibStart, int cbSize)
    {
      bool flag = array == null;
      if (flag)
      {
        throw new ArgumentNullException("data");
      }

      // Adds to the 32-bit byte counter and carries into lengthHigh on overflow. With byteCount =
      // 4294967290 and cbSize = 10, the total passes 2^32 - 1, so lengthHigh becomes 1 and
      // byteCount becomes 4.
      flag = this.byteCount + cbSize <= 4294967295L;
      if (flag)
      {
        this.byteCount += cbSize;
      }
      else
      {
        this.lengthHigh++;
        this.byteCount += cbSize - 4294967295L - 1L;
      }

      // Repeats while the input can fill the rest of the buffer. The step clauses run left to
      // right, so cbSize and ibStart both move by the space computed from the old bufferOffset
      // before it is reset to 0; reordering them would skip or repeat bytes. With bufferOffset =
      // 60 and cbSize = 10, four bytes complete a block, then six remain with bufferOffset = 0.
      for (; cbSize >= this.buffer.Length - this.bufferOffset; cbSize -= this.buffer.Length - this.bufferOffset, ibStart += this.buffer.Length - this.bufferOffset, this.bufferOffset = 0)
      {
        Array.Copy(array, ibStart, this.buffer, this.bufferOffset, this.buffer.Length - this.bufferOffset);
        this.ProcessBuffer();
      }

      // The loop exits only once fewer than 64 - bufferOffset bytes are left, so this tail always
      // fits and bufferOffset stays below 64.
      flag = cbSize > 0;
      if (flag)
      {
        Array.Copy(array, ibStart, this.buffer, this.bufferOffset, cbSize);
        this.bufferOffset += cbSize;
      }
    }

    /// <summary>
    /// Turns the full 64-byte buffer into sixteen little-endian words and compresses them into
    /// state.
    /// </summary>
    private void ProcessBuffer()
    {
      uint[] X = new uint[16];
      // i counts words 0..15 while j moves through the buffer four bytes at a time.
      for (int i = 0, j = 0; i < this.buffer.Length / 4; j += 4)
      {
        X[i] = RipeMd160Algorithm.ReadUInt32(this.buffer, j);
        i++;
      }

      this.ProcessBlock(X);
    }

    /// <summary>
    /// Runs two independent lines, left and right, each starting from the same five chaining words
    /// and taking 80 steps in five groups of 16. Each group uses its own Boolean function,
    /// constant, message-word order and rotation amounts. Each step returns the new a and the
    /// rotated c, which are written back to whichever variables were passed in those positions. The
    /// roles then shift by one register, so the five calls in each cycle update a, e, d, c, b in
    /// turn.
    /// </summary>
    private void ProcessBlock(uint[] X)
    {
      uint aLeft = this.state[0];
      uint bLeft = this.state[1];
      uint cLeft = this.state[2];
      uint dLeft = this.state[3];
      uint eLeft = this.state[4];
      uint aRight = this.state[0];
      uint bRight = this.state[1];
      uint cRight = this.state[2];
      uint dRight = this.state[3];
      uint eRight = this.state[4];

      // One two-element array is reused for the output of every step; element 0 is the updated
      // word and element 1 is the word rotated by 10.
      uint[] result = null;
      // Left line, group 1: XOR function, no added constant, message words taken in order 0 to 15.
      result = RipeMd160Algorithm.LeftRound1(aLeft, bLeft, cLeft, dLeft, eLeft, X[0], 11u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(eLeft, aLeft, bLeft, cLeft, dLeft, X[1], 14u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(dLeft, eLeft, aLeft, bLeft, cLeft, X[2], 15u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(cLeft, dLeft, eLeft, aLeft, bLeft, X[3], 12u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(bLeft, cLeft, dLeft, eLeft, aLeft, X[4], 5u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(aLeft, bLeft, cLeft, dLeft, eLeft, X[5], 8u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(eLeft, aLeft, bLeft, cLeft, dLeft, X[6], 7u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(dLeft, eLeft, aLeft, bLeft, cLeft, X[7], 9u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(cLeft, dLeft, eLeft, aLeft, bLeft, X[8], 11u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(bLeft, cLeft, dLeft, eLeft, aLeft, X[9], 13u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(aLeft, bLeft, cLeft, dLeft, eLeft, X[10], 14u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(eLeft, aLeft, bLeft, cLeft, dLeft, X[11], 15u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(dLeft, eLeft, aLeft, bLeft, cLeft, X[12], 6u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(cLeft, dLeft, eLeft, aLeft, bLeft, X[13], 7u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(bLeft, cLeft, dLeft, eLeft, aLeft, X[14], 9u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound1(aLeft, bLeft, cLeft, dLeft, eLeft, X[15], 8u);
      aLeft = result[0];
      cLeft = result[1];
      // Left line, group 2 uses the bitwise select F2 with its constant, and the message words in
      // a permuted order.
      result = RipeMd160Algorithm.LeftRound2(eLeft, aLeft, bLeft, cLeft, dLeft, X[7], 7u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(dLeft, eLeft, aLeft, bLeft, cLeft, X[4], 6u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(cLeft, dLeft, eLeft, aLeft, bLeft, X[13], 8u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(bLeft, cLeft, dLeft, eLeft, aLeft, X[1], 13u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(aLeft, bLeft, cLeft, dLeft, eLeft, X[10], 11u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(eLeft, aLeft, bLeft, cLeft, dLeft, X[6], 9u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(dLeft, eLeft, aLeft, bLeft, cLeft, X[15], 7u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(cLeft, dLeft, eLeft, aLeft, bLeft, X[3], 15u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(bLeft, cLeft, dLeft, eLeft, aLeft, X[12], 7u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(aLeft, bLeft, cLeft, dLeft, eLeft, X[0], 12u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(eLeft, aLeft, bLeft, cLeft, dLeft, X[9], 15u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(dLeft, eLeft, aLeft, bLeft, cLeft, X[5], 9u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(cLeft, dLeft, eLeft, aLeft, bLeft, X[2], 11u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(bLeft, cLeft, dLeft, eLeft, aLeft, X[14], 7u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(aLeft, bLeft, cLeft, dLeft, eLeft, X[11], 13u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound2(eLeft, aLeft, bLeft, cLeft, dLeft, X[8], 12u);
      eLeft = result[0];
      bLeft = result[1];
      // Left line, group 3 uses F3.
      result = RipeMd160Algorithm.LeftRound3(dLeft, eLeft, aLeft, bLeft, cLeft, X[3], 11u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(cLeft, dLeft, eLeft, aLeft, bLeft, X[10], 13u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(bLeft, cLeft, dLeft, eLeft, aLeft, X[14], 6u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(aLeft, bLeft, cLeft, dLeft, eLeft, X[4], 7u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(eLeft, aLeft, bLeft, cLeft, dLeft, X[9], 14u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(dLeft, eLeft, aLeft, bLeft, cLeft, X[15], 9u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(cLeft, dLeft, eLeft, aLeft, bLeft, X[8], 13u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(bLeft, cLeft, dLeft, eLeft, aLeft, X[1], 15u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(aLeft, bLeft, cLeft, dLeft, eLeft, X[2], 14u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(eLeft, aLeft, bLeft, cLeft, dLeft, X[7], 8u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(dLeft, eLeft, aLeft, bLeft, cLeft, X[0], 13u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(cLeft, dLeft, eLeft, aLeft, bLeft, X[6], 6u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(bLeft, cLeft, dLeft, eLeft, aLeft, X[13], 5u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(aLeft, bLeft, cLeft, dLeft, eLeft, X[11], 12u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(eLeft, aLeft, bLeft, cLeft, dLeft, X[5], 7u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound3(dLeft, eLeft, aLeft, bLeft, cLeft, X[12], 5u);
      dLeft = result[0];
      aLeft = result[1];
      // Left line, group 4 uses F4.
      result = RipeMd160Algorithm.LeftRound4(cLeft, dLeft, eLeft, aLeft, bLeft, X[1], 11u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(bLeft, cLeft, dLeft, eLeft, aLeft, X[9], 12u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(aLeft, bLeft, cLeft, dLeft, eLeft, X[11], 14u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(eLeft, aLeft, bLeft, cLeft, dLeft, X[10], 15u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(dLeft, eLeft, aLeft, bLeft, cLeft, X[0], 14u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(cLeft, dLeft, eLeft, aLeft, bLeft, X[8], 15u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(bLeft, cLeft, dLeft, eLeft, aLeft, X[12], 9u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(aLeft, bLeft, cLeft, dLeft, eLeft, X[4], 8u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(eLeft, aLeft, bLeft, cLeft, dLeft, X[13], 9u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(dLeft, eLeft, aLeft, bLeft, cLeft, X[3], 14u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(cLeft, dLeft, eLeft, aLeft, bLeft, X[7], 5u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(bLeft, cLeft, dLeft, eLeft, aLeft, X[15], 6u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(aLeft, bLeft, cLeft, dLeft, eLeft, X[14], 8u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(eLeft, aLeft, bLeft, cLeft, dLeft, X[5], 6u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(dLeft, eLeft, aLeft, bLeft, cLeft, X[6], 5u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound4(cLeft, dLeft, eLeft, aLeft, bLeft, X[2], 12u);
      cLeft = result[0];
      eLeft = result[1];
      // Left line, group 5 uses F5; after this group the left variables hold their final values.
      result = RipeMd160Algorithm.LeftRound5(bLeft, cLeft, dLeft, eLeft, aLeft, X[4], 9u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(aLeft, bLeft, cLeft, dLeft, eLeft, X[0], 15u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(eLeft, aLeft, bLeft, cLeft, dLeft, X[5], 5u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(dLeft, eLeft, aLeft, bLeft, cLeft, X[9], 11u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(cLeft, dLeft, eLeft, aLeft, bLeft, X[7], 6u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(bLeft, cLeft, dLeft, eLeft, aLeft, X[12], 8u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(aLeft, bLeft, cLeft, dLeft, eLeft, X[2], 13u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(eLeft, aLeft, bLeft, cLeft, dLeft, X[10], 12u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(dLeft, eLeft, aLeft, bLeft, cLeft, X[14], 5u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(cLeft, dLeft, eLeft, aLeft, bLeft, X[1], 12u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(bLeft, cLeft, dLeft, eLeft, aLeft, X[3], 13u);
      bLeft = result[0];
      dLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(aLeft, bLeft, cLeft, dLeft, eLeft, X[8], 14u);
      aLeft = result[0];
      cLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(eLeft, aLeft, bLeft, cLeft, dLeft, X[11], 11u);
      eLeft = result[0];
      bLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(dLeft, eLeft, aLeft, bLeft, cLeft, X[6], 8u);
      dLeft = result[0];
      aLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(cLeft, dLeft, eLeft, aLeft, bLeft, X[15], 5u);
      cLeft = result[0];
      eLeft = result[1];
      result = RipeMd160Algorithm.LeftRound5(bLeft, cLeft, dLeft, eLeft, aLeft, X[13], 6u);
      bLeft = result[0];
      dLeft = result[1];
      // The right line starts from its own copies of the original state and uses the functions in
      // reverse order, F5 down to F1, each group with its own constant, word order and shifts.
      result = RipeMd160Algorithm.RightRound1(aRight, bRight, cRight, dRight, eRight, X[5], 8u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound1(eRight, aRight, bRight, cRight, dRight, X[14], 9u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound1(dRight, eRight, aRight, bRight, cRight, X[7], 9u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound1(cRight, dRight, eRight, aRight, bRight, X[0], 11u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound1(bRight, cRight, dRight, eRight, aRight, X[9], 13u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound1(aRight, bRight, cRight, dRight, eRight, X[2], 15u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound1(eRight, aRight, bRight, cRight, dRight, X[11], 15u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound1(dRight, eRight, aRight, bRight, cRight, X[4], 5u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound1(cRight, dRight, eRight, aRight, bRight, X[13], 7u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound1(bRight, cRight, dRight, eRight, aRight, X[6], 7u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound1(aRight, bRight, cRight, dRight, eRight, X[15], 8u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound1(eRight, aRight, bRight, cRight, dRight, X[8], 11u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound1(dRight, eRight, aRight, bRight, cRight, X[1], 14u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound1(cRight, dRight, eRight, aRight, bRight, X[10], 14u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound1(bRight, cRight, dRight, eRight, aRight, X[3], 12u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound1(aRight, bRight, cRight, dRight, eRight, X[12], 6u);
      aRight = result[0];
      cRight = result[1];
      // Right line, group 2 uses F4.
      result = RipeMd160Algorithm.RightRound2(eRight, aRight, bRight, cRight, dRight, X[6], 9u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound2(dRight, eRight, aRight, bRight, cRight, X[11], 13u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound2(cRight, dRight, eRight, aRight, bRight, X[3], 15u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound2(bRight, cRight, dRight, eRight, aRight, X[7], 7u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound2(aRight, bRight, cRight, dRight, eRight, X[0], 12u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound2(eRight, aRight, bRight, cRight, dRight, X[13], 8u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound2(dRight, eRight, aRight, bRight, cRight, X[5], 9u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound2(cRight, dRight, eRight, aRight, bRight, X[10], 11u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound2(bRight, cRight, dRight, eRight, aRight, X[14], 7u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound2(aRight, bRight, cRight, dRight, eRight, X[15], 7u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound2(eRight, aRight, bRight, cRight, dRight, X[8], 12u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound2(dRight, eRight, aRight, bRight, cRight, X[12], 7u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound2(cRight, dRight, eRight, aRight, bRight, X[4], 6u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound2(bRight, cRight, dRight, eRight, aRight, X[9], 15u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound2(aRight, bRight, cRight, dRight, eRight, X[1], 13u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound2(eRight, aRight, bRight, cRight, dRight, X[2], 11u);
      eRight = result[0];
      bRight = result[1];
      // Right line, group 3 uses F3.
      result = RipeMd160Algorithm.RightRound3(dRight, eRight, aRight, bRight, cRight, X[15], 9u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound3(cRight, dRight, eRight, aRight, bRight, X[5], 7u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound3(bRight, cRight, dRight, eRight, aRight, X[1], 15u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound3(aRight, bRight, cRight, dRight, eRight, X[3], 11u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound3(eRight, aRight, bRight, cRight, dRight, X[7], 8u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound3(dRight, eRight, aRight, bRight, cRight, X[14], 6u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound3(cRight, dRight, eRight, aRight, bRight, X[6], 6u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound3(bRight, cRight, dRight, eRight, aRight, X[9], 14u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound3(aRight, bRight, cRight, dRight, eRight, X[11], 12u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound3(eRight, aRight, bRight, cRight, dRight, X[8], 13u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound3(dRight, eRight, aRight, bRight, cRight, X[12], 5u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound3(cRight, dRight, eRight, aRight, bRight, X[2], 14u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound3(bRight, cRight, dRight, eRight, aRight, X[10], 13u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound3(aRight, bRight, cRight, dRight, eRight, X[0], 13u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound3(eRight, aRight, bRight, cRight, dRight, X[4], 7u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound3(dRight, eRight, aRight, bRight, cRight, X[13], 5u);
      dRight = result[0];
      aRight = result[1];
      // Right line, group 4 uses F2.
      result = RipeMd160Algorithm.RightRound4(cRight, dRight, eRight, aRight, bRight, X[8], 15u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound4(bRight, cRight, dRight, eRight, aRight, X[6], 5u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound4(aRight, bRight, cRight, dRight, eRight, X[4], 8u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound4(eRight, aRight, bRight, cRight, dRight, X[1], 11u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound4(dRight, eRight, aRight, bRight, cRight, X[3], 14u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound4(cRight, dRight, eRight, aRight, bRight, X[11], 14u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound4(bRight, cRight, dRight, eRight, aRight, X[15], 6u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound4(aRight, bRight, cRight, dRight, eRight, X[0], 14u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound4(eRight, aRight, bRight, cRight, dRight, X[5], 6u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound4(dRight, eRight, aRight, bRight, cRight, X[12], 9u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound4(cRight, dRight, eRight, aRight, bRight, X[2], 12u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound4(bRight, cRight, dRight, eRight, aRight, X[13], 9u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound4(aRight, bRight, cRight, dRight, eRight, X[9], 12u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound4(eRight, aRight, bRight, cRight, dRight, X[7], 5u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound4(dRight, eRight, aRight, bRight, cRight, X[10], 15u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound4(cRight, dRight, eRight, aRight, bRight, X[14], 8u);
      cRight = result[0];
      eRight = result[1];
      // Right line, group 5 uses XOR with no added constant.
      result = RipeMd160Algorithm.RightRound5(bRight, cRight, dRight, eRight, aRight, X[12], 8u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound5(aRight, bRight, cRight, dRight, eRight, X[15], 5u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound5(eRight, aRight, bRight, cRight, dRight, X[10], 12u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound5(dRight, eRight, aRight, bRight, cRight, X[4], 9u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound5(cRight, dRight, eRight, aRight, bRight, X[1], 12u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound5(bRight, cRight, dRight, eRight, aRight, X[5], 5u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound5(aRight, bRight, cRight, dRight, eRight, X[8], 14u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound5(eRight, aRight, bRight, cRight, dRight, X[7], 6u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound5(dRight, eRight, aRight, bRight, cRight, X[6], 8u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound5(cRight, dRight, eRight, aRight, bRight, X[2], 13u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound5(bRight, cRight, dRight, eRight, aRight, X[13], 6u);
      bRight = result[0];
      dRight = result[1];
      result = RipeMd160Algorithm.RightRound5(aRight, bRight, cRight, dRight, eRight, X[14], 5u);
      aRight = result[0];
      cRight = result[1];
      result = RipeMd160Algorithm.RightRound5(eRight, aRight, bRight, cRight, dRight, X[0], 15u);
      eRight = result[0];
      bRight = result[1];
      result = RipeMd160Algorithm.RightRound5(dRight, eRight, aRight, bRight, cRight, X[3], 13u);
      dRight = result[0];
      aRight = result[1];
      result = RipeMd160Algorithm.RightRound5(cRight, dRight, eRight, aRight, bRight, X[9], 11u);
      cRight = result[0];
      eRight = result[1];
      result = RipeMd160Algorithm.RightRound5(bRight, cRight, dRight, eRight, aRight, X[11], 11u);
      bRight = result[0];
      dRight = result[1];
      // Each new chaining word is one old word plus one word from each line, taken from rotated
      // positions. The new state[0] is built in dRight first because state[1] is overwritten on
      // the next line, and state[0] is written last because state[4] still needs its old value;
      // changing this order would mix new and old words.
      dRight += cLeft + this.state[1];
      this.state[1] = this.state[2] + dLeft + eRight;
      this.state[2] = this.state[3] + eLeft + aRight;
      this.state[3] = this.state[4] + aLeft + bRight;
      this.state[4] = this.state[0] + bLeft + cRight;
      this.state[0] = dRight;
    }

    /// <summary>
    /// Assembles four bytes little-endian, lowest address as the least significant byte: bytes 01
    /// 02 03 04 give 0x04030201. The caller must ensure offset + 3 is inside the array.
    /// </summary>
    private static uint ReadUInt32(byte[] data, int offset)
    {
      uint value = (uint)((uint)data[offset + 3] << 24 & 4278190080u | (uint)data[offset + 2] << 16 & 16711680u | (uint)data[offset + 1] << 8 & 65280u | (uint)data[offset] & 255u);
      return value;
    }

    /// <summary>
    /// Reverse of ReadUInt32: 0x04030201 is written as bytes 01 02 03 04 starting at offset.
    /// </summary>
    private static void WriteUInt32(uint value, byte[] output, int offset)
    {
      output[offset + 3] = (byte)(value >> 24 & 255u);
      output[offset + 2] = (byte)(value >> 16 & 255u);
      output[offset + 1] = (byte)(value >> 8 & 255u);
      output[offset] = (byte)(value & 255u);
    }

    /// <summary>
    /// Rotates bits left with wrap-around; the counts used here are 5..15. For a count of 0, C#
    /// masks the 32-bit shift to 0, so the value is returned unchanged.
    /// </summary>
    private static uint RotateLeft(uint value, uint count)
    {
      uint rotated = value << (int)count | value >> 32 - (int)count;
      return rotated;
    }

    /// <summary>
    /// Bitwise XOR of the three inputs; used by the first left group and the last right group.
    /// </summary>
    private static uint F1(uint x, uint y, uint z)
    {
      uint value = x ^ y ^ z;
      return value;
    }

    /// <summary>
    /// Bitwise select: takes y where x has a 1 and z where x has a 0. With x = 0xFFFF0000, y =
    /// 0x12345678 and z = 0x9ABCDEF0, the result is 0x1234DEF0.
    /// </summary>
    private static uint F2(uint x, uint y, uint z)
    {
      uint value = (x & y) | (~x & z);
      return value;
    }

    /// <summary>
    /// Bitwise OR of x with the complement of y, then XOR with z; used in the third group of both
    /// lines.
    /// </summary>
    private static uint F3(uint x, uint y, uint z)
    {
      uint value = (x | ~y) ^ z;
      return value;
    }

    /// <summary>
    /// Bitwise select driven by z: takes x where z has a 1 and y where z has a 0.
    /// </summary>
    private static uint F4(uint x, uint y, uint z)
    {
      uint value = (x & z) | (y & ~z);
      return value;
    }

    /// <summary>
    /// XOR of x with the OR of y and the complement of z; used last on the left line and first on
    /// the right line.
    /// </summary>
    private static uint F5(uint x, uint y, uint z)
    {
      uint value = x ^ (y | ~z);
      return value;
    }

    /// <summary>
    /// One step, shared in shape by all ten Round methods: add the function of b, c and d, the
    /// message word and the group constant to a, rotate by s, then add e. c is rotated by 10. Only
    /// a and c change, so only those two are returned.
    /// </summary>
    private static uint[] LeftRound1(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
    {
      a += RipeMd160Algorithm.F1(b, c, d) + x;
      a = RipeMd160Algorithm.RotateLeft(a, s) + e;
      c = RipeMd160Algorithm.RotateLeft(c, 10u);
      return new uint[] { a, c };
    }

    /// <summary>
    /// Same step as LeftRound1, with F2 and a nonzero additive constant.
    /// </summary>
    private static uint[] LeftRound2(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
    {
      a += RipeMd160Algorithm.F2(b, c, d) + x + 1518500249u;
      a = RipeMd160Algorithm.RotateLeft(a, s) + e;
      c = RipeMd160Algorithm.RotateLeft(c, 10u);
      return new uint[] { a, c };
    }

    /// <summary>
    /// Same step with F3 and its own constant.
    /// </summary>
    private static uint[] LeftRound3(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
    {
      a += RipeMd160Algorithm.F3(b, c, d) + x + 1859775393u;
      a = RipeMd160Algorithm.RotateLeft(a, s) + e;
      c = RipeMd160Algorithm.RotateLeft(c, 10u);
      return new uint[] { a, c };
    }

    /// <summary>
    /// Same step with F4 and its own constant.
    /// </summary>
    private static uint[] LeftRound4(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
    {
      a += RipeMd160Algorithm.F4(b, c, d) + x + 2400959708u;
      a = RipeMd160Algorithm.RotateLeft(a, s) + e;
      c = RipeMd160Algorithm.RotateLeft(c, 10u);
      return new uint[] { a, c };
    }

    /// <summary>
    /// Same step with F5 and its own constant; it closes the left line.
    /// </summary>
    private static uint[] LeftRound5(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
    {
      a += RipeMd160Algorithm.F5(b, c, d) + x + 2840853838u;
      a = RipeMd160Algorithm.RotateLeft(a, s) + e;
      c = RipeMd160Algorithm.RotateLeft(c, 10u);
      return new uint[] { a, c };
    }

    /// <summary>
    /// Last right-line group: XOR function with no constant, mirroring LeftRound1.
    /// </summary>
    private static uint[] RightRound5(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
    {
      a += RipeMd160Algorithm.F1(b, c, d) + x;
      a = RipeMd160Algorithm.RotateLeft(a, s) + e;
      c = RipeMd160Algorithm.RotateLeft(c, 10u);
      return new uint[] { a, c };
    }

    /// <summary>
    /// Right line, group 4: F2 with its own right-line constant, which differs from the left
    /// line's.
    /// </summary>
    private static uint[] RightRound4(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
    {
      a += RipeMd160Algorithm.F2(b, c, d) + x + 2053994217u;
      a = RipeMd160Algorithm.RotateLeft(a, s) + e;
      c = RipeMd160Algorithm.RotateLeft(c, 10u);
      return new uint[] { a, c };
    }

    /// <summary>
    /// Right line, group 3: F3 with its own right-line constant.
    /// </summary>
    private static uint[] RightRound3(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
    {
      a += RipeMd160Algorithm.F3(b, c, d) + x + 1836072691u;
      a = RipeMd160Algorithm.RotateLeft(a, s) + e;
      c = RipeMd160Algorithm.RotateLeft(c, 10u);
      return new uint[] { a, c };
    }

    /// <summary>
    /// Right line, group 2: F4 with its own right-line constant.
    /// </summary>
    private static uint[] RightRound2(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
    {
      a += RipeMd160Algorithm.F4(b, c, d) + x + 1548603684u;
      a = RipeMd160Algorithm.RotateLeft(a, s) + e;
      c = RipeMd160Algorithm.RotateLeft(c, 10u);
      return new uint[] { a, c };
    }

    /// <summary>
    /// First right-line group: F5 with its own constant, mirroring LeftRound5 in the other line.
    /// </summary>
    private static uint[] RightRound1(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
    {
      a += RipeMd160Algorithm.F5(b, c, d) + x + 1352829926u;
      a = RipeMd160Algorithm.RotateLeft(a, s) + e;
      c = RipeMd160Algorithm.RotateLeft(c, 10u);
      return new uint[] { a, c };
    }
  }
}
