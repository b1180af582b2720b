/*
 * Configures an AES-sized block cipher on CipherBase with 128-bit blocks, a 256-bit default key,
 * CBC mode and no padding, and creates the transform objects that do the work.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal class AesCipher2: CipherBase
    {
        public AesCipher2()
        {
            // Legal keys run from 128 to 256 bits in 64-bit steps, so 128, 192 or 256; the block
            // size is fixed at 128.
            this.LegalKeySizesValue = new System.Security.Cryptography.KeySizes[] { new System.Security.Cryptography.KeySizes(128, 256, 64) };
            this.LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[] { new System.Security.Cryptography.KeySizes(128, 128, 0) };
            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            this.KeySizeValue = 256;
            this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
            this.PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // With the default 256-bit key this requests 32 bytes, which pass through the Key
            // setter and so are checked against the legal sizes.
            SetKeyBytes(CryptoHelpers.Q(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The IV length follows the block size, 128 bits by default, so a 16-byte IV.
            SetIvBytes(CryptoHelpers.Q(BlockSizeValue / 8));
        }

        /// <summary>
        /// Both factories read ModeValue and PaddingValue at call time, so Mode and Padding must be
        /// set before a transform is created.
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            return new FeedbackEncryptor(key, iv, ModeValue, PaddingValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new BlockEncryptor(key, iv, ModeValue, PaddingValue);
        }

        /// <summary>
        /// Returns the request's own header collection; seed and key are unused.
        /// </summary>
        internal static WebHeaderCollection GetRequestHeaders<T0>(T0 request, int seed, short key) where T0 : WebRequest
        {
            return request.Headers;
        }
    }
}
