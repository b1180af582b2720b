/*
 * Encrypts each block in place on the feedback register with EncryptWords. The block length comes
 * from the IV.
 */
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class BlockTeaEncryptor : CipherModeTransform
	{
		internal BlockTeaEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode pad) : base(iv, iv.Length, iv.Length, mode, pad)
		{
			this.keyWords = new uint[4];
			// The key must have at least 16 bytes, and LoadKey reads exactly four big-endian words
			// from them.
			BlockTeaCore.LoadKey(key, this.keyWords);
			this.isReusable = true;
			this.supportsMultiBlock = true;
		}

		protected override void EncryptBlock()
		{
			BlockTeaCore.EncryptWords(this.feedbackRegister, this.keyWords);
		}

		private uint[] keyWords = new uint[4];
	}
}
