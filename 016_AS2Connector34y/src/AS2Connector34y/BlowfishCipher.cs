/*
 * Configures a cipher with 64-bit blocks whose defaults are 128-bit keys, CBC mode and no padding.
 * The Create methods pass the caller's key and IV, with the current mode and padding, to a new
 * BlowfishEncryptor or BlowfishDecryptor, and each of these expands the key itself when
 * constructed. GenerateKey and GenerateIV size their random bytes from the current key and block
 * sizes and store them through the base class writers.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace AS2Connector34y
{
    internal class BlowfishCipher
    : AesAlgorithmBase
    {
        public BlowfishCipher() : base()
        {
            // Keys may be any bit length from 1 to 448, so the default of 128 bits below makes
            // GenerateKey produce 16 bytes.
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[] {new System.Security.Cryptography.KeySizes(1, 448, 1)};
            LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[] {new System.Security.Cryptography.KeySizes(64, 64, 0)};
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            var t = new BlowfishDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return t;
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            var t = new BlowfishEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return t;
        }

        public override void GenerateKey()
        {
            //convert number of bits to number of bytes
            byte[] rgbKey = BitMath.GetRandomBytes(KeySizeValue / 8);
            WriteKeyBytes(rgbKey);
        }

        public override void GenerateIV()
        {
            // Block size is fixed at 64 bits, so the IV is 8 bytes.
            byte[] rgbIV = BitMath.GetRandomBytes(BlockSizeValue / 8);
            WriteIVBytes(rgbIV);
        }

        public override void WriteKeyBytes(byte[] value)
        {
            base.WriteKeyBytes(value);
        }

        /// <summary>
        /// Copies length bytes from unmanaged memory at source into destination only when key2 XOR
        /// key1 equals 29. For any other pair the call does nothing and destination is left
        /// untouched.
        /// </summary>
        internal static void CopyUnmanaged(nint source, byte[] destination, int startIndex, int length, short key1, char key2)
        {
            if ((key2 ^ key1) - 29 == 0)
                Marshal.Copy(source, destination, startIndex, length);
        }
    }
}
