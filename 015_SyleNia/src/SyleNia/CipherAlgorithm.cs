/*
 * Sets up a symmetric algorithm with a fixed 64-bit block, a 64-bit default key, CBC mode and no
 * padding. It generates random keys and IVs sized from the current key and block sizes. It passes
 * key, IV, mode and padding to one transform class for encryption and another for decryption.
 */
using System.Security.Cryptography;

namespace SyleNia {
    class CipherAlgorithm : SymmetricBase {
        public CipherAlgorithm() {
            // Keys may be 8 to 128 bits in 8-bit steps, while the block size allows only 64 bits.
            LegalKeySizesValue = new KeySizes[] { new KeySizes(8, 128, 8) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 64;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }
        public override void GenerateKey() {
            // With the default 64-bit key this writes 8 random bytes; after a key-size change it
            // follows the new size.
            WriteKey(BitMath.RandomBytes(KeySizeValue / 8));
        }
        public override void GenerateIV() {
            WriteIV(BitMath.RandomBytes(BlockSizeValue / 8));
        }
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
            // Mode and padding are read when the transform is built, so they must be set before
            // this call.
            return new ModeAwareIntKeyCipher(rgbKey, rgbIV, ModeValue, PaddingValue);
        }
        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
            ICryptoTransform encryptor = new IntKeyCipher(rgbKey, rgbIV, ModeValue, PaddingValue);
            return encryptor;
        }

    }
    }
