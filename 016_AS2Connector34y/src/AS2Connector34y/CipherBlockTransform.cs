using System.Security.Cryptography;

namespace AS2Connector34y
{
	internal sealed class CipherBlockTransform : BlockCipherTransform
	{

		private uint[] subKeys;


		internal CipherBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{

			// Sizes must match those in EncryptorBlock, since both pass their tables to the same
			// BlockCipherCore calls.
			subKeys = new uint[40];

			Mask = new uint[1024];
			BlockCipherCore.S(key, subKeys, Mask);

			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}


		protected override void ProcessBlock()
		{
			bool flag;

			// CFB and OFB run the block function the same way for both directions, so these modes
			// share EncryptorBlock's call.
			flag = (CipherModeValue == CipherMode.CFB) || (CipherModeValue == CipherMode.OFB);
			if (flag)
			{
				BlockCipherCore.E(Register, subKeys, Mask);
			}
			else
			{
				BlockCipherCore.h(Register, subKeys, Mask);
			}
		}
	}
}
