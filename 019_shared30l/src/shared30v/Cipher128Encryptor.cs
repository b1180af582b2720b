/*
 * A 16-byte-block transform on the padded path. The constructor fills dy from the key and keeps
 * the result of CipherCore.A in ea, and every block uses both.
 */
using System.Security.Cryptography;

namespace shared30v
{
	internal sealed partial class Cipher128Encryptor : PaddedCipherTransform
	{
		internal Cipher128Encryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{
			dy = new uint[64];
			ea = 10;
			ea = CipherCore.A(key, dy, new uint[64]);
			ct = true;
			cu = true;
		}

		protected override void EncryptBlock()
		{
			CipherCore.S(cx, dy, ea);
		}
	}
}
