/*
 * An 8-byte-block transform on the padded path. The constructor turns the key into o once, and
 * each block in cx is then passed with o to Block64Keys.i.
 */
using System.Security.Cryptography;
using System.Web;

namespace shared30v
{
	internal sealed partial class AuthenticatedCipher64 : PaddedCipherTransform
	{
		internal AuthenticatedCipher64(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			o = Block64Keys.n(key);
			ct = true;
			cu = true;
		}

		protected override void EncryptBlock()
		{
			Block64Keys.i(cx, o);
		}

		internal static bool IsRequestAuthenticated(HttpRequest request, int token1, int token2)
		{
			return request.IsAuthenticated;
		}
	}
}
