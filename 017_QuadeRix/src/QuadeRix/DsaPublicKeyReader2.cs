/*
 * Reads a DSA public key from the caller's buffer as four length-prefixed integers in the order p,
 * q, g, y, then builds it. Any read failure is reported as the password error, and no private
 * value is ever set.
 */
using System;

namespace QuadeRix
{
	internal sealed class DsaPublicKeyReader2 : DsaKeyBase2
	{
		public DsaPublicKeyReader2(PacketBuffer3 key, string password)
		{
			try
			{
				this.Prime = new BigIntegerValue(1, key.ReadLengthPrefixedBytes());
				this.SubPrime = new BigIntegerValue(1, key.ReadLengthPrefixedBytes());
				this.Generator = new BigIntegerValue(1, key.ReadLengthPrefixedBytes());
				this.PublicValue = new BigIntegerValue(1, key.ReadLengthPrefixedBytes());
			}
			catch (Exception)
			{
				object obj = "Error decoding key: password was incorrect.";
				throw new ProtocolException(280, (string)obj);
			}
			this.BuildDsaKey(password);
		}

		internal sealed class DsaKeyHolder
		{
			internal ISoapClientEngine Key;
		}
	}
}
