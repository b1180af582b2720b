/*
 * Decodes a DER RSA public key and passes the result to ImportKey. It accepts either a bare
 * sequence of modulus and exponent, or an algorithm-identifier sequence followed by a bit string
 * that wraps that pair.
 */
using System;
namespace AS2Connector34y
{
	internal sealed class Pkcs1RsaKey : RsaKeyBase
	{
		public Pkcs1RsaKey(byte[] derData, string passPhrase)
		{
			DerCodec reader = new DerCodec(derData);
			Array array = null;
			try
			{
				reader.TrimToContent();
				array = reader.ReadOctets();
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ConnectorException2(280, text);
			}
			// A SEQUENCE as the first element is the algorithm identifier. Its OID and NULL are
			// passed over and the following element is read.
			if ((reader.GetTag() & 16) == 16)
			{
				DerCodec algorithmReader = new DerCodec((byte[])array);
				algorithmReader.ReadOidString();
				algorithmReader.ReadNull();
				array = reader.ReadOctets();
			}
			// For a BIT STRING, the leading unused-bits byte is dropped and the wrapped sequence
			// is opened to reach the modulus.
			if ((reader.GetTag() & 3) == 3)
			{
				byte b = ((byte[])array)[0];
				reader = new DerCodec(CertificateCodec.SliceBytes((byte[])array, 1, ((byte[])array).Length - 1));
				reader.TrimToContent();
				array = reader.ReadOctets();
			}
			bool unknownFormat = (reader.GetTag() & 2) != 2;
			if (unknownFormat)
			{
				string text = "Unknown ASN.1 format for RSA key.";
				throw new ConnectorException2(280, text);
			}
			try
			{
				// Only n and e are set, so ImportKey builds just VerifierObject.
				this.Modulus = new BigNumber(1, (byte[])array);
				this.PublicExponent = new BigNumber(1, reader.ReadOctets());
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
