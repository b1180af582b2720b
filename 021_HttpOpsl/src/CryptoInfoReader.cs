/*
 * Gives a CharBuffer subclass two gated helpers. One returns a SymmetricAlgorithm's BlockSize and
 * the other an X509Certificate's raw certificate data.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace HttpOpsl
{
    internal sealed class CryptoInfoReader : CharBuffer
    {
        public CryptoInfoReader()
        {
        }

        internal static int GetBlockSize<u>(
          u obj,
          short value1,
          int value2)
          where u : SymmetricAlgorithm
        {
            // Any pair whose XOR is not 11 yields the constant 7 rather than the algorithm's block
            // size.
            if ((value2 ^ value1) - 11 != 0)
                return 7;
            return obj.BlockSize;
        }

        internal static byte[] ExtractRawCertificate<u>(u cert, char a, short b) where u : X509Certificate
        {
            if ((b ^ a) - 60 != 0)
                return null;
            return cert.GetRawCertData();
        }
    }
}
