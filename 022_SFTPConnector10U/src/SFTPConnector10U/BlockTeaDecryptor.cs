/*
 * Decrypts on the base transform's feedback register with the Block TEA core. It passes the IV
 * length as the block size, so the register holds as many words as the IV.
 */
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class BlockTeaDecryptor : CipherTransformBase
	{
		internal BlockTeaDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode pad) : base(iv, iv.Length, iv.Length, mode, pad)
		{
			BlockTeaCore.LoadKey(key, this.keyWords);
			this.isReusable = true;
			this.supportsMultiBlock = true;
		}

		protected override void ProcessBlock()
		{
			// CFB and OFB build a keystream by encrypting the register, so decryption in these
			// modes still runs EncryptWords.
			bool flag = this.cipherMode == CipherMode.CFB || this.cipherMode == CipherMode.OFB;
			if (flag)
			{
				BlockTeaCore.EncryptWords(this.feedbackRegister, this.keyWords);
				return;
			}
			BlockTeaCore.DecryptWords(this.feedbackRegister, this.keyWords);
		}

		private uint[] keyWords = new uint[4];
	}
}
