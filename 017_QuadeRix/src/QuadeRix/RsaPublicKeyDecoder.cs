/*
 * Reads an RSA public key from BER bytes, then reads the modulus and public exponent. It first
 * skips an optional algorithm block (OID and null) and unwraps an optional bit string. Only the
 * public fields are set, so KeyParameters stays null. WriteToStream writes only when selector XOR
 * key equals 53, and GetManagementValue reads the named property only when selector XOR key equals
 * 59.
 */
using System;
using System.IO;
using System.Management;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class RsaPublicKeyDecoder : RsaKeyBase2
	{
		public RsaPublicKeyDecoder(byte[] asn1key, string key)
		{
			BerCodec2 decoder = new BerCodec2(asn1key);
			Array values = null;
			try
			{
				decoder.Trim();
				values = decoder.ReadRawValue();
			}
			catch (Exception)
			{
				object obj = "Error decoding key: password was incorrect.";
				throw new ProtocolException(280, obj as string);
			}
			bool flag = (decoder.GetTag() & 16) == 16;
			if (flag)
			{
				BerCodec2 algorithmDecoder = new BerCodec2((byte[])values);
				algorithmDecoder.ReadObjectIdentifierText();
				algorithmDecoder.ReadNull();
				values = decoder.ReadRawValue();
			}
			// For a bit string, the first content byte is the unused-bit count, and the nested
			// sequence starts at offset 1.
			flag = (decoder.GetTag() & 3) == 3;
			if (flag)
			{
				int unusedBits = ((byte[])values)[0];
				decoder = new BerCodec2(DataCodec.SliceBytes((byte[])values, 1, ((byte[])values).Length - 1));
				decoder.Trim();
				values = decoder.ReadRawValue();
			}
			flag = (decoder.GetTag() & 2) != 2;
			if (flag)
			{
				object obj = "Unknown ASN.1 format for RSA key.";
				throw new ProtocolException(280, (string)obj);
			}
			try
			{
				this.Modulus = new BigIntegerValue(1, (byte[])values);
				this.PublicExponent = new BigIntegerValue(1, decoder.ReadRawValue());
			}
			catch (Exception)
			{
				object obj = "Error decoding key: password was incorrect.";
				throw new ProtocolException(280, (string)obj);
			}
			this.BuildRsaKey(key);
		}

		internal static void WriteToStream<T>(T stream, byte[] buffer, int offset, int count, short selector, short key) where T : Stream
		{
			if (((selector ^ key) - 53) == 0)
			{
				stream.Write(buffer, offset, count);
			}
		}

		internal static object GetManagementValue<T0, T1>(T0 source, T1 propertyName, short key, int selector) where T0 : ManagementBaseObject where T1 : class
		{
			object result = null;
			if (((selector ^ key) - 59) == 0)
			{
				result = ((ManagementBaseObject)source)[(string)(object)propertyName];
			}
			return result;
		}
	}
}
