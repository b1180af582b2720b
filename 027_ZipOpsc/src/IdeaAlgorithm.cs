/*
 * Describes an IDEA symmetric algorithm that allows only a 128-bit key and a 64-bit block and
 * defaults to CBC with no padding. It creates encryptor and decryptor transforms, and it fills
 * random keys and IVs whose lengths come from those sizes.
 */
namespace ZipOpsc {
    using System.Security.Cryptography;

    internal class IdeaAlgorithm : SymmetricAlgorithmBase {
        public IdeaAlgorithm() {
            IdeaAlgorithm keyTarget = this;
            KeySizes[] keySizes = new KeySizes[1];
            keySizes[0] = new KeySizes(128, 128, 0);
            keyTarget.LegalKeySizesValue = keySizes;
            IdeaAlgorithm blockTarget = this;
            KeySizes[] blockSizes = new KeySizes[1];
            blockSizes[0] = new KeySizes(64, 64, 0);
            blockTarget.LegalBlockSizesValue = blockSizes;
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
            // The transform receives ModeValue and PaddingValue as they are now, so setting Mode
            // or Padding later affects only transforms created after that.
            ICryptoTransform transform = new IdeaDecryptor(key, iv, ModeValue, PaddingValue);
            return transform;
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
            ICryptoTransform transform = new IdeaEncryptor(key, iv, ModeValue, PaddingValue);
            return transform;
        }

        public override void GenerateKey() {
            // KeySizeValue is 128 here, so this asks for 16 random bytes.
            WriteKey(FenreNix.CryptoHelper.GetRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV() {
            // The IV length follows the 64-bit block size, so it is 8 bytes.
            WriteIV(FenreNix.CryptoHelper.GetRandomBytes(BlockSizeValue / 8));
        }
        public override void WriteKey(byte[] key) {
            base.WriteKey(key);
        }
    }
}
