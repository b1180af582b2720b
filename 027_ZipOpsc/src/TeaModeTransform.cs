/*
 * Transforms 8-byte Blocks in place with TeaCore. CFB and OFB call the forward EncryptBlock
 * because those modes only run the cipher forward, and all other modes call DecryptBlock. The four
 * key words are stored in the WorkTable of a TarEntry.ChecksumBuffer.
 */
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class TeaModeTransform : ModeTransformBase
	{
		private TarEntry.ChecksumBuffer keySchedule;

		private int roundCount;

		internal TeaModeTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int rounds)
			: base(iv, 8, 8, mode, padding)
		{
			keySchedule = new TarEntry.ChecksumBuffer();
			keySchedule.WorkTable = new uint[4];
			roundCount = 32;
			TeaCore.LoadKey(key, keySchedule.WorkTable);
			roundCount = rounds;
			Reusable = true;
			MultiBlock = true;
		}

		protected override void ProcessRounds()
		{
			if (ChainMode == CipherMode.CFB || ChainMode == CipherMode.OFB)
			{
				TeaCore.EncryptBlock(Block, keySchedule.WorkTable, roundCount);
			}
			else
			{
				TeaCore.DecryptBlock(Block, keySchedule.WorkTable, roundCount);
			}
		}
	}
}
