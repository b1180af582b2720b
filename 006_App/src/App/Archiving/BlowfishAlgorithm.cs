/*
 * Describes Blowfish to the framework, with its legal sizes and its CBC, no-padding defaults, and
 * creates the matching encryptor or decryptor.
 */
using System.Security.Cryptography;
namespace App.Archiving {
    internal class BlowfishAlgorithm: CipherAlgorithmBase {
        public BlowfishAlgorithm() {
            // Keys may be any whole number of bits from 1 to 448; the block is fixed at 64 bits.
            LegalKeySizesValue = new KeySizes[] {
                    new KeySizes(1, 448, 1)};
            LegalBlockSizesValue = new KeySizes[] {
                    new KeySizes(64, 64, 0)};
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128; 
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }
        
        /// <summary>
        /// Mode and padding are read when this is called, so later changes do not reach transforms
        /// already created.
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
            return new BlowfishDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
        }
        
        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
            return new BlowfishEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
        }

        public override void GenerateKey() {
            // KeySizeValue is in bits; the default 128 gives an argument of 16.
            SetKey(RandomBytes.jA(KeySizeValue / 8));
        }
        
        public override void GenerateIV() {
            // The IV length follows BlockSizeValue, which is set to 64 here, so it matches the
            // 8-byte block.
            ju(RandomBytes.jA(BlockSizeValue / 8));
        }
        
        public override void SetKey(byte[] key) {
            base.SetKey(key);
        }
    }
}
