using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class Tea256Encryptor : BlockCipherEncryptorBase
	{
		internal static byte[] GetHashBytes<T0>(T0 hash, int key1, int key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.Hash;
		}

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
