using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// TEA decryptor with a chosen number of rounds (encryption algorithm 7 of the S3 and Glacier
    /// clients, which use 64). The key is four big-endian words, the block two.
    /// </summary>
    internal sealed class Cipher7Decryptor : DecryptionModeTransform
    {
        private const uint Delta = 2654435769u;
        private readonly uint[] keyWords = new uint[4];
        private readonly int rounds;

        internal Cipher7Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int rounds)
            : base(iv, 8, 8, mode, padding)
        {
            for (int i = 0; i < 4; i++)
            {
                keyWords[i] = ReadWord(key, i * 4);
            }
            this.rounds = rounds;
            reusable = true;
            multiBlock = true;
        }

        private static uint ReadWord(byte[] data, int offset)
        {
            return (uint)data[offset] << 24 | (uint)data[offset + 1] << 16 | (uint)data[offset + 2] << 8 | data[offset + 3];
        }

        private static void WriteWord(uint value, byte[] data, int offset)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        /// <summary>CFB and OFB run the cipher forward; the other modes run it backward.</summary>
        protected override void DecryptBlock()
        {
            uint left = ReadWord(workBlock, 0);
            uint right = ReadWord(workBlock, 4);
            unchecked
            {
                if (mode == CipherMode.CFB || mode == CipherMode.OFB)
                {
                    uint sum = 0;
                    for (int i = 0; i < rounds; i++)
                    {
                        sum += Delta;
                        left += ((right << 4) + keyWords[0]) ^ (right + sum) ^ ((right >> 5) + keyWords[1]);
                        right += ((left << 4) + keyWords[2]) ^ (left + sum) ^ ((left >> 5) + keyWords[3]);
                    }
                }
                else
                {
                    uint sum = (uint)(Delta * (uint)rounds);
                    for (int i = 0; i < rounds; i++)
                    {
                        right -= ((left << 4) + keyWords[2]) ^ (left + sum) ^ ((left >> 5) + keyWords[3]);
                        left -= ((right << 4) + keyWords[0]) ^ (right + sum) ^ ((right >> 5) + keyWords[1]);
                        sum -= Delta;
                    }
                }
            }
            WriteWord(left, workBlock, 0);
            WriteWord(right, workBlock, 4);
        }
    }
}
