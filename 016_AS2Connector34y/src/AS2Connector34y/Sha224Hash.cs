/*
 * Produces a 224-bit digest by reusing the Sha256Hash machinery with different starting words. The
 * base HashFinal emits HashSizeValue / 8 = 28 bytes, leaving hashState[7] out of the digest.
 */
using System;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class Sha224Hash : Sha256Hash
    {
        public Sha224Hash()
        {
            this.HashSizeValue = 224;
            try
            {
                CryptoContext.ResetHash<HashAlgorithm>(this, 880, 847);
            }
            catch (Exception)
            {
            }
        }

        public override object Clone()
        {
            Sha256Hash copy = new Sha224Hash();
            CopyStateTo(copy as Sha224Hash);
            return copy;
        }

        public override void Initialize()
        {
            // This must come first: it resets the counters and flags and loads the base values,
            // which the eight assignments below then overwrite.
            base.Initialize();
            this.hashState[0] = 3238371032u;
            this.hashState[1] = 914150663u;
            this.hashState[2] = 812702999u;
            this.hashState[3] = 4144912697u;
            this.hashState[4] = 4290775857u;
            this.hashState[5] = 1750603025u;
            this.hashState[6] = 1694076839u;
            this.hashState[7] = 3204075428u;
        }
    }
}
