/*
 * Computes a 384-bit digest on top of Sha512Hash, changing only the starting chaining words and
 * the output size. The base HashFinal emits HashSizeValue / 8 = 48 bytes, taken from hashState[0]
 * through hashState[5]. Initialize calls base.Initialize first so counters and flags are reset,
 * then overwrites all eight words; the reverse order would leave the base values in place.
 */
using System;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class Sha384Hash : Sha512Hash
    {
        public Sha384Hash()
        {
            this.HashSizeValue = 384;
            try
            {
                CryptoContext.ResetHash<HashAlgorithm>(this, 235, 212);
            }
            catch (Exception)
            {
            }
        }

        public override object Clone()
        {
            object copy = new Sha384Hash();
            CopyStateTo((Sha384Hash)copy);
            return copy;
        }

        public override void Initialize()
        {
            base.Initialize();
            this.hashState[0] = 14680500436340154072ul;
            this.hashState[1] = 7105036623409894663ul;
            this.hashState[2] = 10473403895298186519ul;
            this.hashState[3] = 1526699215303891257ul;
            this.hashState[4] = 7436329637833083697ul;
            this.hashState[5] = 10282925794625328401ul;
            this.hashState[6] = 15784041429090275239ul;
            this.hashState[7] = 5167115440072839076ul;
        }
    }
}
