/*
 * Builds a public-only RSA key from one buffer holding a length-prefixed e and then n. With no
 * private exponent, ImportKey sets only VerifierObject.
 */
using System;
namespace AS2Connector34y
{
	internal sealed class RsaPublicKey2 : RsaKeyBase
	{
		public RsaPublicKey2(PacketBuffer der, string passPhrase)
		{
			try
			{
				this.PublicExponent = new BigNumber(1, der.ReadLengthPrefixedBytes());
				this.Modulus = new BigNumber(1, der.ReadLengthPrefixedBytes());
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
