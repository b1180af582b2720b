/*
 * Builds a DSA private key from a binary blob. Two leading 32-bit values are skipped, then P, G,
 * Q, Y and X are read as bit fields, with G ahead of Q unlike the framed readers, before
 * ValidateDsaKey runs.
 */
using System;

namespace QuadeRix
{
    internal sealed class DsaTokenKeyReader : DsaKeyBase
    {
        public DsaTokenKeyReader(byte[] data, string provider)
        {
            // Created outside the try, so a failure here is not turned into the decode error.
            PacketBuffer2 reader = new PacketBuffer2(data);
            try
            {
                reader.ReadInt32();
                reader.ReadInt32();
                this.Prime = new BigNumber(1, reader.ReadBitField());
                this.Generator = new BigNumber(1, reader.ReadBitField());
                this.SubPrime = new BigNumber(1, reader.ReadBitField());
                this.PublicValue = new BigNumber(1, reader.ReadBitField());
                this.PrivateValue = new BigNumber(1, reader.ReadBitField());
            }
            catch (Exception exception)
            {
                string str = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, str);
            }
            base.ValidateDsaKey(provider);
        }
    }
}
