/*
 * Drives FeedbackTransformBase with 8-byte blocks using TripleDesBlockTransform's three-part key
 * layout.
 */
using System.Security.Cryptography;

namespace EltaFen
{
	internal sealed partial class TripleDesFeedbackTransform : FeedbackTransformBase
	{
		internal TripleDesFeedbackTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.keyPart1 = new uint[32];
			this.keyPart2 = new uint[32];
			this.keyPart3 = new uint[32];
			BlockOps.p(key, 0, this.keyPart1);
			BlockOps.p(key, 8, this.keyPart2);
			// With a 16-byte key the third part shares keyPart1's array instead of reading offset
			// 16.
			if (key.Length == 24)
			{
				this.keyPart3 = new uint[32];
				BlockOps.p(key, 16, this.keyPart3);
			}
			else
			{
				this.keyPart3 = this.keyPart1;
			}
			this.d = true;
			this.adg = true;
		}

		protected override void y()
		{
			// CFB and OFB run the running block through EncryptBlock in both directions, so only
			// the other modes need DecryptBlock.
			if (this.adl == CipherMode.CFB || this.adl == CipherMode.OFB)
			{
				CipherBlockOps.EncryptBlock(this.adj, this.keyPart1, this.keyPart2, this.keyPart3);
			}
			else
			{
				CipherBlockOps.DecryptBlock(this.adj, this.keyPart1, this.keyPart2, this.keyPart3);
			}
		}
	}
}
