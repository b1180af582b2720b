using System.Runtime.CompilerServices;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace ZipOpsc
{
	/// <summary>
	/// The DES key schedule and block function of DesEncryptor and DesDecryptor, on BouncyCastle's
	/// DES engine (as 023's DesKeyScheduler): GenerateWorkingKey fills the 32-word schedule from
	/// the 8 key bytes at offset and keeps the engines made for it; EncryptBlock and DecryptBlock
	/// run the first 8 bytes of a block forward or backward with them, in place.
	/// </summary>
	internal sealed class DesCore : DesEngine
	{
		private static readonly ConditionalWeakTable<uint[], DesEngine[]> engines = new ConditionalWeakTable<uint[], DesEngine[]>();

		internal static void GenerateWorkingKey(byte[] key, int offset, uint[] workingKey)
		{
			byte[] keyBytes = new byte[8];
			System.Array.Copy(key, offset, keyBytes, 0, 8);
			int[] schedule = GenerateWorkingKey(true, keyBytes);
			for (int i = 0; i < 32; i++)
			{
				workingKey[i] = (uint)schedule[i];
			}
			DesEngine encryptor = new DesEngine();
			encryptor.Init(true, new KeyParameter(keyBytes));
			DesEngine decryptor = new DesEngine();
			decryptor.Init(false, new KeyParameter(keyBytes));
			engines.Remove(workingKey);
			engines.Add(workingKey, new DesEngine[] { encryptor, decryptor });
		}

		internal static void EncryptBlock(byte[] block, uint[] workingKey)
		{
			DesEngine[] pair;
			engines.TryGetValue(workingKey, out pair);
			pair[0].ProcessBlock(block, 0, block, 0);
		}

		internal static void DecryptBlock(byte[] block, uint[] workingKey)
		{
			DesEngine[] pair;
			engines.TryGetValue(workingKey, out pair);
			pair[1].ProcessBlock(block, 0, block, 0);
		}
	}

	/// <summary>
	/// DesCore for the triple DES transforms, which hold a block as two 32-bit words, low byte
	/// first: ExpandKey fills the schedule, C runs the block forward and G backward.
	/// </summary>
	internal static class KeyExpander
	{
		internal static void ExpandKey(byte[] key, int offset, uint[] workingKey)
		{
			DesCore.GenerateWorkingKey(key, offset, workingKey);
		}

		internal static void C(uint[] halves, uint[] workingKey)
		{
			Run(halves, workingKey, true);
		}

		internal static void G(uint[] halves, uint[] workingKey)
		{
			Run(halves, workingKey, false);
		}

		private static void Run(uint[] halves, uint[] workingKey, bool forward)
		{
			byte[] block = new byte[8];
			for (int i = 0; i < 8; i++)
			{
				block[i] = (byte)(halves[i >> 2] >> (8 * (i & 3)));
			}
			if (forward)
			{
				DesCore.EncryptBlock(block, workingKey);
			}
			else
			{
				DesCore.DecryptBlock(block, workingKey);
			}
			for (int i = 0; i < 2; i++)
			{
				halves[i] = (uint)(block[4 * i] | block[4 * i + 1] << 8 | block[4 * i + 2] << 16 | block[4 * i + 3] << 24);
			}
		}
	}
}
