/*
 * Implements single DES on top of AesAlgorithmBase. DesAlgorithm fixes 64-bit key and block sizes,
 * rejects keys that match its weak or semi-weak tables whenever key bytes are written, and creates
 * DesEncryptor and DesDecryptor objects from the current mode and padding. Each transform fills a
 * 32-entry uint key schedule with DesCipher.i in its constructor, then runs one DesCipher routine
 * over the shared Register for each block the base engine processes.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
    /// <summary>
    /// Defaults to CBC with no padding; the transforms read ModeValue and PaddingValue when they
    /// are created, so later changes affect only transforms created afterwards.
    /// </summary>
    internal class DesAlgorithm : AesAlgorithmBase {
        // Weak keys
        private static byte[][] weakKeys = new byte[][] {
            new byte[] { 0x01,  0x01,  0x01,  0x01,  0x01,  0x01,  0x01,  0x01 },
            new byte[] { 0xFE,  0xFE,  0xFE,  0xFE,  0xFE,  0xFE,  0xFE,  0xFE },
            new byte[] { 0x1F,  0x1F,  0x1F,  0x1F,  0x0E,  0x0E,  0x0E,  0x0E },
            new byte[] { 0xE0,  0xE0,  0xE0,  0xE0,  0xF1,  0xF1,  0xF1,  0xF1 },
        };

        // Semi-weak keys
        private static byte[][] semiWeakKeys = new byte[][] {
            new byte[] { 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE },
            new byte[] { 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01 },
            new byte[] { 0x1F, 0xE0, 0x1F, 0xE0, 0x0E, 0xF1, 0x0E, 0xF1 },
            new byte[] { 0xE0, 0x1F, 0xE0, 0x1F, 0xF1, 0x0E, 0xF1, 0x0E },
            new byte[] { 0x01, 0xE0, 0x01, 0xE0, 0x01, 0xF1, 0x01, 0xF1 },
            new byte[] { 0xE0, 0x01, 0xE0, 0x01, 0xF1, 0x01, 0xF1, 0x01 },
            new byte[] { 0x1F, 0xFE, 0x1F, 0xFE, 0x0E, 0xFE, 0x0E, 0xFE },
            new byte[] { 0xFE, 0x1F, 0xFE, 0x1F, 0xFE, 0x0E, 0xFE, 0x0E },
            new byte[] { 0x01, 0x1F, 0x01, 0x1F, 0x01, 0x0E, 0x01, 0x0E },
            new byte[] { 0x1F, 0x01, 0x1F, 0x01, 0x0E, 0x01, 0x0E, 0x01 },
            new byte[] { 0xE0, 0xFE, 0xE0, 0xFE, 0xF1, 0xFE, 0xF1, 0xFE },
            new byte[] { 0xFE, 0xE0, 0xFE, 0xE0, 0xFE, 0xF1, 0xFE, 0xF1 }
        };

        public DesAlgorithm()
        {
            // Exactly 64 bits is the only legal key and block size, so keys are 8 bytes.
            LegalKeySizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 64;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new DesDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new DesEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
        }

        public override void GenerateKey()
        {
            // 64 / 8 = 8 bytes; routing them through WriteKeyBytes applies the weak-key check to
            // generated keys as well.
            this.WriteKeyBytes(BitMath.c(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The IV is sized from the block size, 64/8 = 8 bytes.
            this.WriteIVBytes(BitMath.c(BlockSizeValue / 8));
        }

        public override void WriteKeyBytes(byte[] key)
        {
            // The check runs first, so a rejected key throws before base.WriteKeyBytes is reached.
            ThrowIfWeakKey(key, 0);
            base.WriteKeyBytes(key);
        }

        /// <summary>
        /// The offset lets a caller check an 8-byte slice of a longer key buffer.
        /// </summary>
        protected static void ThrowIfWeakKey(byte[] key, int offset)
        {
            if (IsWeakKeyAt(key, offset) || IsSemiWeakKeyAt(key, offset))
                throw new CryptographicException("Invalid key: too weak.");
        }

       #region DES methods
        /// <summary>
        /// Return true if the supplied key is semi-weak, otherwise false.
        /// </summary>
        public static bool IsSemiWeakKey(byte[] key)
        {
            return IsSemiWeakKeyAt(key, 0);
        }

        /// <summary>
        /// Return true if the supplied key is semi-weak, otherwise false.
        /// </summary>
        public static bool IsSemiWeakKeyAt(byte[] key, int offset)
        {
            // The inner loop stops at the first differing byte, so j reaches 8 only when all eight
            // bytes from offset equal a table row; key must hold offset + 8 bytes or indexing
            // throws.
            for (int i = 0; i < semiWeakKeys.Length; i++)
            {
                int j;
                for (j = 0; j < 8; j++)
                    if (semiWeakKeys[i][j] != key[j + offset])
                        break;
                if (j == 8) return true;
            }
            return false;
        }

        /// <summary>
        /// Return true if the supplied key is weak, otherwise false.
        /// </summary>
        public static bool IsWeakKey(byte[] key)
        {
            return IsWeakKeyAt(key, 0);
        }

        /// <summary>
        /// Return true if the supplied key is weak, otherwise false.
        /// </summary>
        public static bool IsWeakKeyAt(byte[] key, int offset)
        {
            // Matching is exact byte equality, so a key that differs from a row in any bit, parity
            // bits included, is not reported.
            for (int i = 0; i < weakKeys.Length; i++)
            {
                int j;
                for (j = 0; j < 8; j++)
                    if (weakKeys[i][j] != key[j + offset])
                        break;
                if (j == 8) return true;
            }
            return false;
        }
        #endregion
    }

    internal sealed class DesEncryptor : BlockCipherEngine
    {
        /// <summary>
        /// Filled once by DesCipher.i in the constructor and then used unchanged for every block.
        /// </summary>
        private uint[] keySchedule = new uint[32];

        internal DesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            DesCipher.i(key, 0, this.keySchedule);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        /// <summary>
        /// Called for each block on the base engine's Register.
        /// </summary>
        protected override void ProcessRound()
        {
            DesCipher.U(this.Register, this.keySchedule);
        }
    }

    internal sealed class DesDecryptor : BlockCipherTransform
    {
        internal DesDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            // TempKeys is a base member and has to be allocated before DesCipher.i fills it.
            this.TempKeys = new uint[32];
            DesCipher.i(key, 0, this.TempKeys);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlock()
        {
            // CFB and OFB run the block cipher forward in both directions, so decryption uses the
            // same DesCipher.U call as DesEncryptor; the other modes use DesCipher.J.
            if (CipherModeValue == CipherMode.CFB || CipherModeValue == CipherMode.OFB)
                DesCipher.U(this.Register, this.TempKeys);
            else
                DesCipher.J(this.Register, this.TempKeys);
        }
    }
}
