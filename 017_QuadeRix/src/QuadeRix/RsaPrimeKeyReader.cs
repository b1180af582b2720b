/*
 * Builds an RSA private key from two framed readers, taking e and n from the first and d, p, q and
 * the coefficient from the second, in that order. It then calls ValidateRsaKey, which derives the
 * two missing CRT exponents before building both key objects.
 */
using System;

namespace QuadeRix
{
    internal sealed class RsaPrimeKeyReader : RsaKeyBase
    {
        public RsaPrimeKeyReader(PacketBuffer2 publicReader, PacketBuffer2 privateReader, string provider)
        {
            try
            {
                this.PublicExponent = new BigNumber(1, publicReader.ReadFrame());
                this.Modulus = new BigNumber(1, publicReader.ReadFrame());
                this.PrivateExponent = new BigNumber(1, privateReader.ReadFrame());
                this.Prime1 = new BigNumber(1, privateReader.ReadFrame());
                this.Prime2 = new BigNumber(1, privateReader.ReadFrame());
                this.Coefficient = new BigNumber(1, privateReader.ReadFrame());
            }
            catch (Exception exception)
            {
                string str = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, str);
            }
            base.ValidateRsaKey(provider);
        }
    }
}
