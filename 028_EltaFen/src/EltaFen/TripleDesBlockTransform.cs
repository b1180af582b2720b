/*
 * Drives BlockTransformBase with 8-byte blocks, turning the key into three word arrays passed to
 * EncryptBlock per block.
 */
using System.Security.Cryptography;

namespace EltaFen
{
	internal sealed partial class TripleDesBlockTransform : BlockTransformBase
	{
		internal TripleDesBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.keyPart1 = new uint[32];
			this.keyPart2 = new uint[32];
			this.keyPart3 = new uint[32];
			BlockOps.p(key, 0, this.keyPart1);
			BlockOps.p(key, 8, this.keyPart2);
			// A 24-byte key gives parts from offsets 0, 8 and 16; any other length, such as 16,
			// makes keyPart3 the same array as keyPart1.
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

		protected override void S()
		{
			CipherBlockOps.EncryptBlock(this.adj, this.keyPart1, this.keyPart2, this.keyPart3);
		}
	}
}
