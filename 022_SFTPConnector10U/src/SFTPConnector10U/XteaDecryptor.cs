/*
 * Decrypts 8-byte blocks on the feedback register. For each block it passes the stored key words,
 * round count and variant to Decipher, or to Encipher in CFB and OFB modes.
 */
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class XteaDecryptor : CipherTransformBase
	{
		internal XteaDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode pad, int rounds, int variant) : base(iv, 8, 8, mode, pad)
		{
			this.keyState = new BufferedReadStream.ValueBuffer();
			this.keyState.values = new uint[4];
			this.keyState.index = 32;
			this.RoundCount = 0;
			XteaCore.LoadKey(key, this.keyState.values);
			// index holds the round count and RoundCount holds the variant, replacing the 32 and 0
			// set above.
			this.keyState.index = rounds;
			this.RoundCount = variant;
			this.isReusable = true;
			this.supportsMultiBlock = true;
		}

		protected override void ProcessBlock()
		{
			// CFB and OFB build a keystream from the forward cipher, so these modes encipher even
			// when decrypting.
			bool flag = this.cipherMode == CipherMode.CFB || this.cipherMode == CipherMode.OFB;
			if (flag)
			{
				XteaCore.Encipher(this.feedbackRegister, this.keyState.values, this.keyState.index, this.RoundCount);
				return;
			}
			XteaCore.Decipher(this.feedbackRegister, this.keyState.values, this.keyState.index, this.RoundCount);
		}

		private BufferedReadStream.ValueBuffer keyState;
	}
}
