using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class TeaModeTransform : ModeTransformBase
	{
		private TarEntry.ChecksumBuffer keySchedule;

		private int co;

		internal TeaModeTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int rounds)
			: base(iv, 8, 8, mode, padding)
		{
			keySchedule = new TarEntry.ChecksumBuffer();
			keySchedule.WorkTable = new uint[4];
			co = 32;
			TeaCore.LoadKey(key, keySchedule.WorkTable);
			co = rounds;
			Reusable = true;
			MultiBlock = true;
		}

		protected override void ProcessRounds()
		{
			if (ChainMode == CipherMode.CFB || ChainMode == CipherMode.OFB)
			{
				TeaCore.EncryptBlock(Block, keySchedule.WorkTable, co);
			}
			else
			{
				TeaCore.DecryptBlock(Block, keySchedule.WorkTable, co);
			}
		}
	}
}
