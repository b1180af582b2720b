/*
 * Reads an RSA private key from BER bytes in one of two layouts. The wrapped layout has a version,
 * an algorithm block with an OID and a null, and an octet string holding the inner key; the flat
 * layout has the integers directly. In both, n, e, d, p, q, dP, dQ and qInv are read in that
 * order, so BuildRsaKey has nothing to derive.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class RsaPrivateKeyDecoder : RsaKeyBase2
	{
		public RsaPrivateKeyDecoder(byte[] asn1key, string key)
		{
			BerCodec2 decoder = new BerCodec2(asn1key);
			try
			{
				decoder.Trim();
				decoder.ReadInteger();
			}
			catch (Exception)
			{
				object obj = "Error decoding key: password was incorrect.";
				throw new ProtocolException(280, obj as string);
			}
			object obj2 = decoder.ReadRawValue();
			bool flag = (decoder.GetTag() & 16) == 16;
			if (flag)
			{
				BerCodec2 algorithmDecoder = new BerCodec2((byte[])obj2);
				algorithmDecoder.ReadObjectIdentifierText();
				algorithmDecoder.ReadNull();
				obj2 = decoder.ReadRawValue();
				// Bit 0x04 marks the octet string. Its inner sequence has its own leading version
				// integer, which is skipped before the modulus.
				flag = (decoder.GetTag() & 4) == 4;
				if (flag)
				{
					decoder = new BerCodec2((byte[])obj2);
					decoder.Trim();
					decoder.ReadInteger();
					obj2 = decoder.ReadRawValue();
				}
			}
			// This check sits outside the try, so a wrong layout reports the format message rather
			// than the password one.
			flag = (decoder.GetTag() & 2) != 2;
			if (flag)
			{
				object obj = "Unknown ASN.1 format for RSA key.";
				throw new ProtocolException(280, obj as string);
			}
			try
			{
				this.Modulus = new BigIntegerValue(1, (byte[])obj2);
				this.PublicExponent = new BigIntegerValue(1, decoder.ReadRawValue());
				this.PrivateExponent = new BigIntegerValue(1, decoder.ReadRawValue());
				this.Prime1 = new BigIntegerValue(1, decoder.ReadRawValue());
				this.Prime2 = new BigIntegerValue(1, decoder.ReadRawValue());
				this.Exponent1 = new BigIntegerValue(1, decoder.ReadRawValue());
				this.Exponent2 = new BigIntegerValue(1, decoder.ReadRawValue());
				this.Coefficient = new BigIntegerValue(1, decoder.ReadRawValue());
			}
			catch (Exception)
			{
				object obj = "Error decoding key: password was incorrect.";
				throw new ProtocolException(280, obj as string);
			}
			this.BuildRsaKey(key);
		}

		internal sealed class RsaPrivateKeyHolder
		{
			internal string Description;

			internal TextBuffer2 KeyData;
		}
	}
}
