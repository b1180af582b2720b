/*
 * Sets up an algorithm whose key and block sizes may each range from 8 to 2048 bits in 8-bit
 * steps. It defaults to a 128-bit key and a 64-bit block in CBC mode with no padding. Its
 * transforms XOR the data with an RC4 keystream seeded from the key.
 */
using System.Security.Cryptography;
using MelmeTro; 

namespace AS2Connector34y
{
    internal class PaddedCipher : AesAlgorithmBase
    {
        public PaddedCipher()
        {
            this.LegalKeySizesValue = new KeySizes[] { new KeySizes(8, 2048, 8) };

            this.LegalBlockSizesValue = new KeySizes[] { new KeySizes(8, 2048, 8) };

            this.BlockSizeValue = 64;
            this.FeedbackSizeValue = 64;
            this.KeySizeValue = 128;

            this.ModeValue = CipherMode.CBC;
            this.PaddingValue = PaddingMode.None;
        }
        public override void GenerateKey()
        {
            // With the default 128-bit key size this writes 16 bytes; GenerateIV, with the default
            // 64-bit block, writes 8.
            this.WriteKeyBytes(BitMath.c(this.KeySizeValue / 8));
        }
        public override void GenerateIV()
        {
            this.WriteIVBytes(BitMath.c(this.BlockSizeValue / 8));
        }
        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            return new RandomizedDecryptor(key, iv, this.ModeValue, this.PaddingValue) as ICryptoTransform;
        }
        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new RandomizedEncryptor(key, iv, this.ModeValue, this.PaddingValue) as ICryptoTransform;
        }
    }
}
