/*
 * Reads a DSA private key from BER bytes in one of two layouts. In the wrapped layout an algorithm
 * block holds p, q and g, and an octet string holds the private integer. In the flat layout all
 * the integers sit in one sequence. The constructor fills the DsaKeyBase2 fields and then calls
 * BuildDsaKey.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class DsaPrivateKeyDecoder : DsaKeyBase2
	{
		internal DsaPrivateKeyDecoder(byte[] ASN1Key, string Key)
		{
			try
			{
				BerCodec2 asn = new BerCodec2(ASN1Key);
				BerCodec2 parameters = asn;
				try
				{
					asn.Trim();
					// The leading integer is read only to move past it; its value is not kept.
					asn.ReadInteger();
				}
				catch (Exception)
				{
					object obj = "Error decoding key: password was incorrect.";
					throw new ProtocolException(280, (string)obj);
				}
				object obj3 = asn.ReadRawValue();
				// A tag with bit 0x10 set (e.g. 0x30, since 0x30 & 0x10 = 0x10) marks the
				// algorithm block: its OID is skipped and its parameter sequence supplies p, q and
				// g. Otherwise they come from the outer sequence.
				bool flag = (asn.GetTag() & 16) == 16;
				if (flag)
				{
					BerCodec2 algorithm = new BerCodec2(obj3 as byte[]);
					algorithm.ReadObjectIdentifierText();
					parameters = new BerCodec2(algorithm.ReadRawValue());
					obj3 = parameters.ReadRawValue();
				}
				flag = (parameters.GetTag() & 2) != 2;
				if (flag)
				{
					object obj2 = "Unknown ASN.1 format for DSA key.";
					throw new ProtocolException(280, (string)obj2);
				}
				this.Prime = new BigIntegerValue(1, obj3 as byte[]);
				this.SubPrime = new BigIntegerValue(1, parameters.ReadRawValue());
				this.Generator = new BigIntegerValue(1, parameters.ReadRawValue());
				obj3 = asn.ReadRawValue();
				flag = (asn.GetTag() & 4) == 4;
				if (flag)
				{
					asn = new BerCodec2((byte[])obj3);
					obj3 = asn.ReadRawValue();
				}
				flag = (asn.GetTag() & 2) != 2;
				if (flag)
				{
					object obj2 = "Unknown ASN.1 format for DSA key.";
					throw new ProtocolException(280, obj2 as string);
				}
				// If another integer follows, the current one is y and the next is x. A lone
				// integer is taken as x, leaving y for BuildDsaKey to derive.
				flag = asn.HasMoreData();
				if (flag)
				{
					this.PublicValue = new BigIntegerValue(1, (byte[])obj3);
					obj3 = asn.ReadRawValue();
					flag = (asn.GetTag() & 2) != 2;
					if (flag)
					{
						object obj2 = "Unknown ASN.1 format for DSA key.";
						throw new ProtocolException(280, obj2 as string);
					}
				}
				this.PrivateValue = new BigIntegerValue(1, (byte[])obj3);
			}
			catch (Exception)
			{
				object obj = "Error decoding key: password was incorrect.";
				throw new ProtocolException(280, obj as string);
			}
			this.BuildDsaKey(Key);
		}
	}
}
