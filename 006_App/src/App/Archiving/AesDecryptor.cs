/*
 * AES decryptor for the shared decryption base: it owns its round keys and supplies ProcessBlock
 * on the base buffer ddd.
 */
using System.Security.Cryptography;
namespace App.Archiving {
    internal sealed class AesDecryptor: SymmetricDecryptorBase {
        private uint[] roundKeys = new uint[64];
        private int rounds = 10;
        internal AesDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding): 
                   base(iv, 16, 16, mode, padding) {
            // CFB and OFB run the forward cipher on the feedback register even when decrypting, so
            // they need the encryption schedule. The unwanted schedule goes to a discarded array.
            if ((ddf == CipherMode.CFB) || (ddf == CipherMode.OFB)) {
                // Uses "encryption" key for "encryption" 
                rounds = AesCore.ExpandKey(key, roundKeys, new uint[64]);
            }
            else {
                // Uses "decryption" key for "decryption" 
                rounds = AesCore.ExpandKey(key, new uint[64], roundKeys);
            }
            dcz = true;
            dda = true;
        }
        
        protected override void ProcessBlock() {
            // This branch must match the constructor's, since each schedule works only with its
            // own block function.
            if ((ddf == CipherMode.CFB) || (ddf == CipherMode.OFB)) {
                AesCore.EncryptBlock(ddd, roundKeys, rounds);
            }
            else AesCore.DecryptBlock(ddd, roundKeys, rounds);
        }
    }
}
