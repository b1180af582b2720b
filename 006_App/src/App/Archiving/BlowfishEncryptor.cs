/*
 * Blowfish encryptor on 8-byte blocks: it hands the key and its own arrays to BlowfishCore.Q, then
 * applies BlowfishCore.m to ddd in every mode.
 */
using System.Security.Cryptography;
namespace App.Archiving {
    internal sealed class BlowfishEncryptor: SymmetricEncryptorBase {
        private uint[] subkeys = new uint[18];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];
        private uint[] sBox4 = new uint[256];

        
        internal BlowfishEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
                          : base(iv, 8, 8, mode, padding) {
            BlowfishCore.Q(key, this.subkeys, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
            dcz = true;
            dda = true;
        }
        
        protected override void ProcessBlock() {
            // The decryptor uses this same call for CFB and OFB, so the two must stay in step.
            BlowfishCore.m(ddd, this.subkeys, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
        }
    }
}
