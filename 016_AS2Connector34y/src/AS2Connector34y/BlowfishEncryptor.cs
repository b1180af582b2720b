/*
 * Encrypts 8-byte blocks for the base engine, which calls ProcessRound on its register for each
 * block. The constructor expands the key once into an 18-entry subkey array and four 256-entry
 * tables, which are kept for the life of the transform.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class BlowfishEncryptor : BlockCipherEngine
    {
        uint[] sTable3;
        EdiStream.WordDigestBuffer sState;

        internal BlowfishEncryptor(byte[] rgbKey, byte[] rgbIV,
                                        System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            sState = new EdiStream.WordDigestBuffer();
            sState.Subkeys = new uint[18];

            EncryptKeys = new uint[256];
            DecryptKeys = new uint[256];
            sTable3 = new uint[256];
            sState.Sbox = new uint[256];

            BlowfishCore.ExpandKey(rgbKey,
                                    sState.Subkeys, EncryptKeys, DecryptKeys, sTable3, sState.Sbox);
            ReuseAllowed = true; MultiBlockAllowed = true;
        }

        protected override void ProcessRound()
        {
            // Unlike the decryptor, this uses the forward function in every mode.
            BlowfishCore.Encrypt(this.Register, sState.Subkeys, EncryptKeys, DecryptKeys, sTable3, sState.Sbox);
        }
    }
}
