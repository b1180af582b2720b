/*
 * An 8-byte-block transform on the FeedbackCipherTransform path. It derives o from the key with
 * Block64Keys.n and chooses between Block64Keys.i and Block64Keys.J by mode.
 */
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace shared30v
{
	internal sealed partial class KeyedFeedback64Cipher : FeedbackCipherTransform
	{
		internal KeyedFeedback64Cipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			if (cz == CipherMode.CFB || cz == CipherMode.OFB)
			{
				o = Block64Keys.n(key);
			}
			else
			{
				o = Block64Keys.n(key);
			}
			ct = true;
			cu = true;
		}

		protected override void EncryptBlock()
		{
			// CFB and OFB use Block64Keys.i, the same call AuthenticatedCipher64 makes on the
			// padded side; ECB and CBC use J.
			if (cz == CipherMode.CFB || cz == CipherMode.OFB)
			{
				Block64Keys.i(cx, o);
				return;
			}
			Block64Keys.J(cx, o);
		}

		internal static string GetFileSystemName(FileSystemInfo info, int token1, int token2)
		{
			return info.Name;
		}

		internal static int GetProcessId(Process process, int token1, int token2)
		{
			return process.Id;
		}
	}
}
