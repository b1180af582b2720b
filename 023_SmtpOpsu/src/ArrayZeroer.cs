using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	/// <summary>
	/// Shared helpers of the cipher, hash and key code: algorithms by name, random bytes, key size
	/// checks, the unsigned bytes of a BigNum and the prime search of DSA key generation.
	/// </summary>
	internal sealed partial class ArrayZeroer
	{
		internal static void SetCipherIV(SymmetricAlgorithm algorithm, byte[] iv)
		{
			algorithm.IV = iv;
		}

		internal static void SetCipherKey(SymmetricAlgorithm algorithm, byte[] key)
		{
			algorithm.Key = key;
		}

		internal static byte[] GenerateKey(SymmetricAlgorithm algorithm)
		{
			algorithm.GenerateKey();
			return algorithm.Key;
		}

		internal static void SetHmacKey(KeyedHashAlgorithm hmac, byte[] key)
		{
			hmac.Key = key;
		}

		/// <summary>
		/// The HMAC over the named hash, such as "SHA1" or "SHA256".
		/// </summary>
		internal static KeyedHashAlgorithm CreateKeyedHash(string hashName)
		{
			return KeyedHashAlgorithm.Create("HMAC" + hashName);
		}

		internal static AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
		{
			return AsymmetricAlgorithm.Create(name);
		}

		internal static void SetRsaKeySize(RSA rsa, int keySize)
		{
			rsa.KeySize = keySize;
		}

		private static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();

		internal static byte[] GetRandomBytes(int count)
		{
			byte[] bytes = new byte[count];
			Random.GetBytes(bytes);
			return bytes;
		}

		internal static byte[] CreateRandomBytes(int count)
		{
			return GetRandomBytes(count);
		}

		internal static byte[] GetRandomBytes(RandomNumberGenerator random, int count)
		{
			byte[] bytes = new byte[count];
			random.GetBytes(bytes);
			return bytes;
		}

		internal static RandomNumberGenerator CreateRandomNumberGenerator(string name)
		{
			return RandomNumberGenerator.Create(name);
		}

		internal static void FillRandomBytes(RandomNumberGenerator random, byte[] data)
		{
			random.GetBytes(data);
		}

		internal static void FillRandom(RandomNumberGenerator random, byte[] data, int offset, int count)
		{
			byte[] bytes = GetRandomBytes(random, count);
			Array.Copy(bytes, 0, data, offset, count);
		}

		/// <summary>
		/// Fills count bytes from offset with random bytes (the padding of PKCS #1 blocks).
		/// </summary>
		internal static void FillRandom(byte[] data, int offset, int count)
		{
			FillRandom(Random, data, offset, count);
		}

		internal static HashAlgorithm CreateHashAlgorithm(string name)
		{
			return HashAlgorithm.Create(name);
		}

		internal static object GetHashValue(HashAlgorithm hash)
		{
			return hash.Hash;
		}

		internal static int GetHashSize(HashAlgorithm hash)
		{
			return hash.HashSize;
		}

		internal static long ShiftRight(long value, int bits)
		{
			return value >> bits;
		}

		internal static long ShiftRightUnsigned(long value, int bits)
		{
			return (long)((ulong)value >> bits);
		}

		internal static SymmetricAlgorithm CreateAlgorithm(string name)
		{
			return SymmetricAlgorithm.Create(name);
		}

		internal static void SetMode(SymmetricAlgorithm algorithm, CipherMode mode)
		{
			algorithm.Mode = mode;
		}

		internal static void SetPadding(SymmetricAlgorithm algorithm, PaddingMode padding)
		{
			algorithm.Padding = padding;
		}

		internal static void SetEffectiveKeySize(SymmetricAlgorithm algorithm, int bits)
		{
			((RC2)algorithm).EffectiveKeySize = bits;
		}

		internal static bool IsLegalKeySize(KeySizes[] legalSizes, int size)
		{
			foreach (KeySizes sizes in legalSizes)
			{
				if (size >= sizes.MinSize && size <= sizes.MaxSize && (sizes.SkipSize == 0 ? size == sizes.MinSize : (size - sizes.MinSize) % sizes.SkipSize == 0))
					return true;
			}
			return false;
		}

		internal static void ThrowIllegalKeySize(KeySizes[] legalSizes)
		{
			throw new CryptographicException("Illegal key size.");
		}

		/// <summary>
		/// The magnitude big-endian, without the sign byte that ToByteArray puts before a leading
		/// byte of 0x80 or more.
		/// </summary>
		internal static byte[] GetBytes(BigNum value)
		{
			byte[] bytes = value.ToByteArray();
			if (bytes.Length > 1 && bytes[0] == 0)
			{
				byte[] magnitude = new byte[bytes.Length - 1];
				Array.Copy(bytes, 1, magnitude, 0, magnitude.Length);
				return magnitude;
			}
			return bytes;
		}

		internal static byte[] CloneBytes(byte[] data)
		{
			return (byte[])data.Clone();
		}

		/// <summary>
		/// A probable prime p from min to max with p mod modulus == residue, searched upward from
		/// a random start; null when none is found before max or within 4096 candidates.
		/// </summary>
		internal static BigNum FindPrime(BigNum min, BigNum max, BigNum residue, BigNum modulus, Random random)
		{
			BigNum start = min.Add(new BigNum(max.Subtract(min).BitLength() + 8, random).Mod(max.Subtract(min).Add(BigNum.One)));
			BigNum candidate = start.Subtract(start.Mod(modulus)).Add(residue);
			if (candidate.CompareTo(min) < 0)
				candidate = candidate.Add(modulus);
			BigNum two = BigNum.ValueOf(2);
			if (candidate.Mod(two).Signum() == 0)
				candidate = candidate.Add(modulus);
			BigNum step = modulus.Mod(two).Signum() == 0 ? modulus : modulus.Multiply(two);
			for (int tries = 0; tries < 4096 && candidate.CompareTo(max) <= 0; tries++, candidate = candidate.Add(step))
			{
				if (candidate.IsProbablePrime(100, random))
					return candidate;
			}
			return null;
		}
	}
}
