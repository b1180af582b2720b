/*
 * Parses an ASN.1-encoded RSA private key with Asn1Writer. The numbers may follow the outer header
 * directly or sit in a wrapped element after an algorithm structure. All eight numbers are read in
 * order, so ImportKeyData has no CRT value left to derive.
 */
using System;
using System.Net.Sockets;

using System.Resources;

using nsoftware.Sys.Internal.Public;


namespace XmlOpsu
{
	internal sealed class RsaPrivateKey : RsaKeyBase
{
	public RsaPrivateKey(byte[] keyData, string provider) : base()
	{
		// Only the header read and the eight number reads are inside try blocks; exceptions from
		// the reads in between reach the caller unchanged, and the format check throws its own
		// message.
		Asn1Writer reader = new Asn1Writer(keyData);
		string message;
		byte[] value;
		int length;
		Asn1Writer algorithmReader;
		string algorithmId;
		int innerLength;
		try
		{
			reader.wj();
			length = reader.wl();
		}
		catch (Exception)
		{
			message = "Error decoding key: password was incorrect.";
			throw new AsnDecodeException(280, message);
		}

		value = reader.wy();
		// With bit 16 set, value held an algorithm structure; if the next element then has bit 4
		// set, it is unwrapped and its first number becomes value.
		if ((reader.wN() & 16) == 16)
		{
			algorithmReader = new Asn1Writer(value);
			algorithmId = algorithmReader.wQ();
			algorithmReader.wc();
			value = reader.wy();
			if ((reader.wN() & 4) == 4)
			{
				reader = new Asn1Writer(value);
				reader.wj();
				innerLength = reader.wl();
				value = reader.wy();
			}
		}

		if ((reader.wN() & 2) != 2)
		{
			message = "Unknown ASN.1 format for RSA key.";
			throw new AsnDecodeException(280, message);
		}

		try
		{
			Modulus = new KeyInteger(1, value);
			PublicExponent = new KeyInteger(1, reader.wy());
			PrivateExponent = new KeyInteger(1, reader.wy());
			Prime1 = new KeyInteger(1, reader.wy());
			Prime2 = new KeyInteger(1, reader.wy());
			Exponent1 = new KeyInteger(1, reader.wy());
			Exponent2 = new KeyInteger(1, reader.wy());
			Coefficient = new KeyInteger(1, reader.wy());
		}
		catch (Exception)
		{
			message = "Error decoding key: password was incorrect.";
			throw new AsnDecodeException(280, message);
		}

		ImportKeyData(provider);
	}


	internal static void SignAndEncodeCertificate(IntPtr provider, int encodingType, CERT_INFO certInfo, CRYPT_ALGORITHM_IDENTIFIER algorithm, byte[] encoded, ref int encodedLength, int key, int check)
	{
		// Returns only for pairs whose XOR is 30, for example 10 and 20.
		while ((check ^ key) != 30)
		{
		}

		CertMgrLib.CryptSignAndEncodeCertificate(provider, encodingType, certInfo, algorithm, encoded, ref encodedLength);
	}

	internal static bool ConvertSystemTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime, int key, int check)
	{
		while ((check ^ key) != 1)
		{
		}

		return RtlLib.SystemTimeToFileTime(ref systemTime, ref fileTime);
	}
}


}
