/*
 * Reads a DSA private key from a binary blob. Two 32-bit header values are skipped, five numbers
 * follow, and BuildKeys finishes the key.
 */
namespace SFTPConnector10U
{
    using System;
    internal sealed class DsaPrivateKeyBlob : BufferFiller
    {
        public DsaPrivateKeyBlob(byte[] data, string provider)
        {
            PacketBuffer packet = new PacketBuffer(data);
            try
            {
                packet.ReadUInt32();
                packet.ReadUInt32();
                // The blob order is prime, generator, subprime, public value, private value. The
                // SSH readers instead take subprime before generator.
                this.prime = new BigNumber(1, packet.ReadBitBytes());
                this.generator = new BigNumber(1, packet.ReadBitBytes());
                this.subprime = new BigNumber(1, packet.ReadBitBytes());
                this.publicValue = new BigNumber(1, packet.ReadBitBytes());
                this.privateValue = new BigNumber(1, packet.ReadBitBytes());
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            this.BuildKeys(provider);
        }
    }
}
