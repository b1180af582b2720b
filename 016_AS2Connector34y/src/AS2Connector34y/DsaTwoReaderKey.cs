/*
 * Builds a full DSA key from two buffers. p, q, g and y come from the first in that order and x
 * from the second, so InitializeKey creates both the verifier and the private key object.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
namespace AS2Connector34y
{
	internal sealed class DsaTwoReaderKey : DsaKeyBase
	{
		public DsaTwoReaderKey(PacketBuffer publicData, PacketBuffer privateData, string passPhrase)
		{
			try
			{
				this.Prime = new BigNumber(1, publicData.ReadLengthPrefixedBytes());
				this.SubPrime = new BigNumber(1, publicData.ReadLengthPrefixedBytes());
				this.Generator = new BigNumber(1, publicData.ReadLengthPrefixedBytes());
				this.PublicValue = new BigNumber(1, publicData.ReadLengthPrefixedBytes());
				// Only one value is taken from the private buffer; any further data in it is left
				// unread.
				this.PrivateValue = new BigNumber(1, privateData.ReadLengthPrefixedBytes());
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ConnectorException2(280, text);
			}
			this.InitializeKey(passPhrase);
		}

		internal sealed class WordBuffer
		{
			internal uint[] Words;
		}

		internal sealed class ItemList
		{
			internal ArrayList Items;
		}
	}
}
