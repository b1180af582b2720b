/*
 * Runs a 16-byte block routine inside the base class's undoing loops, picking both the routine and
 * where BlockOps.cd puts the round keys by cipher mode. The constructor and EncryptBlock must use
 * the same CFB/OFB test, since each mode reads the array the constructor filled.
 */
using System.Security.Cryptography;

namespace shared30x
{
    internal sealed partial class Block16ChainedTransform : ChainedBlockTransform
    {
        internal Block16ChainedTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding):
            base(iv, 16, 16, mode, padding)
        {
            this.roundKeys = new uint[64];

            // The 10 is overwritten in both branches by the count that BlockOps.cd returns.
            this.rounds = 10;
            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                this.rounds = BlockOps.cd(key, new uint[64], this.roundKeys);
            }
            else
            {
                this.rounds = BlockOps.cd(key, this.roundKeys, new uint[64]);
            }

            multipleBlocks = true;
            reusable = true;
        }

        protected override void EncryptBlock()
        {
            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                BlockOps.p(block, this.roundKeys, this.rounds);
            }
            else
            {
                BlockOps.Q(block, this.roundKeys, this.rounds);
            }
        }
    }
}
