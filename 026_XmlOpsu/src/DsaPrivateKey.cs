/*
 * Parses an ASN.1-encoded DSA private key with Asn1Writer. P, Q and G come from a nested algorithm
 * structure or inline, then the private value follows, possibly wrapped and possibly preceded by
 * the public value. Failures inside the outer try become AsnDecodeException 280 before
 * ImportKeyData runs.
 */
using System;
using System.Net.Sockets;

using System.Resources;
using System.Runtime.Serialization;


namespace XmlOpsu
{
	internal sealed class DsaPrivateKey : DsaKeyBase
{
	internal DsaPrivateKey(byte[] keyData, string provider) : base()
	{
		try
		{
			Asn1Writer reader = new Asn1Writer(keyData);
			Asn1Writer parameterReader = reader;
			int length;
			try
			{
				reader.wj();
				length = reader.wl();
			}
			catch (Exception)
			{
				string message = "Error decoding key: password was incorrect.";
				throw new AsnDecodeException(280, message);
			}

			byte[] value = reader.wy();
			Asn1Writer algorithmReader;
			string algorithmId;
			// When wN has bit 16 set, the first element is opened as a nested structure and P, Q
			// and G are read from the one inside its second element; otherwise they are read
			// inline from reader.
			if ((reader.wN() & 16) == 16)
			{
				algorithmReader = new Asn1Writer(value);
				algorithmId = algorithmReader.wQ();
				parameterReader = new Asn1Writer(algorithmReader.wy());
				value = parameterReader.wy();
			}

			// This throw is inside the outer try, so the caller receives the outer catch's
			// password message instead of this one.
			if ((parameterReader.wN() & 2) != 2)
			{
				string formatMessage = "Unknown ASN.1 format for DSA key.";
				throw new AsnDecodeException(280, formatMessage);
			}

			PrimeP = new KeyInteger(1, value);
			SubPrimeQ = new KeyInteger(1, parameterReader.wy());
			Generator = new KeyInteger(1, parameterReader.wy());
			value = reader.wy();
			// With bit 4 set, the element is unwrapped once and the number is read from inside it.
			if ((reader.wN() & 4) == 4)
			{
				reader = new Asn1Writer(value);
				value = reader.wy();
			}

			if ((reader.wN() & 2) != 2)
			{
				string valueMessage = "Unknown ASN.1 format for DSA key.";
				throw new AsnDecodeException(280, valueMessage);
			}

			// If wd reports more, the number just read is the public value and the next one is the
			// private value; otherwise it is the private value alone, and ImportKeyData derives
			// the public value.
			if (reader.wd())
			{
				PublicValue = new KeyInteger(1, value);
				value = reader.wy();
				if ((reader.wN() & 2) != 2)
				{
					string privateMessage = "Unknown ASN.1 format for DSA key.";
					throw new AsnDecodeException(280, privateMessage);
				}

			}

			PrivateValue = new KeyInteger(1, value);
		}
		catch (Exception)
		{
			string message = "Error decoding key: password was incorrect.";
			throw new AsnDecodeException(280, message);
		}
		ImportKeyData(provider);
	}


	internal static void AddSerializedValue(SerializationInfo info, string name, int value, int key, int check)
	{
		while ((check ^ key) != 48)
		{
		}

		info.AddValue(name, value);
	}
}


}
