using System.Security.Cryptography;

namespace FormulaEngine {
    /// <summary>
    /// Encryption class for Blowfish algoritm.
    /// </summary>
    internal sealed class BlowfishEncryptor : BlockCipherBase {
        /// <summary>P-Box.</summary>
        private uint[] pBox = new uint[(16 + 2)];

        /// <summary>S-Box.</summary>
        private uint[] sBox0 = new uint[(1 << 8)];

        /// <summary>S-Box.</summary>
        private uint[] sBox1 = new uint[(1 << 8)];

        /// <summary>S-Box.</summary>
        private uint[] sBox2 = new uint[(1 << 8)];

        /// <summary>S-Box.</summary>
        private uint[] sBox3 = new uint[(1 << 8)];

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="key">Encryption key.</param>
        /// <param name="iv">Initialization vector.</param>
        /// <param name="cipherMode">Cipher mode.</param>
        /// <param name="paddingMode">Padding mode.</param>
        internal BlowfishEncryptor(byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode paddingMode)
            : base (iv, 8, 8, cipherMode, paddingMode) {
            // U receives the key and this instance's own 18-word pBox (16 + 2) and four 256-word
            // sBoxes, so every transform carries its own tables.
            ManagedBlowfish.U (key, pBox, sBox0, sBox1, sBox2, sBox3);
            reusable = true;
            multipleBlocks = true;
        }

        /// <summary>
        /// Blowfish encryption algorithm.
        /// </summary>
        protected override void EncryptBlock () {
            // Processes the 8-byte buffer in place with the tables filled by U.
            ManagedBlowfish.M (buffer, pBox, sBox0, sBox1, sBox2, sBox3);
        }
    }

    /// <summary>
    /// Decryption class for Blowfish algorithm.
    /// </summary>
    internal sealed class BlowfishDecryptor : BlockDecryptTransform {
        /// <summary>P-Box.</summary>
        private uint[] pBox = new uint[16 + 2];

        /// <summary>S-Box.</summary>
        private uint[] sBox0 = new uint[(1 << 8)];

        /// <summary>S-Box.</summary>
        private uint[] sBox1 = new uint[(1 << 8)];

        /// <summary>S-Box.</summary>
        private uint[] sBox2 = new uint[(1 << 8)];

        /// <summary>S-Box.</summary>
        private uint[] sBox3 = new uint[(1 << 8)];

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="key">Decryption key.</param>
        /// <param name="iv">Initialization vector.</param>
        /// <param name="cipherMode">Cipher mode.</param>
        /// <param name="paddingMode">Padding mode.</param>
        internal BlowfishDecryptor (byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode paddingMode)
            : base (iv, 8, 8, cipherMode, paddingMode) {
            // Same call as the encryptor, so both sides built from one key hold identical tables.
            ManagedBlowfish.U (key, pBox, sBox0, sBox1, sBox2, sBox3);
            reusable = true;
            multipleBlocks = true;
        }

        /// <summary>
        /// Blowfish decryption algorithm.
        /// </summary>
        protected override void DecryptBlock () {
            // CFB and OFB decrypt by regenerating the encryptor's keystream with the same routine
            // its EncryptBlock uses. Every other mode calls f.
            if (mode == CipherMode.CFB || mode == CipherMode.OFB) {
                ManagedBlowfish.M (buffer, pBox, sBox0, sBox1, sBox2, sBox3);
            } else {
                ManagedBlowfish.f (buffer, pBox, sBox0, sBox1, sBox2, sBox3);
            }
        }
    }
}
