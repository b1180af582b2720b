/*
 * Wraps a cipher-mode transform whose per-block step passes the feedback register to
 * Cast128Algorithm.K, along with two key tables that the constructor fills once from the key.
 */
using MelmeTro;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace SFTPConnector10U
{
	internal sealed class BlockCipherTransform2 : CipherModeTransform
	{
		private uint[] maskingKeys;
		private byte[] rotationKeys;

		internal BlockCipherTransform2(byte[] k, byte[] iv, CipherMode m, PaddingMode p) : base(iv, 8, 8, m, p)
		{
			this.maskingKeys = new uint[16];
			this.rotationKeys = new byte[16];
			this.roundCount = 16;
			// The count returned by h replaces the 16 assigned just before, so K runs with that
			// returned value.
			this.roundCount = Cast128Algorithm.h(k, this.maskingKeys, this.rotationKeys);
			this.isReusable = true;
			this.supportsMultiBlock = true;
		}

		protected override void EncryptBlock()
		{
			Cast128Algorithm.K(this.feedbackRegister, this.maskingKeys, this.rotationKeys, this.roundCount);
		}
	}
}
