/*
 * Reads a DSA public key from an SSH-style buffer as four length-prefixed values: prime, subprime,
 * generator, public value. With no private value, BuildKeys leaves privateKey null.
 */
namespace SFTPConnector10U
{
    using System;
    internal sealed class DsaSshPublicKey : BufferFiller
    {
        public DsaSshPublicKey(PacketBuffer packet, string provider)
        {
            try
            {
                this.prime = new BigNumber(1, packet.ReadLengthPrefixedBytes());
                this.subprime = new BigNumber(1, packet.ReadLengthPrefixedBytes());
                this.generator = new BigNumber(1, packet.ReadLengthPrefixedBytes());
                this.publicValue = new BigNumber(1, packet.ReadLengthPrefixedBytes());
            }
            catch (Exception)
            {
                // Read failures on a truncated buffer end here as code 280.
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            this.BuildKeys(provider);
        }
    }
}
