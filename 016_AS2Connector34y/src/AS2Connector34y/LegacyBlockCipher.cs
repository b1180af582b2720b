/*
 * Sets up a 64-bit block algorithm that accepts keys of 8 to 128 bits in 8-bit steps and defaults
 * to a 64-bit key in CBC mode with no padding. It hands out LegacyEncryptor and LegacyDecryptor
 * transforms built from the caller's key and IV, using this instance's mode and padding at the
 * time of the call.
 */
using System.Security.Cryptography;
using MelmeTro; 

namespace AS2Connector34y
{
    internal class LegacyBlockCipher : AesAlgorithmBase
    {
        public LegacyBlockCipher()
        {
            this.LegalKeySizesValue = new KeySizes[]{new KeySizes(8,128,8)};

            this.LegalBlockSizesValue = new KeySizes[]{new KeySizes(64,64,0)};

            this.BlockSizeValue = 64;
            this.FeedbackSizeValue = 64;
            this.KeySizeValue = 64;

            this.ModeValue = CipherMode.CBC;
            this.PaddingValue = PaddingMode.None;
        }
        public override void GenerateKey()
        {
            // The key length follows the current key size, so the default of 64 bits gives an
            // 8-byte key.
            this.WriteKeyBytes(BitMath.c(this.KeySizeValue / 8));
        }
        public override void GenerateIV()
        {
            this.WriteIVBytes(BitMath.c(this.BlockSizeValue / 8));
        }
        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            return new LegacyDecryptor(key, iv, this.ModeValue, this.PaddingValue) as ICryptoTransform;
        }
        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new LegacyEncryptor(key, iv, this.ModeValue, this.PaddingValue) as ICryptoTransform;
        }
    }
}
