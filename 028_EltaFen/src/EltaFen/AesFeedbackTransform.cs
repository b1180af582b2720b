/*
 * Drives FeedbackTransformBase with 16-byte blocks: the constructor chooses which key array n
 * fills, and y chooses which routine runs on adj.
 */
using System.Security.Cryptography;

namespace EltaFen
{
	internal sealed partial class AesFeedbackTransform : FeedbackTransformBase
	{
		internal AesFeedbackTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{
			this.roundKeys = new uint[64];
			this.rounds = 10;
			// CFB and OFB take the array filled through n's second argument, as AesBlockTransform
			// does; y repeats this mode test so each array meets its own routine.
			if (this.adl == CipherMode.CFB || this.adl == CipherMode.OFB)
			{
				this.rounds = AesCore.n(key, this.roundKeys, new uint[64]);
			}
			else
			{
				this.rounds = AesCore.n(key, new uint[64], this.roundKeys);
			}
			this.d = true;
			this.adg = true;
		}

		protected override void y()
		{
			if (this.adl == CipherMode.CFB || this.adl == CipherMode.OFB)
			{
				AesCore.U(this.adj, this.roundKeys, this.rounds);
			}
			else
			{
				AesCore.e(this.adj, this.roundKeys, this.rounds);
			}
		}
	}
}
