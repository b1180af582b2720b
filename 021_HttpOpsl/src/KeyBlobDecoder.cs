/*
 * Decodes a DSA key from a length-prefixed binary blob. It reads all five DSA values and imports
 * them through the named provider. The module also holds small wrappers over framework calls.
 */
using System;

namespace HttpOpsl
{
	internal sealed class KeyBlobDecoder : DsaKeyBase
	{
		public KeyBlobDecoder(byte[] data, string provider)
		{
			PacketBuffer packet = new PacketBuffer(data);
			try
			{
				// The two leading 32-bit fields are read only to advance past them.
				packet.ReadInt32();
				packet.ReadInt32();
				// Order matters: prime, generator, subprime, private value, public value. Here the
				// generator precedes the subprime.
				this.Prime = new BigNumber(1, packet.ReadBitPadded());
				this.Generator = new BigNumber(1, packet.ReadBitPadded());
				this.SubPrime = new BigNumber(1, packet.ReadBitPadded());
				this.PrivateValue = new BigNumber(1, packet.ReadBitPadded());
				this.PublicValue = new BigNumber(1, packet.ReadBitPadded());
			}
			catch (Exception)
			{
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			this.ImportKey(provider);
		}

		internal static void RemoveEntryAt<T0>(T0 list, int index, char token1, char token2) where T0 : System.Collections.ArrayList
		{
			list.RemoveAt(index);
		}

		internal static void FillRandomBytes<T0>(T0 generator, byte[] buffer, short token1, int token2) where T0 : System.Security.Cryptography.RandomNumberGenerator
		{
			// The tokens choose the method. For example, token1 4 and token2 32 give 4 XOR 32 =
			// 36, so the buffer is filled with non-zero bytes. Any other combination uses
			// GetBytes.
			if (((token2 ^ token1) - 36) == 0)
			{
				generator.GetNonZeroBytes(buffer);
			}
			else
			{
				generator.GetBytes(buffer);
			}
		}

		internal sealed class ContextHolder
		{
			internal StoreCertificate Certificate;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct WordBuffer
		{
			internal uint[] E;
		}
	}
}
