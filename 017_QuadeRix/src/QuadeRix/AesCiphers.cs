using System;
using System.Security.Cryptography;

namespace QuadeRix
{
    internal abstract class CipherBase : SymmetricAlgorithm
    {
        protected CipherBase()
        {
        }

        public virtual int ReadBlockSize()
        {
            int size = MelmeTro.SchedulerOps.Update.GetKeySize<SymmetricAlgorithm>(this, 'ʫ', '˘');
            return size;
        }

        public virtual void WriteBlockSize(int value)
        {
            MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(this, value, 'ʭ', 762);
        }

        public virtual int ReadFeedbackSize()
        {
            int size = FeedbackSize;
            return size;
        }

        public virtual void WriteFeedbackSize(int value)
        {
            CipherPropertyWriter.l<SymmetricAlgorithm>(this, value, 303, 280);
        }

        public virtual int ReadKeySize()
        {
            int size = Association.ComputeChecksum<SymmetricAlgorithm>(this, 469, 483);
            return size;
        }

        public virtual void WriteKeySize(int value)
        {
            FeedbackSizeWriter.V<SymmetricAlgorithm>(this, value, 582, 'ȫ');
        }

        public virtual byte[] ReadKey()
        {
            object key = MelmeTro.help.mft.pg_as4resend_rst.GetInitVector<SymmetricAlgorithm>(this, 540, 590);
            return key as byte[];
        }

        public virtual void WriteIV(byte[] value)
        {
            this.IV = (byte[])SinkBase.CloneObject<Array>(value, 391, 'Ɗ');
        }

        public virtual byte[] ReadIV()
        {
            Array iv = DatabaseFeed.GetSymmetricKey<SymmetricAlgorithm>(this, 692, 'ʁ');
            return (byte[])iv;
        }

        public virtual void WriteKey(byte[] value)
        {
            this.Key = (byte[])SinkBase.CloneObject<Array>(value, 216, 'Õ');
        }

        public override CipherMode Mode
        {
            get
            {
                return base.Mode;
            }
            set
            {
                // CBC, CFB, CTS and the other modes between CBC and CFB skip the base setter and
                // are stored in ModeValue directly. Other modes go through base.Mode first.
                bool supported = value == CipherMode.CTS || (value >= CipherMode.CBC && value <= CipherMode.CFB);
                if (!supported)
                {
                    base.Mode = value;
                }
                this.ModeValue = value;
            }
        }
    }

    internal class RijndaelCipher : CipherBase
    {
        public RijndaelCipher()
        {
            // Key sizes are 128, 192 and 256 bits, in steps of 64, and the block size is fixed at
            // 128 bits. The default padding is None, so input must be a whole number of blocks.
            this.LegalKeySizesValue = new KeySizes[]
            {
                new KeySizes(128, 256, 64)
            };
            this.LegalBlockSizesValue = new KeySizes[]
            {
                new KeySizes(128, 128, 0)
            };
            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            this.KeySizeValue = 256;
            this.ModeValue = CipherMode.CBC;
            this.PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            this.WriteKey(CryptoHelper.GenerateRandomBytes(this.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The IV length is taken from the block size, which is 16 bytes by default.
            this.WriteIV(CryptoHelper.GenerateRandomBytes(this.BlockSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new AesDecryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new AesEncryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
        }
    }

    internal sealed class RijndaelCore : RijndaelCipher
    {
        private static readonly uint[] SBox = new uint[256];
        private static readonly uint[] EncTable0 = new uint[256];
        private static readonly uint[] EncTable1 = new uint[256];
        private static readonly uint[] EncTable2 = new uint[256];
        private static readonly uint[] EncTable3 = new uint[256];
        private static readonly uint[] InvSBox = new uint[256];
        private static readonly uint[] DecTable0 = new uint[256];
        private static readonly uint[] DecTable1 = new uint[256];
        private static readonly uint[] DecTable2 = new uint[256];
        private static readonly uint[] DecTable3 = new uint[256];
        private static readonly uint[] RoundConstants = new uint[10];
        private static readonly uint[] InvMixTable0 = new uint[256];
        private static readonly uint[] InvMixTable1 = new uint[256];
        private static readonly uint[] InvMixTable2 = new uint[256];
        private static readonly uint[] InvMixTable3 = new uint[256];

        private static uint Rotate(uint x)
        {
            // Rotates a 32-bit word right by one byte, so each of the four encryption and
            // decryption tables is the previous one with its bytes moved one place.
            return x << 24 | x >> 8;
        }

        private static uint XTime(uint x)
        {
            // Doubling in GF(2^8): shift left, and if the high bit was set reduce by 0x1B (27).
            // Example: XTime(0x80) = 0x00 ^ 0x1B = 0x1B.
            return (x << 1 & 255u) ^ (((x & 128u) != 0u) ? 27u : 0u);
        }

        /// <summary>
        /// Field multiply via log tables: a*b = 3^((log a + log b) mod 255). A zero factor has no
        /// logarithm, so it is special-cased to 0.
        /// </summary>
        private static uint Multiply(uint a, uint b, uint[] atab, uint[] ltab)
        {
            return (a != 0u && b != 0u) ? atab[(ltab[a] + ltab[b]) % 255u] : 0u;
        }

        static RijndaelCore()
        {
            uint[] powers = new uint[256];
            uint[] logs = new uint[256];
            uint value = 1u;
            for (uint i = 0u; i < 256u; i++)
            {
                powers[i] = value;
                logs[value] = i;
                value ^= XTime(value);
            }

            value = 1u;
            // Round constants are successive doublings starting at 1, stored in the top byte of a
            // word: 0x01000000, 0x02000000, 0x04000000, and so on. Ten are enough because 128-bit
            // keys use ten and 192- and 256-bit keys use fewer.
            for (uint i = 0u; i < 10u; i++)
            {
                RoundConstants[i] = value << 24;
                value = XTime(value);
            }

            // Zero has no multiplicative inverse, so its S-box entry is set directly to the affine
            // constant 99 (0x63), and the inverse entry is set to match.
            SBox[0] = 99u;
            InvSBox[99] = 0u;
            for (uint i = 1u; i < 256u; i++)
            {
                // 3^(255 - log i) is the multiplicative inverse of i. The four rotate-and-xor
                // steps and the final xor with 99 form the affine transform applied to that
                // inverse.
                uint result = powers[255u - logs[i]];
                uint rotated = result;
                for (int step = 0; step < 4; step++)
                {
                    rotated = (rotated << 1 | rotated >> 7) & 255u;
                    result ^= rotated;
                }
                result ^= 99u;
                SBox[i] = result;
                InvSBox[result] = i;
            }

            for (uint i = 0u; i < 256u; i++)
            {
                uint s = SBox[i];
                uint doubled = XTime(s);
                // Each encryption table entry combines SubBytes and MixColumns for one byte: bytes
                // 2s, s, s, 3s from high to low, where 3s = s ^ 2s.
                EncTable0[i] = s ^ doubled ^ s << 8 ^ s << 16 ^ doubled << 24;
                EncTable1[i] = Rotate(EncTable0[i]);
                EncTable2[i] = Rotate(EncTable1[i]);
                EncTable3[i] = Rotate(EncTable2[i]);

                uint inverse = InvSBox[i];
                // The decryption table applies the inverse MixColumn coefficients 14, 9, 13, 11
                // (high to low byte) to the inverse S-box output.
                DecTable0[i] = Multiply(11u, inverse, powers, logs) ^ Multiply(13u, inverse, powers, logs) << 8 ^ Multiply(9u, inverse, powers, logs) << 16 ^ Multiply(14u, inverse, powers, logs) << 24;
                DecTable1[i] = Rotate(DecTable0[i]);
                DecTable2[i] = Rotate(DecTable1[i]);
                DecTable3[i] = Rotate(DecTable2[i]);
            }

            // DecTable applied to SBox[i] cancels the inverse S-box and leaves only InvMixColumns
            // of i. ExpandKey uses these tables to transform the middle round keys for the
            // equivalent inverse cipher.
            for (uint i = 0u; i < 256u; i++)
            {
                InvMixTable0[i] = DecTable0[SBox[i]];
                InvMixTable1[i] = DecTable1[SBox[i]];
                InvMixTable2[i] = DecTable2[SBox[i]];
                InvMixTable3[i] = DecTable3[SBox[i]];
            }
        }

        private static uint ReadUInt32(byte[] b, int o)
        {
            return (uint)(((int)b[o] & 255) << 24 | ((int)b[o + 1] & 255) << 16 | ((int)b[o + 2] & 255) << 8 | ((int)b[o + 3] & 255));
        }

        private static void WriteUInt32(uint v, byte[] b, int o)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        /// <summary>
        /// Fills encryptionKey with the expanded schedule, writes the same round keys in reverse
        /// order to decryptionKey, and returns the round count. Both arrays need 4*(rounds+1)
        /// words, for example 60 for a 256-bit key. Any key length other than 16, 24 or 32 bytes
        /// matches no expansion case and leaves the schedule unfilled.
        /// </summary>
        internal static int ExpandKey(byte[] key, uint[] encryptionKey, uint[] decryptionKey)
        {
            int keyBits = key.Length * 8;
            int rounds = 10;
            switch (keyBits)
            {
                case 128:
                    rounds = 10;
                    break;
                case 192:
                    rounds = 12;
                    break;
                case 256:
                    rounds = 14;
                    break;
            }

            for (int i = 0; i < keyBits >> 5; i++)
            {
                encryptionKey[i] = ReadUInt32(key, i * 4);
            }

            int p = 0;
            switch (keyBits)
            {
                case 128:
                    // A 128-bit key is expanded 4 words per step over ten steps, so words 4
                    // through 43 are produced. The first word of each group applies RotWord and
                    // SubWord to the previous word and xors in the round constant.
                    for (int i = 0; i < 10; i++, p += 4)
                    {
                        encryptionKey[p + 4] = encryptionKey[p] ^ RoundConstants[i] ^ SBox[encryptionKey[p + 3] >> 16 & 255u] << 24 ^ SBox[encryptionKey[p + 3] >> 8 & 255u] << 16 ^ SBox[encryptionKey[p + 3] & 255u] << 8 ^ SBox[encryptionKey[p + 3] >> 24 & 255u];
                        encryptionKey[p + 5] = encryptionKey[p + 1] ^ encryptionKey[p + 4];
                        encryptionKey[p + 6] = encryptionKey[p + 2] ^ encryptionKey[p + 5];
                        encryptionKey[p + 7] = encryptionKey[p + 3] ^ encryptionKey[p + 6];
                    }
                    break;
                case 192:
                    // A 192-bit key is expanded 6 words per step over eight steps, which reaches
                    // word 53. That exceeds the 52 words that 12 rounds use, so the arrays need
                    // room for the extra words.
                    for (int i = 0; i < 8; i++, p += 6)
                    {
                        encryptionKey[p + 6] = encryptionKey[p] ^ RoundConstants[i] ^ SBox[encryptionKey[p + 5] >> 16 & 255u] << 24 ^ SBox[encryptionKey[p + 5] >> 8 & 255u] << 16 ^ SBox[encryptionKey[p + 5] & 255u] << 8 ^ SBox[encryptionKey[p + 5] >> 24 & 255u];
                        encryptionKey[p + 7] = encryptionKey[p + 1] ^ encryptionKey[p + 6];
                        encryptionKey[p + 8] = encryptionKey[p + 2] ^ encryptionKey[p + 7];
                        encryptionKey[p + 9] = encryptionKey[p + 3] ^ encryptionKey[p + 8];
                        encryptionKey[p + 10] = encryptionKey[p + 4] ^ encryptionKey[p + 9];
                        encryptionKey[p + 11] = encryptionKey[p + 5] ^ encryptionKey[p + 10];
                    }
                    break;
                case 256:
                    // A 256-bit key is expanded 8 words per step over seven steps, which reaches
                    // word 59. The fifth word of each group applies SubWord without rotation or a
                    // round constant.
                    for (int i = 0; i < 7; i++, p += 8)
                    {
                        encryptionKey[p + 8] = encryptionKey[p] ^ RoundConstants[i] ^ SBox[encryptionKey[p + 7] >> 16 & 255u] << 24 ^ SBox[encryptionKey[p + 7] >> 8 & 255u] << 16 ^ SBox[encryptionKey[p + 7] & 255u] << 8 ^ SBox[encryptionKey[p + 7] >> 24 & 255u];
                        encryptionKey[p + 9] = encryptionKey[p + 1] ^ encryptionKey[p + 8];
                        encryptionKey[p + 10] = encryptionKey[p + 2] ^ encryptionKey[p + 9];
                        encryptionKey[p + 11] = encryptionKey[p + 3] ^ encryptionKey[p + 10];
                        encryptionKey[p + 12] = encryptionKey[p + 4] ^ SBox[encryptionKey[p + 11] >> 24 & 255u] << 24 ^ SBox[encryptionKey[p + 11] >> 16 & 255u] << 16 ^ SBox[encryptionKey[p + 11] >> 8 & 255u] << 8 ^ SBox[encryptionKey[p + 11] & 255u];
                        encryptionKey[p + 13] = encryptionKey[p + 5] ^ encryptionKey[p + 12];
                        encryptionKey[p + 14] = encryptionKey[p + 6] ^ encryptionKey[p + 13];
                        encryptionKey[p + 15] = encryptionKey[p + 7] ^ encryptionKey[p + 14];
                    }
                    break;
            }

            // On arrival here p points just past the last round key. Each round steps back 8 and
            // then reads forward 4, which walks the schedule backward; the first and last
            // decryption keys are copied without InvMixColumns.
            int r = 0;
            decryptionKey[r++] = encryptionKey[p++];
            decryptionKey[r++] = encryptionKey[p++];
            decryptionKey[r++] = encryptionKey[p++];
            decryptionKey[r++] = encryptionKey[p++];
            for (int round = 1; round < rounds; round++)
            {
                p -= 8;
                for (int word = 0; word < 4; word++, p++)
                {
                    decryptionKey[r++] = InvMixTable0[encryptionKey[p] >> 24 & 255u] ^ InvMixTable1[encryptionKey[p] >> 16 & 255u] ^ InvMixTable2[encryptionKey[p] >> 8 & 255u] ^ InvMixTable3[encryptionKey[p] & 255u];
                }
            }
            p -= 8;
            decryptionKey[r++] = encryptionKey[p++];
            decryptionKey[r++] = encryptionKey[p++];
            decryptionKey[r++] = encryptionKey[p++];
            decryptionKey[r++] = encryptionKey[p++];
            return rounds;
        }

        internal static void EncryptBlock(byte[] block, uint[] key, int rounds)
        {
            uint[] state = new uint[4];
            uint[] temp = new uint[4];
            int k = 0;
            int offset = 0;
            for (int i = 0; i < 4; i++)
            {
                state[i] = key[k++] ^ ((uint)block[offset++] << 24 | (uint)block[offset++] << 16 | (uint)block[offset++] << 8 | block[offset++]);
            }

            // The rounds before the last use the table lookups, which combine SubBytes, ShiftRows
            // and MixColumns. The row shift comes from taking byte n from state word i+n. Swapping
            // the arrays avoids a copy.
            for (int round = 1; round < rounds; round++)
            {
                temp[0] = key[k++] ^ EncTable0[state[0] >> 24 & 255u] ^ EncTable1[state[1] >> 16 & 255u] ^ EncTable2[state[2] >> 8 & 255u] ^ EncTable3[state[3] & 255u];
                temp[1] = key[k++] ^ EncTable0[state[1] >> 24 & 255u] ^ EncTable1[state[2] >> 16 & 255u] ^ EncTable2[state[3] >> 8 & 255u] ^ EncTable3[state[0] & 255u];
                temp[2] = key[k++] ^ EncTable0[state[2] >> 24 & 255u] ^ EncTable1[state[3] >> 16 & 255u] ^ EncTable2[state[0] >> 8 & 255u] ^ EncTable3[state[1] & 255u];
                temp[3] = key[k++] ^ EncTable0[state[3] >> 24 & 255u] ^ EncTable1[state[0] >> 16 & 255u] ^ EncTable2[state[1] >> 8 & 255u] ^ EncTable3[state[2] & 255u];
                uint[] swap = temp;
                temp = state;
                state = swap;
            }

            // The final round has no MixColumns, so it uses the plain S-box. The key index k ends
            // at 4*(rounds+1).
            temp[0] = key[k++] ^ SBox[state[0] >> 24 & 255u] << 24 ^ SBox[state[1] >> 16 & 255u] << 16 ^ SBox[state[2] >> 8 & 255u] << 8 ^ SBox[state[3] & 255u];
            temp[1] = key[k++] ^ SBox[state[1] >> 24 & 255u] << 24 ^ SBox[state[2] >> 16 & 255u] << 16 ^ SBox[state[3] >> 8 & 255u] << 8 ^ SBox[state[0] & 255u];
            temp[2] = key[k++] ^ SBox[state[2] >> 24 & 255u] << 24 ^ SBox[state[3] >> 16 & 255u] << 16 ^ SBox[state[0] >> 8 & 255u] << 8 ^ SBox[state[1] & 255u];
            temp[3] = key[k++] ^ SBox[state[3] >> 24 & 255u] << 24 ^ SBox[state[0] >> 16 & 255u] << 16 ^ SBox[state[1] >> 8 & 255u] << 8 ^ SBox[state[2] & 255u];

            offset = 0;
            for (int i = 0; i < 4; i++)
            {
                block[offset++] = (byte)(temp[i] >> 24);
                block[offset++] = (byte)(temp[i] >> 16);
                block[offset++] = (byte)(temp[i] >> 8);
                block[offset++] = (byte)temp[i];
            }
        }

        internal static void DecryptBlock(byte[] block, uint[] key, int rounds)
        {
            uint[] state = new uint[4];
            uint[] temp = new uint[4];
            int k = 0;
            int offset = 0;
            for (int i = 0; i < 4; i++)
            {
                state[i] = key[k++] ^ ((uint)block[offset++] << 24 | (uint)block[offset++] << 16 | (uint)block[offset++] << 8 | block[offset++]);
            }

            for (int round = 1; round < rounds; round++)
            {
                // The inverse row shift takes byte n from state word i-n, which is why the state
                // indices run in the opposite order to those in EncryptBlock.
                temp[0] = key[k++] ^ DecTable0[state[0] >> 24 & 255u] ^ DecTable1[state[3] >> 16 & 255u] ^ DecTable2[state[2] >> 8 & 255u] ^ DecTable3[state[1] & 255u];
                temp[1] = key[k++] ^ DecTable0[state[1] >> 24 & 255u] ^ DecTable1[state[0] >> 16 & 255u] ^ DecTable2[state[3] >> 8 & 255u] ^ DecTable3[state[2] & 255u];
                temp[2] = key[k++] ^ DecTable0[state[2] >> 24 & 255u] ^ DecTable1[state[1] >> 16 & 255u] ^ DecTable2[state[0] >> 8 & 255u] ^ DecTable3[state[3] & 255u];
                temp[3] = key[k++] ^ DecTable0[state[3] >> 24 & 255u] ^ DecTable1[state[2] >> 16 & 255u] ^ DecTable2[state[1] >> 8 & 255u] ^ DecTable3[state[0] & 255u];
                uint[] swap = temp;
                temp = state;
                state = swap;
            }

            temp[0] = key[k++] ^ InvSBox[state[0] >> 24 & 255u] << 24 ^ InvSBox[state[3] >> 16 & 255u] << 16 ^ InvSBox[state[2] >> 8 & 255u] << 8 ^ InvSBox[state[1] & 255u];
            temp[1] = key[k++] ^ InvSBox[state[1] >> 24 & 255u] << 24 ^ InvSBox[state[0] >> 16 & 255u] << 16 ^ InvSBox[state[3] >> 8 & 255u] << 8 ^ InvSBox[state[2] & 255u];
            temp[2] = key[k++] ^ InvSBox[state[2] >> 24 & 255u] << 24 ^ InvSBox[state[1] >> 16 & 255u] << 16 ^ InvSBox[state[0] >> 8 & 255u] << 8 ^ InvSBox[state[3] & 255u];
            temp[3] = key[k++] ^ InvSBox[state[3] >> 24 & 255u] << 24 ^ InvSBox[state[2] >> 16 & 255u] << 16 ^ InvSBox[state[1] >> 8 & 255u] << 8 ^ InvSBox[state[0] & 255u];

            offset = 0;
            for (int i = 0; i < 4; i++)
            {
                block[offset++] = (byte)(temp[i] >> 24);
                block[offset++] = (byte)(temp[i] >> 16);
                block[offset++] = (byte)(temp[i] >> 8);
                block[offset++] = (byte)temp[i];
            }
        }
    }

    internal abstract class AeadCipher : CipherBase
    {
        public abstract ITransformWrapper CreateEncryptorTransform(byte[] key, byte[] iv, byte[] associatedData);

        public abstract ITransformWrapper CreateDecryptorTransform(byte[] key, byte[] iv, byte[] associatedData, byte[] tag);

        public virtual void SetAssociatedData(byte[] value)
        {
            this.associatedData = (byte[])SinkBase.CloneObject<Array>(value, 917, 'Θ');
        }

        public virtual byte[] GetAssociatedData()
        {
            object obj = this.associatedData;
            return (byte[])obj;
        }

        /// <summary>
        /// The tag length is derived from the given array, so a tag whose bit length is not a valid
        /// tag size throws here, after Tag has already been assigned.
        /// </summary>
        public virtual void SetTag(byte[] value)
        {
            this.Tag = value;
            this.SetTagLength(this.Tag.Length * 8);
        }

        public virtual byte[] GetTag()
        {
            object obj = this.Tag;
            return obj as byte[];
        }

        public virtual int GetTagLength()
        {
            return this.tagLengthState.Count;
        }

        public virtual void SetTagLength(int value)
        {
            bool flag = !this.IsValidTagLength(value);
            if (flag)
            {
                throw new CryptographicException("Tag length is not valid.");
            }
            this.tagLengthState.Count = value;
        }

        public override void WriteIV(byte[] value)
        {
            this.IVValue = (byte[])SinkBase.CloneObject<Array>(value, 571, 'ȶ');
        }

        public override ICryptoTransform CreateEncryptor()
        {
            // An encryptor can be created before a key is set because a key is filled in first.
            // CreateDecryptor has no such step.
            bool flag = this.KeyValue == null;
            if (flag)
            {
                CronHelpers.FillSymmetricKey<SymmetricAlgorithm>(this, 50, 61);
            }
            IDisposable disposable = this.CreateEncryptorAead(this.KeyValue, this.IVValue, this.associatedData);
            return (ICryptoTransform)disposable;
        }

        public override ICryptoTransform CreateDecryptor()
        {
            object obj = this.CreateDecryptorAead(this.KeyValue, this.IVValue, this.associatedData);
            return obj as ICryptoTransform;
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return (ICryptoTransform)this.CreateEncryptorTransform(rgbKey, rgbIV, this.associatedData);
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return (ICryptoTransform)this.CreateDecryptorTransform(rgbKey, rgbIV, this.associatedData, this.Tag);
        }

        public ITransformWrapper CreateEncryptorAead(byte[] key, byte[] iv, byte[] associatedData)
        {
            return this.CreateEncryptorTransform(key, iv, associatedData) as ITransformWrapper;
        }

        public ITransformWrapper CreateDecryptorAead(byte[] key, byte[] nonce, byte[] associatedData)
        {
            return this.CreateDecryptorTransform(key, nonce, associatedData, this.Tag) as ITransformWrapper;
        }

        public static AeadCipher CreateDefault()
        {
            return AeadCipher.CreateByName("AES-GCM") as AeadCipher;
        }

        public static AeadCipher CreateByName(string name)
        {
            bool flag = TextHelper2.Matches(name, "AES-GCM", 868, 851);
            object result;
            if (flag)
            {
                result = new GaloisCounterMode();
            }
            else
            {
                throw new CryptographicException(TransferPump.ReplaceText("Cryptographic algorithm ", name, " is not supported.", 'Ȑ', 'ț'));
            }
            return (AeadCipher)result;
        }

        /// <summary>
        /// A tag length is valid only if it lies on a step of one of the ValidTagSizes ranges.
        /// ValidTagSizes must be set before this is called, which is why the derived constructor
        /// assigns it before SetTagLength.
        /// </summary>
        private bool IsValidTagLength(int length)
        {
            for (int i = 0; i < this.ValidTagSizes.Length; i++)
            {
                KeySizes sizes = this.ValidTagSizes[i];
                for (int size = BlockDigest128.w(sizes, 486, 'ƻ'); size <= BlockDigest128.w(sizes, 354, 'ļ'); size += MelmeTro.help.mft.pg_op_excelget_rst.H(sizes, 628, 541))
                {
                    if (size == length)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region internal

        internal sealed class StateHolder
        {
            internal ISessionEvents Core;
        }

        #endregion

        public const int ProtocolVersion = 2001;

        protected byte[] Tag = new byte[0];

        private byte[] associatedData = new byte[0];

        protected KeySizes[] ValidTagSizes = null;

        private MacData.MacState tagLengthState = new MacData.MacState();
    }

    internal partial class AesGcmCipher : AeadCipher
    {
        public AesGcmCipher()
        {
            this.LegalBlockSizesValue = new KeySizes[]
            {
                new KeySizes(128, 128, 0)
            };
            // Keys may be 128, 192 or 256 bits. Tags may be 96 to 128 bits in byte
            // steps, for example 96, 104, 112, 120 or 128.
            this.LegalKeySizesValue = new KeySizes[]
            {
                new KeySizes(128, 256, 64)
            };
            this.ValidTagSizes = new KeySizes[]
            {
                new KeySizes(96, 128, 8)
            };
            this.KeySizeValue = 128;
            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            // The default tag length is 96 bits. A failure to set it is ignored, so the
            // constructor never throws.
            try
            {
                this.SetTagLength(96);
            }
            catch (CryptographicException)
            {
            }
        }

        public override void GenerateKey()
        {
            this.WriteKey(CryptoHelper.GenerateRandomBytes(this.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The nonce is always 12 bytes, independent of FeedbackSizeValue.
            this.WriteIV(CryptoHelper.GenerateRandomBytes(12));
        }

        public override ITransformWrapper CreateEncryptorTransform(byte[] key, byte[] iv, byte[] associatedData)
        {
            return new AesGcmCipher.AesGcmEncryptor(key, iv, associatedData, this.GetTagLength());
        }

        public override ITransformWrapper CreateDecryptorTransform(byte[] key, byte[] iv, byte[] associatedData, byte[] tag)
        {
            return new AesGcmCipher.AesGcmDecryptor(key, iv, associatedData, tag);
        }
    }
}
