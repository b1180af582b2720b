using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class TeaModeTransform : ModeTransformBase
	{
		private TarEntry.ChecksumBuffer keySchedule;

		internal TeaModeTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int rounds)
			: base(iv, 8, 8, mode, padding)
		{
			keySchedule = new TarEntry.ChecksumBuffer();
			keySchedule.WorkTable = new uint[4];
			co = 32;
			TeaCore.LoadKey(key, keySchedule.WorkTable);
			co = rounds;
			N = true;
			ca = true;
		}

		protected override void TransformBlocks()
		{
			if (cf == CipherMode.CFB || cf == CipherMode.OFB)
			{
				TeaCore.EncryptBlock(cd, keySchedule.WorkTable, co);
			}
			else
			{
				TeaCore.DecryptBlock(cd, keySchedule.WorkTable, co);
			}
		}
	}
}
