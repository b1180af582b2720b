/*
 * The FeedbackCipherTransform counterpart of Triple64Encryptor. It builds the same three tables
 * from the same key offsets and uses Triple64Core.o for CFB and OFB and Triple64Core.h for ECB and
 * CBC.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace shared30v
{
	internal sealed partial class TripleFeedbackCipher : FeedbackCipherTransform
	{
		internal TripleFeedbackCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			o = new uint[32];
			h = new uint[32];
			w = new uint[32];
			Block64Core.h(key, 0, o);
			Block64Core.h(key, 8, h);
			// Any key length other than 24 makes w the same array as o, so the first and third
			// steps share one table.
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
			if (cz == CipherMode.CFB || cz == CipherMode.OFB)
			{
				Triple64Core.o(cx, o, h, w);
				return;
			}
			Triple64Core.h(cx, o, h, w);
		}

		internal static DateTime GetCertificateNotBefore(X509Certificate2 certificate, int token1, int token2)
		{
			// X509Certificate2.NotBefore is given in local time.
			return certificate.NotBefore;
		}
	}
}
