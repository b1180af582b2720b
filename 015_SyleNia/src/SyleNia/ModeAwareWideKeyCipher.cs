using System.Security.Cryptography;

namespace SyleNia
{
	internal sealed class ModeAwareWideKeyCipher : ChainedCipherBase
	{
		internal ModeAwareWideKeyCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{
			o = new HmacSha1.HashBuffer();
			bool useDecryption;
			object words = new uint[64];
			o.Words = (uint[])words;
			int rounds = 10;
			o.Length = rounds;
			useDecryption = cg != CipherMode.CFB && !(cg == CipherMode.OFB);
			if (!useDecryption)
			{
				ModeAwareWideKeyCipher self = this;
				int expandedRounds = AesEngine.ExpandKey(key, o.Words, new uint[64]);
				self.o.Length = expandedRounds;
			}
			else
			{
				ModeAwareWideKeyCipher self = this;
				int expandedRounds = AesEngine.ExpandKey(key, new uint[64], o.Words);
				self.o.Length = expandedRounds;
			}
			E = true;
			I = true;
		}
		protected override void ProcessBlock()
		{
			bool useDecryption = cg != CipherMode.CFB && !(cg == CipherMode.OFB);
			if (!useDecryption)
			{
				AesEngine.EncryptBlock(ce, o.Words, o.Length);
			}
			else
			{
				AesEngine.DecryptBlock(ce, o.Words, o.Length);
			}
		}
		static ModeAwareWideKeyCipher()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
