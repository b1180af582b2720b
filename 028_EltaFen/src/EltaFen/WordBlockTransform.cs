/*
 * Drives BlockTransformBase with 8-byte blocks, filling 32 key words from offset 0 once and
 * applying them to adj through v.
 */
using System.Security.Cryptography;

namespace EltaFen
{
	internal sealed partial class WordBlockTransform : BlockTransformBase
	{
		internal WordBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.keyState = new RandomAccessFile.KeyBuffer();
			this.keyState.words = new uint[32];
			BlockOps.p(key, 0, this.keyState.words);
			this.d = true;
			this.adg = true;
		}

		protected override void S()
		{
			BlockOps.v(this.adj, this.keyState.words);
		}
	}
}
