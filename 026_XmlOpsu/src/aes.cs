/*
 * SymmetricCipherBase adds getter and setter methods over SymmetricAlgorithm, most of them routed
 * through static helpers. BlockCipherAlgorithm fixes a 128-bit block, allows 128 to 256-bit keys,
 * and defaults to a 256-bit key with CBC and no padding. It builds the BlockEncryptor and
 * BlockDecryptor2 transforms from the aes_rijndael file, handing them its current mode and
 * padding.
 */
using System.Security.Cryptography.X509Certificates;

namespace XmlOpsu {
    using System.Security.Cryptography;

    internal abstract class SymmetricCipherBase : SymmetricAlgorithm {
        public virtual int GetBlockSize() {
            int result = CryptoProvider.GetKeySize(this, 717, 686);
            return result;
        }

        public virtual void SetKeySize(int size) {
            nsoftware.BribeNexSSL.BribeNexSSLException.SetAlgorithmKeySize(this, size, 305, 316);
        }

        public virtual int GetFeedbackSize() {
            int result = HmacSha384.GetBlockSize(this, 423, 489);
            return result;
        }

        public virtual void SetBlockSize(int size) {
            ReflectionMethodLocator.SetAlgorithmBlockSize(this, size, 828, 784);
        }

        public virtual int GetKeySize() {
            int result = ByteReader.GetAlgorithmKeySize(this, 659, 717);
            return result;
        }

        public virtual void SetFeedbackSize(int size) {
            StreamReadHelper.SetAlgorithmFeedbackSize(this, size, 447, 491);
        }

        public virtual byte[] GetIV() {
            byte[] result = AssemblyMetadataAttribute.GetIV(this, 62, 125);
            return result;
        }

        public virtual void SetIV(byte[] iv) {
            // Assigning through the IV property rather than IVValue lets the SymmetricAlgorithm
            // setter reject null and any length other than BlockSize / 8, which is 16 bytes here.
            IV = (byte[])CryptoProvider.CloneArray(iv, 304, 339);
        }

        public virtual byte[] GetKey() {
            byte[] result = Asn1Collection.GetAlgorithmKey(this, 526, 583);
            return result;
        }

        public virtual void SetKey(byte[] key) {
            // The Key property setter checks the length against LegalKeySizes, so only 16, 24 or
            // 32 bytes are accepted, and it updates KeySizeValue to match.
            Key = (byte[])CryptoProvider.CloneArray(key, 225, 130);
        }
    }

    internal class BlockCipherAlgorithm : SymmetricCipherBase {
        public BlockCipherAlgorithm() {
            // A range of 128 to 256 with a step of 64 allows exactly 128, 192 and 256-bit keys.
            LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 64) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };

            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = CipherMode.CBC;
            // With no padding, TransformFinalBlock throws in CBC or ECB on any input that is not a
            // whole number of 16-byte blocks, unless Padding is changed first.
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey() {
            // The key length follows the current key size: 256 / 8 gives 32 bytes, and after
            // setting KeySize to 128 it gives 16.
            SetKey(global::CryptoConfig.GetRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV() {
            // The IV length comes from the block size, 128 / 8 = 16 bytes, which equals one
            // block here.
            this.SetIV(global::CryptoConfig.GetRandomBytes(BlockSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
            // ModeValue and PaddingValue are read at creation, so mode and padding must be set
            // before calling this; later changes do not reach an existing transform.
            ICryptoTransform transform = new BlockDecryptor2(key, iv, ModeValue, PaddingValue);
            return transform;
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
            ICryptoTransform transform = new BlockEncryptor(key, iv, ModeValue, PaddingValue);
            return transform;
        }

        internal static string GetSerialNumber(X509Certificate2 certificate, int key1, int key2) {
            // The loop exits only when key1 XOR key2 equals 113; then the certificate's serial
            // number is returned.
            while ((key2 ^ key1) != 113) {
            }

            return certificate.SerialNumber;
        }
    }
}
