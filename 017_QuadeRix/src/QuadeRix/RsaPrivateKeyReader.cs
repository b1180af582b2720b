/*
 * Reads an RSA private key from a binary blob. One 32-bit value is skipped, then six
 * bit-length-prefixed integers are read in the order e, d, n, coefficient, p, q. Exponent1 and
 * Exponent2 are not in the blob, so BuildRsaKey derives them from d, p and q.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class RsaPrivateKeyReader : RsaKeyBase2
	{
		public RsaPrivateKeyReader(byte[] blobkey, string key)
		{
			try
			{
				object obj = new PacketBuffer3(blobkey);
				((PacketBuffer3)obj).ReadInt32();
				this.PublicExponent = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
				this.PrivateExponent = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
				this.Modulus = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
				this.Coefficient = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
				this.Prime1 = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
				this.Prime2 = new BigIntegerValue(1, ((PacketBuffer3)obj).ReadBitLengthBytes());
			}
			catch (Exception)
			{
				object obj = "Error decoding key: password was incorrect.";
				throw new ProtocolException(280, obj as string);
			}
			this.BuildRsaKey(key);
		}

		internal sealed class RsaKeyHolder
		{
			internal IAuditLogWriter Key;
		}
	}
}
