/*
 * Reads RSA components from a PacketBuffer record instead of ASN.1, then imports them through
 * RsaKeyBase.
 */
using System;

namespace SyleNia
{
	internal sealed class RsaKeyFromStream : RsaKeyBase
	{
		static RsaKeyFromStream()
		{
			AsnResolverElement.RegisterResolver();
		}

		public RsaKeyFromStream(byte[] data, string provider)
		{
			try
			{
				PacketBuffer buffer = new PacketBuffer(data);
				// Skips a leading 32-bit value, after which six numbers follow in this fixed
				// order. Exponent1 and Exponent2 stay null, so ImportKey derives them.
				buffer.ReadInt32();
				this.Exponent = new BigNumber(1, buffer.ReadBits());
				this.PrivateExponent = new BigNumber(1, buffer.ReadBits());
				this.Modulus = new BigNumber(1, buffer.ReadBits());
				this.Coefficient = new BigNumber(1, buffer.ReadBits());
				this.Prime1 = new BigNumber(1, buffer.ReadBits());
				this.Prime2 = new BigNumber(1, buffer.ReadBits());
			}
			catch (Exception exception)
			{
				throw new SslChainException(280, "Error decoding key: password was incorrect." as string);
			}
			this.ImportKey(provider);
		}
	}
}
