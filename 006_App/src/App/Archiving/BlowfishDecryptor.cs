/*
 * Blowfish decryptor on 8-byte blocks: the key and this instance's arrays go to BlowfishCore.Q,
 * and ProcessBlock picks a BlowfishCore call by mode.
 */
using System.Security.Cryptography;
namespace App.Archiving {
    internal sealed class BlowfishDecryptor: SymmetricDecryptorBase {
        /// <summary>
        /// Sized as the Blowfish P-array and four S-boxes; every transform owns its own set.
        /// </summary>
        private uint[] subkeys = new uint[18];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];
        private uint[] sBox4 = new uint[256];
        internal BlowfishDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding): 
                    base(iv, 8, 8, mode, padding) {
            BlowfishCore.Q(key, this.subkeys, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
            dcz = true;
            dda = true;
        }
        
        protected override void ProcessBlock() {
            // CFB and OFB use BlowfishCore.m, the encryptor's call, because both directions run
            // one transform over the feedback register.
            if ((ddf == CipherMode.CFB) || (ddf == CipherMode.OFB)) {
                BlowfishCore.m(ddd, subkeys, sBox1, sBox2, sBox3, sBox4);
            }
            else BlowfishCore.j(ddd, subkeys, sBox1, sBox2, sBox3, sBox4);
        }
    }
}
