/*
 * Drives FeedbackTransformBase with 8-byte blocks, filling 32 key words from offset 0 and running
 * v for CFB and OFB, as WordBlockTransform does, or q otherwise.
 */
using System.Security.Cryptography;

namespace EltaFen
{
	internal sealed partial class WordFeedbackTransform : FeedbackTransformBase
	{
		internal WordFeedbackTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.keyWords = new uint[32];
			BlockOps.p(key, 0, this.keyWords);
			this.d = true;
			this.adg = true;
		}

		protected override void y()
		{
			if (this.adl == CipherMode.CFB || this.adl == CipherMode.OFB)
			{
				BlockOps.v(this.adj, this.keyWords);
			}
			else
			{
				BlockOps.q(this.adj, this.keyWords);
			}
		}
	}
}
