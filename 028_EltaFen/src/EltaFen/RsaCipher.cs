/*
 * Encrypt builds a PKCS#1 v1.5 style block (0, type byte, padding, 0, data) and sizes its output
 * to the modulus byte length. Decrypt reverses this, checking the type byte, padding count and
 * zero delimiter. Errors are thrown as ArchiveException with code 220.
 */
using System.IO;

namespace EltaFen
{
	internal sealed class RsaCipher
	{
		// Encryption/Decryption Methods
		public static byte[] Decrypt(byte[] data, byte[] modulus, byte[] exponent)
		{
			return DecryptBlock(data, new BigNumber(1, modulus), new BigNumber(1, exponent));
		}

		private static byte[] DecryptBlock(byte[] data, BigNumber modulus, BigNumber exponent)
		{
			// Rounds modulus.dr() up to whole bytes: 1024 gives 128, 1020 also gives 128.
			int length = (modulus.dr() + 7) / 8;
			BigNumber input = new BigNumber(1, data);
			if (input.ux(modulus) != -1)
			{
				throw new ArchiveException(220, "RSA Error: Encrypted data is greater than modulus.");
			}

			byte[] block = input.L(exponent, modulus).dl();
			// Only a block of length-1 bytes is parsed as padded. Any other size up to length-11
			// is returned unchanged, and larger ones are rejected.
			if (block.Length != length - 1)
			{
				if (block.Length > length - 11)
				{
					string message = "RSA Error: Inadequate amount of padding in encrypted message.";
					if (block[0] > 2)
					{
						message = "RSA Error: cipher text may not have been created using the public key corresponding to the specified private key data.";
					}

					throw new ArchiveException(220, message);
				}

				return block;
			}

			if (block[0] > 2)
			{
				throw new ArchiveException(220, "RSA Error: Incorrect encryption-block formatting.");
			}

			int index = 1;
			while (index < block.Length && block[index] != 0)
			{
				index++;
			}

			// Bytes 1 to index-1 are padding, so index 9 is the minimum of eight padding bytes.
			if (index < 9)
			{
				throw new ArchiveException(220, "RSA Error: Inadequate amount of padding in encrypted message.");
			}

			if (index == block.Length)
			{
				throw new ArchiveException(220, "RSA Error: No delimiter between padding and encrypted data found.");
			}

			byte[] result = new byte[block.Length - index - 1];
			ArrayCopier.w(block, index + 1, result, 0, result.Length);
			return result;
		}

		public static byte[] Encrypt(byte[] data, byte[] modulus, byte[] exponent, bool sign)
		{
			return EncryptBlock(data, new BigNumber(1, modulus), new BigNumber(1, exponent), sign);
		}

		private static byte[] EncryptBlock(byte[] data, BigNumber modulus, BigNumber exponent, bool sign)
		{
			int length = (modulus.dr() + 7) / 8;
			// Three bytes go to the leading 0, type and delimiter. With length 128, data of up to
			// 117 bytes leaves the eight required padding bytes.
			int padLength = length - 3 - data.Length;
			if (padLength < 8)
			{
				throw new ArchiveException(220, "Cannot apply RSA encryption: data is too long.");
			}

			byte[] block = new byte[length];
			block[0] = 0;
			if (sign)
			{
				block[1] = 1;
				for (int index = 0; index < padLength; index++)
				{
					block[2 + index] = 255;
				}
			}
			else
			{
				block[1] = 2;
				CharLookup random = new CharLookup();
				// Padding bytes must be nonzero because DecryptBlock treats the first zero after
				// the type byte as the delimiter.
				for (int index = 0; index < padLength; index++)
				{
					block[2 + index] = (byte)(random.v(255) + 1);
				}
			}

			block[2 + padLength] = 0;
			ArrayCopier.w(data, 0, block, 3 + padLength, data.Length);
			byte[] result = new BigNumber(1, block).L(exponent, modulus).dl();
			// Brings the output to length bytes. A single extra leading zero is dropped, and a
			// 126-byte result for length 128 gets two zero bytes in front.
			if (result.Length == length + 1)
			{
				if (result[0] == 0)
				{
					byte[] trimmed = new byte[result.Length - 1];
					ArrayCopier.w(result, 1, trimmed, 0, trimmed.Length);
					result = trimmed;
				}
			}
			else if (result.Length < length)
			{
				byte[] padded = new byte[length];
				for (int index = 0; index < length - result.Length; index++)
				{
					padded[index] = 0;
				}

				ArrayCopier.w(result, 0, padded, length - result.Length, result.Length);
				result = padded;
			}
			else if (result.Length > length)
			{
				throw new ArchiveException(220, "Length mismatch!");
			}

			return result;
		}

		public RsaCipher()
		{
		}

		/// <summary>
		/// Directory.Delete with only a path removes an empty directory and throws if it is not
		/// empty. d and e are unused.
		/// </summary>
		internal static void DeleteDirectory<T0>(T0 path, short d, int e) where T0 : class
		{
			Directory.Delete((string)(object)path);
		}
	}
}
