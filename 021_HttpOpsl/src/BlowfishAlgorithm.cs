using System;
using System.Security;
using System.Security.Cryptography;

using MelmeTro;

namespace HttpOpsl {
    /// <summary>
    /// Defines the wrapper object to access the Blowfish encryption algorithm.
    /// </summary>
    internal class BlowfishAlgorithm : CipherBase {
        /// <summary>
        /// Blowfish accepts keys from 1 to 448 bits in steps of 1 and works only on 64-bit blocks.
        /// The defaults are a 128-bit key, CBC mode and no padding, so the input must be a whole
        /// number of 8-byte blocks.
        /// </summary>
        public BlowfishAlgorithm() {
            System.Security.Cryptography.KeySizes[] keySizes = new System.Security.Cryptography.KeySizes[1];
            keySizes[0] = new System.Security.Cryptography.KeySizes(1, 448, 1);
            this.LegalKeySizesValue = keySizes;
            System.Security.Cryptography.KeySizes[] blockSizes = new System.Security.Cryptography.KeySizes[1];
            blockSizes[0] = new System.Security.Cryptography.KeySizes(64, 64, 0);
            this.LegalBlockSizesValue = blockSizes;
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            this.KeySizeValue = 128;
            this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
            this.PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        /// <summary>
        /// Creates a symmetric Blowfish decryptor object with the specified Key and initialization vector (IV).
        /// </summary>
        /// <param name="rgbKey">The secret key to use for the symmetric algorithm.</param>
        /// <param name="rgbIV">The initialization vector to use for the symmetric algorithm.</param>
        /// <returns>A symmetric decryptor object.</returns>
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
            // Decryption uses BlowfishTransform, while encryption below uses a separate
            // BlowfishEncryptor type.
            System.Security.Cryptography.ICryptoTransform transform = new BlowfishTransform(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
            return transform;
        }

        /// <summary>
        /// Creates a symmetric Blowfish encryptor object with the specified Key and initialization vector (IV).
        /// </summary>
        /// <param name="rgbKey">The secret key to use for the symmetric algorithm.</param>
        /// <param name="rgbIV">The initialization vector to use for the symmetric algorithm.</param>
        /// <returns>A symmetric encryptor object.</returns>
        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
            System.Security.Cryptography.ICryptoTransform transform = new BlowfishEncryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
            return transform;
        }

        /// <summary>
        /// Generates a random Key to be used for the algorithm.
        /// </summary>
        public override void GenerateKey() {
	        // The key length in bytes comes from KeySizeValue. The default gives 128 / 8 = 16
	        // bytes.
	        byte[] key = CryptoHelpers.Q((this.KeySizeValue) / 8);
            this.SetKeyBytes(key);
        }

        /// <summary>
        /// Generates a random initialization vector (IV) to be used for the algorithm.
        /// </summary>
        public override void GenerateIV() {
            // The IV length follows the block size: 64 / 8 = 8 bytes, one Blowfish block.
            this.SetIvBytes(CryptoHelpers.Q( (this.BlockSizeValue / 8) ));
        }

        /// <summary>
        /// Sets the Key value to be used for the algorithm. 
        /// </summary>
        public override void SetKeyBytes(byte[] key) {
            base.SetKeyBytes(key);
        }

        /// <summary>
        /// The check and salt parameters are ignored. This method always returns the invariant
        /// culture.
        /// </summary>
        static internal System.Globalization.CultureInfo GetInvariantCulture(Int16 check, Int32 salt)
        {
            return System.Globalization.CultureInfo.InvariantCulture;
        }
    }
}
