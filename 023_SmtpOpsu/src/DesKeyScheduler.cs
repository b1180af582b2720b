using System.Runtime.CompilerServices;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace SmtpOpsu
{
	/// <summary>
	/// The DES key schedule and block function of DesEncryptor and DesDecryptor, handed on to
	/// BouncyCastle's DES engine: C fills the 32-word schedule from the key and keeps the engines
	/// made for it, H runs a block forward and c backward with them, each in place.
	/// </summary>
	internal sealed class DesKeyScheduler : DesEngine
	{
		private static readonly ConditionalWeakTable<uint[], DesEngine[]> engines = new ConditionalWeakTable<uint[], DesEngine[]>();

		internal static void C(byte[] key, int offset, uint[] subkeys)
		{
			byte[] keyBytes = new byte[8];
			System.Array.Copy(key, offset, keyBytes, 0, 8);
			int[] workingKey = GenerateWorkingKey(true, keyBytes);
			for (int i = 0; i < 32; i++)
			{
				subkeys[i] = (uint)workingKey[i];
			}
			DesEngine encryptor = new DesEngine();
			encryptor.Init(true, new KeyParameter(keyBytes));
			DesEngine decryptor = new DesEngine();
			decryptor.Init(false, new KeyParameter(keyBytes));
			engines.Remove(subkeys);
			engines.Add(subkeys, new DesEngine[] { encryptor, decryptor });
		}

		internal static void H(byte[] block, uint[] subkeys)
		{
			DesEngine[] pair;
			engines.TryGetValue(subkeys, out pair);
			pair[0].ProcessBlock(block, 0, block, 0);
		}

		internal static void c(byte[] block, uint[] subkeys)
		{
			DesEngine[] pair;
			engines.TryGetValue(subkeys, out pair);
			pair[1].ProcessBlock(block, 0, block, 0);
		}
	}
}
