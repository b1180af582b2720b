using System.Security.Cryptography;

namespace SyleNia
{
	internal sealed class ModeAwareIntKeyCipher : ChainedCipherBase
	{
		internal ModeAwareIntKeyCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			bool useDecryption = cg != CipherMode.CFB && !(cg == CipherMode.OFB);
			if (!useDecryption)
			{
				w = YA.D(key);
			}
			else
			{
				w = YA.D(key);
			}
			E = true;
			I = true;
		}
		protected override void ProcessBlock()
		{
			bool useDecryption = cg != CipherMode.CFB && !(cg == CipherMode.OFB);
			if (!useDecryption)
			{
				YA.H(ce, w);
			}
			else
			{
				YA.G(ce, w);
			}
		}
		static ModeAwareIntKeyCipher()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
