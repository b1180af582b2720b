/*
 * AES encryptor: the key is expanded once into the forward schedule, and every mode encrypts the
 * 16-byte buffer ddd in place.
 */
using System.Security.Cryptography;
namespace App.Archiving {
    internal sealed class AesEncryptor: SymmetricEncryptorBase {
        private uint[] roundKeys = new uint[64];
        private int rounds = 10;
        internal AesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding): 
                           base(iv, 16, 16, mode, padding) {
            // The decryption schedule is not needed and goes to a discarded array.
            rounds = AesCore.ExpandKey(key, roundKeys, new uint[64]);
            dcz = true;
            dda = true;
        }
        
        protected override void ProcessBlock() {
            AesCore.EncryptBlock(ddd, roundKeys, rounds);
        }
    }
}
