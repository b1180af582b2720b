/*
 * Builds an RSA key pair from two SSH-style buffers. publicPart gives the public exponent then the
 * modulus; privatePart gives the private exponent, prime1, prime2 and coefficient. Neither buffer
 * carries exponent1 or exponent2, so BuildKeys derives them.
 */
namespace SFTPConnector10U
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    internal sealed class RsaSshKeyPair : RsaKey
    {
        public RsaSshKeyPair(PacketBuffer publicPart, PacketBuffer privatePart, string provider)
        {
            try
            {
                // The public exponent comes before the modulus here, the reverse of the ASN.1
                // readers.
                base.publicExponent = new BigNumber(1, publicPart.ReadLengthPrefixedBytes());
                this.modulus = new BigNumber(1, publicPart.ReadLengthPrefixedBytes());
                this.privateExponent = new BigNumber(1, privatePart.ReadLengthPrefixedBytes());
                this.prime1 = new BigNumber(1, privatePart.ReadLengthPrefixedBytes());
                this.prime2 = new BigNumber(1, privatePart.ReadLengthPrefixedBytes());
                this.coefficient = new BigNumber(1, privatePart.ReadLengthPrefixedBytes());
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            this.BuildKeys(provider);
        }

        internal static string GetSubject<T0>(T0 certificate, short key1, short key2) where T0 : X509Certificate
        {
            return certificate.Subject;
        }
    }
}
