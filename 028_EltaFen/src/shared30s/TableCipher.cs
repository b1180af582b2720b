using System.Security.Cryptography;

namespace shared30s
{
	internal sealed partial class TableCipher : BlockCipherTransform
	{
		internal TableCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.N = new rh.F();
			this.N.d = Wl.M(key);
			this.ady = true;
			this.D = true;
		}

		protected override void ProcessBlock()
		{
			Wl.C(this.aeb, this.N.d);
		}
	}
}
