/*
 * Decodes a BER-encoded RSA private key into the CRT fields of RsaKeyBase and passes them to
 * InitializeKey. After the outer version integer there may be an algorithm block (an OID, then
 * NULL). The key itself may sit inside an octet string that has its own version and integer
 * sequence. The integers are then read in a fixed order: modulus, public and private exponents,
 * the two primes, the two CRT exponents and the coefficient.
 */
using System.Collections;

namespace FenreNix
{
	internal sealed class EncryptedRsaKey : RsaKeyBase
	{
		internal sealed class ArrayListPair
		{
			internal ArrayList Primary;
			internal ArrayList Secondary;
			internal ArrayListPair()
			{
			}
		}

		public EncryptedRsaKey(byte[] data, string provider)
		{
			BerCodec reader = new BerCodec(data);
			int version;
			try
			{
				reader.TrimToContent();
				version = reader.ReadInteger();
			}
			catch (System.Exception)
			{
				throw new CodecException(280, "Error decoding key: password was incorrect.");
			}
			byte[] contents = reader.ReadContentBytes();
			// If an algorithm block is present, the next element is read from the outer reader.
			// Only an octet string causes the reader to be replaced by one over its content, which
			// then gives its own version before the key integers.
			if ((reader.GetTag() & 16) == 16)
			{
				BerCodec algorithmReader = new BerCodec(contents);
				algorithmReader.ReadObjectIdentifierString();
				algorithmReader.ReadNull();
				contents = reader.ReadContentBytes();
				if ((reader.GetTag() & 4) == 4)
				{
					reader = new BerCodec(contents);
					reader.TrimToContent();
					version = reader.ReadInteger();
					contents = reader.ReadContentBytes();
				}
			}
			if ((reader.GetTag() & 2) != 2)
			{
				throw new CodecException(280, "Unknown ASN.1 format for RSA key.");
			}
			try
			{
				Modulus = new BigIntegerWrapper(1, contents);
				PublicExponent = new BigIntegerWrapper(1, reader.ReadContentBytes());
				PrivateExponent = new BigIntegerWrapper(1, reader.ReadContentBytes());
				Prime1 = new BigIntegerWrapper(1, reader.ReadContentBytes());
				Prime2 = new BigIntegerWrapper(1, reader.ReadContentBytes());
				Exponent1 = new BigIntegerWrapper(1, reader.ReadContentBytes());
				Exponent2 = new BigIntegerWrapper(1, reader.ReadContentBytes());
				Coefficient = new BigIntegerWrapper(1, reader.ReadContentBytes());
			}
			catch (System.Exception)
			{
				throw new CodecException(280, "Error decoding key: password was incorrect.");
			}
			InitializeKey(provider);
		}

		internal static bool IsSocketConnected<T0>(T0 socket, char check1, char check2) where T0 : System.Net.Sockets.Socket
		{
			return socket.Connected;
		}
	}
}
