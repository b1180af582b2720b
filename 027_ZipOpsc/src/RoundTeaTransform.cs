/*
 * Encrypts 8-byte blocks in place with TeaCore.EncryptBlock, using four big-endian key words
 * loaded from the key and a round count chosen by the caller.
 */
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class RoundTeaTransform : BlockCipherEncryptorBase
	{
		private uint[] keySchedule = new uint[4];

		private int rounds = 32;

		internal RoundTeaTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int roundCount)
			: base(iv, 8, 8, mode, padding)
		{
			TeaCore.LoadKey(key, keySchedule);
			rounds = roundCount;
			Reusable = true;
			MultiBlock = true;
		}

		protected override void ProcessBlock()
		{
			TeaCore.EncryptBlock(Block, keySchedule, rounds);
		}
	}
}
