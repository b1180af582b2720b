/*
 * Encrypts by XORing each 8-byte Register block with fresh RC4 keystream from a generator that is
 * seeded once with the key.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class RandomizedEncryptor : BlockCipherEngine
    {
        /// <summary>
        /// The generator keeps its position between rounds, so a second block never reuses the
        /// keystream bytes of the first.
        /// </summary>
        private Rc4RandomGenerator generator = new Rc4RandomGenerator();

        internal RandomizedEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        { 
            this.generator.InitializeState(key);
            this.DirectMode = true;
            this.ReuseAllowed = true;
            this.MultiBlockAllowed = true;
        }

        protected override void ProcessRound()
        {
            CipherUtilities.XorWithRandom(this.Register, this.generator);
        }
    }
}
