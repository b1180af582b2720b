/*
 * Builds a public-only DSA key from four length-prefixed values, read in the order p, q, g, y from
 * one buffer. With no x, InitializeKey sets only the verifier object.
 */
using System;
using System.Security.Cryptography;
namespace AS2Connector34y
{
	internal sealed class DsaPartsKey : DsaKeyBase
	{
		public DsaPartsKey(PacketBuffer der, string passPhrase)
		{
			try
			{
				// Each read consumes the buffer, so its position must be at p on entry.
				this.Prime = new BigNumber(1, der.ReadLengthPrefixedBytes());
				this.SubPrime = new BigNumber(1, der.ReadLengthPrefixedBytes());
				this.Generator = new BigNumber(1, der.ReadLengthPrefixedBytes());
				this.PublicValue = new BigNumber(1, der.ReadLengthPrefixedBytes());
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
