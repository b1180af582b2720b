/*
 * Runs a 16-byte block routine in the base class's forward loops, using one round-key layout
 * whatever the mode. Block16ChainedTransform uses the same layout and Q call in CFB and OFB.
 */
using System.Diagnostics;
using System.Security.Cryptography;

namespace shared30x
{
    internal sealed partial class Block16Transform : DirectBlockTransform
    {
        internal Block16Transform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding):
            base(iv, 16, 16, mode, padding)
        {
            this.roundKeys = new uint[64];
            this.rounds = 10;
            this.rounds = BlockOps.cd(key, this.roundKeys, new uint[64]);
            multipleBlocks = true;
            reusable = true;
        }

        protected override void ProcessBlock()
        {
            BlockOps.Q(block, this.roundKeys, this.rounds);
        }

        internal static FileVersionInfo GetFileVersion<T0>(T0 fileName, int check, char selector) where T0 : class
        {
            // Gives version info only when selector XOR check is 105; any other pair gives null.
            return (selector ^ check) == 105 ? FileVersionInfo.GetVersionInfo((string)(object)fileName) : null;
        }
    }
}
