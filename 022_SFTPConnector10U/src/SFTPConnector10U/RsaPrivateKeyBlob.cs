/*
 * Reads an RSA private key from a binary blob. One 32-bit header value is skipped, six numbers are
 * read, and BuildKeys completes the key.
 */
namespace SFTPConnector10U
{
    using System;
    internal sealed class RsaPrivateKeyBlob : RsaKey
    {
        public RsaPrivateKeyBlob(byte[] data, string provider)
        {
            try
            {
                PacketBuffer packet = new PacketBuffer(data);
                packet.ReadUInt32();
                // The blob order is public exponent, private exponent, modulus, coefficient,
                // prime2, prime1. exponent1 and exponent2 are absent, so BuildKeys derives them.
                this.publicExponent = new BigNumber(1, packet.ReadBitBytes());
                this.privateExponent = new BigNumber(1, packet.ReadBitBytes());
                this.modulus = new BigNumber(1, packet.ReadBitBytes());
                this.coefficient = new BigNumber(1, packet.ReadBitBytes());
                this.prime2 = new BigNumber(1, packet.ReadBitBytes());
                this.prime1 = new BigNumber(1, packet.ReadBitBytes());
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            this.BuildKeys(provider);
        }
    }
}
