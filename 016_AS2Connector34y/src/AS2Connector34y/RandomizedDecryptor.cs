/*
 * Reverses RandomizedEncryptor by seeding its own RC4 generator from the same key and XORing each
 * block with the next keystream bytes.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class RandomizedDecryptor : BlockCipherTransform
    {
        internal RandomizedDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            this.Key = new Rc4RandomGenerator();
            this.Key.InitializeState(key);
            this.DirectMode = true;
            this.ReuseAllowed = true;
            this.MultiBlockAllowed = true;
        }

        /// <summary>
        /// Plaintext comes back only if blocks arrive in the order they were encrypted, because
        /// each call advances the keystream position.
        /// </summary>
        protected override void ProcessBlock()
        {
            CipherUtilities.ApplyRandomMask(this.Register, this.Key);
        }
    }
}
