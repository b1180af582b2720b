/*
 * Pairs an 8-byte block routine from KeyLoader with the base class's undoing loops. It calls T for
 * ECB and CBC and K for CFB and OFB, and K is the call Block8DirectTransform makes in every mode.
 */
using System.Collections;
using System.Security.Cryptography;

namespace shared30x
{
    internal sealed partial class Block8ChainedKeyed : ChainedBlockTransform
    {
        internal Block8ChainedKeyed(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            // Both branches make the same call, so the mode does not change what keySchedule
            // receives here.
            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                this.keySchedule = KeyLoader.x(key);
            }
            else
            {
                this.keySchedule = KeyLoader.x(key);
            }

            multipleBlocks = true;
            reusable = true;
        }

        protected override void EncryptBlock()
        {
            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                KeyLoader.T(block, this.keySchedule);
            }
            else
            {
                KeyLoader.K(block, this.keySchedule);
            }
        }

        internal static void RemoveKey<T0, T1>(
            T1 list,
            T0 key,
            int check,
            short selector)
            where T1 : SortedList
        {
            // Removes the key only when selector XOR check equals 65; otherwise the list is left
            // as it was.
            if ((selector ^ check) == 65)
            {
                list.Remove(key);
            }
        }
    }
}
