/*
 * Supplies Triple DES and AES ciphers. Each cipher class fixes its legal sizes and hands key, IV,
 * mode and padding to a separate encryptor or decryptor transform. Each transform's constructor
 * expands the raw key once into word arrays. Its per-block hook then runs the block cipher on
 * feedbackRegister, while mode and padding go to the base transform constructor. For Triple DES,
 * TripleDesCore packs the 8-byte block into two little-endian words and applies three keyed
 * passes. The decryptors switch to the forward direction under CFB and OFB.
 */
namespace SFTPConnector10U
{
    internal class TripleDesCipher : DesWithWeakKeyCheck
    {
        public TripleDesCipher()
        {
            System.Security.Cryptography.KeySizes[] keySizes = new System.Security.Cryptography.KeySizes[1];
            // KeySizes(128, 192, 64) allows only 128 or 192 bits, that is 16-byte two-key or
            // 24-byte three-key Triple DES.
            keySizes[0] = new System.Security.Cryptography.KeySizes(128, 192, 64);
            LegalKeySizesValue = keySizes;
            KeySizeValue = 128;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            // Mode and padding are enum values copied at creation, so later changes to ModeValue
            // or PaddingValue leave an existing transform unchanged.
            System.IDisposable transform = new TripleDesDecryptor(key, iv, ModeValue, PaddingValue);
            return (System.Security.Cryptography.ICryptoTransform)transform;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            System.IDisposable transform = new TripleDesEncryptor(key, iv, ModeValue, PaddingValue);
            return (System.Security.Cryptography.ICryptoTransform)transform;
        }

        public override void SetKey(byte[] key)
        {
            // The weak-key checks read KeyValue after base.SetKey. Each check covers one 8-byte
            // DES subkey, starting at offset 0, 8 and, for a 24-byte key only, 16.
            base.SetKey(key);
            DesWithWeakKeyCheck.CheckWeakKey(KeyValue, 0);
            DesWithWeakKeyCheck.CheckWeakKey(KeyValue, 8);
            // twoKey is true for any length other than 24. For a 16-byte key, only the subkeys at
            // 0 and 8 exist to check.
            bool twoKey = !(KeyValue.Length == 24);

            if (!twoKey)
            {
                DesWithWeakKeyCheck.CheckWeakKey(KeyValue, 16);
            }
        }
    }

    internal sealed class TripleDesEncryptor : CipherModeTransform
    {
        /// <summary>
        /// Schedule built from key bytes 8..15, used for the middle pass.
        /// </summary>
        private uint[] secondKeyWords;

        internal TripleDesEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            stateWords = new uint[32];
            secondKeyWords = new uint[32];
            tempWords = new uint[32];
            // stateWords gets the 32-word schedule from key bytes 0..7, and secondKeyWords gets
            // the one from bytes 8..15.
            DesPrimitives.v(key, 0, stateWords);
            DesPrimitives.v(key, 8, secondKeyWords);
            bool twoKey = !(key.Length == 24);
            if (!twoKey)
            {
                tempWords = new uint[32];
                DesPrimitives.v(key, 16, tempWords);
            }
            else
            {
                // With a 16-byte key, tempWords aliases stateWords, so the third pass reuses the
                // first subkey (K1, K2, K1).
                tempWords = stateWords;
            }

            isReusable = true;
            supportsMultiBlock = true;
        }

        protected override void EncryptBlock()
        {
            // Runs all three passes in place on the 8-byte feedbackRegister, with schedules in
            // first, middle, third order.
            TripleDesCore.EncryptBlock(feedbackRegister, stateWords, secondKeyWords, tempWords);
        }

        internal sealed class ErrorState
        {
            internal ChainedStream Error;
            internal long Offset;
            internal System.IO.IOException Failure;

            internal ErrorState()
            {
            }
        }
    }

    internal sealed class TripleDesDecryptor : CipherTransformBase
    {
        /// <summary>
        /// keyWords.Values carries the first subkey schedule, keyWords.Counts the third, and Tag
        /// the middle one.
        /// </summary>
        private SetOfAttributeEntries.WordState keyWords;

        internal TripleDesDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            keyWords = new SetOfAttributeEntries.WordState();
            bool twoKey;
            keyWords.Values = new uint[32];
            Tag = new uint[32];
            keyWords.Counts = new uint[32];
            DesPrimitives.v(key, 0, keyWords.Values);
            DesPrimitives.v(key, 8, Tag);
            twoKey = !(key.Length == 24);
            if (!twoKey)
            {
                keyWords.Counts = new uint[32];
                DesPrimitives.v(key, 16, keyWords.Counts);
            }
            else
            {
                // As in the encryptor, a 16-byte key makes the third schedule the same array as
                // the first.
                keyWords.Counts = keyWords.Values;
            }

            isReusable = true;
            supportsMultiBlock = true;
        }

        protected override void ProcessBlock()
        {
            // decrypting is false only for CFB and OFB, where decryption uses the forward cipher.
            // For any other mode, the inverse sequence runs.
            bool decrypting = cipherMode != System.Security.Cryptography.CipherMode.CFB && !(cipherMode == System.Security.Cryptography.CipherMode.OFB);
            if (!decrypting)
            {
                TripleDesCore.EncryptBlock(feedbackRegister, keyWords.Values, Tag, keyWords.Counts);
            }
            else
            {
                TripleDesCore.DecryptBlock(feedbackRegister, keyWords.Values, Tag, keyWords.Counts);
            }
        }

        internal sealed class KeySchedule
        {
            internal uint[] Schedule;

            internal KeySchedule()
            {
            }
        }
    }

    internal sealed class TripleDesCore : TripleDesCipher
    {
        internal static void EncryptBlock(byte[] data, uint[] firstKey, uint[] secondKey, uint[] thirdKey)
        {
            uint[] block = new uint[2];
            int word, offset;
            for (word = offset = 0; word < 2; word++)
            {
                // Packs bytes little-endian: 01 02 03 04 becomes 0x04030201. offset advances four
                // per word, so block[0] takes bytes 0..3 and block[1] takes bytes 4..7. data
                // therefore needs at least 8 bytes.
                block[word] = (uint)(data[offset++] & 255 | data[offset++] << 8 & 65280 | data[offset++] << 16 & 16711680) | (uint)data[offset++] << 24 & 4278190080u;
            }

            // DecryptBlock applies the same three keys in reverse order, with N and B swapped.
            DesPrimitives.N(block, firstKey);
            DesPrimitives.B(block, secondKey);
            DesPrimitives.N(block, thirdKey);
            for (word = offset = 0; word < 2; word++)
            {
                // Writes the words back into the same buffer in the same little-endian layout, so
                // the caller's array holds the result.
                data[offset++] = (byte)block[word];
                data[offset++] = (byte)(block[word] >> 8);
                data[offset++] = (byte)(block[word] >> 16);
                data[offset++] = (byte)(block[word] >> 24);
            }
        }

        internal static void DecryptBlock(byte[] data, uint[] firstKey, uint[] secondKey, uint[] thirdKey)
        {
            uint[] block = new uint[2];
            int word, offset;
            for (word = offset = 0; word < 2; word++)
            {
                block[word] = (uint)(data[offset++] & 255 | data[offset++] << 8 & 65280 | data[offset++] << 16 & 16711680) | (uint)data[offset++] << 24 & 4278190080u;
            }

            // Mirrors EncryptBlock: third key with B, then second with N, then first with B.
            DesPrimitives.B(block, thirdKey);
            DesPrimitives.N(block, secondKey);
            DesPrimitives.B(block, firstKey);
            for (word = offset = 0; word < 2; word++)
            {
                data[offset++] = (byte)block[word];
                data[offset++] = (byte)(block[word] >> 8);
                data[offset++] = (byte)(block[word] >> 16);
                data[offset++] = (byte)(block[word] >> 24);
            }
        }

        public TripleDesCore()
        {
        }
    }

    internal class AesCipher2 : SymmetricCipherBase
    {
        internal static byte[] SharedBytes;

        public AesCipher2()
        {
            System.Security.Cryptography.KeySizes[] sizes = new System.Security.Cryptography.KeySizes[1];
            // Skip 8 permits every multiple of 8 bits from 128 to 256, for example 128, 136 or
            // 256. The block size is fixed at 128 bits.
            sizes[0] = new System.Security.Cryptography.KeySizes(128, 256, 8);
            LegalKeySizesValue = sizes;
            sizes = new System.Security.Cryptography.KeySizes[1];
            sizes[0] = new System.Security.Cryptography.KeySizes(128, 128, 0);
            LegalBlockSizesValue = sizes;
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            // Defaults are a 256-bit key, CBC mode and no padding.
            KeySizeValue = 256;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            System.IDisposable transform = new AesDecryptor(key, iv, ModeValue, PaddingValue);
            return (System.Security.Cryptography.ICryptoTransform)transform;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            object transform = new AesEncryptor(key, iv, ModeValue, PaddingValue);
            return (System.Security.Cryptography.ICryptoTransform)transform;
        }

        public override void GenerateKey()
        {
            // Requests KeySizeValue / 8 bytes, which is 32 for the default 256-bit key, and
            // installs them through SetKey.
            SetKey(CryptoHelper.F(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // BlockSizeValue is 128, so this asks for 16 bytes.
            SetIv(CryptoHelper.F(BlockSizeValue / 8));
        }

        public override void SetKey(byte[] key)
        {
            base.SetKey(key);
        }
    }

    internal sealed class AesEncryptor : CipherModeTransform
    {
        private uint[] roundKeys;
        private MelmeTro.SftpconnectorOps.As2profileListPartners.PartnerListHolder tables;

        internal AesEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 16, 16, mode, padding)
        {
            tables = new MelmeTro.SftpconnectorOps.As2profileListPartners.PartnerListHolder();
            // AesPrimitives.U fills the 40-word roundKeys and the 1024-word table from the raw key
            // once. Every block then reuses them. tables only serves as a holder for that array.
            roundKeys = new uint[40];
            tables.Values = new uint[1024];
            AesPrimitives.U(key, roundKeys, tables.Values);
            isReusable = true;
            supportsMultiBlock = true;
        }

        protected override void EncryptBlock()
        {
            // Runs AesPrimitives.D on the 16-byte feedbackRegister with the expanded key and
            // table.
            AesPrimitives.D(feedbackRegister, roundKeys, tables.Values);
        }

        internal sealed class StateHolder
        {
            internal int Value;

            internal StateHolder()
            {
            }
        }
    }

    internal sealed class AesDecryptor : CipherTransformBase
    {
        private uint[] tableWords;

        internal AesDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 16, 16, mode, padding)
        {
            CounterWords = new uint[40];
            tableWords = new uint[1024];
            // Same expansion as AesEncryptor, with CounterWords receiving the 40 expanded words.
            AesPrimitives.U(key, CounterWords, tableWords);
            isReusable = true;
            supportsMultiBlock = true;
        }

        protected override void ProcessBlock()
        {
            // Under CFB and OFB, uses D, the same call the encryptor uses, because those modes
            // only run the forward cipher. Every other mode uses C.
            bool decrypting = cipherMode != System.Security.Cryptography.CipherMode.CFB && !(cipherMode == System.Security.Cryptography.CipherMode.OFB);
            if (!decrypting)
            {
                AesPrimitives.D(feedbackRegister, CounterWords, tableWords);
            }
            else
            {
                AesPrimitives.C(feedbackRegister, CounterWords, tableWords);
            }
        }
    }
}
