using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class Tea256Encryptor : BlockCipherEncryptorBase
	{
		private Nl.KeyState keyState;

		internal Tea256Encryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding)
		{
			keyState = new Nl.KeyState();
			keyState.l = new uint[40];
			k = new uint[1024];
			TeaKernel.K(key, keyState.l, k);
			N = true;
			ca = true;
		}

		protected override void ProcessBlock()
		{
			TeaKernel.J(cd, keyState.l, k);
		}
	}
}
