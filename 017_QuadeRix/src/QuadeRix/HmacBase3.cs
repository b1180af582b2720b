/*
 * Computes an HMAC-style keyed hash over a 64-byte key block. NormalizeKey must first turn the raw
 * key into that block, because ComputeHmac reads keyBuffer[0] through keyBuffer[63] with no length
 * check. ComputeHmac XORs the block with the two pad constants and hashes the inner pad followed
 * by the message. It then hashes the outer pad followed by that inner result.
 */
using System.Security.Cryptography;
using MelmeTro;

namespace QuadeRix
{
	internal class HmacBase3
	{
		private const int BlockSize = 64;

		private const int InnerPad = 54;

		private const int OuterPad = 92;

		internal static byte[] ComputeHmac(HashAlgorithm hashAlgorithm, byte[] keyBuffer, byte[] message)
		{
			byte[] innerPad = new byte[BlockSize];
			for (int i = 0; i < BlockSize; i++)
			{
				innerPad[i] = (byte)(keyBuffer[i] ^ InnerPad);
			}
			byte[] outerPad = new byte[BlockSize];
			for (int i = 0; i < BlockSize; i++)
			{
				outerPad[i] = (byte)(keyBuffer[i] ^ OuterPad);
			}
			byte[] innerData = new byte[BlockSize + message.Length];
			ArrayUtil.A(innerPad, 0, innerData, 0, BlockSize);
			ArrayUtil.A(message, 0, innerData, BlockSize, message.Length);
			byte[] innerHash = (byte[])HashComputer.C<HashAlgorithm>(hashAlgorithm, innerData, 986, 911);
			byte[] outerData = new byte[BlockSize + innerHash.Length];
			ArrayUtil.A(outerPad, 0, outerData, 0, BlockSize);
			ArrayUtil.A(innerHash, 0, outerData, BlockSize, innerHash.Length);
			return (byte[])HashComputer.C<HashAlgorithm>(hashAlgorithm, outerData, 267, 350);
		}

		internal static byte[] NormalizeKey(HashAlgorithm hash, byte[] buffer)
		{
			byte[] array = new byte[BlockSize];
			// A key of 64 bytes or less is placed at the start of the new block, and the rest
			// stays zero; a 20-byte key, for example, is followed by 44 zero bytes. A longer key
			// is replaced by the value HashComputer.C returns for it.
			if (buffer.Length <= BlockSize)
			{
				ArrayUtil.A(buffer, 0, array, 0, buffer.Length);
			}
			else
			{
				byte[] digest = (byte[])HashComputer.C<HashAlgorithm>(hash, buffer, 316, 361);
				ArrayUtil.A(digest, 0, array, 0, digest.Length);
			}
			return array;
		}

		internal sealed class HmacState
		{
			internal string Name;

			internal int Size;

			internal int Length;
		}
	}
}
