/*
 * Drives FeedbackTransformBase with 8-byte blocks; the key is derived the same way in every mode,
 * and y runs p for CFB and OFB, as DesBlockTransform does, or J otherwise.
 */
using System.Security.Cryptography;

namespace EltaFen
{
	internal sealed partial class DesFeedbackTransform : FeedbackTransformBase
	{
		internal DesFeedbackTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			if (this.adl != CipherMode.CFB && this.adl != CipherMode.OFB)
			{
				this.key = DesCore.L(key);
			}
			else
			{
				this.key = DesCore.L(key);
			}
			this.d = true;
			this.adg = true;
		}

		protected override void y()
		{
			if (this.adl == CipherMode.CFB || this.adl == CipherMode.OFB)
			{
				DesCore.p(this.adj, this.key);
			}
			else
			{
				DesCore.J(this.adj, this.key);
			}
		}
	}
}
