/*
 * Runs KeyExpander's n routine as the forward block step in every mode, over a 32-entry array
 * filled once from the key at offset 0 and held in a KeyBlock.
 */
using System.Security.Cryptography;

namespace shared30x
{
    internal sealed partial class Block8Transform : DirectBlockTransform
    {
        internal Block8Transform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding):
            base(iv, 8, 8, mode, padding)
        {
            this.keyBlock = new KeyBlock();

            this.keyBlock.W = new uint[32];

            KeyExpander.P(key, 0, this.keyBlock.W);

            multipleBlocks = true;
            reusable = true;
        }

        protected override void ProcessBlock()
        {
            KeyExpander.n(block, this.keyBlock.W);
        }
        internal sealed class Block8State
        {
            internal Block8State()
            {
            }
        }
    }
}
