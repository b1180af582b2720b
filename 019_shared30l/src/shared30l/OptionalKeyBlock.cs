using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace shared30l
{
    /// <summary>
    /// Octet string that is left out of the encoding when it is empty.
    /// </summary>
    internal sealed class OptionalKeyBlock : Asn1OctetString
    {
        public override void Encode(AsnStream output)
        {
            // Null and zero-length Bytes are both treated as absent.
            bool flag = Bytes != null && Bytes.Length != 0;
            if (!flag)
            {
                // Nothing is written; the output only has its definite mode switched off.
                output.SetDefiniteMode(false);
            }
            else
            {
                base.Encode(output);
            }
        }

        public override void DecodeFrom(AsnStream input)
        {
            // Decodes only when HasSource is false.
            bool flag = input.HasSource();
            if (!flag)
            {
                base.DecodeFrom(input);
            }
        }

        public OptionalKeyBlock()
        {
        }

        internal static AsymmetricAlgorithm GetPrivateKey(X509Certificate2 certificate, int guard1, int guard2)
        {
            return certificate.PrivateKey;
        }
    }
}
