/*
 * Produces a 224-bit digest by reusing the Sha256Hash buffering, compression and padding with its
 * own eight starting words. The base HashFinal emits only HashSizeValue/8 = 28 bytes, so the
 * eighth word never reaches the output.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace HttpOpsl
{
    internal sealed class Sha224Hash : Sha256Hash
    {
        public Sha224Hash()
        {
            HashSizeValue = 224;
            try
            {
                // Exceptions from this call are discarded.
                HashInitializer.C<HashAlgorithm>(this, 218, 203);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creating a Sha224Hash keeps the 224-bit size in the copy; the running state is then
        /// copied through the base CopyTo.
        /// </summary>
        public override object Clone()
        {
            Sha256Hash copy = new Sha224Hash();
            CopyTo((Sha224Hash)copy);
            return copy as Sha224Hash;
        }

        /// <summary>
        /// The base call clears counts, fill and flags; its starting words are then overwritten.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            hashState[0] = 0xC1059ED8;
            hashState[1] = 0x367CD507;
            hashState[2] = 0x3070DD17;
            hashState[3] = 0xF70E5939;
            hashState[4] = 0xFFC00B31;
            hashState[5] = 0x68581511;
            hashState[6] = 0x64F98FA7;
            hashState[7] = 0xBEFA4FA4;
        }

        internal static void ClearCollection<T0>(T0 list, char first, char second) where T0 : ArrayList
        {
            // Clears the list only when the two character codes XOR to 18. For example, 'A' (65)
            // XOR 'S' (83) is 18, so the list is cleared; any other pair leaves it untouched.
            if ((first ^ second) - 18 == 0)
            {
                list.Clear();
            }
        }
    }
}
