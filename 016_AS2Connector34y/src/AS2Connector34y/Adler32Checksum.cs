/*
 * Computes an Adler-32 checksum incrementally: Update folds each byte into two running sums kept
 * modulo 65521, starting from 1 and 0, so calls over consecutive slices give the same result as
 * one call over all the data; GetValue packs the sums and GetBytes emits that value.
 */
using System;
using System.Windows.Forms;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
    sealed class Adler32Checksum : rM
    {
        internal int SumLow = 1;

        internal int SumHigh = 0;

        internal int Modulus = 65521;

        public Adler32Checksum() { }

        public void Update(byte[] bytes, int off, int len)
        {
            int n = off;
            while (n < off + len)
            {
              this.SumLow = (this.SumLow + (bytes[n] & 0xff)) % this.Modulus;

              this.SumHigh = (this.SumHigh + this.SumLow) % this.Modulus;

              n++;
            }
        }

        public Int64 GetValue()
        {
            return (((Int64)SumHigh << 16) + SumLow);
        }

        public byte[] GetBytes()
        {
            Int64 value = GetValue();

            byte[] result = new byte[4];

            // Most significant byte first: i = 0 shifts right by 24 and i = 3 by 0.
            for (int i = 0; i < 4; ++i)
              result[i] = (byte)((value >> (3 - i) * 8) & 0xff);

            return result;
        }

        internal static bool DatesEqual(DateTime first, DateTime second, short key,
          int check)
        {
            return first == second;
        }
    }
}
