/*
 * Builds a DSA key pair from two SSH-style buffers. publicPart supplies prime, subprime, generator
 * and the public value; privatePart supplies the private value. BuildKeys then creates both keys.
 */
namespace SFTPConnector10U
{
    using System;
    internal sealed class DsaSshKeyPair : BufferFiller
    {
        public DsaSshKeyPair(PacketBuffer publicPart, PacketBuffer privatePart, string provider)
        {
            try
            {
                // Each value is read as length-prefixed; a short or malformed buffer throws and is
                // reported as code 280.
                this.prime = new BigNumber(1, publicPart.ReadLengthPrefixedBytes());
                this.subprime = new BigNumber(1, publicPart.ReadLengthPrefixedBytes());
                this.generator = new BigNumber(1, publicPart.ReadLengthPrefixedBytes());
                this.publicValue = new BigNumber(1, publicPart.ReadLengthPrefixedBytes());
                this.privateValue = new BigNumber(1, privatePart.ReadLengthPrefixedBytes());
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            this.BuildKeys(provider);
        }
    }
}
