/*
 * Builds a DSA public key from one framed reader holding P, Q, G and Y in that order, then calls
 * ValidateDsaKey, which builds only the public key object since X stays null.
 */
using System;

namespace QuadeRix
{
    internal sealed class DsaPublicKeyReader : DsaKeyBase
    {
        public DsaPublicKeyReader(PacketBuffer2 reader, string provider)
        {
            try
            {
                this.Prime = new BigNumber(1, reader.ReadFrame());
                this.SubPrime = new BigNumber(1, reader.ReadFrame());
                this.Generator = new BigNumber(1, reader.ReadFrame());
                this.PublicValue = new BigNumber(1, reader.ReadFrame());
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
