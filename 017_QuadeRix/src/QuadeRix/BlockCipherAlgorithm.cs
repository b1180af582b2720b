/*
 * Describes a symmetric cipher with a fixed 64-bit block and a variable-length key. It passes key
 * and IV to separate encryptor and decryptor transforms, which use its current mode and padding.
 */
using System.Security.Cryptography;

namespace QuadeRix {
    internal class BlockCipherAlgorithm : SymmetricCipherBase {
        public BlockCipherAlgorithm() {
            BlockCipherAlgorithm keyOwner = this;
            // Keys may be 8 to 128 bits in 8-bit steps, which is 1 to 16 bytes.
            keyOwner.LegalKeySizesValue = new KeySizes[] {
                new KeySizes(8, 128, 8)
            };
            BlockCipherAlgorithm blockOwner = this;
            blockOwner.LegalBlockSizesValue = new KeySizes[] {
                new KeySizes(64, 64, 0)
            };
            // Defaults are one 64-bit block, an 8-byte key, CBC chaining and no padding.
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 64;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }
        public override void GenerateKey() {
            // The key length follows the current KeySizeValue, so 64 bits gives 8 random bytes and
            // 128 bits gives 16.
            SetKeyBytes(CryptoHelper2.GenerateRandomBytes(KeySizeValue / 8));
        }
        public override void GenerateIV() {
            // The IV length is taken from the block size, which is set to one 64-bit block.
            SetIVBytes(CryptoHelper2.GenerateRandomBytes(BlockSizeValue / 8));
        }
        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
            return new DecryptorTransform(key, iv, ModeValue, PaddingValue);
        }
        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
            return new EncryptorTransform(key, iv, ModeValue, PaddingValue);
        }
    }
}
