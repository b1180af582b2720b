/*
 * Reads an RSA public key from the caller's buffer as two length-prefixed integers, the public
 * exponent first and then the modulus, and builds it.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class RsaPublicKeyReader2 : RsaKeyBase2
	{
		public RsaPublicKeyReader2(PacketBuffer3 key, string password)
		{
			try
			{
				this.PublicExponent = new BigIntegerValue(1, key.ReadLengthPrefixedBytes());
				this.Modulus = new BigIntegerValue(1, key.ReadLengthPrefixedBytes());
			}
			catch (Exception)
			{
				object obj = "Error decoding key: password was incorrect.";
				throw new ProtocolException(280, (string)obj);
			}
			this.BuildRsaKey(password);
		}
	}
}
