/*
 * Unpacks an 8-byte block into two little-endian 32-bit words, passes them through three
 * KeyExpander calls with three keys, and packs them back in place. DecryptTriple takes the keys in
 * the opposite order, third to first, and swaps which of C and G is used at each step.
 */
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class TripleTeaCore : TeaAlgorithm
	{
		internal static void EncryptTriple(byte[] block, uint[] firstKey, uint[] secondKey, uint[] thirdKey)
		{
			uint[] halves = new uint[2];
			int pos = 0;
			for (int i = 0; i < 2; i++)
			{
				// Example: the bytes 01 02 03 04 give 0x04030201, and the masks keep each shifted
				// byte in its own lane.
				halves[i] = (uint)(block[pos++] & 255 | block[pos++] << 8 & 65280 | block[pos++] << 16 & 16711680) | (uint)block[pos++] << 24 & 4278190080u;
			}
			KeyExpander.C(halves, firstKey);
			KeyExpander.G(halves, secondKey);
			KeyExpander.C(halves, thirdKey);
			pos = 0;
			for (int i = 0; i < 2; i++)
			{
				// Writes each word back low byte first, which inverts the unpacking above.
				block[pos++] = (byte)halves[i];
				block[pos++] = (byte)(halves[i] >> 8);
				block[pos++] = (byte)(halves[i] >> 16);
				block[pos++] = (byte)(halves[i] >> 24);
			}
		}

		internal static void DecryptTriple(byte[] block, uint[] firstKey, uint[] secondKey, uint[] thirdKey)
		{
			uint[] halves = new uint[2];
			int pos = 0;
			for (int i = 0; i < 2; i++)
			{
				halves[i] = (uint)(block[pos++] & 255 | block[pos++] << 8 & 65280 | block[pos++] << 16 & 16711680) | (uint)block[pos++] << 24 & 4278190080u;
			}
			KeyExpander.G(halves, thirdKey);
			KeyExpander.C(halves, secondKey);
			KeyExpander.G(halves, firstKey);
			pos = 0;
			for (int i = 0; i < 2; i++)
			{
				block[pos++] = (byte)halves[i];
				block[pos++] = (byte)(halves[i] >> 8);
				block[pos++] = (byte)(halves[i] >> 16);
				block[pos++] = (byte)(halves[i] >> 24);
			}
		}

		public TripleTeaCore()
		{
		}

		internal sealed class CipherBuffer
		{
			internal byte[] Buffer;

			internal CipherBuffer()
			{
			}
		}
	}
}
