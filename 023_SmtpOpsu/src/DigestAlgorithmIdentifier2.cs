/*
 * A digest algorithm identifier that adds nothing to SignatureAlgorithm, plus a holder for a
 * HashAlgorithm instance.
 */
namespace SmtpOpsu
{
    internal sealed class DigestAlgorithmIdentifier2 : SignatureAlgorithm
    {
        public DigestAlgorithmIdentifier2()
        {
        }

        internal sealed class HashHolder
        {
            internal System.Security.Cryptography.HashAlgorithm Algorithm;
            internal HashHolder()
            {
            }
        }
    }
}
