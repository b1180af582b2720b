/*
 * Produces a 384-bit digest from the Sha512Hash machinery with its own eight 64-bit starting
 * words. The base HashFinal emits HashSizeValue/8 = 48 bytes, the first six words, so hashState[6]
 * and [7] affect the result only through the rounds.
 */
using System;
using System.Security.Cryptography;

namespace HttpOpsl
{
    internal sealed class Sha384Hash : Sha512Hash
    {
        public Sha384Hash()
        {
            HashSizeValue = 384;
            try
            {
                // Exceptions from this call are discarded.
                HashInitializer.C<HashAlgorithm>(this, 356, 373);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creating a Sha384Hash keeps the 384-bit size in the copy; state is then copied by the
        /// base CopyTo.
        /// </summary>
        public override object Clone()
        {
            Sha512Hash copy = new Sha384Hash();
            CopyTo((Sha384Hash)copy);
            return copy as Sha384Hash;
        }

        /// <summary>
        /// The base call resets counts and flags; its starting words are then replaced.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            hashState[0] = 0xCBBB9D5DC1059ED8;
            hashState[1] = 0x629A292A367CD507;
            hashState[2] = 0x9159015A3070DD17;
            hashState[3] = 0x152FECD8F70E5939;
            hashState[4] = 0x67332667FFC00B31;
            hashState[5] = 0x8EB44A8768581511;
            hashState[6] = 0xDB0C2E0D64F98FA7;
            hashState[7] = 0x47B5481DBEFA4FA4;
        }
    }
}
