/*
 * Builds a full DSA key from a buffer laid out as two 32-bit integers followed by five values,
 * then hands them to InitializeKey.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
namespace AS2Connector34y
{
	internal sealed class DsaReaderKey : DsaKeyBase
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct LockState
		{
			internal bool IsLocked;

			internal char Marker;
		}

		public DsaReaderKey(byte[] derData, string passPhrase)
		{
			PacketBuffer buffer = new PacketBuffer(derData);
			try
			{
				// Both leading integers are read only to skip them.
				buffer.ReadInt32();
				buffer.ReadInt32();
				this.Prime = new BigNumber(1, buffer.ReadBitBytes());
				// This layout stores g before q, so these assignments must keep this order.
				this.Generator = new BigNumber(1, buffer.ReadBitBytes());
				this.SubPrime = new BigNumber(1, buffer.ReadBitBytes());
				this.PublicValue = new BigNumber(1, buffer.ReadBitBytes());
				this.PrivateValue = new BigNumber(1, buffer.ReadBitBytes());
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
