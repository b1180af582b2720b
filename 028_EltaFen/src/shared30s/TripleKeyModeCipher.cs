using System.Security.Cryptography;

namespace shared30s
{
	internal sealed partial class TripleKeyModeCipher : FeedbackCipherTransform
	{
		internal TripleKeyModeCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.s = new uint[32];
			this.y = new uint[32];
			this.r = new uint[32];
			CipherKeyHelper.y(key, 0, this.s);
			CipherKeyHelper.y(key, 8, this.y);
			bool flag = key.Length == 24;
			if (flag)
			{
				this.r = new uint[32];
				CipherKeyHelper.y(key, 16, this.r);
			}
			else
			{
				this.r = this.s;
			}
			this.ady = true;
			this.D = true;
		}

		protected override void ProcessBlock()
		{
			bool flag = this.aec != CipherMode.CFB && this.aec != CipherMode.OFB;
			if (flag)
			{
				hf.a(this.aeb, this.s, this.y, this.r);
			}
			else
			{
				hf.M(this.aeb, this.s, this.y, this.r);
			}
		}
	}
}
