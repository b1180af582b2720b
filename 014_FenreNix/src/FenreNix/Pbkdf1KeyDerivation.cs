using System;
using System.Security.Cryptography;

namespace FenreNix {
    /// <summary>
    /// MGF1 with SHA-1 (RFC 8017, B.2.1), the mask generation of CustomRsaProvider's OAEP padding:
    /// the hashes of the seed followed by a 4-byte counter, joined and cut to the length asked for.
    /// </summary>
    internal sealed class Pbkdf1KeyDerivation : TransformBase {
        public override byte[] Transform(byte[] data, int count) {
            byte[] mask = new byte[count];
            byte[] input = new byte[data.Length + 4];
            Array.Copy(data, input, data.Length);
            using (SHA1 hash = SHA1.Create()) {
                for (int counter = 0, offset = 0; offset < count; counter++) {
                    input[data.Length] = (byte) (counter >> 24);
                    input[data.Length + 1] = (byte) (counter >> 16);
                    input[data.Length + 2] = (byte) (counter >> 8);
                    input[data.Length + 3] = (byte) counter;
                    byte[] digest = hash.ComputeHash(input);
                    int length = Math.Min(digest.Length, count - offset);
                    Array.Copy(digest, 0, mask, offset, length);
                    offset += length;
                }
            }
            return mask;
        }
    }
}
