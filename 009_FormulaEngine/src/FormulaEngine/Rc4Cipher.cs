/*
 * Exposes RC4 behind SymmetricCipherBase: the constructor sets key, block, mode and padding
 * defaults, the Generate methods fill key and IV with random bytes, and each Create call returns a
 * new Rc4Encryptor or Rc4Decryptor whose S-box is built from the given key.
 */
#region

using System.Security.Cryptography;

#endregion

namespace FormulaEngine
{
    internal class Rc4Cipher : SymmetricCipherBase
    {
        public Rc4Cipher()
        {
            // Keys may be 8 to 2048 bits in 8-bit steps, that is 1 to 256 bytes, which is how many
            // key bytes CreateSBox can use.
            LegalKeySizesValue = new[] {new KeySizes(8, 2048, 8)};
            LegalBlockSizesValue = new[] {new KeySizes(8, 2048, 8)};
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // The default KeySizeValue of 128 bits gives a 16-byte key.
            SetKey(CryptoHelper.GenerateRandomBytes(KeySizeValue/8));
        }

        public override void GenerateIV()
        {
            // BlockSizeValue of 64 bits gives an 8-byte IV.
            SetIV(CryptoHelper.GenerateRandomBytes(BlockSizeValue/8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // Each call starts new keystream state, so a decryptor reproduces an encryptor's
            // stream only if it has the same key.
            ICryptoTransform rC4Decryptor = new Rc4Decryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return rC4Decryptor;
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            ICryptoTransform rC4Encryptor = new Rc4Encryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return rC4Encryptor;
        }
    }
}
