namespace XmlOpsu
{
    /// <summary>
    /// Static tables must be filled before any key is expanded. ExpandKey and F32 index
    /// Permutations and Mds0..Mds3 directly, and the round count, whitening offsets and table sizes
    /// are fixed by the 40-word key and the 1024-word lookup.
    /// </summary>
    internal sealed class CipherCore : hh
    {
        private static uint KeyStep;
        private static uint KeyBump;
        private static byte[][] Permutations;
        private static uint[] Mds0;
        private static uint[] Mds1;
        private static uint[] Mds2;
        private static uint[] Mds3;

        /**
        * Converts 4 bytes from an array beginning at a specified offset to a uint
        * @param byteArray The array who's bytes are to be converted
        * @param offset The offset into the array whose bytes are to be converted
        * @return A 32-bit uint composed of the specified bytes in LittleEndian
        */
        private static uint ReadUInt(byte[] byteArray, int offset)
        {
            // Little-endian: bytes 01 02 03 04 read as 0x04030201. The caller must leave four
            // readable bytes from offset.
            uint result = 
            (
                  ((uint)byteArray[offset + 3] << 24 & 0xFF000000)
                | ((uint)byteArray[offset + 2] << 16 & 0x00FF0000)
                | ((uint)byteArray[offset + 1] << 8 & 0x0000FF00)
                | (byteArray[offset] & 0x000000FFu)
            );
            return result;
        }

        /**
        * Converts a uint to 4 bytes from an array beginning at a specified offset
        * @param long1 The uint to be converted
        * @param byteArray The array into which the converted uint will be placed
        * @param offset The offset into the array to place the bytes
        */
        private static void WriteUInt(uint long1, byte[] byteArray, int offset)
        {
            byteArray[offset + 3] = (byte)((long1 & 0xFF000000) >> 24);
            byteArray[offset + 2] = (byte)((long1 & 0x00FF0000) >> 16);
            byteArray[offset + 1] = (byte)((long1 & 0x0000FF00) >> 8);
            byteArray[offset] = (byte)(long1 & 0x000000FF);
        }

        /**
        * Gets the first byte from a uint (1st byte as counted from the right)
        * @param long1 The uint to get the first byte from
        * @return The first byte as a uint
        */
        private static uint Byte0(uint long1)
        {
            uint result = (uint)(long1 & 0x000000FF);
            return result;
        }

        /**
        * Gets the second byte from a uint (2nd byte as counted from the right)
        * @param long1 The uint to get the second byte from
        * @return The second byte as a uint
        */
        private static uint Byte1(uint long1)
        {
            uint result = (uint)((long1 & 0x0000FF00) >> 8);
            return result;
        }

        /**
        * Gets the third byte from a uint (3rd byte as counted from the right)
        * @param long1 The uint to get the third byte from
        * @return The third byte as a uint
        */
        private static uint Byte2(uint long1)
        {
            uint result = (uint)((long1 & 0x00FF0000) >> 16);
            return result;
        }

        /**
        * Gets the fourth byte from a uint (4th byte as counted from the right)
        * @param long1 The uint to get the fourth byte from
        * @return The fourth byte as a uint
        */
        private static uint Byte3(uint long1)
        {
            uint result = (uint)((long1 & 0xFF000000) >> 24);
            return result;
        }

        /**
        * Converts the provided encryption key to a 40 element expanded uint key and a 1024 element 
        * uint lookup key
        * @param key The byte encryption key
        * @param pArray The empty uint key which will receive the expanded 40 element key
        * @param sBox The empty uint key which will receive the 1024 element lookup key
        */
        internal static void ExpandKey(byte[] key, uint[] pArray, uint[] sBox)
        {
            // Counts 64-bit key words, so 16 bytes give 2. The remainder of a length not divisible
            // by 8 is ignored by every later step. If key.Length is below 8 this is 0 and the loop
            // reads nothing, leaving L, R and temp all zero.
            int keyLength = key.Length / 8;
            int pArrayLength = 40;
            uint[] L = new uint[4];
            uint[] R = new uint[4];
            uint[] temp = new uint[4];

            int x = 0;
            // Each 8 bytes yield one even word, one odd word and one Reed-Solomon word. The last
            // is stored in reverse order, so for a 2-word key temp[1] and temp[0] are filled.
            // Lengths not divisible by 8 can read past the end. More than 4 words would push j
            // negative, but the i < 4 bound stops at 32 bytes.
            for (int i = 0, j = keyLength - 1; i < 4 && x < key.Length; i++, j--)
            {
                L[i] = CipherCore.ReadUInt(key, x);
                x += 4;
                R[i] = CipherCore.ReadUInt(key, x);
                x += 4;
                temp[j] = ReedSolomonEncode(L[i], R[i]);
            }

            int k;
            uint position = 0;
            // 20 iterations give 40 subkeys: words 0-7 whiten input and output, and words 8-39
            // feed the 16 rounds.
            for (k = 0; k < pArrayLength / 2; k++)
            {
                uint res = F32(keyLength, position, L);
                uint res2 = F32(keyLength, position + CipherCore.KeyBump, R);
                // The odd-word result is rotated left by 8 and then used in a pseudo-Hadamard
                // pair: the first subkey is A+B and the second is A+2B rotated left by 9. All
                // additions wrap modulo 2^32.
                res2 = (res2 << 8) | (res2 >> 24);
                res = (res + res2);
                pArray[2 * k] = res;
                res = (res + res2);
                pArray[2 * k + 1] = (res << 9) | (res >> 23);
                position += CipherCore.KeyStep;
            }

            uint a = temp[0];
            uint b = temp[1];
            uint c = temp[2];
            uint d = temp[3];

            for (k = 0; k < 256; k++)
            {
                int kk = k;
                uint k2 = (uint)kk;
                uint k3 = (uint)kk;
                uint k4 = (uint)kk;
                uint k5 = (uint)kk;

                // The fall-through adds one permutation layer per extra key word. Case 0 (4 words)
                // applies the layers for d and c, and case 3 the layer for c, before the two
                // layers in case 2 that every key of 2 or more words shares. Precomputing this
                // here gives each round four lookups instead of recomputing the key-dependent
                // S-boxes.
                switch (keyLength & 3)
                {
                    case 1:
                        // A single-word key applies only one layer of XOR with a.
                        sBox[2 * k] = Mds0[((Permutations[0][k5] & 255) ^ Byte0(a))];
                        sBox[2 * k + 1] = Mds1[((Permutations[0][k4] & 255) ^ Byte1(a))];
                        sBox[512 + 2 * k] = Mds2[((Permutations[1][k3] & 255) ^ Byte2(a))];
                        sBox[512 + 2 * k + 1] = Mds3[((Permutations[1][k2] & 255) ^ Byte3(a))];
                        break;
                    case 0:
                        k5 = (uint)((Permutations[1][k5] & 255) ^ Byte0(d));
                        k4 = (uint)((Permutations[0][k4] & 255) ^ Byte1(d));
                        k3 = (uint)((Permutations[0][k3] & 255) ^ Byte2(d));
                        k2 = (uint)((Permutations[1][k2] & 255) ^ Byte3(d));
                        goto case 3;
                    case 3:
                        k5 = (uint)((Permutations[1][k5] & 255) ^ Byte0(c));
                        k4 = (uint)((Permutations[1][k4] & 255) ^ Byte1(c));
                        k3 = (uint)((Permutations[0][k3] & 255) ^ Byte2(c));
                        k2 = (uint)((Permutations[0][k2] & 255) ^ Byte3(c));
                        goto case 2;
                    case 2:
                        // The tables are interleaved. Even indices in the first 512 hold byte-0
                        // results and odd indices hold byte-1 results. The second 512 hold bytes 2
                        // and 3 in the same pattern, matching LookupSBox.
                        sBox[2 * k] = Mds0[Permutations[0][(Permutations[0][k5] & 255) ^ Byte0(b)] & 255 ^ Byte0(a)];
                        sBox[2 * k + 1] = Mds1[Permutations[0][(Permutations[1][k4] & 255) ^ Byte1(b)] & 255 ^ Byte1(a)];
                        sBox[512 + 2 * k] = Mds2[Permutations[1][(Permutations[0][k3] & 255) ^ Byte2(b)] & 255 ^ Byte2(a)];
                        sBox[512 + 2 * k + 1] = Mds3[Permutations[1][(Permutations[1][k2] & 255) ^ Byte3(b)] & 255 ^ Byte3(a)];
                        break;
                    default:
                        break;
                }
            }
        }

        /**
        * Encrypts one 16-byte block of data in place
        * @param inputData The data to encrypt
        * @param pArray The 40-element uint key used to encrypt the data (key is not modified)
        * @param sBox The 1024-element uint lookup key used to encrypt the data (key is not modified)
        */
        internal static void EncryptBlock(byte[] inputData, uint[] pArray, uint[] sBox)
        {
            uint L, R, X1, X2;
            int i = 0;

            L = CipherCore.ReadUInt(inputData, i);
            i += 4;
            R = CipherCore.ReadUInt(inputData, i);
            i += 4;
            X1 = CipherCore.ReadUInt(inputData, i);
            i += 4;
            X2 = CipherCore.ReadUInt(inputData, i);

            // Input whitening uses subkeys 0-3. Output whitening uses 4-7, and DecryptBlock swaps
            // the two sets.
            L ^= pArray[0];
            R ^= pArray[1];
            X1 ^= pArray[2];
            X2 ^= pArray[3];
            uint res1, res2;
            res1 = res2 = 0;

            int j = 8;
            // 8 passes of two rounds each, 16 rounds in all. j runs from 8 to 39 and consumes the
            // 32 round subkeys.
            for (int k = 0; k < 16; k += 2)
            {
                res1 = LookupSBox(sBox, L, 0);
                // Starting R at byte offset 3 rotates its input left by 8 before the lookup. That
                // is the g-function skew between the two halves.
                res2 = LookupSBox(sBox, R, 3);
                X1 ^= res1 + res2 + pArray[j++];
                // The right-rotate comes after the XOR and the left-rotate before the XOR.
                // DecryptBlock undoes each in reverse order.
                X1 = (X1 >> 1) | (X1 << 31);
                X2 = (X2 << 1) | (X2 >> 31);
                X2 ^= res1 + 2 * res2 + pArray[j++];
                res1 = LookupSBox(sBox, X1, 0);
                res2 = LookupSBox(sBox, X2, 3);
                L ^= res1 + res2 + pArray[j++];
                L = (L >> 1) | (L << 31);
                R = (R << 1) | (R >> 31);
                R ^= res1 + 2 * res2 + pArray[j++];
            }

            X1 ^= pArray[4];
            X2 ^= pArray[5];
            L ^= pArray[6];
            R ^= pArray[7];

            i = 0;
            // The halves are swapped on output to undo the swap left by the final round.
            CipherCore.WriteUInt(X1, inputData, i);
            i += 4;
            CipherCore.WriteUInt(X2, inputData, i);
            i += 4;
            CipherCore.WriteUInt(L, inputData, i);
            i += 4;
            CipherCore.WriteUInt(R, inputData, i);
        }

        /**
        * Decrypts one 16-byte block of data in place
        * @param inputData The data to decrypt
        * @param pArray The 40-element uint key used to encrypt the data (key is not modified)
        * @param sBox The 1024-element uint lookup key used to encrypt the data (key is not modified)
        */
        internal static void DecryptBlock(byte[] inputData, uint[] pArray, uint[] sBox)
        {
            uint L, R, X1, X2;
            int i = 0;

            L = ReadUInt(inputData, i);
            i += 4;
            R = ReadUInt(inputData, i);
            i += 4;
            X1 = ReadUInt(inputData, i);
            i += 4;
            X2 = ReadUInt(inputData, i);

            L ^= pArray[4];
            R ^= pArray[5];
            X1 ^= pArray[6];
            X2 ^= pArray[7];
            uint tempLong1, tempLong2;

            // Walks the subkeys backward from 39 to 8 in the exact reverse order of EncryptBlock,
            // so the (2,1) pair of each round is used before its (1,1) pair.
            int j = 39;
            for (int k = 0; k < 16; k += 2)
            {
                tempLong1 = LookupSBox(sBox, L, 0);
                tempLong2 = LookupSBox(sBox, R, 3);
                X2 ^= tempLong1 + 2 * tempLong2 + pArray[j--];
                X2 = (X2 >> 1) | (X2 << 31);
                X1 = (X1 << 1) | (X1 >> 31);
                X1 ^= tempLong1 + tempLong2 + pArray[j--];
                tempLong1 = LookupSBox(sBox, X1, 0);
                tempLong2 = LookupSBox(sBox, X2, 3);
                R ^= tempLong1 + 2 * tempLong2 + pArray[j--];
                R = (R >> 1) | (R << 31);
                L = (L << 1) | (L >> 31);
                L ^= tempLong1 + tempLong2 + pArray[j--];
            }

            X1 ^= pArray[0];
            X2 ^= pArray[1];
            L ^= pArray[2];
            R ^= pArray[3];

            i = 0;
            WriteUInt(X1, inputData, i);
            i += 4;
            WriteUInt(X2, inputData, i);
            i += 4;
            WriteUInt(L, inputData, i);
            i += 4;
            WriteUInt(R, inputData, i);
        }

        /**
        * Get the value to encrypt or decrypt at the specified location
        * using the lookup key
        */
        private static uint LookupSBox(uint[] sBox, uint long1, int i)
        {
            // GetByte wraps the index modulo 4, so i = 3 reads bytes 3, 0, 1, 2. For example
            // 0xAABBCCDD gives 0xAA, 0xDD, 0xCC, 0xBB.
            uint res = sBox[2 * CipherCore.GetByte(long1, i)] ^ sBox[2 * CipherCore.GetByte(long1, i + 1) + 1] ^ sBox[512 + 2 * CipherCore.GetByte(long1, i + 2)] ^
                sBox[512 + 2 * CipherCore.GetByte(long1, i + 3) + 1];
            return res;
        }

        /**
        * Gets the byte at the specified location as a uint
        */
        private static uint GetByte(uint long1, int index)
        {
            uint tempLong;
            // Index is always 0 through 6 from LookupSBox, so the default branch is never reached.
            switch (index % 4)
            {
                case 0:
                    tempLong = Byte0(long1);
                    break;
                case 1:
                    tempLong = Byte1(long1);
                    break;
                case 2:
                    tempLong = Byte2(long1);
                    break;
                case 3:
                    tempLong = Byte3(long1);
                    break;
                default:
                    tempLong = 0;
                    break;
            }
            return tempLong;
        }

        /**
        * Transforms one 32-bit element using the key words
        * @param keyLength The number of 64-bit words in the key
        * @param long1 The 32-bit element to transform
        * @param parray The 4 element key word array
        * return The transformed uint
        */
        private static uint F32(int keyLength, uint long1, uint[] parray)
        {
            uint a = Byte0(long1);
            uint b = Byte1(long1);
            uint c = Byte2(long1);
            uint d = Byte3(long1);

            uint a1 = parray[0];
            uint b1 = parray[1];
            uint c1 = parray[2];
            uint d1 = parray[3];
            uint res = 0;

            // Same layer structure as the sBox build, but computed on the fly for the key
            // schedule. Position carries the byte value i repeated in each byte of the word.
            switch (keyLength & 3)
            {
                case 1:
                    res = Mds0[((Permutations[0][a] & 255) ^ Byte0(a1))] ^
                        Mds1[((Permutations[0][b] & 255) ^ Byte1(a1))] ^
                        Mds2[((Permutations[1][c] & 255) ^ Byte2(a1))] ^
                        Mds3[((Permutations[1][d] & 255) ^ Byte3(a1))];
                    break;
                case 0:
                    a = (uint)((Permutations[1][a] & 255) ^ Byte0(d1));
                    b = (uint)((Permutations[0][b] & 255) ^ Byte1(d1));
                    c = (uint)((Permutations[0][c] & 255) ^ Byte2(d1));
                    d = (uint)((Permutations[1][d] & 255) ^ Byte3(d1));
                    goto case 3;
                case 3:
                    a = (uint)((Permutations[1][a] & 255) ^ Byte0(c1));
                    b = (uint)((Permutations[1][b] & 255) ^ Byte1(c1));
                    c = (uint)((Permutations[0][c] & 255) ^ Byte2(c1));
                    d = (uint)((Permutations[0][d] & 255) ^ Byte3(c1));
                    goto case 2;
                case 2:
                    res = Mds0[Permutations[0][(Permutations[0][a] & 255) ^ Byte0(b1)] & 255 ^ Byte0(a1)] ^
                        Mds1[Permutations[0][(Permutations[1][b] & 255) ^ Byte1(b1)] & 255 ^ Byte1(a1)] ^
                        Mds2[Permutations[1][(Permutations[0][c] & 255) ^ Byte2(b1)] & 255 ^ Byte2(a1)] ^
                        Mds3[Permutations[1][(Permutations[1][d] & 255) ^ Byte3(b1)] & 255 ^ Byte3(a1)];
                    break;
                default:
                    break;
            }
            return res;
        }

        /**
        * Applies an uint key to another uint and returns the result
        * @param long1 The subject uint
        * @param long2 The key
        * @return The subject uint with the key applied to it
        */
        private static uint ReedSolomonEncode(uint long1, uint long2)
        {
            // Computes one key word over two field steps. The second word is shifted through
            // first, long1 is folded in, and both are then reduced again: 8 byte-reductions in
            // total.
            uint tempLong1 = long2;

            for (int i = 0; i < 4; i++)
            {
                tempLong1 = ReedSolomonStep(tempLong1);
            }
            tempLong1 ^= long1;

            for (int i = 0; i < 4; i++)
            {
                tempLong1 = ReedSolomonStep(tempLong1);
            }
            uint res = tempLong1;
            return res;
        }

        /**
        * Takes the highest byte from the uint and performs one remainder step
        * of the key schedule's finite-field computation
        * @param long1 The uint to transform
        * @return The transformed uint
        */
        private static uint ReedSolomonStep(uint long1)
        {
            uint a = (long1 & 0xFF000000) >> 24;
            // Doubling in GF(2^8) modulo 0x14D, the reduction applied when the top bit is set.
            ulong b = a << 1;
            uint c;
            if ((a & 0x80) == 0)
            {
                c = 0;
            }
            else
            {
                c = (0x14d);
            }
            uint d = (uint)((((long)b) ^ c) & 0xFF);
            // Halving: dividing by x modulo the same polynomial, with 0xA6 being 0x14D shifted
            // right by one.
            ulong e = a >> 1;
            uint f;
            if ((a & 1) == 0)
            {
                f = 0;
            }
            else
            {
                f = (0xa6);
            }
            uint g = (uint)(((long)e) ^ f ^ (long)d); 
            // Shifts out the top byte and XORs in the generator multiples at each byte position.
            uint restOfTheBytes = (uint)(long1 << 8 ^ g << 24 ^ d << 16 ^ g << 8 ^ a);
            return restOfTheBytes;
        }

    }
}
