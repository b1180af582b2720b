/*
 * Decrypts eight-byte blocks with single DES. The constructor builds a 32-word key schedule once
 * from the key at offset 0. The base class supplies the IV, the mode and the block it works on. In
 * CFB and OFB mode the block is encrypted instead of decrypted, because those modes run the cipher
 * forward on the feedback register in both directions.
 */
using System;
using System.Security.Cryptography;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class DesDecryptor : CipherDecryptorBase
	{
		private XRefEntry.WordBuffer keySchedule;

		internal DesDecryptor(byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode padding) : base(iv, 8, 8, cipherMode, padding)
		{
			System.Array words = new uint[32];
			keySchedule.Words = (object)words as uint[];
			DesCipher.CreateKeySchedule(key, 0, keySchedule.Words);
			reusable = true;
			multiBlock = true;
		}

		protected override void DecryptBlock()
		{
			// The decrypt direction is used only in modes other than CFB and OFB.
			bool blockDecrypt = mode != CipherMode.CFB && !(mode == CipherMode.OFB);
			if (!blockDecrypt)
			{
				DesCipher.EncryptBlock(registerBlock, keySchedule.Words);
			}
			else
			{
				DesCipher.DecryptBlock(registerBlock, keySchedule.Words);
			}
		}

		internal sealed class ContextHolder
		{
			internal RSBContext context;

			internal ContextHolder()
			{
			}
		}
	}
}
