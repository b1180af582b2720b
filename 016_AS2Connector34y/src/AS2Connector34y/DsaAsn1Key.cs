/*
 * Decodes a DER DSA private key and passes the values to InitializeKey. It accepts either a bare
 * sequence of version, p, q, g, an optional y and then x, or a form whose domain parameters sit in
 * an algorithm-identifier sequence and whose key integer is wrapped in an octet string.
 */
using System;
namespace AS2Connector34y
{
	internal sealed class DsaAsn1Key : DsaKeyBase
	{
		internal DsaAsn1Key(byte[] derData, string passPhrase)
		{
			try
			{
				DerCodec reader = new DerCodec(derData);
				DerCodec paramReader = reader;
				try
				{
					reader.TrimToContent();
					// Reads past the leading version integer; a failure here becomes the code 280
					// decoding error.
					reader.ReadInteger();
				}
				catch (Exception)
				{
					string text = "Error decoding key: password was incorrect.";
					throw new ConnectorException2(280, text);
				}
				byte[] array = reader.ReadOctets();
				// A tag with bit 16 set, as in a SEQUENCE, marks an algorithm identifier. Its OID
				// is skipped, and p, q and g come from the parameter sequence that follows it.
				if ((reader.GetTag() & 16) == 16)
				{
					DerCodec algorithmReader = new DerCodec(array);
					algorithmReader.ReadOidString();
					paramReader = new DerCodec(algorithmReader.ReadOctets());
					array = paramReader.ReadOctets();
				}
				// Bit 2 marks an INTEGER tag, and p must be one.
				bool unknownFormat = (paramReader.GetTag() & 2) != 2;
				if (unknownFormat)
				{
					string text = "Unknown ASN.1 format for DSA key.";
					throw new ConnectorException2(280, text);
				}
				this.Prime = new BigNumber(1, array);
				this.SubPrime = new BigNumber(1, paramReader.ReadOctets());
				this.Generator = new BigNumber(1, paramReader.ReadOctets());
				array = reader.ReadOctets();
				// Bit 4, as in an OCTET STRING, means the key integer is nested one level deeper,
				// so the reader switches to the wrapped bytes.
				if ((reader.GetTag() & 4) == 4)
				{
					reader = new DerCodec(array);
					array = reader.ReadOctets();
				}
				unknownFormat = (reader.GetTag() & 2) != 2;
				if (unknownFormat)
				{
					string text = "Unknown ASN.1 format for DSA key.";
					throw new ConnectorException2(280, text);
				}
				// If more content follows the first key integer, that integer is y and the next
				// one is x. Otherwise the only integer is x and InitializeKey derives y.
				if (reader.HasRemaining())
				{
					this.PublicValue = new BigNumber(1, array);
					array = reader.ReadOctets();
					unknownFormat = (reader.GetTag() & 2) != 2;
					if (unknownFormat)
					{
						string text = "Unknown ASN.1 format for DSA key.";
						throw new ConnectorException2(280, text);
					}
				}
				this.PrivateValue = new BigNumber(1, array);
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ConnectorException2(280, text);
			}
			this.InitializeKey(passPhrase);
		}

		internal sealed class KeyHolder
		{
			internal Certificate Key;
		}
	}
}
