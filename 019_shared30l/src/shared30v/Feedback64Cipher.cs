/*
 * An 8-byte-block transform on the FeedbackCipherTransform path. Its constructor fills o from the
 * key once, and the other static members each forward to one library call.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Threading;
using nsoftware.Sys.Internal.Public;

namespace shared30v
{
	internal sealed partial class Feedback64Cipher : FeedbackCipherTransform
	{
		internal Feedback64Cipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			o = new uint[32];
			Block64Core.h(key, 0, o);
			ct = true;
			cu = true;
		}

		protected override void EncryptBlock()
		{
			// CFB and OFB use Block64Core.w, the call Cipher64Encryptor makes, because those modes
			// apply the block function the same way in both directions. ECB and CBC use
			// Block64Core.Y.
			if (cz == CipherMode.CFB || cz == CipherMode.OFB)
			{
				Block64Core.w(cx, o);
				return;
			}
			Block64Core.Y(cx, o);
		}

		internal static object LookupHashtableEntry(Hashtable table, object key, int token1, int token2)
		{
			// The Hashtable indexer returns null for a missing key and throws for a null key.
			return table[key];
		}

		internal static void ImportRsaParameters(RSA rsa, RSAParameters parameters, int token1, int token2)
		{
			rsa.ImportParameters(parameters);
		}

		internal static string FormatErrorMessage(int errorCode, int token1, int token2)
		{
			return NSSystem.FormatMessage(errorCode);
		}

		internal static bool WaitForAllHandles(WaitHandle[] handles, int token1, int token2)
		{
			// WaitHandle.WaitAll waits with no timeout, and it throws if the array holds
			// duplicates or more than 64 handles.
			return WaitHandle.WaitAll(handles);
		}

		internal static long ParseInt64(string value, int token1, int token2)
		{
			// Convert.ToInt64 returns 0 for a null string and throws on text that is not a number
			// or lies outside the long range.
			return Convert.ToInt64(value);
		}
	}
}
