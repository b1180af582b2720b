/*
 * Reads a DSA public key from BER bytes. The algorithm block, or the outer sequence if there is
 * none, gives p, q and g. The value after it, unwrapped from a bit string when present, gives y.
 * Only PublicValue is set, so BuildDsaKey fills KeyHandle and leaves KeyParameters null.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class DsaPublicKeyDecoder : DsaKeyBase2
	{
		internal DsaPublicKeyDecoder(byte[] ASN1Key, string Key)
		{
			try
			{
				BerCodec2 decoder = new BerCodec2(ASN1Key);
				BerCodec2 parameters = decoder;
				Array array = null;
				try
				{
					decoder.Trim();
					array = decoder.ReadRawValue();
				}
				catch (Exception)
				{
					object obj = "Error decoding key: password was incorrect.";
					throw new ProtocolException(280, (string)obj);
				}
				bool flag = (decoder.GetTag() & 16) == 16;
				if (flag)
				{
					BerCodec2 algorithm = new BerCodec2(array as byte[]);
					algorithm.ReadObjectIdentifierText();
					parameters = new BerCodec2(algorithm.ReadRawValue());
					array = parameters.ReadRawValue();
				}
				flag = (parameters.GetTag() & 2) != 2;
				if (flag)
				{
					object obj2 = "Unknown ASN.1 format for DSA key.";
					throw new ProtocolException(280, (string)obj2);
				}
				this.Prime = new BigIntegerValue(1, (byte[])array);
				this.SubPrime = new BigIntegerValue(1, parameters.ReadRawValue());
				this.Generator = new BigIntegerValue(1, parameters.ReadRawValue());
				array = decoder.ReadRawValue();
				// When both tag bits 0x03 are set, the value is a bit string: its first content
				// byte is the unused-bit count, and the nested structure starts at offset 1.
				flag = (decoder.GetTag() & 3) == 3;
				if (flag)
				{
					int unusedBits = ((byte[])array)[0];
					decoder = new BerCodec2(DataCodec.SliceBytes((byte[])array, 1, (array as byte[]).Length - 1));
					decoder.Trim();
					array = decoder.ReadRawValue();
				}
				flag = (decoder.GetTag() & 2) != 2;
				if (flag)
				{
					object obj2 = "Unknown ASN.1 format for DSA key.";
					throw new ProtocolException(280, (string)obj2);
				}
				this.PublicValue = new BigIntegerValue(1, (byte[])array);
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
