/*
 * Decrypts 8-byte register blocks with the Rc2Managed block function, picking its direction from
 * the chaining mode.
 */
using System.Security.Cryptography;

namespace QuadeRix {
    internal sealed class DecryptorTransform : CipherDecryptorBase {
        private int[] keySchedule;
        internal DecryptorTransform(byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode padding) : base(iv, 8, 8, cipherMode, padding) {
            // Both branches build the same key schedule, so the mode only matters later, in
            // DecryptBlock.
            if (mode != CipherMode.CFB && mode != CipherMode.OFB)
                this.keySchedule = Rc2Managed.ExpandKey(key);
            else {
                this.keySchedule = Rc2Managed.ExpandKey(key);
            }
            reusable = true;
            multiBlock = true;
        }
        protected override void DecryptBlock() {
            // CFB and OFB make their keystream by encrypting the register, so decryption in those
            // modes runs the encrypt direction.
            if (mode != CipherMode.CFB && mode != CipherMode.OFB)
                Rc2Managed.DecryptBlock(registerBlock, this.keySchedule);
            else
                Rc2Managed.EncryptBlock(registerBlock, this.keySchedule);
        }
    }
}
