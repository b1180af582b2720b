/*
 * Holds the RC4 key schedule and keystream XOR for Rc4Encryptor and Rc4Decryptor. Each transform
 * owns its S array and two-element counter, and these are changed across calls, so successive
 * buffers continue one keystream.
 */
namespace FormulaEngine
{
    internal sealed class Rc4Core : Rc4Cipher
    {
        internal static int[] CreateSBox(byte[] key)
        {
            var S = new int[256];
            for (var i = 0; i < 0x100; i++)
                S[i] = i;
            var j = 0;
            var swap = 0;
            for (var i = 0; i < 0x100; i++)
            {
                // Key bytes repeat in a cycle: with a 5-byte key, i=5 uses key[0] again. An empty
                // key makes the modulo throw DivideByZeroException.
                j = (((j + S[i]) + key[i%key.Length]) & 255);
                swap = S[i];
                S[i] = S[j];
                S[j] = swap;
            }
            return S;
        }


        /// <summary>
        /// Decryption is the same XOR, because applying the same keystream twice restores the data.
        /// </summary>
        internal static void DecryptWithKeystream(byte[] Data, int[] S, int[] counter)
        {
            XorWithKeystream(Data, S, counter);
        }

        internal static void XorWithKeystream(byte[] Data, int[] S, int[] counter)
        {
            // counter keeps the two indices between calls, and writing them back at the end lets
            // the next call resume the stream.
            var a = counter[0];
            var j = counter[1];
            var swap = 0;
            for (var i = 0; i < Data.Length; i++)
            {
                a = (a + 1) & 255;
                j = (j + S[a]) & 255;
                swap = S[a];
                S[a] = S[j];
                S[j] = swap;
                // XORs Data in place with the output byte S[(S[a]+S[j]) mod 256].
                Data[i] = (byte) ((Data[i] ^ S[(S[a] + S[j]) & 255]) & 255);
            }
            counter[0] = a;
            counter[1] = j;
        }

        public Rc4Core()
        {
        }
    }
}
