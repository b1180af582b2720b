/*
 * IDEA block cipher core on 16-bit big-endian words. ExpandEncryptKey turns a 16-byte key into 52
 * subkeys, and ComputeDecryptKey derives the matching decryption subkeys by inverting them in
 * reverse round order. CipherBlock then runs 8 rounds plus an output step in place on an 8-byte
 * block. The same routine serves both directions, because only the schedule differs.
 */
using System;
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlOpsu {
    internal sealed class IdeaCore : BlockCipher64 {
        private static ushort ReadWord(byte[] data, int offset) {
            // Big-endian read: bytes 0x12, 0x34 give 0x1234.
            return (ushort)((int)Convert.ToUInt16(data[offset]) << 8 & 65280 | (int)Convert.ToUInt16(data[offset + 1]) & (int)byte.MaxValue);
        }

        private static void WriteWord(ushort value, byte[] data, int offset) {
            data[offset] = (byte)((uint)value >> 8);
            data[offset + 1] = (byte)value;
        }

        /// <summary>
        /// The key must be at least 16 bytes. Index 7, for example, reads word 7 − 15 = −8 unless
        /// words 0 to 7 come from the key.
        /// </summary>
        internal static void ExpandEncryptKey(byte[] key, ushort[] schedule) {
            for (int index = 0; index < schedule.Length; ++index) {
                if (index < key.Length / 2) {
                    schedule[index] = IdeaCore.ReadWord(key, index * 2);
                } else {
                    // The two source words, read 7 and 6 back or 15 and 14 back at each group's
                    // wrap, yield a 25-bit left rotation of the 128-bit key per group of 8.
                    // Example: word 8 = word1 << 9 | word2 >> 7.
                    uint num1 = (uint)schedule[(index + 1) % 8 != 0 ? index - 7 : index - 15] & (uint)ushort.MaxValue;
                    uint num2 = (uint)schedule[(index + 2) % 8 < 2 ? index - 14 : index - 6] & (uint)ushort.MaxValue;
                    schedule[index] = (ushort)((num1 << 9 | num2 >> 7) & (uint)ushort.MaxValue);
                }
            }
        }

        internal static void ComputeDecryptKey(byte[] key, ushort[] schedule) {
            ushort[] encryptKey = new ushort[52];
            IdeaCore.ExpandEncryptKey(key, encryptKey);
            int index1 = 0;
            // The first four encryption subkeys become the final output step: multiplication keys
            // are inverted mod 65537, and addition keys are negated mod 65536.
            schedule[48] = IdeaCore.MultiplicativeInverse(encryptKey[index1++]);
            schedule[49] = (ushort)-(int)encryptKey[index1++];
            schedule[50] = (ushort)-(int)encryptKey[index1++];
            schedule[51] = IdeaCore.MultiplicativeInverse(encryptKey[index1++]);
            // Walks the decryption rounds backward, 6 words at a time. The MA keys at +4 and +5
            // are copied unchanged. In inner rounds the two addition keys are swapped to undo the
            // middle-word swap, but not in the first group. Example: encryption keys 6 to 9 fill
            // slots 42, 44, 43 and 45.
            for (int index2 = 42; index2 >= 0; index2 -= 6) {
                schedule[index2 + 4] = encryptKey[index1++];
                schedule[index2 + 5] = encryptKey[index1++];
                schedule[index2] = IdeaCore.MultiplicativeInverse(encryptKey[index1++]);
                if (index2 > 0) {
                    schedule[index2 + 2] = (ushort)-(int)encryptKey[index1++];
                    schedule[index2 + 1] = (ushort)-(int)encryptKey[index1++];
                } else {
                    schedule[1] = (ushort)-(int)encryptKey[index1++];
                    schedule[2] = (ushort)-(int)encryptKey[index1++];
                }
                schedule[index2 + 3] = IdeaCore.MultiplicativeInverse(encryptKey[index1++]);
            }
        }

        internal static void CipherBlock(byte[] block, ushort[] schedule) {
            ushort num1 = IdeaCore.ReadWord(block, 0);
            ushort num2 = IdeaCore.ReadWord(block, 2);
            ushort num3 = IdeaCore.ReadWord(block, 4);
            ushort num4 = IdeaCore.ReadWord(block, 6);
            int index = 0;
            // Each of the 8 rounds uses 6 subkeys: multiply, add, add, multiply, and then two more
            // in the mixing step. That makes 8 × 6 = 48, plus 4 for the output step, for 52.
            for (int round = 8; round > 0; --round) {
                num1 = IdeaCore.Multiply(num1, schedule[index++]);
                num2 = (ushort)((uint)num2 + (uint)schedule[index++] & (uint)ushort.MaxValue);
                num3 = (ushort)((uint)num3 + (uint)schedule[index++] & (uint)ushort.MaxValue);
                num4 = IdeaCore.Multiply(num4, schedule[index++]);
                ushort num5 = IdeaCore.Multiply((ushort)((uint)num1 ^ (uint)num3), schedule[index++]);
                ushort num6 = IdeaCore.Multiply((ushort)((uint)num5 + ((uint)num2 ^ (uint)num4) & (uint)ushort.MaxValue), schedule[index++]);
                num5 = (ushort)((uint)num6 + (uint)num5 & (uint)ushort.MaxValue);
                num1 ^= num6;
                num4 ^= num5;
                num5 ^= num2;
                // Words 2 and 3 trade places here, so the middle pair swaps every round.
                num2 = (ushort)((uint)num3 ^ (uint)num6);
                num3 = num5;
            }
            // The output step puts num3 before num2, which undoes the last round's swap.
            WriteWord(IdeaCore.Multiply(num1, schedule[index++]), block, 0);
            WriteWord((ushort)((uint)num3 + (uint)schedule[index++] & (uint)ushort.MaxValue), block, 2);
            WriteWord((ushort)((uint)num2 + (uint)schedule[index++] & (uint)ushort.MaxValue), block, 4);
            WriteWord(IdeaCore.Multiply(num4, schedule[index]), block, 6);
        }

        /// <summary>
        /// Multiplication mod 65537, where 0 stands for 65536. It works on a−1 and b−1 so the
        /// product fits in 32 bits, then folds it using 65536 ≡ −1 as low minus high. Example: 3 ×
        /// 5 gives low 15, high 0, so 15. Example: 0 × 2 gives 0x20000, and 0 − 2 + 1 = 65535. For
        /// 0 × 0 the product wraps to 0 and yields 1.
        /// </summary>
        private static ushort Multiply(ushort first, ushort second) {
            uint num1 = (uint)(first - 1) & (uint)ushort.MaxValue;
            uint num2 = (uint)(second - 1) & (uint)ushort.MaxValue;
            uint num3 = num1 * num2 + num1 + num2 + 1U;
            uint num4 = num3 & (uint)ushort.MaxValue;
            uint num5 = num3 >> 16 & (uint)ushort.MaxValue;
            int num6 = (int)num4 - (int)num5;
            int num7;
            if (num4 > num5)
                num7 = 0;
            else
                num7 = 1;
            return (ushort)(num6 + num7 & (int)ushort.MaxValue);
        }

        private static ushort MultiplicativeInverse(ushort value) {
            // Extended Euclid against the modulus 65537.
            int num1 = 65537;
            int num2 = (int)value & (int)ushort.MaxValue;
            int num3 = 0;
            int num4 = 1;
            // 0 (meaning 65536) and 1 are each their own inverse.
            if (num2 <= 1)
                return value;
            while (true) {
                int num5 = num1 % num2;
                int num6 = num1 / num2;
                if (num5 == 0) {
                    // Example, inverse of 2: the coefficient ends at −32768, and adding 65537
                    // gives 32769, since 2 × 32769 = 65538 ≡ 1.
                    if (num4 < 0)
                        num4 += 65537;
                    return (ushort)((uint)num4 & (uint)ushort.MaxValue);
                }
                num1 = num2;
                num2 = num5;
                int num7 = num4;
                num4 = num3 - num6 * num4;
                num3 = num7;
            }
        }

        public IdeaCore() {
        }
    }
}
