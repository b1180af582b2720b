/*
 * Decodes a BER-encoded RSA public key and builds it through InitializeKey. Either a bare sequence
 * of modulus and exponent is accepted, or one wrapped in an algorithm block and a bit string.
 */
namespace FenreNix
{
	internal sealed class RsaPublicKey : RsaKeyBase
	{
		public RsaPublicKey(byte[] data, string provider)
		{
			BerCodec reader = new BerCodec(data);
			byte[] contents = null;
			try
			{
				reader.TrimToContent();
				contents = reader.ReadContentBytes();
			}
			catch (System.Exception)
			{
				throw new CodecException(280, "Error decoding key: password was incorrect.");
			}
			if ((reader.GetTag() & 16) == 16)
			{
				BerCodec algorithmReader = new BerCodec(contents);
				algorithmReader.ReadObjectIdentifierString();
				algorithmReader.ReadNull();
				contents = reader.ReadContentBytes();
			}
			// The content of a bit string starts with a byte that counts unused bits, so the
			// nested sequence is parsed from the second byte on. Empty content makes contents[0]
			// throw IndexOutOfRangeException here, outside the CodecException wrapping.
			if ((reader.GetTag() & 3) == 3)
			{
				int unusedBits = contents[0];
				reader = new BerCodec(PemConverter.SafeSubArray(contents, 1, contents.Length - 1));
				reader.TrimToContent();
				contents = reader.ReadContentBytes();
			}
			if ((reader.GetTag() & 2) != 2)
			{
				throw new CodecException(280, "Unknown ASN.1 format for RSA key.");
			}
			try
			{
				Modulus = new BigIntegerWrapper(1, contents);
				PublicExponent = new BigIntegerWrapper(1, reader.ReadContentBytes());
			}
			catch (System.Exception)
			{
				throw new CodecException(280, "Error decoding key: password was incorrect.");
			}
			this.InitializeKey(provider);
		}

		internal static System.Type ResolveType<T0>(T0 value, char check1, short check2)
		{
			return ((object)value).GetType();
		}

		internal static int GetTimeComponent(ref System.DateTime time, int check1, char check2)
		{
			return time.Minute;
		}
	}
}
