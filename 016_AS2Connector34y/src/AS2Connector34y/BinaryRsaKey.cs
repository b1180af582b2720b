/*
 * Builds an RSA key from a buffer that holds one 32-bit integer and then six values, and passes
 * them to ImportKey, which derives the CRT exponents this layout lacks.
 */
using System;
using System.Security.Cryptography;
namespace AS2Connector34y
{
	internal sealed class BinaryRsaKey : RsaKeyBase
	{
		public BinaryRsaKey(byte[] der, string passPhrase)
		{
			try
			{
				PacketBuffer buffer = new PacketBuffer(der);
				// The leading integer is read only to skip past it.
				buffer.ReadInt32();
				this.PublicExponent = new BigNumber(1, buffer.ReadBitBytes());
				this.PrivateExponent = new BigNumber(1, buffer.ReadBitBytes());
				this.Modulus = new BigNumber(1, buffer.ReadBitBytes());
				this.Coefficient = new BigNumber(1, buffer.ReadBitBytes());
				// The fifth value goes to PrimeQ and the sixth to PrimeP, and ImportKey uses both
				// in the CRT key, so these two lines must keep this order.
				this.PrimeQ = new BigNumber(1, buffer.ReadBitBytes());
				this.PrimeP = new BigNumber(1, buffer.ReadBitBytes());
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
