/*
 * An 8-byte-block transform on the padded path that uses three 32-entry tables built from key
 * bytes at offsets 0, 8 and, for a 24-byte key, 16. With any other key length the third table is
 * the same array as the first.
 */
using System.Security.Cryptography;

namespace shared30v
{
	internal sealed partial class Triple64Encryptor : PaddedCipherTransform
	{
		internal Triple64Encryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			o = new uint[32];
			h = new uint[32];
			w = new uint[32];
			Block64Core.h(key, 0, o);
			Block64Core.h(key, 8, h);
			if (key.Length == 24)
			{
				w = new uint[32];
				Block64Core.h(key, 16, w);
			}
			else
			{
				w = o;
			}
			ct = true;
			cu = true;
		}

		protected override void EncryptBlock()
		{
			Triple64Core.o(cx, o, h, w);
		}
	}
}
