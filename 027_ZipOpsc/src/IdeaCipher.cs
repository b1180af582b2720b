/*
 * Implements the IDEA block cipher on big-endian 16-bit words. It expands a key into 52 subkeys,
 * turns that schedule into its decryption counterpart, and transforms one 8-byte block in place
 * over eight rounds plus an output step. ExpandDecryptionKey only reorders, negates and inverts
 * the encryption subkeys, so the same CipherBlock routine both encrypts and decrypts.
 * Multiplication is modulo 65537, with the word 0 standing for 65536, and addition is modulo
 * 65536.
 */
using System;
using System.Security.Cryptography;

namespace ZipOpsc {
    internal sealed class IdeaCipher : IdeaAlgorithm {
        internal static byte[] ScratchBuffer;
        static UInt16 ReadUInt16(byte[] data, int offset) {
            UInt16 value = (UInt16)((UInt16)(data[offset] << 8) & 65280 | data[offset + 1] & 255);
            return value;
        }
        static void WriteUInt16(UInt16 value, byte[] data, int offset) {
            data[offset] =  (byte)(value >> 8);
            data[offset + 1] =  (byte)value;
        }
        /// <summary>
        /// Copies key.Length / 2 words straight from the key, then builds each later word from two
        /// earlier ones as a 25-bit rotation of the key. For i = 8 it joins the low 7 bits of word
        /// 1 with the high 9 bits of word 2, and for i = 15 it uses words 0 and 1. With fewer than
        /// 16 key bytes, the look-back indices drop below zero and the array access throws.
        /// </summary>
        internal static void ExpandEncryptionKey(byte[] key, UInt16[] subKeys) {
            int i = 0;
            while (i < subKeys.Length) {
                if (i < key.Length / 2) {
                    subKeys[i] = ReadUInt16(key, i * 2);
                } else {
                    UInt32 high = (UInt32)subKeys[(i + 1) % 8 != 0 ? i - 7 : i - 15] & 65535;
                    UInt32 low = (UInt32)subKeys[(i + 2) % 8 < 2 ? i - 14 : i - 6] &
                         65535;
                    subKeys[i] = (UInt16)((high << 9 | low >> 7) & 65535u);
                }
                i++;
            }
        }
        internal static void ExpandDecryptionKey(byte[] key, UInt16[] subKeys) {
            UInt16[] encryptKeys = new UInt16[52];
            ExpandEncryptionKey(key, encryptKeys);
            int index = 0;
            // The first four encryption subkeys become the final output step: multiplicative
            // inverses for the multiplied words and negations (x becomes 65536 - x, so 1 becomes
            // 65535) for the added ones.
            subKeys[48] = MultiplicativeInverse(encryptKeys[index++]);
            subKeys[49] = (UInt16)(-encryptKeys[index++]);
            subKeys[50] = (UInt16)(-encryptKeys[index++]);
            subKeys[51] = MultiplicativeInverse(encryptKeys[index++]);
            // Each pass with i = 42, 36, ..., 0 uses the next six encryption subkeys, so 4 + 8 × 6
            // = 52 are used in all. The two negated words are stored swapped to match the
            // middle-word swap of each round, except at i = 0, where the output step does not
            // swap.
            int i = 42;
            while (i >= 0) {
                subKeys[i + 4] = encryptKeys[index++];
                subKeys[i + 5] = encryptKeys[index++];
                subKeys[i] = MultiplicativeInverse(encryptKeys[index++]);
                if (i > 0) {
                    subKeys[i + 2] = (UInt16)(-encryptKeys[index++]);
                    subKeys[i + 1] = (UInt16)(-encryptKeys[index++]);
                } else {
                    subKeys[1] = (UInt16)(-encryptKeys[index++]);
                    subKeys[2] = (UInt16)(-encryptKeys[index++]);
                }
                subKeys[i + 3] = MultiplicativeInverse(encryptKeys[index++]);
                i -= 6;
            }
        }
        internal static void CipherBlock(byte[] block, UInt16[] subKeys) {
            UInt16 x1 = ReadUInt16(block, 0);
            UInt16 x2 = ReadUInt16(block, 2);
            UInt16 x3 = ReadUInt16(block, 4);
            UInt16 x4 = ReadUInt16(block, 6);
            int k = 0;
            UInt16 t1;
            UInt16 t2;

            for (int round = 8; round > 0; round--) {
                x1 = Multiply(x1, subKeys[k++]);
                x2 += subKeys[k++];
                x3 += subKeys[k++];
                x4 = Multiply(x4, subKeys[k++]);
                t1 = (UInt16)(x1 ^ x3);
                t1 = Multiply(t1, subKeys[k++]);
                t2 = (UInt16)((t1 + (x2 ^ x4)) & 65535);
                t2 = Multiply(t2, subKeys[k++]);
                t1 = (UInt16)((t2 + t1) & 65535);
                x1 ^= t2;
                x4 ^= t1;
                t1 ^= x2;
                // The middle words trade places every round, so the output step writes x3 before
                // x2 to undo the last swap.
                x2 = (UInt16)(x3 ^ t2);
                x3 = t1;
            }
            x1 = Multiply(x1, subKeys[k++]);
            WriteUInt16(x1, block, 0);
            WriteUInt16((UInt16)((x3 + subKeys[k++]) & 65535), block, 2);
            WriteUInt16((UInt16)((x2 + subKeys[k++]) & 65535), block, 4);
            x4 = Multiply(x4, subKeys[k]);
            WriteUInt16(x4, block, 6);
        }
        static UInt16 Multiply(UInt16 x, UInt16 y) {
            x = (UInt16)((UInt16)((UInt32)x & 65535) - 1 & 65535);
            UInt16 z = (UInt16)((UInt16)((UInt32)y & 65535) - 1 & 65535);
            // (x-1)(z-1) + (x-1) + (z-1) + 1 equals the true product with 0 read as 65536. For 2 ×
            // 3 this is 1·2 + 1 + 2 + 1 = 6.
            UInt32 product = (UInt32)(((UInt32)x & 65535u) * ((UInt32)z & 65535u) + ((UInt32)x & 65535u) + ((UInt32)z & 65535u) + 1);
            x = (UInt16)(product & 65535u);
            z = (UInt16)((UInt32)(product >> 16) & 65535u);
            // Reduces low + high·65536 to low − high modulo 65537, adding 65537 (the +1 after
            // masking) when low ≤ high. For 0 × 1 it gets low 0 and high 1, giving 0, which stands
            // for 65536. For 0 × 0 the product overflows to 0 and the result is 1, which matches
            // 65536² mod 65537.
            int difference = ((int)x & 65535) - ((int)z & 65535) + (((int)x & 65535) > ((int)z & 65535) ? 0 : 1) & 65535;
            x = (UInt16)difference;
            UInt16 result = x;
            return result;
        }
        static UInt16 MultiplicativeInverse(UInt16 x) {
            int modulus = 65537;
            int value = x & 65535;
            int previous = 0;
            int current = 1;
            int quotient;
            int remainder, saved;
            UInt16 result;

            // 0 and 1 are their own inverses, because 0 stands for 65536, which is −1 modulo
            // 65537.
            if (value <= 1) {
                result = x;
            } else {
                // Extended Euclid keeps only the coefficient of x and adds 65537 if that
                // coefficient ends negative. For 2, one step gives −32768, which becomes 32769,
                // and 2 × 32769 = 65538 ≡ 1.
                while (true) {
                    remainder = modulus % value;
                    quotient = modulus / value;
                    if (remainder == 0) {
                        if (current < 0) {
                            current += 65537;
                        }
                        result = (UInt16)(current & 65535);
                        break;
                    }
                    modulus = value;
                    value = remainder;
                    saved = current;
                    current = previous - (quotient * current);
                    previous = saved;
                }
            }
            return result;
        }
    }
}
