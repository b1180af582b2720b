namespace SmtpOpsu
{
    /// <summary>
    /// Rijndael with a variable block size, the block routine of WideKeyAlgorithm's transforms
    /// (FixedKeyEncryptor, FixedKeyDecryptor): 16, 24 or 32-byte blocks, 16, 24 or 32-byte keys.
    /// The key schedule is held as big-endian words, block size in words times rounds plus one.
    /// </summary>
    internal static class BlockCipherCore
    {
        /// <summary>
        /// The default block size in bytes.
        /// </summary>
        internal static int mc = 16;

        private static readonly byte[] SBox = new byte[256];

        private static readonly byte[] InverseSBox = new byte[256];

        static BlockCipherCore()
        {
            for (int value = 0; value < 256; value++)
            {
                int inverse = 0;
                for (int candidate = 1; value != 0 && candidate < 256; candidate++)
                {
                    if (Multiply((byte)value, (byte)candidate) == 1)
                    {
                        inverse = candidate;
                        break;
                    }
                }
                int result = inverse;
                for (int shift = 1; shift < 5; shift++)
                {
                    result ^= ((inverse << shift) | (inverse >> (8 - shift))) & 0xFF;
                }
                SBox[value] = (byte)(result ^ 0x63);
                InverseSBox[SBox[value]] = (byte)value;
            }
        }

        private static byte XTime(byte value)
        {
            return (byte)((value << 1) ^ (((value & 0x80) != 0) ? 0x1B : 0));
        }

        private static byte Multiply(byte left, byte right)
        {
            byte product = 0;
            while (right != 0)
            {
                if ((right & 1) != 0)
                {
                    product ^= left;
                }
                left = XTime(left);
                right >>= 1;
            }
            return product;
        }

        private static uint SubWord(uint word)
        {
            return (uint)(SBox[word >> 24] << 24 | SBox[(word >> 16) & 0xFF] << 16 | SBox[(word >> 8) & 0xFF] << 8 | SBox[word & 0xFF]);
        }

        /// <summary>
        /// Expands key into the schedule for blocks of blockSize bytes, written to both arrays
        /// (the inverse cipher walks the same round keys backwards); returns the round count.
        /// </summary>
        internal static int r(byte[] key, int blockSize, uint[] encryptKeys, uint[] decryptKeys)
        {
            int blockWords = blockSize / 4;
            int keyWords = key.Length / 4;
            int rounds = System.Math.Max(blockWords, keyWords) + 6;
            int total = blockWords * (rounds + 1);
            byte roundConstant = 1;
            for (int i = 0; i < total; i++)
            {
                uint word;
                if (i < keyWords)
                {
                    word = (uint)(key[4 * i] << 24 | key[4 * i + 1] << 16 | key[4 * i + 2] << 8 | key[4 * i + 3]);
                }
                else
                {
                    word = encryptKeys[i - 1];
                    if (i % keyWords == 0)
                    {
                        word = SubWord((word << 8) | (word >> 24)) ^ ((uint)roundConstant << 24);
                        roundConstant = XTime(roundConstant);
                    }
                    else if (keyWords > 6 && i % keyWords == 4)
                    {
                        word = SubWord(word);
                    }
                    word ^= encryptKeys[i - keyWords];
                }
                encryptKeys[i] = word;
                decryptKeys[i] = word;
            }
            return rounds;
        }

        private static void AddRoundKey(byte[] block, uint[] keys, int round, int blockWords)
        {
            for (int column = 0; column < blockWords; column++)
            {
                uint word = keys[round * blockWords + column];
                block[4 * column] ^= (byte)(word >> 24);
                block[4 * column + 1] ^= (byte)(word >> 16);
                block[4 * column + 2] ^= (byte)(word >> 8);
                block[4 * column + 3] ^= (byte)word;
            }
        }

        /// <summary>
        /// Moves row row of the state left by its offset (right when inverse is set); the offsets
        /// are 1, 2, 3 for 4 and 6-word blocks and 1, 3, 4 for 8-word blocks.
        /// </summary>
        private static void ShiftRows(byte[] block, int blockWords, bool inverse)
        {
            byte[] row = new byte[blockWords];
            for (int index = 1; index < 4; index++)
            {
                int offset = (blockWords == 8 && index > 1) ? index + 1 : index;
                for (int column = 0; column < blockWords; column++)
                {
                    row[column] = block[4 * column + index];
                }
                for (int column = 0; column < blockWords; column++)
                {
                    int source = inverse ? column - offset + blockWords : column + offset;
                    block[4 * column + index] = row[source % blockWords];
                }
            }
        }

        private static void MixColumns(byte[] block, int blockWords, byte[] factors)
        {
            for (int column = 0; column < blockWords; column++)
            {
                byte a0 = block[4 * column], a1 = block[4 * column + 1], a2 = block[4 * column + 2], a3 = block[4 * column + 3];
                block[4 * column] = (byte)(Multiply(a0, factors[0]) ^ Multiply(a1, factors[1]) ^ Multiply(a2, factors[2]) ^ Multiply(a3, factors[3]));
                block[4 * column + 1] = (byte)(Multiply(a0, factors[3]) ^ Multiply(a1, factors[0]) ^ Multiply(a2, factors[1]) ^ Multiply(a3, factors[2]));
                block[4 * column + 2] = (byte)(Multiply(a0, factors[2]) ^ Multiply(a1, factors[3]) ^ Multiply(a2, factors[0]) ^ Multiply(a3, factors[1]));
                block[4 * column + 3] = (byte)(Multiply(a0, factors[1]) ^ Multiply(a1, factors[2]) ^ Multiply(a2, factors[3]) ^ Multiply(a3, factors[0]));
            }
        }

        private static readonly byte[] MixFactors = { 2, 3, 1, 1 };

        private static readonly byte[] InverseMixFactors = { 14, 11, 13, 9 };

        /// <summary>
        /// Encrypts one block of blockSize bytes in place.
        /// </summary>
        internal static void C(byte[] block, uint[] keys, int rounds, int blockSize)
        {
            int blockWords = blockSize / 4;
            AddRoundKey(block, keys, 0, blockWords);
            for (int round = 1; round <= rounds; round++)
            {
                for (int index = 0; index < blockSize; index++)
                {
                    block[index] = SBox[block[index]];
                }
                ShiftRows(block, blockWords, false);
                if (round < rounds)
                {
                    MixColumns(block, blockWords, MixFactors);
                }
                AddRoundKey(block, keys, round, blockWords);
            }
        }

        /// <summary>
        /// Decrypts one block of blockSize bytes in place.
        /// </summary>
        internal static void f(byte[] block, uint[] keys, int rounds, int blockSize)
        {
            int blockWords = blockSize / 4;
            for (int round = rounds; round >= 1; round--)
            {
                AddRoundKey(block, keys, round, blockWords);
                if (round < rounds)
                {
                    MixColumns(block, blockWords, InverseMixFactors);
                }
                ShiftRows(block, blockWords, true);
                for (int index = 0; index < blockSize; index++)
                {
                    block[index] = InverseSBox[block[index]];
                }
            }
            AddRoundKey(block, keys, 0, blockWords);
        }
    }
}
