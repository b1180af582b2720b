/*
 * Adds one helper to SequenceCodec. It returns CertLib's public key algorithm for handle i as a
 * string when t XOR u is 23, and null otherwise.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl
{
    internal sealed class CertificateKeyReader : SequenceCodec
    {
        public CertificateKeyReader()
        {
        }

        internal static string ReadKeyAlgorithm(IntPtr i, char u, short t)
        {
            if ((t ^ u) - 23 != 0)
                return null;
            return CertLib.GetPublicKeyAlgorithm(i) as string;
        }
    }
}
