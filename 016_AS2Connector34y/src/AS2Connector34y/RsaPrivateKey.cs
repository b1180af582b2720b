/*
 * Builds a full RSA key from two buffers and calls ImportKey, which derives the CRT exponents this
 * layout omits.
 */
using System;
using System.Security.Cryptography;
namespace AS2Connector34y
{
	internal sealed class RsaPrivateKey : RsaKeyBase
	{
		public RsaPrivateKey(PacketBuffer modulus, PacketBuffer exponent, string passPhrase)
		{
			try
			{
				// The buffer named modulus yields e first and then n. The one named exponent
				// yields d, p, q and the coefficient, in that order.
				this.PublicExponent = new BigNumber(1, modulus.ReadLengthPrefixedBytes());
				this.Modulus = new BigNumber(1, modulus.ReadLengthPrefixedBytes());
				this.PrivateExponent = new BigNumber(1, exponent.ReadLengthPrefixedBytes());
				this.PrimeP = new BigNumber(1, exponent.ReadLengthPrefixedBytes());
				this.PrimeQ = new BigNumber(1, exponent.ReadLengthPrefixedBytes());
				this.Coefficient = new BigNumber(1, exponent.ReadLengthPrefixedBytes());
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
