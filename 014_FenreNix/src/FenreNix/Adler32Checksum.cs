/*
 * Computes a running Adler-32 checksum. Write folds bytes into two sums modulo 65521, GetLength
 * packs them into one value, and ReadAll returns that value as four big-endian bytes.
 */
using System;

namespace FenreNix 
{
  sealed class Adler32Checksum : IStreamBuffer
  {
    internal int sum1;
    internal int sum2;
    internal int modulus = 65521;		//modulo
    public Adler32Checksum()
      : base()
    {
      sum1 = 0x0001;
      sum2 = 0;
    }

    public void Write(byte[] input, int start, int len)
    {
      for (int i = start; i < start + len; i++)
      {
        sum1 = (sum1 + (input[i] & 0xFF)) % modulus;
        sum2 = (sum2 + sum1) % modulus;
      }
    }

    public long GetLength()
    {
      // sum2 fills the high 16 bits and sum1 the low 16 bits. For example, writing the one byte
      // 0x61 gives sum1 = 98 and sum2 = 98, so the result is 0x00620062.
      long result = ((long)sum2 << 16) + sum1;
      return result;
    }

    public byte[] ReadAll()
    {
      long adlervalue = this.GetLength();
      int t;
      byte[] result = new byte[4];
      for (t = 0; t < 4; t++)
      {
        result[t] = (byte)((adlervalue >> (8 * (4 - 1 - t))) & 255);
      }
      return result;
    }

    internal static string ReplaceText<T0>(T0 value, char oldChar, char newChar, short key1, short key2) where T0 : class
    {
      return ((string)(object)value).Replace(oldChar, newChar);
    }
  }
}
