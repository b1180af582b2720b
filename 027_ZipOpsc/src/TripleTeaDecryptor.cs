/*
 * Builds three 32-word key arrays from the 8-byte segments of a 16- or 24-byte key and runs each
 * 8-byte Block through TripleTeaCore, forward for CFB and OFB and inverse for other modes.
 */
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class TripleTeaDecryptor : ModeTransformBase
	{
		private uint[] firstKey;

		private uint[] secondKey;

		private KeyStore.KeyHolder thirdKey;

		internal TripleTeaDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding)
		{
			firstKey = new uint[32];
			secondKey = new uint[32];
			thirdKey.workingKey = new uint[32];
			KeyExpander.ExpandKey(key, 0, firstKey);
			KeyExpander.ExpandKey(key, 8, secondKey);
			if (key.Length == 24)
			{
				thirdKey.workingKey = new uint[32];
				KeyExpander.ExpandKey(key, 16, thirdKey.workingKey);
			}
			else
			{
				// With a 16-byte key the third key is the same array as the first, so segment 0 is
				// used twice.
				thirdKey.workingKey = firstKey;
			}
			Reusable = true;
			MultiBlock = true;
		}

		protected override void ProcessRounds()
		{
			if (ChainMode == CipherMode.CFB || ChainMode == CipherMode.OFB)
			{
				TripleTeaCore.EncryptTriple(Block, firstKey, secondKey, thirdKey.workingKey);
			}
			else
			{
				TripleTeaCore.DecryptTriple(Block, firstKey, secondKey, thirdKey.workingKey);
			}
		}
	}
}
