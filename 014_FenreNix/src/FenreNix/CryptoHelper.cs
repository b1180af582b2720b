using System;
using System.Security.Cryptography;

namespace FenreNix
{
	/// <summary>
	/// The cipher, hash, key-size and random helpers that this part's ciphers, keys and archives
	/// call.
	/// </summary>
	internal static class CryptoHelper
	{
		private static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();

		/// <summary>
		/// The symmetric algorithm of the given name: "aes", "3des", "des" or "rc2".
		/// </summary>
		internal static SymmetricAlgorithm CreateAlgorithm(string name) {
			switch (name.ToLower()) {
				case "aes": return Aes.Create();
				case "3des": return TripleDES.Create();
				case "des": return DES.Create();
				case "rc2": return RC2.Create();
			}
			throw new CryptographicException("Unsupported symmetric algorithm \"" + name + "\".");
		}

		internal static void SetMode(SymmetricAlgorithm algorithm, CipherMode mode) {
			algorithm.Mode = mode;
		}

		internal static void SetPadding(SymmetricAlgorithm algorithm, PaddingMode padding) {
			algorithm.Padding = padding;
		}

		internal static void SetEffectiveKeySize(SymmetricAlgorithm algorithm, int bits) {
			((RC2) algorithm).EffectiveKeySize = bits;
		}

		/// <summary>
		/// The hash of a finished HashAlgorithm or HMAC.
		/// </summary>
		internal static int GetHashSize(HashAlgorithm hash) { return hash.HashSize; }

		internal static HashAlgorithm CreateHash(string name) { return HashAlgorithm.Create(name); }

		internal static byte[] GetHash(HashAlgorithm hash) {
			return hash.Hash;
		}

		internal static byte[] GetRandomBytes(int count) {
			return GetRandomBytes(Random, count);
		}

		internal static byte[] GetRandomBytes(RandomNumberGenerator random, int count) {
			byte[] bytes = new byte[count];
			random.GetBytes(bytes);
			return bytes;
		}

		internal static void FillRandom(byte[] buffer) {
			Random.GetBytes(buffer);
		}

		/// <summary>
		/// Fills count bytes from offset with random bytes (the padding of a packet).
		/// </summary>
		internal static void FillRandom(byte[] buffer, int offset, int count) {
			byte[] bytes = GetRandomBytes(count);
			Array.Copy(bytes, 0, buffer, offset, count);
		}

		internal static void SetNonZeroBytes(byte[] buffer, int offset, int count) {
			byte[] bytes = new byte[count];
			Random.GetNonZeroBytes(bytes);
			Array.Copy(bytes, 0, buffer, offset, count);
		}

		internal static byte[] ToUnsignedByteArray(BigIntegerWrapper value) {
			return value.ToByteArrayUnsigned();
		}

		internal static bool IsLegalKeySize(KeySizes[] legalSizes, int bits) {
			foreach (KeySizes sizes in legalSizes) {
				if (bits >= sizes.MinSize && bits <= sizes.MaxSize && (sizes.SkipSize == 0 ? bits == sizes.MinSize : (bits - sizes.MinSize) % sizes.SkipSize == 0)) {
					return true;
				}
			}
			return false;
		}

		internal static void ThrowInvalidKeySize(KeySizes[] legalSizes) {
			throw new CryptographicException("Specified key is not a valid size for this algorithm.");
		}
	}
}
