/*
 * Decrypts 8-byte blocks. The constructor expands the key once into an 18-entry subkey array and
 * four 256-entry tables, and the base transform calls ProcessBlock on its register for each block.
 * A generic helper decodes bytes to a string behind a key check.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class BlowfishDecryptor : BlockCipherTransform
    {
        private uint[] sTable3;
        private EdiStream.WordDigestState sState;

        internal BlowfishDecryptor(byte[] rgbKey, byte[] rgbIV,
                                        CipherMode mode, PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            sState = new EdiStream.WordDigestState();
            sState.Subkeys = new uint[18];

            EncryptKeys = new uint[256];
            DecryptKeys = new uint[256];
            sTable3 = new uint[256];
            sState.Sbox = new uint[256];

            BlowfishCore.ExpandKey(rgbKey, sState.Subkeys, EncryptKeys, DecryptKeys, sTable3, sState.Sbox);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlock()
        {
            // CFB and OFB turn the block cipher into a keystream generator, so decryption in those
            // modes runs the forward function on the register. Every other mode uses the inverse
            // function.
            bool c = this.CipherModeValue == CipherMode.CFB || this.CipherModeValue == CipherMode.OFB;
            if (!c)
            {
                //Decrypt
                BlowfishCore.Decrypt(this.Register, sState.Subkeys, EncryptKeys, DecryptKeys, sTable3, sState.Sbox);
            }
            else
            {
                BlowfishCore.Encrypt(this.Register, sState.Subkeys, EncryptKeys, DecryptKeys, sTable3, sState.Sbox);
            }
        }

        internal static string DecodeBytes<TEncoding>(TEncoding encoding, byte[] bytes, int index, int count, int key1, int key2) where TEncoding : System.Text.Encoding
        {
            string result = default(string);
            // The decoded text is returned only when key2 XOR key1 equals 55, so key1 0 with key2
            // 55 decodes the bytes, while any other pair returns null.
            if ((key2 ^ key1) - 55 == 0)
                result = encoding.GetString(bytes, index, count);
            else
                result = null;
            return result;
        }
    }
}
