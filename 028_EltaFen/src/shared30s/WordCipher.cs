using System.Security.Cryptography;

namespace shared30s
{
	internal sealed partial class WordCipher : FeedbackCipherTransform
	{
			internal WordCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
			{
				bool flag = this.aec != CipherMode.CFB && this.aec != CipherMode.OFB;
				if (flag)
				{
					this.C = Wl.M(key);
				}
				else
				{
					this.C = Wl.M(key);
				}
				this.ady = true;
				this.D = true;
			}

			protected override void ProcessBlock()
			{
				bool flag = this.aec != CipherMode.CFB && this.aec != CipherMode.OFB;
				if (flag)
				{
					Wl.u(this.aeb, this.C);
				}
				else
				{
					Wl.C(this.aeb, this.C);
				}
			}
	}
}
