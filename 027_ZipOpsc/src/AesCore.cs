/*
 * Implements the AES block cipher with precomputed 32-bit lookup tables and connects it to the
 * chaining-mode transform framework. The AesCore static constructor builds every table once,
 * starting from GF(2^8) exponent and logarithm tables. ExpandKey turns a 16, 24 or 32 byte key
 * into a forward and an inverse round-key schedule. EncryptBlock and DecryptBlock then transform
 * one 16-byte block in place with those keys. AesTransform keeps one of the two schedules, chosen
 * by chaining mode, and calls the matching block routine from ProcessRounds. AesAlgorithm2 is a
 * SymmetricAlgorithmBase set up for 64-bit blocks that hands out Blowfish transforms and random
 * keys and IVs.
 */
using System;
using System.Security.Cryptography;

namespace ZipOpsc
{

    /// <summary>
    /// Works on a 16-byte block with 16-byte feedback and keeps a single key schedule. CFB and OFB
    /// run the cipher forward in both directions, so they keep the forward schedule. Every other
    /// mode keeps the inverse schedule, so for those modes an instance can only decrypt.
    /// </summary>
    sealed class AesTransform : ModeTransformBase
    {
        internal AesTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
        {
            // 64 words is enough for the largest schedule: a 256-bit key needs 4 × (14 + 1) = 60
            // words, and ExpandKey writes up to index 63.
            RoundKeys = new uint[64];
            // This is only a default; the value ExpandKey returns replaces it on both branches
            // below.
            RoundCount = 10;

            // ExpandKey always fills both arrays, so the schedule that is not kept goes into a
            // throwaway array.
            if ((ChainMode == CipherMode.CFB) || (ChainMode == CipherMode.OFB))
                RoundCount = AesCore.ExpandKey(key, RoundKeys, new uint[64]); // Encryptor only
            else
                RoundCount = AesCore.ExpandKey(key, new uint[64], RoundKeys); // Decryptor only

            this.Reusable = true;
            MultiBlock = true;
        }

        /// <summary>
        /// Transforms Block in place. This test has to match the constructor's test, or the rounds
        /// would run with a schedule in the wrong form.
        /// </summary>
        protected override void ProcessRounds()
        {
            if ((ChainMode == CipherMode.CFB) || (ChainMode == CipherMode.OFB))
                AesCore.EncryptBlock(Block, RoundKeys, RoundCount);
            else
                AesCore.DecryptBlock(Block, RoundKeys, RoundCount);
        }
    }

    /// <summary>
    /// Every member is static. The tables below are shared state that the static constructor fills
    /// once and the block routines only read afterwards.
    /// </summary>
    sealed class AesCore : AesAlgorithm
    {
        /// <summary>
        /// Forward S-box: one byte per entry, stored in a uint so it can be shifted into any byte
        /// lane without a cast.
        /// </summary>
        private static uint[] Sbox = new uint[256];
        /// <summary>
        /// MDS0..MDS3 merge SubBytes and MixColumns for one input byte. Each table is the previous
        /// one rotated right by 8 bits, giving one table per byte position of a column.
        /// </summary>
        private static uint[] MDS0 = new uint[256];
        private static uint[] MDS1 = new uint[256];
        private static uint[] MDS2 = new uint[256];
        private static uint[] MDS3 = new uint[256];
        private static uint[] InvSbox = new uint[256];
        /// <summary>
        /// DecTable0..3 merge the inverse S-box with InvMixColumns. They are laid out like the MDS
        /// tables, each rotated from the one before.
        /// </summary>
        private static uint[] DecTable0 = new uint[256];
        private static uint[] DecTable1 = new uint[256];
        private static uint[] DecTable2 = new uint[256];
        private static uint[] DecTable3 = new uint[256];
        /// <summary>
        /// Ten round constants, each kept in the top byte; ten covers the 128-bit schedule, whose
        /// loop is the longest.
        /// </summary>
        private static uint[] Rcon = new uint[10];
        /// <summary>
        /// KeyTableN[x] is DecTableN[Sbox[x]]: the forward S-box cancels the inverse S-box, leaving
        /// plain InvMixColumns. ExpandKey uses this to build the inverse schedule.
        /// </summary>
        private static uint[] KeyTable0 = new uint[256];
        private static uint[] KeyTable1 = new uint[256];
        private static uint[] KeyTable2 = new uint[256];
        private static uint[] KeyTable3 = new uint[256];

        /// <summary>
        /// Rotates right by 8 bits, e.g. 0x11223344 becomes 0x44112233.
        /// </summary>
        private static uint Rotate(uint x)
        {
            uint num = x << 24 | x >> 8;
            return num;
        }

        /// <summary>
        /// Multiplies by 2 in GF(2^8): shift left, drop bit 8 and, if the top bit was set, XOR in
        /// 27. For example, 0x80 becomes 0x00 ^ 27 = 27.
        /// </summary>
        private static uint XTime(uint value)
        {
            uint result = ((value & 128u) != 0u) ? (value << 1 & 255u ^ 27u) : (value << 1 & 255u);
            return result;
        }

        /// <summary>
        /// Multiplies through the log and exp tables. A zero operand returns 0 directly, since zero
        /// has no logarithm. The sum of logs can reach 508 and is taken mod 255, the order of the
        /// multiplicative group.
        /// </summary>
        private static uint Multiply(uint a, uint b, uint[] exp, uint[] log)
        {
            uint result = (a != 0u && b != 0u) ? exp[(log[a] + log[b]) % 255u] : 0u;
            return result;
        }

        /// <summary>
        /// The order of the steps matters: exp/log first, then Rcon and the S-boxes, then the
        /// MDS/Dec tables, which read Sbox and InvSbox, and last the KeyTables, which read
        /// DecTables and Sbox.
        /// </summary>
        static AesCore()
        {
            uint x;
            uint num;
            uint num5;
            uint[] exp = new uint[256];
            uint[] log = new uint[256];

            // num ^= XTime(num) multiplies by 3, which generates all 255 nonzero elements. At x =
            // 255, num is back to 1, so log[1] ends as 255 and exp[255] is 1.
            for (x = 0u, num = 1u; x < 256u; x += 1u)
            {
                exp[x] = num;
                log[num] = x;
                num ^= XTime(num);
            }

            // Each round constant is the previous one doubled in the field, starting at 1.
            for (x = 0u, num = 1u; x < 10u; x += 1u)
            {
                Rcon[x] = num << 24;
                num = XTime(num);
            }

            // Calc. small box
            Sbox[0] = 99u;
            // Zero has no inverse, so its entry is set directly and the loop below starts at 1.
            InvSbox[99] = 0u;

            for (x = 1u; x < 256u; x += 1u)
            {
                // Multiplicative inverse via exp[255 - log x]. For x = 1, log[1] is 255, so this
                // reads exp[0] = 1.
                num = exp[255u - log[x]];
                num5 = num;
                // Four one-bit left rotations of the inverse, each XORed in, then the constant 99:
                // the AES affine transform.
                num5 = ((num5 << 1 | num5 >> 7) & 255u);
                num ^= num5;
                num5 = ((num5 << 1 | num5 >> 7) & 255u);
                num ^= num5;
                num5 = ((num5 << 1 | num5 >> 7) & 255u);
                num ^= num5;
                num5 = ((num5 << 1 | num5 >> 7) & 255u);
                num ^= num5 ^ 99u;
                Sbox[x] = num;
                // Fills the reverse mapping; this depends on Sbox being a permutation of 0..255.
                InvSbox[num] = x;
            }

            for (x = 0u; x < 256u; x += 1u)
            {
                num = Sbox[x];
                num5 = XTime(num);
                // num5 is 2·s and num ^ num5 is 3·s. From high byte to low byte the column is 2·s,
                // s, s, 3·s.
                MDS0[x] = (num ^ num5 ^ (num << 8) ^ (num << 16) ^ (num5 << 24));
                MDS1[x] = Rotate(MDS0[x]);
                MDS2[x] = Rotate(MDS1[x]);
                MDS3[x] = Rotate(MDS2[x]);
                num5 = InvSbox[x];
                // From high byte to low byte the coefficients 14, 9, 13, 11 are applied to the
                // inverse S-box value.
                DecTable0[x] = (Multiply(11u, num5, exp, log) ^ (Multiply(13u, num5, exp, log) << 8) ^ (Multiply(9u, num5, exp, log) << 16) ^ (Multiply(14u, num5, exp, log) << 24));
                DecTable1[x] = Rotate(DecTable0[x]);
                DecTable2[x] = Rotate(DecTable1[x]);
                DecTable3[x] = Rotate(DecTable2[x]);
            }

            for (x = 0u; x < 256u; x += 1u)
            {
                KeyTable0[x] = DecTable0[Sbox[x]];
                KeyTable1[x] = DecTable1[Sbox[x]];
                KeyTable2[x] = DecTable2[Sbox[x]];
                KeyTable3[x] = DecTable3[Sbox[x]];
            }
        }

        /// <summary>
        /// Reads four bytes big-endian from b[p]; the masks do not change the value.
        /// </summary>
        private static uint BytesTo32Bits(byte[] b, int p)
        {
            uint result = ((uint)b[p] << 24 & 4278190080u) | ((uint)b[p + 1] << 16 & 16711680u) | ((uint)b[p + 2] << 8 & 65280u) | (b[p + 3] & 255u);
            return result;
        }

        /// <summary>
        /// Builds the forward schedule in encKeys and the inverse one in decKeys, and returns the
        /// round count. Key lengths of 16, 24 or 32 bytes select 10, 12 or 14 rounds. Each array
        /// needs room for at least 4 × (rounds + 1) words.
        /// </summary>
        internal static int ExpandKey(byte[] key, uint[] encKeys, uint[] decKeys)
        {
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            int num4 = key.Length * 8;
            int numRounds = 10;

            switch (num4)
            {
                case 128:
                    numRounds = 10;
                    break;
                case 192:
                    numRounds = 12;
                    break;
                case 256:
                    numRounds = 14;
                    break;
                default:
                    break;

            }

            // num4 >> 5 is the key length in 32-bit words: 4, 6 or 8.
            for (num = 0; num < (num4 >> 5); num += 1)
            {
                encKeys[num] = BytesTo32Bits(key, num * 4);
            }

            int numBits = num4;
            switch (numBits)
            {
                case 128:
                    // Each pass derives four words; 10 passes give 44 words, or 11 round keys. The
                    // first word of each pass takes the previous word rotated left 8 bits,
                    // substitutes each byte through Sbox and XORs in Rcon. The loop leaves num2 at
                    // 40, the start of the last round key.
                    for (num = 0, num2 = 0; num < 10; num += 1, num2 += 4)
                    {
                        encKeys[num2 + 4] = encKeys[num2] ^ Rcon[num] ^ Sbox[encKeys[num2 + 3] >> 16 & 255u] << 24 ^ Sbox[encKeys[num2 + 3] >> 8 & 255u] << 16 ^ Sbox[encKeys[num2 + 3] & 255u] << 8 ^ Sbox[encKeys[num2 + 3] >> 24 & 255u];
                        encKeys[num2 + 5] = (encKeys[num2 + 1] ^ encKeys[num2 + 4]);
                        encKeys[num2 + 6] = (encKeys[num2 + 2] ^ encKeys[num2 + 5]);
                        encKeys[num2 + 7] = (encKeys[num2 + 3] ^ encKeys[num2 + 6]);
                    }
                    break;

                case 192:
                    // 8 passes of 6 words write indices up to 53, two more than the 52 words that
                    // 12 rounds use. The inverse pass below starts at 48, so those two extra words
                    // are never read.
                    for (num = 0, num2 = 0; num < 8; num += 1, num2 += 6)
                    {
                        encKeys[num2 + 6] = encKeys[num2] ^ Rcon[num] ^ Sbox[encKeys[num2 + 5] >> 16 & 255u] << 24 ^ Sbox[encKeys[num2 + 5] >> 8 & 255u] << 16 ^ Sbox[encKeys[num2 + 5] & 255u] << 8 ^ Sbox[encKeys[num2 + 5] >> 24 & 255u];
                        encKeys[num2 + 7] = (encKeys[num2 + 1] ^ encKeys[num2 + 6]);
                        encKeys[num2 + 8] = (encKeys[num2 + 2] ^ encKeys[num2 + 7]);
                        encKeys[num2 + 9] = (encKeys[num2 + 3] ^ encKeys[num2 + 8]);
                        encKeys[num2 + 10] = (encKeys[num2 + 4] ^ encKeys[num2 + 9]);
                        encKeys[num2 + 11] = (encKeys[num2 + 5] ^ encKeys[num2 + 10]);
                    }
                    break;

                case 256:
                    // 7 passes of 8 words write indices up to 63, which fills all 64 words. num2
                    // ends at 56, the start of round key 14.
                    for (num = 0, num2 = 0; num < 7; num += 1, num2 += 8)
                    {
                        encKeys[num2 + 8] = (encKeys[num2] ^ Rcon[num] ^ Sbox[encKeys[num2 + 7] >> 16 & 255u] << 24 ^ Sbox[encKeys[num2 + 7] >> 8 & 255u] << 16 ^ Sbox[encKeys[num2 + 7] & 255u] << 8 ^ Sbox[encKeys[num2 + 7] >> 24 & 255u]);
                        encKeys[num2 + 9] = (encKeys[num2 + 1] ^ encKeys[num2 + 8]);
                        encKeys[num2 + 10] = (encKeys[num2 + 2] ^ encKeys[num2 + 9]);
                        encKeys[num2 + 11] = (encKeys[num2 + 3] ^ encKeys[num2 + 10]);
                        // Only 256-bit keys take this step: the middle word takes SubWord with no
                        // rotation and no Rcon.
                        encKeys[num2 + 12] = (encKeys[num2 + 4] ^ Sbox[encKeys[num2 + 11] >> 24 & 255u] << 24 ^ Sbox[encKeys[num2 + 11] >> 16 & 255u] << 16 ^ Sbox[encKeys[num2 + 11] >> 8 & 255u] << 8 ^ Sbox[encKeys[num2 + 11] & 255u]);
                        encKeys[num2 + 13] = (encKeys[num2 + 5] ^ encKeys[num2 + 12]);
                        encKeys[num2 + 14] = (encKeys[num2 + 6] ^ encKeys[num2 + 13]);
                        encKeys[num2 + 15] = (encKeys[num2 + 7] ^ encKeys[num2 + 14]);
                    }
                    break;

                default:
                    break;
            }

            // num2 now points at the final round key (40, 48 or 56). That key becomes the first
            // inverse round key, unchanged.
            decKeys[num3++] = encKeys[num2++];
            decKeys[num3++] = encKeys[num2++];
            decKeys[num3++] = encKeys[num2++];
            decKeys[num3++] = encKeys[num2++];

            // The middle round keys go in reverse order, each word passed through InvMixColumns
            // via the KeyTables. This is the form DecryptBlock expects. num2 -= 8 steps back over
            // the key just read to the one before it.
            for (num = 1; num < numRounds; num += 1)
            {
                num2 -= 8;
                decKeys[num3++] = (KeyTable0[encKeys[num2] >> 24 & 255u] ^ KeyTable1[encKeys[num2] >> 16 & 255u] ^ KeyTable2[encKeys[num2] >> 8 & 255u] ^ KeyTable3[encKeys[num2] & 255u]);
                num2 += 1;
                decKeys[num3++] = (KeyTable0[encKeys[num2] >> 24 & 255u] ^ KeyTable1[encKeys[num2] >> 16 & 255u] ^ KeyTable2[encKeys[num2] >> 8 & 255u] ^ KeyTable3[encKeys[num2] & 255u]);
                num2 += 1;
                decKeys[num3++] = (KeyTable0[encKeys[num2] >> 24 & 255u] ^ KeyTable1[encKeys[num2] >> 16 & 255u] ^ KeyTable2[encKeys[num2] >> 8 & 255u] ^ KeyTable3[encKeys[num2] & 255u]);
                num2 += 1;
                decKeys[num3++] = (KeyTable0[encKeys[num2] >> 24 & 255u] ^ KeyTable1[encKeys[num2] >> 16 & 255u] ^ KeyTable2[encKeys[num2] >> 8 & 255u] ^ KeyTable3[encKeys[num2] & 255u]);
                num2 += 1;
            }

            // The original first round key closes the inverse schedule, unchanged.
            num2 -= 8;
            decKeys[num3++] = encKeys[num2++];
            decKeys[num3++] = encKeys[num2++];
            decKeys[num3++] = encKeys[num2++];
            decKeys[num3++] = encKeys[num2++];

            return numRounds;
        }

        /// <summary>
        /// Encrypts data[0..15] in place and reads 4 × (rounds + 1) key words in order. The input
        /// is read as four big-endian columns and XORed with the first round key.
        /// </summary>
        internal static void EncryptBlock(byte[] data, uint[] keys, int rounds)
        {
            uint[] state = new uint[4];
            uint[] temp = new uint[4];
            uint[] swap;
            int keyIndex = 0;
            int dataIndex = 0;
            int i;

            for (i = 0; i < 4; i++)
            {
                state[i] = keys[keyIndex++] ^ ((uint)data[dataIndex++] << 24 | (uint)data[dataIndex++] << 16 | (uint)data[dataIndex++] << 8 | (uint)data[dataIndex++]);
            }

            // Runs rounds - 1 full rounds. Output column c takes its bytes from columns c, c+1,
            // c+2, c+3 (mod 4), which is ShiftRows; the MDS tables supply SubBytes and MixColumns
            // in one lookup.
            for (i = 1; i < rounds; i++)
            {
                temp[0] = keys[keyIndex++] ^ MDS0[state[0] >> 24 & 255u] ^ MDS1[state[1] >> 16 & 255u] ^ MDS2[state[2] >> 8 & 255u] ^ MDS3[state[3] & 255u];
                temp[1] = keys[keyIndex++] ^ MDS0[state[1] >> 24 & 255u] ^ MDS1[state[2] >> 16 & 255u] ^ MDS2[state[3] >> 8 & 255u] ^ MDS3[state[0] & 255u];
                temp[2] = keys[keyIndex++] ^ MDS0[state[2] >> 24 & 255u] ^ MDS1[state[3] >> 16 & 255u] ^ MDS2[state[0] >> 8 & 255u] ^ MDS3[state[1] & 255u];
                temp[3] = keys[keyIndex++] ^ MDS0[state[3] >> 24 & 255u] ^ MDS1[state[0] >> 16 & 255u] ^ MDS2[state[1] >> 8 & 255u] ^ MDS3[state[2] & 255u];
                // Swaps the references instead of copying, so after each pass state holds the
                // newest round.
                swap = temp;
                temp = state;
                state = swap;
            }

            // The last round has no MixColumns, so raw S-box bytes are shifted into their lanes.
            temp[0] = keys[keyIndex++] ^ Sbox[state[0] >> 24 & 255u] << 24 ^ Sbox[state[1] >> 16 & 255u] << 16 ^ Sbox[state[2] >> 8 & 255u] << 8 ^ Sbox[state[3] & 255u];
            temp[1] = keys[keyIndex++] ^ Sbox[state[1] >> 24 & 255u] << 24 ^ Sbox[state[2] >> 16 & 255u] << 16 ^ Sbox[state[3] >> 8 & 255u] << 8 ^ Sbox[state[0] & 255u];
            temp[2] = keys[keyIndex++] ^ Sbox[state[2] >> 24 & 255u] << 24 ^ Sbox[state[3] >> 16 & 255u] << 16 ^ Sbox[state[0] >> 8 & 255u] << 8 ^ Sbox[state[1] & 255u];
            temp[3] = keys[keyIndex++] ^ Sbox[state[3] >> 24 & 255u] << 24 ^ Sbox[state[0] >> 16 & 255u] << 16 ^ Sbox[state[1] >> 8 & 255u] << 8 ^ Sbox[state[2] & 255u];

            for (i = 0, dataIndex = 0; i < 4; i++)
            {
                data[dataIndex++] = (byte)(temp[i] >> 24);
                data[dataIndex++] = (byte)(temp[i] >> 16);
                data[dataIndex++] = (byte)(temp[i] >> 8);
                data[dataIndex++] = (byte)temp[i];
            }
        }

        /// <summary>
        /// Mirror of EncryptBlock for the inverse schedule from ExpandKey. The column sources run
        /// the other way, c, c-1, c-2, c-3 (mod 4), which gives InvShiftRows.
        /// </summary>
        internal static void DecryptBlock(byte[] data, uint[] keys, int rounds)
        {
            uint[] state = new uint[4];
            uint[] temp = new uint[4];
            uint[] swap;
            int keyIndex = 0;
            int dataIndex = 0;
            int i;

            for (i = 0; i < 4; i++)
            {
                state[i] = keys[keyIndex++] ^ ((uint)data[dataIndex++] << 24 | (uint)data[dataIndex++] << 16 | (uint)data[dataIndex++] << 8 | (uint)data[dataIndex++]);
            }

            for (i = 1; i < rounds; i++)
            {
                temp[0] = keys[keyIndex++] ^ DecTable0[state[0] >> 24 & 255u] ^ DecTable1[state[3] >> 16 & 255u] ^ DecTable2[state[2] >> 8 & 255u] ^ DecTable3[state[1] & 255u];
                temp[1] = keys[keyIndex++] ^ DecTable0[state[1] >> 24 & 255u] ^ DecTable1[state[0] >> 16 & 255u] ^ DecTable2[state[3] >> 8 & 255u] ^ DecTable3[state[2] & 255u];
                temp[2] = keys[keyIndex++] ^ DecTable0[state[2] >> 24 & 255u] ^ DecTable1[state[1] >> 16 & 255u] ^ DecTable2[state[0] >> 8 & 255u] ^ DecTable3[state[3] & 255u];
                temp[3] = keys[keyIndex++] ^ DecTable0[state[3] >> 24 & 255u] ^ DecTable1[state[2] >> 16 & 255u] ^ DecTable2[state[1] >> 8 & 255u] ^ DecTable3[state[0] & 255u];
                swap = temp;
                temp = state;
                state = swap;
            }

            // The last inverse round uses raw InvSbox bytes, with no InvMixColumns.
            temp[0] = keys[keyIndex++] ^ InvSbox[state[0] >> 24 & 255u] << 24 ^ InvSbox[state[3] >> 16 & 255u] << 16 ^ InvSbox[state[2] >> 8 & 255u] << 8 ^ InvSbox[state[1] & 255u];
            temp[1] = keys[keyIndex++] ^ InvSbox[state[1] >> 24 & 255u] << 24 ^ InvSbox[state[0] >> 16 & 255u] << 16 ^ InvSbox[state[3] >> 8 & 255u] << 8 ^ InvSbox[state[2] & 255u];
            temp[2] = keys[keyIndex++] ^ InvSbox[state[2] >> 24 & 255u] << 24 ^ InvSbox[state[1] >> 16 & 255u] << 16 ^ InvSbox[state[0] >> 8 & 255u] << 8 ^ InvSbox[state[3] & 255u];
            temp[3] = keys[keyIndex++] ^ InvSbox[state[3] >> 24 & 255u] << 24 ^ InvSbox[state[2] >> 16 & 255u] << 16 ^ InvSbox[state[1] >> 8 & 255u] << 8 ^ InvSbox[state[0] & 255u];

            for (i = 0, dataIndex = 0; i < 4; i++)
            {
                data[dataIndex++] = (byte)(temp[i] >> 24);
                data[dataIndex++] = (byte)(temp[i] >> 16);
                data[dataIndex++] = (byte)(temp[i] >> 8);
                data[dataIndex++] = (byte)temp[i];
            }
        }
    }


    /// <summary>
    /// Sets a 64-bit block, key sizes from 1 to 448 bits in steps of 1, a 128-bit default key, CBC
    /// mode and no padding.
    /// </summary>
    class AesAlgorithm2 : SymmetricAlgorithmBase
    {
        public AesAlgorithm2()
        {
            // Specify the size of the Algorithm key in bits.
            System.Security.Cryptography.KeySizes[] sizes = new System.Security.Cryptography.KeySizes[1];
            sizes[0] = new System.Security.Cryptography.KeySizes(1, 448, 1);
            LegalKeySizesValue = sizes;

            sizes = new System.Security.Cryptography.KeySizes[1];
            sizes[0] = new System.Security.Cryptography.KeySizes(64, 64, 0);
            LegalBlockSizesValue = sizes;

            //Specify some of the basic cryptographic properties.  
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // Builds the transform with the current mode and padding. The as cast gives null if
            // the object is not an ICryptoTransform.
            object trans = new BlowfishFeedbackTransform(rgbKey, rgbIV, ModeValue, PaddingValue);
            return trans as System.Security.Cryptography.ICryptoTransform;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // The encryptor is a BlowfishEcbTransform built with the same mode and padding values
            // as the decryptor.
            System.IDisposable trans = new BlowfishEcbTransform(rgbKey, rgbIV, ModeValue, PaddingValue);
            return (object)trans as System.Security.Cryptography.ICryptoTransform;
        }

        public override void GenerateKey()
        {
            // Produces KeySizeValue / 8 random bytes: 16 with the default 128-bit key.
            WriteKey(FenreNix.CryptoHelper.GetRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // IV length comes from BlockSizeValue: 64 bits gives 8 bytes, the block size.
            WriteIV(FenreNix.CryptoHelper.GetRandomBytes(BlockSizeValue / 8));

        }

        public override void WriteKey(byte[] rgbKey)
        {
            base.WriteKey(rgbKey);
        }

    }

}
