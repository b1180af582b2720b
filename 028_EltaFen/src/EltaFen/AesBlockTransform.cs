/*
 * Drives BlockTransformBase with 16-byte blocks, building round keys once and applying them to adj
 * on every block.
 */
using System.Security.Cryptography;

namespace EltaFen
{
	internal sealed partial class AesBlockTransform : BlockTransformBase
	{
		internal AesBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{
			this.keySchedule = new ExtendedCertificatesAndCertificates.Holder();
			this.roundKeys = new uint[64];
			this.keySchedule.Value = 10;
			// The returned count replaces the preset 10 and is passed back to U in S; the third
			// array is not kept.
			int rounds = AesCore.n(key, this.roundKeys, new uint[64]);
			this.keySchedule.Value = rounds;
			this.d = true;
			this.adg = true;
		}

		protected override void S()
		{
			AesCore.U(this.adj, this.roundKeys, this.keySchedule.Value);
		}
	}
}
