/*
 * Implements the AES block cipher in software with lookup tables, and an authenticated-encryption
 * layer whose AES-GCM algorithm builds encryptor and decryptor transforms. The static constructor
 * derives the S-boxes and the round tables from GF(2^8) exponent and logarithm tables. ExpandKey
 * writes the forward key schedule and the inverse key schedule and returns the round count, which
 * EncryptBlock and DecryptBlock need to walk those schedules. AeadAlgorithm keeps the nonce,
 * additional data and tag length and passes them to the transform factories. The GCM transforms
 * expand the key once in their constructors, send every payload through a shared GaloisCounterMode
 * routine, and produce or check the tag when the final block is transformed.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    /// <summary>
    /// The tables are static, so every key and every transform shares them. They are read-only once
    /// the static constructor has finished.
    /// </summary>
    internal sealed class BlockCipherCore2 : AesCipher
    {
        /// <summary>
        /// Rotates a 32-bit word right by one byte, so 0x11223344 becomes 0x44112233. The mask has
        /// no effect on a uint.
        /// </summary>
        private static uint RotateRight8(uint b)
        {
            uint num = (b << 24 | b >> 8) & uint.MaxValue;
            return num;
        }

        /// <summary>
        /// Multiplies by x in GF(2^8) modulo the AES polynomial. When the top bit is set, the
        /// shifted value is reduced with 27. For example, 0x80 shifts to 0x100, XOR 27 gives 0x11B,
        /// and the mask leaves 0x1B.
        /// </summary>
        private static uint XTime(uint b)
        {
            uint num = (b << 1 ^ ((b & 128U) != 0U ? 27U : 0U)) & 255U;
            return num;
        }

        /// <summary>
        /// Multiplies through the tables: e is the exponent table and f the logarithm table, so the
        /// product is e[(f[b] + f[c]) mod 255]. Zero is handled apart because it has no logarithm.
        /// For example, 3·3: f[3] is 1, so the result is e[2] = 5.
        /// </summary>
        private static uint Multiply(uint b, uint c, uint[] e, uint[] f)
        {
            uint num = (b != 0U && c != 0U) ? e[(f[b] + f[c]) % 255U] : 0U;
            return num;
        }

        /// <summary>
        /// The order of steps matters. The exponent and logarithm tables must exist before the
        /// S-box, the S-box before the encryption tables, and the decryption tables before the key
        /// tables that index into them.
        /// </summary>
        static BlockCipherCore2()
        {
            SBox = new uint[256];
            EncTable0 = new uint[256];
            EncTable1 = new uint[256];
            EncTable2 = new uint[256];
            EncTable3 = new uint[256];
            InvSBox = new uint[256];
            DecTable0 = new uint[256];
            DecTable1 = new uint[256];
            DecTable2 = new uint[256];
            DecTable3 = new uint[256];
            RoundConstants = new uint[10];
            KeyTable0 = new uint[256];
            KeyTable1 = new uint[256];
            KeyTable2 = new uint[256];
            KeyTable3 = new uint[256];
            // array16[i] holds 3 to the power i, and array17 is the matching logarithm base 3.
            // Both live only for the length of this constructor.
            uint[] array16 = new uint[256];
            uint[] array17 = new uint[256];
            uint num = 0U;
            uint num2 = 1U;
            // num2 ^= XTime(num2) multiplies by 3, so 3 walks through all 255 nonzero elements. At
            // num = 255 the power returns to 1, which overwrites array17[1] with 255; that is
            // still equal to 0 modulo 255. array17[0] stays 0, but Multiply never reads it.
            while (num < 256U)
            {
                array16[num] = num2;
                array17[num2] = num;
                num += 1U;
                num2 ^= BlockCipherCore2.XTime(num2);
            }
            num = 0U;
            num2 = 1U;
            // The constants are successive powers of x in the top byte: 1, 2, 4, … 0x80, then
            // XTime wraps to 0x1B and 0x36.
            while (num < 10U)
            {
                RoundConstants[num] = num2 << 24;
                num += 1U;
                num2 = BlockCipherCore2.XTime(num2);
            }
            // Zero has no multiplicative inverse, so its entry is set directly to the affine
            // constant 99.
            SBox[0] = 99U;
            InvSBox[99] = 0U;
            num = 1U;
            while (num < 256U)
            {
                // The inverse of num is 3^(255 − log num), read from the exponent table; for num =
                // 1 the index is 255 − 255 = 0. The XOR of the inverse with its four one-bit left
                // rotations and 99 is the affine step. For example, num = 1 gives 1^2^4^8^16 =
                // 0x1F, and XOR 0x63 gives 0x7C.
                num2 = array16[255U - array17[num]];
                uint num3 = num2;
                num3 = ((num3 << 1 | num3 >> 7) & 255U);
                num2 ^= num3;
                num3 = ((num3 << 1 | num3 >> 7) & 255U);
                num2 ^= num3;
                num3 = ((num3 << 1 | num3 >> 7) & 255U);
                num2 ^= num3;
                num3 = ((num3 << 1 | num3 >> 7) & 255U);
                num2 = (num2 ^ num3 ^ 99U);
                SBox[num] = num2;
                // The S-box is a permutation, so writing each pair in reverse fills every entry of
                // InvSBox exactly once.
                InvSBox[num2] = num;
                num += 1U;
            }
            num = 0U;
            while (num < 256U)
            {
                // From the top byte down, EncTable0 packs the MixColumns column (2s, s, s, 3s) for
                // the substituted byte s. The other three tables are byte rotations of it, so one
                // round column is the XOR of four lookups.
                num2 = SBox[num];
                uint num4 = BlockCipherCore2.XTime(num2);
                EncTable0[num] = (num2 ^ num4 ^ num2 << 8 ^ num2 << 16 ^ num4 << 24);
                EncTable1[num] = BlockCipherCore2.RotateRight8(EncTable0[num]);
                EncTable2[num] = BlockCipherCore2.RotateRight8(EncTable1[num]);
                EncTable3[num] = BlockCipherCore2.RotateRight8(EncTable2[num]);
                num4 = InvSBox[num];
                // From the top byte down, DecTable0 packs (14t, 9t, 13t, 11t) for t =
                // InvSBox[num]. These are the inverse MixColumns coefficients, fused with the
                // inverse substitution.
                DecTable0[num] = (BlockCipherCore2.Multiply(11U, num4, array16, array17) ^ BlockCipherCore2.Multiply(13U, num4, array16, array17) << 8 ^ BlockCipherCore2.Multiply(9U, num4, array16, array17) << 16 ^ BlockCipherCore2.Multiply(14U, num4, array16, array17) << 24);
                DecTable1[num] = BlockCipherCore2.RotateRight8(DecTable0[num]);
                DecTable2[num] = BlockCipherCore2.RotateRight8(DecTable1[num]);
                DecTable3[num] = BlockCipherCore2.RotateRight8(DecTable2[num]);
                num += 1U;
            }
            num = 0U;
            while (num < 256U)
            {
                // DecTable applies InvSBox, and InvSBox[SBox[num]] is num. So KeyTable gives
                // inverse MixColumns of the raw byte with no substitution, which is what the
                // inverse key schedule needs.
                KeyTable0[num] = DecTable0[SBox[num]];
                KeyTable1[num] = DecTable1[SBox[num]];
                KeyTable2[num] = DecTable2[SBox[num]];
                KeyTable3[num] = DecTable3[SBox[num]];
                num += 1U;
            }
        }

        /// <summary>
        /// Reads four bytes in big-endian order, so 01 02 03 04 becomes 0x01020304. The masks do
        /// not change the result.
        /// </summary>
        private static uint ReadUInt32(byte[] b, int c)
        {
            uint num = (uint)b[c] << 24 & 4278190080U | (uint)b[c + 1] << 16 & 16711680U | (uint)b[c + 2] << 8 & 65280U | b[c + 3] & 255U;
            return num;
        }

        /// <summary>
        /// b is a key of 16, 24 or 32 bytes. c receives the forward schedule and e the inverse
        /// schedule; both must hold at least 60 words, and callers pass 64. The return value, 10,
        /// 12 or 14, is the round count that EncryptBlock and DecryptBlock need.
        /// </summary>
        internal static int ExpandKey(byte[] b, uint[] c, uint[] e)
        {
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            int num4 = b.Length * 8;
            int num5 = 10;
            switch (num4)
            {
                case 128:
                    num5 = 10;
                    break;
                case 192:
                    num5 = 12;
                    break;
                case 256:
                    num5 = 14;
                    break;
            }
            // The first Nk words of the schedule are the key itself: 4, 6 or 8 words.
            for (num = 0; num < num4 / 32; num++)
            {
                c[num] = BlockCipherCore2.ReadUInt32(b, num * 4);
            }
            switch (num4)
            {
                // For a 128-bit key, ten iterations of four words fill c[4..43] and leave num2 at
                // 40, where the final round key starts.
                case 128:
                    num = 0;
                    num2 = 0;
                    while (num < 10)
                    {
                        // The previous word is rotated left one byte (its byte at bit 16 moves to
                        // the top) and substituted through SBox. It is then XORed with the round
                        // constant and with the word Nk positions back.
                        c[num2 + 4] = c[num2] ^ BlockCipherCore2.RoundConstants[num] ^ BlockCipherCore2.SBox[c[num2 + 3] >> 16 & 255U] << 24 ^ BlockCipherCore2.SBox[c[num2 + 3] >> 8 & 255U] << 16 ^ BlockCipherCore2.SBox[c[num2 + 3] & 255U] << 8 ^ BlockCipherCore2.SBox[c[num2 + 3] >> 24 & 255U];
                        c[num2 + 5] = (c[num2 + 1] ^ c[num2 + 4]);
                        c[num2 + 6] = (c[num2 + 2] ^ c[num2 + 5]);
                        c[num2 + 7] = (c[num2 + 3] ^ c[num2 + 6]);
                        num++;
                        num2 += 4;
                    }
                    break;
                // For a 192-bit key, eight iterations of six words reach c[53]. num2 ends at 48 =
                // 4 × 12, which is the start of the final round key.
                case 192:
                    num = 0;
                    num2 = 0;
                    while (num < 8)
                    {
                        c[num2 + 6] = c[num2] ^ BlockCipherCore2.RoundConstants[num] ^ BlockCipherCore2.SBox[c[num2 + 5] >> 16 & 255U] << 24 ^ BlockCipherCore2.SBox[c[num2 + 5] >> 8 & 255U] << 16 ^ BlockCipherCore2.SBox[c[num2 + 5] & 255U] << 8 ^ BlockCipherCore2.SBox[c[num2 + 5] >> 24 & 255U];
                        c[num2 + 7] = (c[num2 + 1] ^ c[num2 + 6]);
                        c[num2 + 8] = (c[num2 + 2] ^ c[num2 + 7]);
                        c[num2 + 9] = (c[num2 + 3] ^ c[num2 + 8]);
                        c[num2 + 10] = (c[num2 + 4] ^ c[num2 + 9]);
                        c[num2 + 11] = (c[num2 + 5] ^ c[num2 + 10]);
                        num++;
                        num2 += 6;
                    }
                    break;
                // For a 256-bit key, seven iterations of eight words fill c[8..59] and leave num2
                // at 56 = 4 × 14. num2 is still 0 here from its declaration.
                case 256:
                    num = 0;
                    while (num < 7)
                    {
                        c[num2 + 8] = c[num2] ^ BlockCipherCore2.RoundConstants[num] ^ BlockCipherCore2.SBox[c[num2 + 7] >> 16 & 255U] << 24 ^ BlockCipherCore2.SBox[c[num2 + 7] >> 8 & 255U] << 16 ^ BlockCipherCore2.SBox[c[num2 + 7] & 255U] << 8 ^ BlockCipherCore2.SBox[c[num2 + 7] >> 24 & 255U];
                        c[num2 + 9] = (c[num2 + 1] ^ c[num2 + 8]);
                        c[num2 + 10] = (c[num2 + 2] ^ c[num2 + 9]);
                        c[num2 + 11] = (c[num2 + 3] ^ c[num2 + 10]);
                        // Keys of 256 bits add a substitution without rotation and without a round
                        // constant at the middle of each eight-word group.
                        c[num2 + 12] = c[num2 + 4] ^ BlockCipherCore2.SBox[c[num2 + 11] >> 24 & 255U] << 24 ^ BlockCipherCore2.SBox[c[num2 + 11] >> 16 & 255U] << 16 ^ BlockCipherCore2.SBox[c[num2 + 11] >> 8 & 255U] << 8 ^ BlockCipherCore2.SBox[c[num2 + 11] & 255U];
                        c[num2 + 13] = (c[num2 + 5] ^ c[num2 + 12]);
                        c[num2 + 14] = (c[num2 + 6] ^ c[num2 + 13]);
                        c[num2 + 15] = (c[num2 + 7] ^ c[num2 + 14]);
                        num++;
                        num2 += 8;
                    }
                    break;
            }
            // The inverse schedule begins with the final forward round key, c[4·rounds ..
            // 4·rounds+3].
            e[num3++] = c[num2++];
            e[num3++] = c[num2++];
            e[num3++] = c[num2++];
            e[num3++] = c[num2++];
            // Each pass steps num2 back eight words: four to undo the reads and four to reach the
            // previous round key. It stores that key passed through inverse MixColumns, which is
            // what DecryptBlock's table rounds expect. For 128 bits this visits c[36], c[32], …
            // c[4].
            for (num = 1; num < num5; num++)
            {
                num2 -= 8;
                e[num3++] = (BlockCipherCore2.KeyTable0[c[num2] >> 24 & 255U] ^ BlockCipherCore2.KeyTable1[c[num2] >> 16 & 255U] ^ BlockCipherCore2.KeyTable2[c[num2] >> 8 & 255U] ^ BlockCipherCore2.KeyTable3[c[num2] & 255U]);
                num2++;
                e[num3++] = (BlockCipherCore2.KeyTable0[c[num2] >> 24 & 255U] ^ BlockCipherCore2.KeyTable1[c[num2] >> 16 & 255U] ^ BlockCipherCore2.KeyTable2[c[num2] >> 8 & 255U] ^ BlockCipherCore2.KeyTable3[c[num2] & 255U]);
                num2++;
                e[num3++] = (BlockCipherCore2.KeyTable0[c[num2] >> 24 & 255U] ^ BlockCipherCore2.KeyTable1[c[num2] >> 16 & 255U] ^ BlockCipherCore2.KeyTable2[c[num2] >> 8 & 255U] ^ BlockCipherCore2.KeyTable3[c[num2] & 255U]);
                num2++;
                e[num3++] = (BlockCipherCore2.KeyTable0[c[num2] >> 24 & 255U] ^ BlockCipherCore2.KeyTable1[c[num2] >> 16 & 255U] ^ BlockCipherCore2.KeyTable2[c[num2] >> 8 & 255U] ^ BlockCipherCore2.KeyTable3[c[num2] & 255U]);
                num2++;
            }
            // The first forward round key, c[0..3], closes the inverse schedule unchanged, because
            // the last decryption round has no MixColumns.
            num2 -= 8;
            e[num3++] = c[num2++];
            e[num3++] = c[num2++];
            e[num3++] = c[num2++];
            e[num3++] = c[num2++];
            return num5;
        }

        /// <summary>
        /// Encrypts the 16-byte block in place. c must be the forward schedule and e the round
        /// count from ExpandKey; 4·(e+1) schedule words are consumed.
        /// </summary>
        internal static void EncryptBlock(byte[] b, uint[] c, int e)
        {
            uint[] array = new uint[4];
            uint[] array2 = new uint[4];
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            for (num2 = 0; num2 < 4; num2++)
            {
                // The initial AddRoundKey: each state word is a big-endian load of four input
                // bytes XORed with the next key word.
                array[num2] = (c[num++] ^ ((uint)(b[num3++] << 24 & -16777216 | b[num3++] << 16 & 16711680 | b[num3++] << 8 & 65280) | (uint)b[num3++] & 255U));
            }
            // Runs e − 1 full rounds. Each output column takes byte 3 from word i, byte 2 from
            // word i+1, byte 1 from word i+2 and byte 0 from word i+3, modulo 4; this is
            // ShiftRows, folded into the table lookups.
            for (num2 = 1; num2 < e; num2++)
            {
                array2[0] = (c[num++] ^ BlockCipherCore2.EncTable0[array[0] >> 24 & 255U] ^ BlockCipherCore2.EncTable1[array[1] >> 16 & 255U] ^ BlockCipherCore2.EncTable2[array[2] >> 8 & 255U] ^ BlockCipherCore2.EncTable3[array[3] & 255U]);
                array2[1] = (c[num++] ^ BlockCipherCore2.EncTable0[array[1] >> 24 & 255U] ^ BlockCipherCore2.EncTable1[array[2] >> 16 & 255U] ^ BlockCipherCore2.EncTable2[array[3] >> 8 & 255U] ^ BlockCipherCore2.EncTable3[array[0] & 255U]);
                array2[2] = (c[num++] ^ BlockCipherCore2.EncTable0[array[2] >> 24 & 255U] ^ BlockCipherCore2.EncTable1[array[3] >> 16 & 255U] ^ BlockCipherCore2.EncTable2[array[0] >> 8 & 255U] ^ BlockCipherCore2.EncTable3[array[1] & 255U]);
                array2[3] = (c[num++] ^ BlockCipherCore2.EncTable0[array[3] >> 24 & 255U] ^ BlockCipherCore2.EncTable1[array[0] >> 16 & 255U] ^ BlockCipherCore2.EncTable2[array[1] >> 8 & 255U] ^ BlockCipherCore2.EncTable3[array[2] & 255U]);
                // Swapping the arrays keeps array as the current state, so no copy is needed
                // between rounds.
                uint[] array3 = array2;
                array2 = array;
                array = array3;
            }
            // The final round uses SBox alone, because the last AES round has no MixColumns; the
            // byte shifts match the full rounds.
            array2[0] = c[num++] ^ BlockCipherCore2.SBox[array[0] >> 24 & 255U] << 24 ^ BlockCipherCore2.SBox[array[1] >> 16 & 255U] << 16 ^ BlockCipherCore2.SBox[array[2] >> 8 & 255U] << 8 ^ BlockCipherCore2.SBox[array[3] & 255U];
            array2[1] = c[num++] ^ BlockCipherCore2.SBox[array[1] >> 24 & 255U] << 24 ^ BlockCipherCore2.SBox[array[2] >> 16 & 255U] << 16 ^ BlockCipherCore2.SBox[array[3] >> 8 & 255U] << 8 ^ BlockCipherCore2.SBox[array[0] & 255U];
            array2[2] = c[num++] ^ BlockCipherCore2.SBox[array[2] >> 24 & 255U] << 24 ^ BlockCipherCore2.SBox[array[3] >> 16 & 255U] << 16 ^ BlockCipherCore2.SBox[array[0] >> 8 & 255U] << 8 ^ BlockCipherCore2.SBox[array[1] & 255U];
            array2[3] = c[num++] ^ BlockCipherCore2.SBox[array[3] >> 24 & 255U] << 24 ^ BlockCipherCore2.SBox[array[0] >> 16 & 255U] << 16 ^ BlockCipherCore2.SBox[array[1] >> 8 & 255U] << 8 ^ BlockCipherCore2.SBox[array[2] & 255U];
            num3 = 0;
            // Stores the state back big-endian, overwriting the input block.
            for (num2 = 0; num2 < 4; num2++)
            {
                b[num3++] = (byte)(array2[num2] >> 24);
                b[num3++] = (byte)(array2[num2] >> 16);
                b[num3++] = (byte)(array2[num2] >> 8);
                b[num3++] = (byte)array2[num2];
            }
        }

        /// <summary>
        /// Decrypts the 16-byte block in place. c must be the inverse schedule that ExpandKey
        /// writes to its third argument, because the table rounds assume round keys already passed
        /// through inverse MixColumns.
        /// </summary>
        internal static void DecryptBlock(byte[] b, uint[] c, int e)
        {
            uint[] array = new uint[4];
            uint[] array2 = new uint[4];
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            for (num2 = 0; num2 < 4; num2++)
            {
                array[num2] = (c[num++] ^ ((uint)(b[num3++] << 24 & -16777216 | b[num3++] << 16 & 16711680 | b[num3++] << 8 & 65280) | (uint)b[num3++] & 255U));
            }
            // Inverse ShiftRows picks bytes from words i, i−1, i−2 and i−3 modulo 4, the mirror of
            // the encryption order.
            for (num2 = 1; num2 < e; num2++)
            {
                array2[0] = (c[num++] ^ BlockCipherCore2.DecTable0[array[0] >> 24 & 255U] ^ BlockCipherCore2.DecTable1[array[3] >> 16 & 255U] ^ BlockCipherCore2.DecTable2[array[2] >> 8 & 255U] ^ BlockCipherCore2.DecTable3[array[1] & 255U]);
                array2[1] = (c[num++] ^ BlockCipherCore2.DecTable0[array[1] >> 24 & 255U] ^ BlockCipherCore2.DecTable1[array[0] >> 16 & 255U] ^ BlockCipherCore2.DecTable2[array[3] >> 8 & 255U] ^ BlockCipherCore2.DecTable3[array[2] & 255U]);
                array2[2] = (c[num++] ^ BlockCipherCore2.DecTable0[array[2] >> 24 & 255U] ^ BlockCipherCore2.DecTable1[array[1] >> 16 & 255U] ^ BlockCipherCore2.DecTable2[array[0] >> 8 & 255U] ^ BlockCipherCore2.DecTable3[array[3] & 255U]);
                array2[3] = (c[num++] ^ BlockCipherCore2.DecTable0[array[3] >> 24 & 255U] ^ BlockCipherCore2.DecTable1[array[2] >> 16 & 255U] ^ BlockCipherCore2.DecTable2[array[1] >> 8 & 255U] ^ BlockCipherCore2.DecTable3[array[0] & 255U]);
                uint[] array3 = array2;
                array2 = array;
                array = array3;
            }
            // The last round applies only the inverse S-box and the first forward round key.
            array2[0] = c[num++] ^ BlockCipherCore2.InvSBox[array[0] >> 24 & 255U] << 24 ^ BlockCipherCore2.InvSBox[array[3] >> 16 & 255U] << 16 ^ BlockCipherCore2.InvSBox[array[2] >> 8 & 255U] << 8 ^ BlockCipherCore2.InvSBox[array[1] & 255U];
            array2[1] = c[num++] ^ BlockCipherCore2.InvSBox[array[1] >> 24 & 255U] << 24 ^ BlockCipherCore2.InvSBox[array[0] >> 16 & 255U] << 16 ^ BlockCipherCore2.InvSBox[array[3] >> 8 & 255U] << 8 ^ BlockCipherCore2.InvSBox[array[2] & 255U];
            array2[2] = c[num++] ^ BlockCipherCore2.InvSBox[array[2] >> 24 & 255U] << 24 ^ BlockCipherCore2.InvSBox[array[1] >> 16 & 255U] << 16 ^ BlockCipherCore2.InvSBox[array[0] >> 8 & 255U] << 8 ^ BlockCipherCore2.InvSBox[array[3] & 255U];
            array2[3] = c[num++] ^ BlockCipherCore2.InvSBox[array[3] >> 24 & 255U] << 24 ^ BlockCipherCore2.InvSBox[array[2] >> 16 & 255U] << 16 ^ BlockCipherCore2.InvSBox[array[1] >> 8 & 255U] << 8 ^ BlockCipherCore2.InvSBox[array[0] & 255U];
            num3 = 0;
            for (num2 = 0; num2 < 4; num2++)
            {
                b[num3++] = (byte)(array2[num2] >> 24);
                b[num3++] = (byte)(array2[num2] >> 16);
                b[num3++] = (byte)(array2[num2] >> 8);
                b[num3++] = (byte)array2[num2];
            }
        }

        /// <summary>
        /// SBox and the fourteen other tables are filled once by the static constructor and are
        /// only read afterwards within this class.
        /// </summary>
        private static uint[] SBox;

        /// <summary>
        /// EncTable1 to EncTable3 are EncTable0 rotated right by one, two and three bytes.
        /// </summary>
        private static uint[] EncTable0;

        private static uint[] EncTable1;

        private static uint[] EncTable2;

        private static uint[] EncTable3;

        /// <summary>
        /// The inverse permutation of SBox.
        /// </summary>
        private static uint[] InvSBox;

        private static uint[] DecTable0;

        private static uint[] DecTable1;

        private static uint[] DecTable2;

        private static uint[] DecTable3;

        /// <summary>
        /// Ten round constants: 128-bit keys use all ten, 192-bit keys use eight and 256-bit keys
        /// use seven.
        /// </summary>
        private static uint[] RoundConstants;

        /// <summary>
        /// Used only by ExpandKey to build the inverse schedule.
        /// </summary>
        private static uint[] KeyTable0;

        private static uint[] KeyTable1;

        private static uint[] KeyTable2;

        private static uint[] KeyTable3;
    }

    /// <summary>
    /// Keeps the state shared by the authenticated ciphers: the additional data in the inherited
    /// Buffer, the nonce, and the tag length in bits. Subclasses supply TagSizes and the two
    /// transform factories.
    /// </summary>
    internal abstract class AeadAlgorithm : SymmetricCipherBase
    {
        public abstract TagProvider CreateEncryptorInternal(byte[] a, byte[] c, byte[] e);

        public abstract TagProvider CreateDecryptorInternal(byte[] a, byte[] c, byte[] e, byte[] f);

        public virtual void SetAdditionalData(byte[] a)
        {
            // Every transform factory below passes Buffer as the additional-data argument.
            this.Buffer = (byte[])DsaComponentsKey.CloneValue<Array>(a, 529, 599);
        }

        public virtual byte[] GetAdditionalData()
        {
            object obj = this.Buffer;
            return obj as byte[];
        }

        public virtual void SetNonce(byte[] a)
        {
            // Stored as given. Every decryptor factory passes Nonce as the fourth argument, which
            // the GCM decryptor keeps as its expected tag.
            this.Nonce = a;
        }

        public virtual byte[] GetNonce()
        {
            object obj = this.Nonce;
            return obj as byte[];
        }

        public virtual int GetTagLength()
        {
            // The tag length is in bits and is held in the attempts field of a RetryState.
            return this.tagLength.attempts;
        }

        public virtual void SetTagLength(int a)
        {
            // Only lengths listed in TagSizes are accepted. On rejection a CryptographicException
            // is thrown and the stored length is left unchanged.
            bool flag = this.IsValidTagSize(a);
            if (flag)
            {
                this.tagLength.attempts = a;
                return;
            }
            throw new CryptographicException("Tag length is not valid.");
        }

        public override void SetIV(byte[] a)
        {
            this.IVValue = (byte[])DsaComponentsKey.CloneValue<Array>(a, 1008, 950);
        }

        public virtual bool TrySetIV(byte[] a)
        {
            // The check is in bits, so a 12-byte IV is tested as 96. When the check fails, the
            // current IV stays in place and false is returned.
            bool flag = this.IsValidNonceSize(a.Length * 8);
            bool result;
            if (flag)
            {
                this.IVValue = (byte[])DsaComponentsKey.CloneValue<Array>(a, 370, 308);
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        public override ICryptoTransform CreateEncryptor()
        {
            // When no key is set, ConfigSource.D is called before the transform is built.
            bool flag = this.KeyValue == null;
            if (flag)
            {
                ConfigSource.D<SymmetricAlgorithm>(this, 'ŵ', 353);
            }
            // Uses the stored key, IV and additional data.
            object obj = this.CreateEncryptorTransform(this.KeyValue, this.IVValue, this.Buffer);
            return obj as ICryptoTransform;
        }

        public override ICryptoTransform CreateDecryptor()
        {
            IDisposable disposable = this.CreateDecryptorTransform(this.KeyValue, this.IVValue, this.Buffer);
            return (ICryptoTransform)(object)disposable;
        }

        /// <summary>
        /// The explicit key and IV replace the stored ones for this transform only; the stored
        /// additional data is still used.
        /// </summary>
        public override ICryptoTransform CreateEncryptor(byte[] a, byte[] c)
        {
            IDisposable disposable = this.CreateEncryptorInternal(a, c, this.Buffer);
            return (ICryptoTransform)(object)disposable;
        }

        public override ICryptoTransform CreateDecryptor(byte[] a, byte[] c)
        {
            // The stored Nonce goes along as the fourth argument, as in CreateDecryptorTransform.
            IDisposable disposable = this.CreateDecryptorInternal(a, c, this.Buffer, this.Nonce);
            return (ICryptoTransform)(object)disposable;
        }

        public TagProvider CreateEncryptorTransform(byte[] a, byte[] c, byte[] e)
        {
            ICryptoTransform cryptoTransform = this.CreateEncryptorInternal(a, c, e);
            return (TagProvider)cryptoTransform;
        }

        public TagProvider CreateDecryptorTransform(byte[] a, byte[] c, byte[] e)
        {
            object obj = this.CreateDecryptorInternal(a, c, e, this.Nonce);
            return obj as TagProvider;
        }

        /// <summary>
        /// Steps through each range in TagSizes from MinSize to MaxSize by SkipSize. For GCM's
        /// range (96, 128, 8), the values 96, 104, 112, 120 and 128 match.
        /// </summary>
        private bool IsValidTagSize(int a)
        {
            for (int i = 0; i < this.TagSizes.Length; i++)
            {
                KeySizes sizes = this.TagSizes[i];
                for (int num = sizes.MinSize; num <= sizes.MaxSize; num += sizes.SkipSize)
                {
                    if (num == a)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The base accepts any nonce length; subclasses may narrow it.
        /// </summary>
        protected virtual bool IsValidNonceSize(int a)
        {
            return true;
        }

        /// <summary>
        /// TagSizes starts null, so a subclass must assign it before calling SetTagLength.
        /// </summary>
        protected AeadAlgorithm()
        {
            this.tagLength = new QueuedMessageFilter.RetryState();
            this.Nonce = new byte[0];
            this.Buffer = new byte[0];
            this.TagSizes = null;
        }

        /// <summary>
        /// Public, mutable algorithm names.
        /// </summary>
        public static string AesGcmName = "AES-GCM";

        public static string ChaCha20Poly1305Name = "CHACHA20-POLY1305";

        public static string InvalidName = "Invalid";

        protected byte[] Nonce;

        /// <summary>
        /// The tag length in bits, in the attempts field.
        /// </summary>
        private QueuedMessageFilter.RetryState tagLength;

        protected KeySizes[] TagSizes;
    }

    /// <summary>
    /// AES-GCM accepts keys of 128, 192 or 256 bits, a 128-bit block, and tags of 96,
    /// 104, 112, 120 or 128 bits.
    /// </summary>
    internal class AesGcmAlgorithm : AeadAlgorithm
    {
        /// <summary>
        /// The defaults are a 128-bit key and block and a 96-bit tag. TagSizes is assigned before
        /// SetTagLength, which reads it.
        /// </summary>
        public AesGcmAlgorithm()
        {
            this.LegalBlockSizesValue = new KeySizes[]
            {
                new KeySizes(128, 128, 0)
            };
            this.LegalKeySizesValue = new KeySizes[]
            {
                new KeySizes(128, 256, 64)
            };
            this.TagSizes = new KeySizes[]
            {
                new KeySizes(96, 128, 8)
            };
            this.KeySizeValue = 128;
            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            try
            {
                // 96 lies in the range just set, so this call passes the check.
                this.SetTagLength(96);
            }
            catch (CryptographicException e)
            {
            }
        }

        public override void GenerateKey()
        {
            // The key length in bytes follows KeySizeValue, so 128 bits gives 16 random bytes.
            this.SetKey(ArrayZeroer.GetRandomBytes(this.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // A 12-byte (96-bit) random IV.
            this.SetIV(ArrayZeroer.GetRandomBytes(12));
        }

        public override TagProvider CreateEncryptorInternal(byte[] a, byte[] c, byte[] e)
        {
            // The tag length is read at creation. Changing it later does not affect transforms
            // that already exist.
            IDisposable disposable = new AesGcmAlgorithm.GcmEncryptor(a, c, e, this.GetTagLength());
            return disposable as TagProvider;
        }

        public override TagProvider CreateDecryptorInternal(byte[] a, byte[] c, byte[] e, byte[] f)
        {
            ICryptoTransform cryptoTransform = new AesGcmAlgorithm.GcmDecryptor(a, c, e, f, this.GetTagLength());
            return (TagProvider)cryptoTransform;
        }

        /// <summary>
        /// The base receives the IV with 16-byte block sizes and no padding, but the payload is
        /// transformed by GaloisCounterMode. The tag is not part of the output; it is read with
        /// GetTag after TransformFinalBlock.
        /// </summary>
        internal sealed class GcmEncryptor : EncryptTransformBase, TagProvider, ICryptoTransform, IDisposable
        {
            /// <summary>
            /// a is the key, e the IV, q the additional data and u the tag length in bits.
            /// </summary>
            internal GcmEncryptor(byte[] a, byte[] e, byte[] q, int u) : base(e, 16, 16, CipherMode.CBC, PaddingMode.None)
            {
                this.tagSize = new QueuedMessageFilter.RetryState();
                this.BlockEngine = new QuadeRix.HashState();
                this.iv = null;
                this.additionalData = null;
                // The first 96 is overwritten by u a few steps later.
                int num = 96;
                this.tagSize.attempts = num;
                this.Reusable = true;
                this.MultipleBlocks = true;
                this.Started = true;
                this.BlockEngine.WordBuffer = new uint[64];
                this.iv = e;
                this.additionalData = q;
                int num2 = u;
                this.tagSize.attempts = num2;
                // GCM runs AES only forward, so the reversed schedule goes to a throwaway array.
                // WordBuffer keeps the forward schedule, and BufferLength keeps the round count.
                this.BlockEngine.BufferLength = BlockCipherCore2.ExpandKey(a, this.BlockEngine.WordBuffer, new uint[64]);
            }

            /// <summary>
            /// Replaces the IV, additional data and tag size. The expanded key is kept.
            /// </summary>
            public override void OnInitialize(byte[] a, byte[] e, int q)
            {
                this.iv = a;
                this.additionalData = e;
                int num = q;
                this.tagSize.attempts = num;
            }

            /// <summary>
            /// Each block's output replaces InputBuffer.
            /// </summary>
            protected override void ProcessBlock()
            {
                this.InputBuffer = this.EncryptPayload(this.InputBuffer);
            }

            /// <summary>
            /// The same GaloisCounterMode routine serves both directions, and the bool picks which one. The
            /// result array is the third byte-array argument here but the second in the decryptor's
            /// call.
            /// </summary>
            protected byte[] EncryptPayload(byte[] a)
            {
                // The GCM state is set up whenever RoundIndex is not 2: Initialize first, then
                // UpdateAad with the IV, then EncryptUpdate with the additional data. A state
                // already at 2 goes on without being reset.
                bool flag = this.BlockEngine.RoundIndex != 2;
                if (flag)
                {
                    QuadeRix.GaloisCounterMode.Initialize(this.BlockEngine);
                    QuadeRix.GaloisCounterMode.UpdateAad(this.BlockEngine, this.iv);
                    QuadeRix.GaloisCounterMode.EncryptUpdate(this.BlockEngine, this.additionalData);
                }
                // The output is exactly as long as the input, since no padding is applied.
                Array array = new byte[a.Length];
                QuadeRix.GaloisCounterMode.TransformBytes(this.BlockEngine, a, (byte[])array, true);
                object obj = array as byte[];
                return (byte[])obj;
            }

            /// <summary>
            /// Copies q bytes starting at offset e, encrypts them, then produces a tag of tagSize/8
            /// bytes, 12 for 96 bits. The tag is stored in BlockEngine.Buffer, where GetTag reads
            /// it. For example, offset 4 and length 20 on a 16-byte array gives 24 &gt; 16, which
            /// throws.
            /// </summary>
            protected byte[] EncryptWithTag(byte[] a, int e, int q)
            {
                bool flag = e + q > a.Length;
                if (flag)
                {
                    throw new Exception("Offset and length combination goes beyond bounds of array.");
                }
                byte[] array = new byte[q];
                byte[] array2 = new byte[q];
                ElGamalParameters.b<Array, Array>(a, e, array2 as byte[], 0, q, 867, '̂');
                array = this.EncryptPayload(array2);
                Array array3 = new byte[this.tagSize.attempts / 8];
                // The tag is generated after the payload, so it covers everything passed through
                // this state.
                QuadeRix.GaloisCounterMode.GenerateTag(this.BlockEngine, (byte[])array3);
                this.BlockEngine.Buffer = (byte[])array3;
                object obj = array as byte[];
                return obj as byte[];
            }

            public override byte[] TransformFinalBlock(byte[] a, int e, int q)
            {
                object obj = this.EncryptWithTag(a, e, q);
                return (byte[])obj;
            }

            /// <summary>
            /// Returns the tag from the last TransformFinalBlock.
            /// </summary>
            public byte[] GetTag()
            {
                object obj = this.BlockEngine.Buffer;
                return (byte[])obj;
            }

            /// <summary>
            /// The encryptor computes its own tag, so a supplied tag is ignored.
            /// </summary>
            public void SetTag(byte[] a)
            {
            }

            private byte[] iv;

            private byte[] additionalData;

            private QueuedMessageFilter.RetryState tagSize;

            private QuadeRix.HashState BlockEngine;
        }

        /// <summary>
        /// a is the key, e the IV (kept in PaddingKey), m the additional data, q the expected tag
        /// and u the tag length in bits. The expected tag must be set before TransformFinalBlock.
        /// </summary>
        internal sealed class GcmDecryptor : DecryptTransformBase, TagProvider, ICryptoTransform, IDisposable
        {
            internal GcmDecryptor(byte[] a, byte[] e, byte[] m, byte[] q, int u) : base(e, 16, 16, CipherMode.CBC, PaddingMode.None)
            {
                this.BlockEngine = new QuadeRix.HashState();
                this.PaddingKey = null;
                Array array = null;
                this.additionalData.Data = (byte[])array;
                this.tag = null;
                this.tagSize = 96;
                this.Reusable = true;
                this.MultipleBlocks = true;
                this.Started = true;
                this.BlockEngine.WordBuffer = new uint[64];
                this.PaddingKey = e;
                Array array2 = m;
                this.additionalData.Data = (byte[])array2;
                this.tag = q;
                this.tagSize = u;
                // As in the encryptor, only the forward schedule is kept, and BufferLength holds
                // the round count.
                this.BlockEngine.BufferLength = BlockCipherCore2.ExpandKey(a, this.BlockEngine.WordBuffer, new uint[64]);
            }

            /// <summary>
            /// Replaces the IV, additional data, expected tag and tag size. The key schedule is
            /// kept.
            /// </summary>
            public override void OnInitialize(byte[] a, byte[] e, byte[] m, int q)
            {
                this.PaddingKey = a;
                Array array = e;
                this.additionalData.Data = (byte[])array;
                this.tag = m;
                this.tagSize = q;
            }

            protected override void ProcessBlock()
            {
                this.InputBuffer = this.DecryptPayload(this.InputBuffer);
            }

            protected byte[] DecryptPayload(byte[] a)
            {
                // The same setup order as the encryptor: Initialize, then the IV through
                // UpdateAad, then the additional data through EncryptUpdate.
                bool flag = this.BlockEngine.RoundIndex != 2;
                if (flag)
                {
                    QuadeRix.GaloisCounterMode.Initialize(this.BlockEngine);
                    QuadeRix.GaloisCounterMode.UpdateAad(this.BlockEngine, this.PaddingKey);
                    QuadeRix.GaloisCounterMode.EncryptUpdate(this.BlockEngine, this.additionalData.Data);
                }
                Array array = new byte[a.Length];
                QuadeRix.GaloisCounterMode.TransformBytes(this.BlockEngine, array as byte[], a, false);
                object obj = array as byte[];
                return (byte[])obj;
            }

            /// <summary>
            /// Checks run in order: the bounds, a non-empty tag, then that tagSize/8 equals the
            /// tag's byte length. For example, a 128-bit size with a 12-byte tag gives 16 ≠ 12,
            /// which throws code 2001. Only then is the slice decrypted and a tag of the same
            /// length computed.
            /// </summary>
            protected byte[] DecryptAndVerify(byte[] a, int e, int m)
            {
                bool flag = e + m > a.Length;
                if (flag)
                {
                    throw new Exception("Offset and length combination goes beyond bounds of array.");
                }
                bool flag2 = this.tag.Length == 0;
                if (flag2)
                {
                    throw new SmtpException("Tag must be specified.");
                }
                string message = "Failed to decrypt: invalid cipher/tag.";
                bool flag3 = this.tagSize / 8 != this.tag.Length;
                if (flag3)
                {
                    throw new SmtpException(2001, message);
                }
                Array array = new byte[m];
                ElGamalParameters.b<Array, Array>(a, e, (byte[])array, 0, m, 631, 'Ȗ');
                Array array2 = this.DecryptPayload((byte[])array);
                Array array3 = new byte[this.tag.Length];
                QuadeRix.GaloisCounterMode.GenerateTag(this.BlockEngine, (byte[])array3);
                // Every byte difference is ORed into diff rather than returning at the first
                // mismatch, so the loop covers the whole tag whatever its contents.
                int diff = 0;
                for (int i = 0; i < this.tag.Length; i++)
                {
                    diff |= ((byte[])array3)[i] ^ this.tag[i];
                }
                // On a mismatch the decrypted bytes are dropped and the same code and message are
                // used as for a bad tag length.
                if (diff != 0)
                {
                    throw new SmtpException(2001, message);
                }
                object obj = array2;
                return obj as byte[];
            }

            public override byte[] TransformFinalBlock(byte[] a, int e, int m)
            {
                object obj = this.DecryptAndVerify(a, e, m);
                return obj as byte[];
            }

            /// <summary>
            /// Returns the expected tag that was supplied, not one computed from the data.
            /// </summary>
            public byte[] GetTag()
            {
                object obj = this.tag;
                return obj as byte[];
            }

            /// <summary>
            /// Must be called before TransformFinalBlock for the new tag to be checked.
            /// </summary>
            public void SetTag(byte[] a)
            {
                this.tag = a;
            }

            /// <summary>
            /// Runs a state machine that starts at state 11. Later states come from entries of
            /// shared tables. State 9 sets the result to 14, states 7, 8 and 10 read a.Position,
            /// and state 3 returns whichever was set last. State 0 chooses the Position read when
            /// ((m XOR e) − 37) XOR counter is zero.
            /// </summary>
            internal static long ReadStreamPosition<T0>(T0 a, short e, short m) where T0 : Stream
            {
                long result = 0L;
                int num = 0;
                int counter = 0;
                char[] lookupChars = AlgorithmEncoder.LookupChars;
                char[] charTable = XteaEncryptor2.CharTable;
                int[] lookupTable = RsaKeyFactory.lookupTable;
                int[] sharedWords = WordKeyTransform.SharedWords;
                byte[] byteTable = ByteTableData.F;
                int state = 11;
                for (;;)
                {
                    switch (state)
                    {
                        case 0:
                            state = ((((int)m ^ (int)e) - 37 ^ counter) == 0) ? 10 : 9;
                            break;
                        case 1:
                        case 2:
                            state = byteTable[138];
                            break;
                        case 3:
                            return result;
                        case 5:
                            state = (num % 2 != 0) ? sharedWords[224] - 57799 : 3;
                            break;
                        case 6:
                            counter++;
                            num = (int)m * (int)m;
                            num = (int)m + num;
                            state = 5;
                            break;
                        case 7:
                        case 8:
                        case 10:
                            result = a.Position;
                            state = lookupTable[10] - 45050;
                            break;
                        case 9:
                            result = 14L;
                            state = charTable[288] - 7283;
                            break;
                        case 11:
                            counter = 0;
                            state = lookupChars[124] - lookupChars[124];
                            break;
                        default:
                            state = 11;
                            break;
                    }
                }
            }

            /// <summary>
            /// The expected tag that DecryptAndVerify compares against.
            /// </summary>
            private byte[] tag;

            /// <summary>
            /// The tag length in bits; its byte length must equal tag.Length.
            /// </summary>
            private int tagSize;

            private EncryptedEcPrivateKey.KeyBlob additionalData;

            private QuadeRix.HashState BlockEngine;

            /// <summary>
            /// Holds the IV that DecryptPayload passes to UpdateAad.
            /// </summary>
            private byte[] PaddingKey;
        }
    }
}
