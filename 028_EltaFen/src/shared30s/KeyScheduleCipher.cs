using System.Security.Cryptography;

namespace shared30s
{
	internal sealed partial class KeyScheduleCipher : FeedbackCipherTransform
	{
			internal KeyScheduleCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
			{
				this.O = new uint[32];
				CipherKeyHelper.y(key, 0, this.O);
				ady = true;
				D = true;
			}

			protected override void ProcessBlock()
			{
				bool flag = this.aec != CipherMode.CFB && this.aec != CipherMode.OFB;
				if (flag)
				{
					CipherKeyHelper.f(aeb, this.O);
				}
				else
				{
					CipherKeyHelper.D(aeb, this.O);
				}
			}
	}
}
