/*
 * An 8-byte-block transform on the padded path. The constructor fills the 32-entry table o from
 * the key once, and every block reuses it.
 */
using System.Security.Cryptography;

namespace shared30v
{
	internal sealed partial class Cipher64Encryptor : PaddedCipherTransform
	{
		internal Cipher64Encryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			o = new uint[32];
			Block64Core.h(key, 0, o);
			ct = true;
			cu = true;
		}

		protected override void EncryptBlock()
		{
			Block64Core.w(cx, o);
		}
	}
}
