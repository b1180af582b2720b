/*
 * Masks a buffer in place by XORing each byte with the next bytes of an Rc4RandomGenerator
 * keystream. ApplyRandomMask does the same thing under a second name and is what the decrypt side
 * calls.
 */
using System.Text;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class CipherUtilities : PaddedCipher
    {
        internal static void XorWithRandom(byte[] data, Rc4RandomGenerator generator)
        {
            // Keystream for the whole buffer is drawn in one call, so the generator advances by
            // exactly data.Length bytes. XORing the same stretch twice restores the input: 0x5A ^
            // 0x3C = 0x66, and 0x66 ^ 0x3C = 0x5A.
            byte[] array2 = new byte[data.Length];
            generator.GetBytes(array2);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= array2[i];
            }
        }
        internal static void ApplyRandomMask(byte[] data, Rc4RandomGenerator generator)
        {
            CipherUtilities.XorWithRandom(data, generator);
        }
    }
}
