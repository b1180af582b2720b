/*
 * Decodes an RSA public key, modulus first and then public exponent, and imports it through
 * RsaKeyBase. The ASN.1 data may be a bare sequence, or it may be wrapped in an algorithm
 * identifier and an element with a leading extra byte.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SyleNia
{
	internal sealed class PublicRsaKey : RsaKeyBase
	{
		static PublicRsaKey()
		{
			AsnResolverElement.RegisterResolver();
		}

		public PublicRsaKey(byte[] data, string provider)
		{
			BerStream reader = new BerStream(data);
			byte[] array = null;
			try
			{
				reader.ExtractContent();
				array = reader.ReadContent();
			}
			catch (Exception exception)
			{
				throw new SslChainException(280, "Error decoding key: password was incorrect." as string);
			}
			// Tag bit 16 marks an algorithm identifier. Its OID and null parameter are consumed,
			// and the next outer element becomes the candidate.
			if ((reader.GetTagByte() & 16) == 16)
			{
				BerStream algorithmReader = new BerStream(array);
				algorithmReader.ReadOidString();
				algorithmReader.ReadNull();
				array = reader.ReadContent();
			}
			// When the tag has both low bits set, the first content byte is set aside and the
			// remaining bytes are re-parsed as a sequence. For example, a 271-byte array yields a
			// 270-byte stream taken from offset 1. An empty array throws IndexOutOfRangeException
			// here, outside the try.
			if ((reader.GetTagByte() & 3) == 3)
			{
				byte unusedBits = array[0];
				reader = new BerStream(ByteArrayHelper.y(array, 1, array.Length - 1));
				reader.ExtractContent();
				array = reader.ReadContent();
			}
			if ((reader.GetTagByte() & 2) != 2)
			{
				throw new SslChainException(280, "Unknown ASN.1 format for RSA key." as string);
			}
			// Only Modulus and Exponent are set, so ImportKey builds just SecondaryKey.
			try
			{
				this.Modulus = new BigNumber(1, array);
				this.Exponent = new BigNumber(1, reader.ReadContent());
			}
			catch (Exception exception2)
			{
				throw new SslChainException(280, "Error decoding key: password was incorrect." as string);
			}
			this.ImportKey(provider);
		}

		internal static IEnumerator GetArrayEnumerator<T0>(T0 list, int key, int check) where T0 : ArrayList
		{
			return list.GetEnumerator();
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct DecryptionState
		{
			internal string Algorithm;

			internal int Rounds;

			internal int KeySize;

			internal ICryptoTransform Transform;
		}
	}
}
