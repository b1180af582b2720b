/*
 * Encrypts 16-byte blocks for the mode logic in ModeTransformBase: the constructor expands key c
 * into KeySchedule, and ProcessBlock runs AesCore.EncryptBlock in place on workBlock.
 */
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal sealed class BlockEncryptor: ModeTransformBase
	{
		internal BlockEncryptor(byte[] c, byte[] d, CipherMode e, PaddingMode i): base(d, 16, 16, e, i)
		{
			this.KeySchedule = new uint[64];
			this.Rounds = 10;
			// ProcessBlock uses the round count ExpandKey returns, which replaces the 10 assigned
			// just above.
			this.Rounds = AesCore.ExpandKey(c, this.KeySchedule, new uint[64]);
			this.isReusable = true;
			this.canTransformMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			AesCore.EncryptBlock(this.workBlock, this.KeySchedule, this.Rounds);
		}
	}
}
