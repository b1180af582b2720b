/*
 * Encrypts eight-byte blocks with single DES. It builds a 32-word key schedule from the key at
 * offset 0 when it is constructed, and reuses that schedule for every block the base transform
 * hands it.
 */
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class DesEncryptor : WordBlockTransform
	{
		private NetworkInfoBase.AddressBuffer keySchedule;

		internal DesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			object words = new uint[32];
			keySchedule.Words = words as uint[];
			DesCipher.CreateKeySchedule(key, 0, keySchedule.Words);
			reusable = true;
			multiBlock = true;
		}

		protected override void EncryptBlock()
		{
			DesCipher.EncryptBlock(registerBlock, keySchedule.Words);
		}
	}
}
