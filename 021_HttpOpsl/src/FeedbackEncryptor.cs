/*
 * Pairs the cipher core with FeedbackTransformBase's inverse-direction mode code, using 16-byte
 * blocks. For CFB and OFB it keeps the schedule ExpandKey writes to its second argument and runs
 * EncryptBlock, since these modes only run the cipher forward. For every other mode it keeps the
 * schedule written to the third argument and runs DecryptBlock.
 */
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal sealed class FeedbackEncryptor: FeedbackTransformBase
	{
		private uint[] keySchedule = new uint[64];

		private int rounds = 10;

		internal FeedbackEncryptor(byte[] c, byte[] d, CipherMode e, PaddingMode i): base(d, 16, 16, e, i)
		{
			bool flag = false;
			if (this.cipherMode != CipherMode.CFB && this.cipherMode != CipherMode.OFB)
			{
				flag = false;
			}
			else
			{
				flag = true;
			}
			if (flag)
			{
				this.rounds = AesCore.ExpandKey(c, this.keySchedule, new uint[64]);
			}
			else
			{
				this.rounds = AesCore.ExpandKey(c, new uint[64], this.keySchedule);
			}
			this.isReusable = true;
			this.canTransformMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			// This must pick the same branch as the constructor, because keySchedule matches
			// EncryptBlock only for CFB and OFB.
			if (this.cipherMode != CipherMode.CFB)
			{
				if (this.cipherMode != CipherMode.OFB)
				{
					AesCore.DecryptBlock(this.workBlock, this.keySchedule, this.rounds);
					return;
				}
			}
			AesCore.EncryptBlock(this.workBlock, this.keySchedule, this.rounds);
		}

		internal sealed class ChainInfo
		{
			internal HeaderReader Primary;

			internal StaticTable Secondary;

			internal StaticTable Fallback;

			internal int Mode;

			internal int Size;

			internal int Offset2;

			internal int Length;

			internal ChainInfo()
			{
			}
		}
	}
}
