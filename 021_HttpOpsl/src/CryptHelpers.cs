using System;
using System.Security.Cryptography;

namespace HttpOpsl
{
	/// <summary>
	/// Crypto helpers the cipher, hash, RSA and DSA code call: random bytes, hash creation and
	/// results, unsigned big-endian bytes, key size checks and bit arithmetic.
	/// </summary>
	internal sealed class CryptoHelpers
	{
		/// <summary>Count random bytes from the cryptographic generator.</summary>
		internal static byte[] GetRandomBytes(int count)
		{
			byte[] bytes = new byte[count];
			using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
			{
				generator.GetBytes(bytes);
			}
			return bytes;
		}

		/// <summary>Count random bytes from the generator given.</summary>
		internal static byte[] GetRandomBytes(RandomNumberGenerator random, int count)
		{
			byte[] bytes = new byte[count];
			random.GetBytes(bytes);
			return bytes;
		}

		/// <summary>The hash algorithm of the name (SHA1, SHA256, SHA384, SHA512, MD5 ...).</summary>
		internal static HashAlgorithm CreateHashAlgorithm(string name)
		{
			HashAlgorithm algorithm = HashAlgorithm.Create(name);
			if (algorithm == null)
			{
				throw new CryptographicException("Unsupported hash algorithm: " + name);
			}
			return algorithm;
		}

		/// <summary>The value of a finished hash.</summary>
		internal static byte[] GetHashValue(HashAlgorithm hash)
		{
			return hash.Hash;
		}

		internal static int GetHashLength(HashAlgorithm hash)
		{
			return hash.Hash.Length;
		}

		/// <summary>The hash size in bits.</summary>
		internal static int GetHashSize(HashAlgorithm hash)
		{
			return hash.HashSize;
		}

		/// <summary>The number's magnitude as big-endian bytes, without a sign byte.</summary>
		internal static byte[] GetMagnitudeBytes(BigNumber value)
		{
			return TrimLeadingZeros(value.ToByteArray());
		}

		/// <summary>The bytes without their leading zero bytes (one zero byte is kept for zero).</summary>
		internal static byte[] TrimLeadingZeros(byte[] data)
		{
			int start = 0;
			while (start < data.Length - 1 && data[start] == 0)
			{
				start++;
			}
			byte[] result = new byte[data.Length - start];
			Array.Copy(data, start, result, 0, result.Length);
			return result;
		}

		/// <summary>Whether the key size is one of the legal sizes.</summary>
		internal static bool IsLegalKeySize(KeySizes[] legalSizes, int size)
		{
			foreach (KeySizes sizes in legalSizes)
			{
				if (size >= sizes.MinSize && size <= sizes.MaxSize && (sizes.SkipSize == 0 ? size == sizes.MinSize : (size - sizes.MinSize) % sizes.SkipSize == 0))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Throws the error of a key size outside the legal sizes.</summary>
		internal static void ThrowIllegalKeySize(KeySizes[] legalSizes)
		{
			throw new CryptographicException("Specified key is not a valid size for this algorithm.");
		}

		/// <summary>The count of shift-sized words that size bits take (WordCount(size, 6): 64-bit words).</summary>
		internal static int WordCount(int size, int shift)
		{
			return (size + (1 << shift) - 1) >> shift;
		}

		/// <summary>The value shifted right, zeros coming in at the top.</summary>
		internal static long ShiftRightUnsigned(long value, int shift)
		{
			return (long)((ulong)value >> shift);
		}
	}
}
