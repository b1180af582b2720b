/*
 * Presents an IDEA-style block cipher through the SymmetricAlgorithm model, with 128-bit keys,
 * 64-bit blocks, CBC mode and no padding by default. Encryptor and decryptor objects are built
 * from the key and IV passed in, together with the mode and padding in effect at that moment.
 */
using System.Security.Cryptography;

namespace FormulaEngine 
{
    internal class IdeaAlgorithm : SymmetricCipherBase
    {
        public IdeaAlgorithm() : base()
        {
            LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // Mode and padding are passed as enum values when the transform is created, so
            // changing them later does not affect a transform that already exists.
            ICryptoTransform b = new IdeaDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return b;
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            ICryptoTransform b = new IdeaEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return b;
        }

        public override void GenerateKey()
        {
            // KeySizeValue is in bits, so the default of 128 gives 16 random bytes.
            SetKey(CryptoHelper.GenerateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The IV length follows the block size, 8 bytes by default.
            SetIV(CryptoHelper.GenerateRandomBytes(BlockSizeValue / 8));
        }        

        public override void SetKey(byte[] key)
        {
            base.SetKey(key);
        }
    }
}
