/*
 * Reads a DSA key pair from a binary blob. Two 32-bit values are skipped, then five
 * bit-length-prefixed integers are read in the order p, g, q, y, x. All five are set, so
 * BuildDsaKey never derives y here. LongToText returns the decimal text of value only when
 * selector XOR key equals 91, and null otherwise.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class DsaPrivateKeyReader2 : DsaKeyBase2
	{
		public DsaPrivateKeyReader2(byte[] blobkey, string key)
		{
			object obj = new PacketBuffer3(blobkey);
			try
			{
				((PacketBuffer3)obj).ReadInt32();
				((PacketBuffer3)obj).ReadInt32();
				this.Prime = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
				this.Generator = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
				this.SubPrime = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
				this.PublicValue = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
				this.PrivateValue = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
			}
			catch (Exception)
			{
				object message = "Error decoding key: password was incorrect.";
				throw new ProtocolException(280, (string)message);
			}
			this.BuildDsaKey(key);
		}

		internal static string LongToText(long value, int selector, int key)
		{
			string result = null;
			if (((selector ^ key) - 91) == 0)
			{
				result = Convert.ToString(value);
			}
			return result;
		}
	}
}
