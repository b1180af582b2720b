/*
 * Applies and removes PKCS#1 v1.5 type 1 and type 2 padding around raw RSA exponentiation. Modulus
 * and exponent arrive as byte arrays. The public entry points wrap them as BigIntegerValue numbers
 * with sign 1 and pass them to the private block routines. Those routines compute blockLength as
 * the modulus size in whole bytes. Each failure raises ProtocolException with code 220.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;


namespace QuadeRix {
	internal sealed class RsaPkcs1Padding {
		public static byte[] Decrypt(byte[] cipherText, byte[] modulus, byte[] exponent) {
			return DecryptBlock(cipherText, new BigIntegerValue(1, modulus), new BigIntegerValue(1, exponent));
		}

		private static byte[] DecryptBlock(byte[] data, BigIntegerValue modulus, BigIntegerValue exponent) {
			// A 2048-bit modulus gives (2048 + 7) / 8 = 256 bytes; a 1025-bit one rounds up to
			// 129.
			int blockLength = (modulus.BitLength() + 7) / 8;
			BigIntegerValue value = new BigIntegerValue(1, data);

			if (value.CompareTo(modulus) != -1) {
				throw new ProtocolException(220, "RSA Error: Encrypted data is greater than modulus.");
			}

			byte[] block = (value.ModPow(exponent, modulus)).ToByteArray();

			// A well-formed block starts with 0x00, which the byte array drops, so 255 bytes are
			// expected for a 256-byte modulus. Any other length above blockLength - 11 is
			// rejected. A result of blockLength - 11 bytes or fewer is returned as is, without
			// unpadding.
			if (block.Length != blockLength - 1) {
				if (block.Length > blockLength - 11) {
					string message = "RSA Error: Inadequate amount of padding in encrypted message.";

					if (block[0] > 2) {
						message = "RSA Error: cipher text may not have been created using the public key corresponding to the specified private key data.";
					}

					throw new ProtocolException(220, message);
				}

				return block;
			}

			if (block[0] > 2) {
				throw new ProtocolException(220, "RSA Error: Incorrect encryption-block formatting.");
			}

			// block[0] is the type byte, and the scan looks for the zero delimiter that ends the
			// padding. i < 9 means fewer than eight padding bytes sit at indexes 1 to i - 1. With
			// the delimiter at index 20, the data is block[21..].
			int i = 1;

			while (i < block.Length && block[i] != 0) {
				i++;
			}

			if (i < 9) {
				throw new ProtocolException(220, "RSA Error: Inadequate amount of padding in encrypted message.");
			} else if (i == block.Length) {
				throw new ProtocolException(220, "RSA Error: No delimiter between padding and encrypted data found.");
			} else {
				byte[] array = new byte[block.Length - i - 1];
				ArrayUtil.A(block, i + 1, array, 0, array.Length);
				return array;
			}
		}

		public static byte[] EncryptWithPadding(byte[] payload, byte[] modulus, byte[] exponent, bool fPrivate) {
			return EncryptBlock(payload, new BigIntegerValue(1, modulus), new BigIntegerValue(1, exponent), fPrivate);
		}

		private static byte[] EncryptBlock(byte[] data, BigIntegerValue modulus, BigIntegerValue exponent, bool privateKey) {
			int blockLength = (modulus.BitLength() + 7) / 8;
			// With a 128-byte modulus and 20 data bytes, padLength is 128 - 3 - 20 = 105. The
			// block is then 0x00, the type byte, 105 padding bytes, the 0x00 delimiter at index
			// 107 and the data at 108 to 127, which fills it exactly.
			int padLength = blockLength - 3 - data.Length;

			if (padLength < 8) {
				throw new ProtocolException(220, "Cannot apply RSA encryption: data is too long.");
			}

			byte[] block = new byte[blockLength];
			block[0] = 0;

			if (privateKey) {
				block[1] = 1;

				for (int i = 0; i < padLength; i++) {
					block[2 + i] = 255;
				}
			} else {
				block[1] = 2;
				RandomSource random = new RandomSource();

				// Adding 1 keeps each random padding byte non-zero when NextInt(255) yields 0 to
				// 254, since a zero would be read as the delimiter.
				for (int i = 0; i < padLength; i++) {
					block[2 + i] = (byte)(random.NextInt(255) + 1);
				}
			}

			block[2 + padLength] = 0;
			ArrayUtil.A(data, 0, block, 3 + padLength, data.Length);
			BigIntegerValue value = new BigIntegerValue(1, block);
			BigIntegerValue result = value.ModPow(exponent, modulus);
			byte[] array = result.ToByteArray();

			// The result is brought to exactly blockLength bytes. A leading 0x00 sign byte is
			// stripped from a blockLength + 1 array, and a short result is left-padded with zeros.
			if (array.Length == blockLength + 1) {
				if (array[0] == 0) {
					byte[] array2 = new byte[array.Length - 1];
					ArrayUtil.A(array, 1, array2, 0, array2.Length);
					array = array2;
				}
			} else if (array.Length < blockLength) {
				byte[] array2 = new byte[blockLength];

				for (int i = 0; i < blockLength - array.Length; i++) {
					array2[i] = 0;
				}

				ArrayUtil.A(array, 0, array2, blockLength - array.Length, array.Length);
				array = array2;
			} else if (array.Length > blockLength) {
				throw new ProtocolException(220, "Length mismatch!");
			}

			return array;
		}
	}
}
