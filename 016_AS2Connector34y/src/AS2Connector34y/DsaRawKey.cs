/*
 * Decodes a DER DSA public key and yields only a verifier object. It accepts either an
 * algorithm-identifier sequence carrying p, q and g followed by a bit string that wraps y, or a
 * bare sequence of p, q, g and y.
 */
using System;
namespace AS2Connector34y
{
	internal sealed class DsaRawKey : DsaKeyBase
	{
		internal DsaRawKey(byte[] derData, string passPhrase)
		{
			try
			{
				DerCodec reader = new DerCodec(derData);
				DerCodec paramReader = reader;
				Array array = null;
				try
				{
					reader.TrimToContent();
					// Unlike the private-key form there is no version integer, so the first
					// element is read directly.
					array = reader.ReadOctets();
				}
				catch (Exception)
				{
					string text = "Error decoding key: password was incorrect.";
					throw new ConnectorException2(280, text);
				}
				if ((reader.GetTag() & 16) == 16)
				{
					DerCodec algorithmReader = new DerCodec((byte[])array);
					algorithmReader.ReadOidString();
					paramReader = new DerCodec(algorithmReader.ReadOctets());
					array = paramReader.ReadOctets();
				}
				bool unknownFormat = (paramReader.GetTag() & 2) != 2;
				if (unknownFormat)
				{
					string text = "Unknown ASN.1 format for DSA key.";
					throw new ConnectorException2(280, text);
				}
				this.Prime = new BigNumber(1, (byte[])array);
				this.SubPrime = new BigNumber(1, paramReader.ReadOctets());
				this.Generator = new BigNumber(1, paramReader.ReadOctets());
				array = reader.ReadOctets();
				// Bits 1 and 2 both set, as in a BIT STRING tag, mean the key is wrapped. The
				// leading byte, which in DER counts the unused bits, is dropped and y is read from
				// the rest.
				if ((reader.GetTag() & 3) == 3)
				{
					byte b = ((byte[])array)[0];
					reader = new DerCodec(CertificateCodec.SliceBytes((byte[])array, 1, ((byte[])array).Length - 1));
					array = reader.ReadOctets();
				}
				unknownFormat = (reader.GetTag() & 2) != 2;
				if (unknownFormat)
				{
					string text = "Unknown ASN.1 format for DSA key.";
					throw new ConnectorException2(280, text);
				}
				// No x is read, so InitializeKey builds only VerifierObject and leaves KeyObject
				// null.
				this.PublicValue = new BigNumber(1, (byte[])array);
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ConnectorException2(280, text);
			}
			this.InitializeKey(passPhrase);
		}
	}
}
