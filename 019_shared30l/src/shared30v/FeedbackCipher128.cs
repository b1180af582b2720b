/*
 * A 16-byte-block transform on the FeedbackCipherTransform path. It builds q from the key in one
 * of two ways, chosen by mode, and EncryptBlock uses the matching block call.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace shared30v
{
	internal sealed partial class FeedbackCipher128 : FeedbackCipherTransform
	{
		internal FeedbackCipher128(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{
			q = new uint[64];
			ec = 10;
			// CFB and OFB hand q to CipherCore.A as its second argument, as Cipher128Encryptor
			// does with dy; ECB and CBC hand it as the third. EncryptBlock must apply the same
			// mode test so that q is paired with S or G.
			if (cz == CipherMode.CFB || cz == CipherMode.OFB)
			{
				ec = CipherCore.A(key, q, new uint[64]);
			}
			else
			{
				ec = CipherCore.A(key, new uint[64], q);
			}
			ct = true;
			cu = true;
		}

		protected override void EncryptBlock()
		{
			if (cz == CipherMode.CFB || cz == CipherMode.OFB)
			{
				CipherCore.S(cx, q, ec);
				return;
			}
			CipherCore.G(cx, q, ec);
		}

		internal static string GetCertificateSubject(X509Certificate certificate, int token1, int token2)
		{
			// Subject is the certificate's distinguished name as a single string.
			return certificate.Subject;
		}

		internal static StringBuilder InsertText(StringBuilder builder, int index, string text, int token1, int token2)
		{
			return builder.Insert(index, text);
		}
	}
}
