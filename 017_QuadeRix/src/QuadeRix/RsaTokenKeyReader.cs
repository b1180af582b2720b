/*
 * Builds an RSA private key from a binary blob. One leading 32-bit value is skipped, then e, d, n,
 * the coefficient, Prime2 and Prime1 are read as bit fields, and ValidateRsaKey derives the two
 * missing CRT exponents.
 */
using System;

namespace QuadeRix
{
    internal sealed class RsaTokenKeyReader : RsaKeyBase
    {
        public RsaTokenKeyReader(byte[] data, string provider)
        {
            try
            {
                PacketBuffer2 reader = new PacketBuffer2(data);
                reader.ReadInt32();
                this.PublicExponent = new BigNumber(1, reader.ReadBitField());
                this.PrivateExponent = new BigNumber(1, reader.ReadBitField());
                this.Modulus = new BigNumber(1, reader.ReadBitField());
                this.Coefficient = new BigNumber(1, reader.ReadBitField());
                // Prime2 is read before Prime1. The coefficient read above is used as Prime2's
                // inverse mod Prime1, so the two must not be swapped.
                this.Prime2 = new BigNumber(1, reader.ReadBitField());
                this.Prime1 = new BigNumber(1, reader.ReadBitField());
            }
            catch (Exception exception)
            {
                string str1 = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, str1);
            }
            base.ValidateRsaKey(provider);
        }

        internal sealed class RsaTokenState
        {
            internal XPathNode Reader;
        }

        internal sealed class RsaTokenContext
        {
            internal ArrayCopier Value;
        }
    }
}
