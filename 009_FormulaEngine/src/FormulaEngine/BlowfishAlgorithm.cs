/*
 * Blowfish settings holder and factory: it fixes 64-bit blocks, keys of 1 to 448 bits in steps of
 * 1, a 128-bit default key, CBC and no padding, and builds the encryptor or decryptor from them.
 */
namespace FormulaEngine {
    using System.Security.Cryptography;

    internal class BlowfishAlgorithm : SymmetricCipherBase {

        public BlowfishAlgorithm () {
            LegalKeySizesValue = new KeySizes[] { new KeySizes (1, 448, 1) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes (64, 64, 0) };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        /// <summary>
        /// The transform takes ModeValue and PaddingValue as they are at this call; changing them
        /// later does not alter a transform already created.
        /// </summary>
        public override ICryptoTransform CreateDecryptor (byte[] rgbKey, byte[] rgbIV) {
            ICryptoTransform swDecrypt = new BlowfishDecryptor (rgbKey, rgbIV, ModeValue, PaddingValue);
            return swDecrypt;
        }

        public override ICryptoTransform CreateEncryptor (byte[] rgbKey, byte[] rgbIV) {
            ICryptoTransform swEncrypt = new BlowfishEncryptor (rgbKey, rgbIV, ModeValue, PaddingValue);
            return swEncrypt;
        }

        /// <summary>
        /// KeySizeValue / 8 sets the byte count, 16 for the default 128 bits.
        /// </summary>
        public override void GenerateKey () {
            this.SetKey (CryptoHelper.GenerateRandomBytes (KeySizeValue / 8));
        }

        public override void GenerateIV () {
            // BlockSizeValue / 8 gives an 8-byte IV, one block.
            this.SetIV (CryptoHelper.GenerateRandomBytes (BlockSizeValue / 8));
        }

        public override void SetKey (byte[] key) {
            base.SetKey (key);
        }

    }// end of class Blowfish

}
