/*
 * Runs the HMAC inner and outer steps over a 64-byte block. NormalizeKey must shape the key first,
 * because ComputeHmac indexes exactly 64 key bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
namespace AS2Connector34y
{
	internal class HmacBase
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct HashState
		{
			internal int Rounds;

			internal byte[] Buffer;

			internal uint StateA;

			internal uint StateB;

			internal uint[] Words;
		}

		internal static byte[] ComputeHmac(HashAlgorithm hash, byte[] secret, byte[] message)
		{
			byte[] array = new byte[64];
			// 54 and 92 are the HMAC inner and outer pad bytes. secret must hold at least 64
			// bytes, or the indexing throws.
			for (int i = 0; i < 64; i++)
			{
				array[i] = (byte)(secret[i] ^ 54);
			}
			byte[] array2 = new byte[64];
			for (int i = 0; i < 64; i++)
			{
				array2[i] = (byte)(secret[i] ^ 92);
			}
			byte[] array3 = new byte[64 + message.Length];
			TimeUtilities.CopyArray(array, 0, array3, 0, 64);
			TimeUtilities.CopyArray(message, 0, array3, 64, message.Length);
			// The output of T over the inner pad block plus the message is appended to the outer
			// pad block, and T over that combined block is returned.
			byte[] array4 = HashComputer.T<HashAlgorithm>(hash, array3, 613, 544);
			byte[] array5 = new byte[64 + array4.Length];
			TimeUtilities.CopyArray(array2, 0, array5, 0, 64);
			TimeUtilities.CopyArray(array4, 0, array5, 64, array4.Length);
			return HashComputer.T<HashAlgorithm>(hash, array5, 983, 914);
		}

		internal static byte[] NormalizeKey(HashAlgorithm hash, byte[] key)
		{
			// Keys longer than 64 bytes are first passed through T. Shorter results are copied
			// into a zeroed 64-byte array, so any bytes past the key stay zero.
			if (key.Length > 64)
			{
				key = HashComputer.T<HashAlgorithm>(hash, key, 76, 9);
			}
			byte[] array = new byte[64];
			TimeUtilities.CopyArray(key, 0, array, 0, MelmeTro.As2connectorOps.CheckLicense.MinOf(64, key.Length, 'Ƞ', 532));
			return array;
		}
	}
}
