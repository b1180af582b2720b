/*
 * Fills three 32-entry arrays from one key and passes all three to CipherModes.p as the forward
 * block step of the base class's loops.
 */
using System.Security.Cryptography;

namespace shared30x
{
    internal sealed partial class TripleBlockTransform : DirectBlockTransform
    {
        internal TripleBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding):
            base(iv, 8, 8, mode, padding)
        {
            this.keys = new JsKeyState();
            this.keys.G = new uint[32];
            this.middleKey = new uint[32];

            this.keys.T = new uint[32];
            KeyExpander.P(key, 0, this.keys.G);
            KeyExpander.P(key, 8, this.middleKey);

            // A 24-byte key fills the third array from offset 16; any other length reuses the
            // offset-0 array, so with a 16-byte key the first and third arrays given to p are the
            // same.
            if(key.Length == 24)
            {
                this.keys.T = new uint[32];
                KeyExpander.P(key, 16, this.keys.T);
            }
            else
            {
                this.keys.T = this.keys.G;
            }

            multipleBlocks = true;
            reusable = true;
        }

        protected override void ProcessBlock()
        {
            CipherModes.p(block, this.keys.G, this.middleKey, this.keys.T);
        }
        internal sealed class TripleKeyState
        {
            internal TripleKeyState()
            {
            }
        }
    }
}
