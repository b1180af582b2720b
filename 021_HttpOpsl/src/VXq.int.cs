/*
 * Computes a 128-bit MD4 digest as a .NET HashAlgorithm. Input is gathered into a 64-byte buffer
 * and compressed one block at a time into four 32-bit state words. HashFinal pads the last block,
 * appends the bit length and writes the state out as 16 little-endian bytes. The class also holds
 * two static helpers: one imports RSA parameters, the other forwards SSL buffer lookup.
 */
using System;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl
{
  internal sealed class Hash128Algorithm : HashAlgorithm
  {
    /// <summary>
    /// Four chaining words; Initialize loads them, ProcessBlock adds into them, HashFinal clears
    /// them.
    /// </summary>
    private uint[] state;
    private byte[] buffer;
    private uint[] block;
    private long byteCount;
    /// <summary>
    /// cursor.index is how many bytes of buffer are filled, from 0 to 64.
    /// </summary>
    private ListCursor.CursorState cursor;

    public Hash128Algorithm()
    {
      this.state = new uint[4];
      this.buffer = new byte[64];
      this.block = new uint[16];
      this.cursor.index = 0;
      this.byteCount = 0L;
      this.HashSizeValue = 128;
      HashInitializer.C<HashAlgorithm>(this, 555, 570);
    }

    public override void Initialize()
    {
      this.cursor.index = 0;
      this.byteCount = 0L;
      this.state[0] = 1732584193U;
      this.state[1] = 4023233417U;
      this.state[2] = 2562383102U;
      this.state[3] = 271733878U;
    }

    protected override void HashCore(byte[] array, int ibStart, int cbSize)
    {
      // The chunk size decides how far both counters move. byteCount keeps the total message
      // length for padding. A full buffer is compressed, and ProcessBlock sets the cursor back to
      // 0.
      while (cbSize > 0)
      {
        int size = ClampHelper.L(cbSize, 64 - this.cursor.index, 104, '\n');
        CertificateUtilities.o<Array, Array>(array, ibStart, this.buffer, this.cursor.index, size, 385, 'ƈ');
        cbSize -= size;
        ibStart += size;
        this.byteCount += size;
        this.cursor.index += size;
        if (this.cursor.index == 64)
          this.ProcessBlock();
      }
    }

    protected override byte[] HashFinal()
    {
      // Padding starts with 0x80. If more than 56 bytes are then in use, the 8-byte length no
      // longer fits, so an extra zero-filled block is compressed. For example, 55 data bytes fit
      // in one block, but 56 need two.
      this.buffer[this.cursor.index++] = 128;
      if (this.cursor.index > 56)
      {
        while (this.cursor.index < 64)
          this.buffer[this.cursor.index++] = 0;
        this.ProcessBlock();
      }
      while (this.cursor.index < 56)
        this.buffer[this.cursor.index++] = 0;
      // Converts the byte count to bits. The loop runs twice, storing the low 32 bits and then the
      // high 32 bits little-endian. For example, 3 bytes gives 24, so byte 56 is 24 and bytes 57
      // to 63 are 0.
      this.byteCount *= 8L;
      while (this.cursor.index < 64)
      {
        this.buffer[this.cursor.index++] = (byte) (this.byteCount & 255L);
        this.buffer[this.cursor.index++] = (byte) (this.byteCount >> 8);
        this.buffer[this.cursor.index++] = (byte) (this.byteCount >> 16);
        this.buffer[this.cursor.index++] = (byte) (this.byteCount >> 24);
        this.byteCount >>= 32;
      }
      this.ProcessBlock();
      this.HashValue = new byte[16];
      int index = 0;
      for (int i = 0; i < 4; i++)
      {
        this.HashValue[index++] = (byte) (this.state[i] & 255U);
        this.HashValue[index++] = (byte) (this.state[i] >> 8);
        this.HashValue[index++] = (byte) (this.state[i] >> 16);
        this.HashValue[index++] = (byte) (this.state[i] >> 24);
        // The state is wiped after output, so Initialize must run again before the instance is
        // reused.
        this.state[i] = 0U;
      }
      return this.HashValue;
    }

    private static uint RotateLeft(uint value, int bits)
    {
      return value << bits | value >> (32 - bits);
    }

    private void ProcessBlock()
    {
      uint a = this.state[0];
      uint b = this.state[1];
      uint c = this.state[2];
      uint d = this.state[3];
      int offset = 0;
      for (int i = 0; i < 16; i++)
      {
        // Assembles each word little-endian from four buffer bytes; the masks keep each byte in
        // its own lane.
        this.block[i] = (uint) (this.buffer[offset++] & 255 | this.buffer[offset++] << 8 & 65280 | this.buffer[offset++] << 16 & 16711680) | (uint) this.buffer[offset++] << 24 & 4278190080U;
      }
      // Round one processes words in order, four per pass, with shifts 3, 7, 11 and 19.
      for (int i = 0; i < 16; i += 4)
      {
        a = RotateLeft(a + ((b & c | ~b & d) + this.block[i]), 3);
        d = RotateLeft(d + ((a & b | ~a & c) + this.block[i + 1]), 7);
        c = RotateLeft(c + ((d & a | ~d & b) + this.block[i + 2]), 11);
        b = RotateLeft(b + ((c & d | ~c & a) + this.block[i + 3]), 19);
      }
      // Round two takes words by column (i, i+4, i+8, i+12).
      for (int i = 0; i < 4; i++)
      {
        a = RotateLeft(a + (b & c | b & d | c & d) + this.block[i] + 1518500249U, 3);
        d = RotateLeft(d + (a & b | a & c | b & c) + this.block[i + 4] + 1518500249U, 5);
        c = RotateLeft(c + (d & a | d & b | a & b) + this.block[i + 8] + 1518500249U, 9);
        b = RotateLeft(b + (c & d | c & a | d & a) + this.block[i + 12] + 1518500249U, 13);
      }
      // Round three visits columns in the order 0, 2, 1, 3.
      int[] order = new int[] { 0, 2, 1, 3 };
      foreach (int i in order)
      {
        a = RotateLeft(a + (b ^ c ^ d) + this.block[i] + 1859775393U, 3);
        d = RotateLeft(d + (a ^ b ^ c) + this.block[i + 8] + 1859775393U, 9);
        c = RotateLeft(c + (d ^ a ^ b) + this.block[i + 4] + 1859775393U, 11);
        b = RotateLeft(b + (c ^ d ^ a) + this.block[i + 12] + 1859775393U, 15);
      }
      // Adds the block result into the running state; cursor reset lets callers refill from the
      // start.
      this.state[0] += a;
      this.state[1] += b;
      this.state[2] += c;
      this.state[3] += d;
      this.cursor.index = 0;
    }

    internal static void LoadRsaKey<T0>(T0 rsa, RSAParameters parms, char c1, char c2) where T0 : RSA
    {
      rsa.ImportParameters(parms);
    }

    internal static void LocateBuffers(
      byte[] data,
      SecBuffer[] bufs,
      ref int offset,
      ref int length,
      short type,
      int totalLen)
    {
      // offset and length are passed by reference, so the call can update the caller's values.
      SSLSockFilter.LocateData(data, bufs, ref offset, ref length);
    }
  }
}
