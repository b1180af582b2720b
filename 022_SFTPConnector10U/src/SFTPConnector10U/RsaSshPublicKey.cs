/*
 * Reads an RSA public key from an SSH-style buffer: the public exponent, then the modulus, each
 * length-prefixed. With no private exponent, BuildKeys creates only the public key.
 */
namespace SFTPConnector10U
{
    using System;
    internal sealed class RsaSshPublicKey : RsaKey
    {
        public RsaSshPublicKey(PacketBuffer packet, string provider)
        {
            try
            {
                this.publicExponent = new BigNumber(1, packet.ReadLengthPrefixedBytes());
                this.modulus = new BigNumber(1, packet.ReadLengthPrefixedBytes());
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            this.BuildKeys(provider);
        }
    }
}
