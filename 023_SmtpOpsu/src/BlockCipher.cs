using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace SmtpOpsu
{
	/// <summary>
	/// The CAST-128 block core BlockCipherAlgorithm's transforms run (64-bit blocks, keys of 40 to
	/// 128 bits, 12 rounds up to 80 bits, else 16), over BouncyCastle's Cast5Engine.
	/// </summary>
	internal static class BlockCipher
	{
		/// <summary>Keeps the key (zero-padded to 16 bytes) in keyCopy; returns the round count.</summary>
		internal static int SetupKeySchedule(byte[] key, uint[] schedule, byte[] keyCopy)
		{
			System.Array.Clear(keyCopy, 0, keyCopy.Length);
			System.Array.Copy(key, keyCopy, System.Math.Min(key.Length, keyCopy.Length));
			return key.Length <= 10 ? 12 : 16;
		}

		internal static void EncryptBlock(byte[] block, uint[] schedule, byte[] keyCopy, int rounds)
		{
			Process(true, block, keyCopy, rounds);
		}

		internal static void DecryptBlock(byte[] block, uint[] schedule, byte[] keyCopy, int rounds)
		{
			Process(false, block, keyCopy, rounds);
		}

		// Cast5Engine picks 12 rounds for keys of up to 10 bytes, so the key is passed at that length then.
		private static void Process(bool encrypt, byte[] block, byte[] keyCopy, int rounds)
		{
			Cast5Engine engine = new Cast5Engine();
			engine.Init(encrypt, new KeyParameter(keyCopy, 0, rounds == 12 ? 10 : 16));
			engine.ProcessBlock(block, 0, block, 0);
		}
	}
}
