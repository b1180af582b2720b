/*
 * Provides RC4 entry points that match the RC2 ones in signature but each throws at once, so any
 * RC4 use here fails unless another path is taken. ExpandMatch is an unrelated wrapper over
 * Match.Result.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace shared30l
{
	internal sealed class Rc4Unsupported
	{
		/// <summary>
		/// The arguments are never read; callers get the exception regardless of input.
		/// </summary>
		public static byte[] EncryptRc4(byte[] data, byte[] key)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static byte[] DecryptRc4(byte[] data, byte[] key)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static void EncryptStreamRc4(byte[] prefix, ByteStream input, ByteStream output, byte[] key, HashAlgorithm[] hashes)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static void DecryptStreamRc4(ByteStream input, ByteStream output, byte[] key)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static int GetRc4BlockSize(byte[] key, byte[] iv)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		internal static string ExpandMatch(Match match, string replacement, int tag1, int tag2)
		{
			// Result replaces substitution tokens such as $1 in replacement with the groups of
			// this match.
			return match.Result(replacement);
		}
	}
}
