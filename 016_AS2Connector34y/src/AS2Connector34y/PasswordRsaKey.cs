/*
 * Decodes a DER RSA private key and passes the values to ImportKey. It accepts either a bare
 * sequence of a version and eight integers, or that same sequence wrapped in an octet string after
 * an algorithm identifier.
 */
using System;
namespace AS2Connector34y
{
	internal sealed class PasswordRsaKey : RsaKeyBase
	{
		public PasswordRsaKey(byte[] derData, string passPhrase)
		{
			DerCodec reader = new DerCodec(derData);
			try
			{
				reader.TrimToContent();
				// Skips the leading version integer; failures here become the code 280 decoding
				// error.
				reader.ReadInteger();
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ConnectorException2(280, text);
			}
			// Reads from here to the tag check run outside any try, so codec errors in this
			// stretch reach the caller unchanged.
			byte[] array = reader.ReadOctets();
			// A SEQUENCE here is the algorithm identifier, and its OID and NULL are read past
			// without checking the OID. The next element, if it is an OCTET STRING, holds the
			// inner sequence with its own version integer.
			if ((reader.GetTag() & 16) == 16)
			{
				DerCodec algorithmReader = new DerCodec(array);
				algorithmReader.ReadOidString();
				algorithmReader.ReadNull();
				array = reader.ReadOctets();
				if ((reader.GetTag() & 4) == 4)
				{
					reader = new DerCodec(array);
					reader.TrimToContent();
					reader.ReadInteger();
					array = reader.ReadOctets();
				}
			}
			bool unknownFormat = (reader.GetTag() & 2) != 2;
			if (unknownFormat)
			{
				string text = "Unknown ASN.1 format for RSA key.";
				throw new ConnectorException2(280, text);
			}
			try
			{
				// The integers follow in the order n, e, d, p, q, dP, dQ, qInv. A short sequence
				// fails here and is reported as the decoding error.
				this.Modulus = new BigNumber(1, array);
				this.PublicExponent = new BigNumber(1, reader.ReadOctets());
				this.PrivateExponent = new BigNumber(1, reader.ReadOctets());
				this.PrimeP = new BigNumber(1, reader.ReadOctets());
				this.PrimeQ = new BigNumber(1, reader.ReadOctets());
				this.ExponentP = new BigNumber(1, reader.ReadOctets());
				this.ExponentQ = new BigNumber(1, reader.ReadOctets());
				this.Coefficient = new BigNumber(1, reader.ReadOctets());
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ConnectorException2(280, text);
			}
			this.ImportKey(passPhrase);
		}
	}
}
