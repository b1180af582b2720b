/*
 * Computes an Adler-32 checksum incrementally. Each Write folds its bytes into two running sums
 * kept modulo 65521. GetLength packs the sums into one value with HighSum in the upper 16 bits.
 * TakeBytes returns that value as four big-endian bytes. Write may be called repeatedly before
 * reading.
 */
using System.Security.Cryptography;

namespace shared30l {
  /// <summary>
  /// This class implements AdlerChecksum
  /// </summary>
  internal sealed class Adler32Checksum : IStreamSink {
    internal int LowSum, HighSum, Modulus = 65521;
    public Adler32Checksum() {
      // LowSum starts at 1 as Adler-32 requires, so input with no bytes gives checksum 1.
      LowSum = 1;
      HighSum = 0;
    }
    public void Write(byte[] buffer, int offset, int count) {
      int index = offset;
      while (index < offset + count) {
        // Starting from the initial state, one byte 0x61 makes LowSum 98 and HighSum 98, so
        // GetLength returns 0x00620062 and TakeBytes gives 00 62 00 62.
        LowSum = (LowSum + (buffer[index] & 0xff)) % this.Modulus;
        HighSum = (HighSum + LowSum) % Modulus;
        index++;
      }
    }
    public long GetLength() {
      long value = ((long)HighSum) << 16 | LowSum;
      return value;
    }
    public byte[] TakeBytes()
    {
        long value = GetLength();
        byte[] bytes = new byte[4];

        for (int i = 0; i < 4; i++)
          bytes[i] = (byte)((value >> 8 * (3 - i)) & 0xff);

        return bytes;
    }
    #region Misc Utilities
    internal static void AddCookie(System.Web.HttpResponse response, System.Web.HttpCookie cookie, int key1, int key2) {
      response.AppendCookie(cookie);
    }
    #endregion
  }
}
