/*
 * Drives BlockTransformBase with 8-byte blocks, deriving key once through L and applying it to adj
 * per block.
 */
using System.Security.Cryptography;

namespace EltaFen
{
	internal sealed partial class DesBlockTransform : BlockTransformBase
	{
		internal DesBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.key = DesCore.L(key);
			this.d = true;
			this.adg = true;
		}

		protected override void S()
		{
			DesCore.p(this.adj, this.key);
		}
	}
}
