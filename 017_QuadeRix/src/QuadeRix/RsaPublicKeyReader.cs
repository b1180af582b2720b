/*
 * Builds an RSA public key from one framed reader holding e and then n, and calls ValidateRsaKey,
 * which builds only the public key object.
 */
using System;

namespace QuadeRix
{
    internal sealed class RsaPublicKeyReader : RsaKeyBase
    {
        public RsaPublicKeyReader(PacketBuffer2 reader, string provider)
        {
            try
            {
                this.PublicExponent = new BigNumber(1, reader.ReadFrame());
                this.Modulus = new BigNumber(1, reader.ReadFrame());
            }
            catch (Exception exception)
            {
                string str1 = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, str1);
            }
            base.ValidateRsaKey(provider);
        }
    }
}
