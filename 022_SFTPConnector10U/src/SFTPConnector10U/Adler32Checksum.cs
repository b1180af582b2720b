/*
 * Computes an Adler-32 checksum over bytes fed through WriteRaw. The result is available as a
 * number from GetRawPosition and as four big-endian bytes from ReadRaw. The running sums persist
 * across WriteRaw calls, so the data may arrive in pieces.
 */
using System.Net.Security;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace SFTPConnector10U 
{
    internal sealed class Adler32Checksum : IRawStream
    {
        internal int sumLow;

        internal int sumHigh;

        internal int modulus = 65521;
        public Adler32Checksum()
        {
            // Adler-32 starts the low sum at 1 and the high sum at 0, so an empty input yields 1,
            // read back as bytes 00 00 00 01.
            this.sumLow = 1;
            sumHigh = 0;
        }

        public void WriteRaw(byte[] a, int b, int c)
        {
            for (int d = b; d < b + c; d++)
                {
                this.sumLow = (this.sumLow + (a[d] & 255)) % this.modulus;
                // Reducing both sums after every byte keeps them below 65521, so the int fields
                // cannot overflow however long the input is; a single byte 0x61 from the start
                // gives low 98 and high 98.
                sumHigh = (sumHigh + this.sumLow) % this.modulus;
                }
        }

        public long GetRawPosition()
        {
            long a = ((long)sumHigh << 16) + (long)this.sumLow;
return a;
        }

        public byte[] ReadRaw()
        {
            long a = GetRawPosition();
            var b = new byte[4];
            for (int c = 0; c < 4; c++)
                {
                // Shifts of 24, 16, 8 and 0 put the high sum first: the value 0x00620062 becomes
                // bytes 00 62 00 62.
                b[c] = (byte)(a >> 24 - 8 * c & 255L);
                }
            var d = b;
            return d as byte[];
        }
        
        internal sealed class ChecksumState
        {
            internal string name;
            internal string description;
            internal string path;
            internal byte[] data;
            internal ChecksumState()
            {
                
            }
        }
    }
}
