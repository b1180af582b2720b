/*
 * Parses an ASN.1-encoded RSA public key. An optional algorithm structure comes first, then an
 * element whose first byte is stripped before reparsing, and finally the modulus and public
 * exponent, which ImportKeyData encodes as the public key only.
 */
using System;
using System.Net.Sockets;

using System.Resources;


namespace XmlOpsu
{
	internal sealed class RsaPublicKey : RsaKeyBase
{
	public RsaPublicKey(byte[] keyData, string provider) : base()
	{
		Asn1Writer reader = new Asn1Writer(keyData);
		byte[] value = null;
		string message;
		Asn1Writer algorithmReader;
		string algorithmId;
		int unusedBits;
		try
		{
			reader.wj();
			value = reader.wy();
		}
		catch (Exception)
		{
			message = "Error decoding key: password was incorrect.";
			throw new AsnDecodeException(280, message);
		}


		if ((reader.wN() & 16) == 16)
		{
			algorithmReader = new Asn1Writer(value);
			algorithmId = algorithmReader.wQ();
			algorithmReader.wc();
			value = reader.wy();
		}

		// Both bits 1 and 2 of wN must be set. The bytes after the first are passed through
		// ArrayHelper.l to a new reader, and a header read comes before the modulus.
		if ((reader.wN() & 3) == 3)
		{
			// An empty value makes value[0] throw IndexOutOfRangeException, and no try surrounds
			// this line.
			unusedBits = value[0];
			reader = new Asn1Writer(ArrayHelper.l(value, 1, value.Length - 1));
			reader.wj();
			value = reader.wy();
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
		}
		catch (Exception)
		{
			message = "Error decoding key: password was incorrect.";
			throw new AsnDecodeException(280, message);
		}

		ImportKeyData(provider);
	}


	internal static double RoundUp(double number, int key, int check)
	{
		// Returns Math.Ceiling of number once check XOR key is 115; for example, 2.1 gives 3.
		while ((check ^ key) != 115)
		{
		}

		return System.Math.Ceiling(number);
	}

	internal static void CloseSocket(Socket socket, int key, int check)
	{
		while ((check ^ key) != 9)
		{
		}

		socket.Close();
	}

	internal static string[] SplitText(string text, string[] separators, System.StringSplitOptions options, int key, int check)
	{
		while ((check ^ key) != 21)
		{
		}

		return text.Split(separators, options);
	}
}


}
