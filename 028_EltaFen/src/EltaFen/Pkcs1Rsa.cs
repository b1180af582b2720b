/*
 * An RSA implementation on top of the framework's RSA base class that pads messages and hashes
 * itself and hands the big-number arithmetic to BigNumber. Encryption pads with OAEP or PKCS#1
 * type 2 into a modulus-sized buffer and passes it to ApplyPublicKey; decryption reverses this
 * through ApplyPrivateKey. Signing builds a 00 01 FF…FF 00 block around a DigestInfo prefix chosen
 * from the hash object or hash name, and verifying checks that layout byte by byte. The key is
 * held in the instance fields together with keyParts; ImportParameters fills them, and
 * ExportParameters generates and stores a key first if none is set.
 */
using System;
using System.IO;
using System.Security.Cryptography;
namespace EltaFen
{
	internal sealed class Pkcs1Rsa : RSA
	{
		/// <summary>
		/// Twenty fixed bytes placed at the start of every OAEP data block on encryption and
		/// compared against on decryption.
		/// </summary>
		private static byte[] OaepLabelHash;

		private static byte[] Md2DigestInfo;

		private static byte[] Md5DigestInfo;

		private static byte[] Sha1DigestInfo;

		private static byte[] Sha256DigestInfo;

		private static byte[] Sha384DigestInfo;

		private static byte[] Sha512DigestInfo;

		private static byte[] Sha224DigestInfo;

		/// <summary>
		/// A one-byte table. SignHash and VerifySignature compare against this exact array
		/// reference, not its contents, to choose the layout that has no prefix.
		/// </summary>
		private static byte[] Md5Sha1DigestInfo;

		private BigNumber exponent;

		private BigNumber privateExponent;

		private BigNumber primeP;

		private BigNumber inverseQ;

		/// <summary>
		/// PrimaryValue is the modulus, SecondaryValue the second factor, and TertiaryValue and
		/// QuaternaryValue the exponents exported as DP and DQ. IsActive holds the constructor's
		/// checkKeySize flag.
		/// </summary>
		private MelmeTroItem.ItemFieldSet keyParts;

		/// <summary>
		/// The type tests run in a fixed order and the first match wins. A FourRoundDigest selects
		/// the Md5 prefix and a CombinedHashAlgorithm selects the one-byte combined table. Any
		/// other type throws.
		/// </summary>
		private static byte[] GetDigestInfo(HashAlgorithm hash)
		{
			byte[] prefix;
			if (!(hash is FourRoundDigest))
			{
				if (!(hash is Md2Algorithm))
				{
					if (!(hash is Sha1Algorithm))
					{
						if (!(hash is Sha256Algorithm))
						{
							if (!(hash is CombinedHashAlgorithm))
							{
								throw new CryptographicException("Unsupported hash.");
							}
							prefix = Pkcs1Rsa.Md5Sha1DigestInfo;
						}
						else
						{
							prefix = Pkcs1Rsa.Sha256DigestInfo;
						}
					}
					else
					{
						prefix = Pkcs1Rsa.Sha1DigestInfo;
					}
				}
				else
				{
					prefix = Pkcs1Rsa.Md2DigestInfo;
				}
			}
			else
			{
				prefix = Pkcs1Rsa.Md5DigestInfo;
			}
			return prefix;
		}

		private static byte[] GetDigestInfoByName(string name)
		{
			byte[] prefix;
			// A null name skips normalization and falls through to the Sha1 prefix, so a caller
			// that passes no name gets SHA1.
			if (name != null)
			{
				name = LockHolder.NormalizeAlgorithm<string>(name, 969, (char)913);
			}
			if (name == null || S3FileService.S3Location.StringEquals<string, string>(name, "SHA1", 95, 37))
			{
				prefix = Pkcs1Rsa.Sha1DigestInfo;
			}
			else
			{
				if (S3FileService.S3Location.StringEquals<string, string>(name, "MD5", 1020, 902))
				{
					prefix = Pkcs1Rsa.Md5DigestInfo;
				}
				else
				{
					if (S3FileService.S3Location.StringEquals<string, string>(name, "SHA256", 414, 484))
					{
						prefix = Pkcs1Rsa.Sha256DigestInfo;
					}
					else
					{
						if (S3FileService.S3Location.StringEquals<string, string>(name, "SHA384", 257, 379))
						{
							prefix = Pkcs1Rsa.Sha384DigestInfo;
						}
						else
						{
							if (S3FileService.S3Location.StringEquals<string, string>(name, "SHA512", 178, 200))
							{
								prefix = Pkcs1Rsa.Sha512DigestInfo;
							}
							else
							{
								// This branch uses plain string Equals rather than the
								// StringEquals helper, so it matches only the exact normalized
								// text.
								if (name.Equals("MD5SHA1"))
								{
									prefix = Pkcs1Rsa.Md5Sha1DigestInfo;
								}
								else
								{
									throw new CryptographicException("Unsupported hash.");
								}
							}
						}
					}
				}
			}
			return prefix;
		}

		/// <summary>
		/// A string goes to ByteBuffer2.CreateHashAlgorithm, and a HashAlgorithm instance is used
		/// as it is. Any other type throws ArgumentException.
		/// </summary>
		private static HashAlgorithm GetHashAlgorithm(object halg)
		{
			object algorithm;
			if (halg == null)
			{
				throw new ArgumentNullException("halg");
			}
			if (halg is string)
			{
				algorithm = ByteBuffer2.CreateHashAlgorithm<string>((string)halg, 580, 602);
			}
			else
			{
				if (!(halg is HashAlgorithm))
				{
					throw new ArgumentException("RSA requires a hash.");
				}
				algorithm = (HashAlgorithm)halg;
			}
			return algorithm as HashAlgorithm;
		}

		public Pkcs1Rsa()
			: this(false)
		{
		}

		/// <summary>
		/// Starts with no key material, so the first ExportParameters call creates one. Legal sizes
		/// run from 384 to 2048 bits in steps of 8, and the default is 1024. checkKeySize turns on
		/// the size check in ImportParameters.
		/// </summary>
		public Pkcs1Rsa(bool checkKeySize)
		{
			this.keyParts = new MelmeTroItem.ItemFieldSet();
			this.keyParts.PrimaryValue = null;
			this.exponent = null;
			this.privateExponent = null;
			this.primeP = null;
			this.keyParts.SecondaryValue = null;
			this.inverseQ = null;
			this.keyParts.TertiaryValue = null;
			this.keyParts.QuaternaryValue = null;
			this.keyParts.IsActive = checkKeySize;
			KeySizes[] legalSizes = new KeySizes[1];
			legalSizes[0] = new KeySizes(384, 2048, 8);
			this.LegalKeySizesValue = legalSizes;
			this.KeySizeValue = 1024;
		}

		/// <summary>
		/// Needs both the modulus and the public exponent. The input is read as an unsigned
		/// big-endian number, and the bytes come back without being padded to the modulus length,
		/// so callers pad them where they need to.
		/// </summary>
		private byte[] ApplyPublicKey(byte[] data)
		{
			if (this.keyParts.PrimaryValue == null || this.exponent == null)
			{
				throw new CryptographicException("RSA parameters not set (public key data missing).");
			}
			BigNumber input = new BigNumber(1, data);
			byte[] result = input.L(this.exponent, this.keyParts.PrimaryValue).dl();
			return result;
		}

		/// <summary>
		/// Works with either the private exponent and modulus, or with primeP, SecondaryValue and
		/// inverseQ. The exponent path is preferred whenever both are present.
		/// </summary>
		private byte[] ApplyPrivateKey(byte[] data)
		{
			if (this.privateExponent == null || this.keyParts.PrimaryValue == null)
			{
				if (this.primeP == null || this.keyParts.SecondaryValue == null || this.inverseQ == null)
				{
					throw new CryptographicException("RSA parameters not set (private key data missing).");
				}
			}
			BigNumber input = new BigNumber(1, data);
			byte[] result = null;
			if (this.privateExponent != null && this.keyParts.PrimaryValue != null)
			{
				result = input.L(this.privateExponent, this.keyParts.PrimaryValue).dl();
			}
			else
			{
				// The factor path combines the results for primeP and SecondaryValue with
				// inverseQ. It also reads TertiaryValue and QuaternaryValue, which are not in the
				// guard above.
				BigNumber modP = input.L(this.keyParts.TertiaryValue, this.primeP);
				BigNumber modQ = input.L(this.keyParts.QuaternaryValue, this.keyParts.SecondaryValue);
				BigNumber difference = modP.s(modQ);
				BigNumber coefficient = difference.p(this.inverseQ).G(this.primeP);
				BigNumber product = this.keyParts.SecondaryValue.p(coefficient);
				BigNumber sum = modQ.R(product);
				result = sum.dl();
			}
			// Drops one leading zero byte, so decoding code sees the block starting at the byte
			// after the leading 00.
			if (result[0] == 0)
			{
				byte[] trimmed = new byte[result.Length - 1];
				Array.Copy(result, 1, trimmed, 0, trimmed.Length);
				result = trimmed;
			}
			return result;
		}

		internal byte[] OaepDecrypt(byte[] rgb)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.keyParts.PrimaryValue == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			// Modulus size in whole bytes, rounded up. For example, 1024 bits gives (1024 + 7) / 8
			// = 128.
			int size = (this.keyParts.PrimaryValue.dr() + 7) / 8;
			// An OAEP block needs 1 leading byte, a 20-byte seed, a 20-byte label hash and a
			// 1-byte separator, so anything smaller cannot hold even an empty message.
			if (size < 42)
			{
				throw new CryptographicException("RSA key too short.");
			}
			byte[] decrypted = this.ApplyPrivateKey(rgb);
			if (decrypted.Length > size)
			{
				throw new CryptographicException("Invalid cipher text length.");
			}
			byte[] encoded = new byte[size];
			// Right-aligns the result in a size-byte buffer, putting back the leading zeros that
			// ApplyPrivateKey and the big-number conversion remove.
			Array.Copy(decrypted, 0, encoded, size - decrypted.Length, decrypted.Length);
			Pbkdf1Sha1 maskGenerator = new Pbkdf1Sha1();
			byte[] dataBlock = new byte[size - 20 - 1];
			Array.Copy(encoded, 21, dataBlock, 0, size - 20 - 1);
			// Unmasking runs in the reverse order of OaepEncrypt. The seed mask is generated from
			// the masked data block, and the recovered seed then yields the data block mask.
			byte[] seedMask = maskGenerator.GetBytes(dataBlock, 20);
			byte[] seed = new byte[20];
			int i = 0;
			while (i < 20)
			{
				seed[i] = (byte)(encoded[i + 1] ^ seedMask[i]);
				i++;
			}
			byte[] dataBlockMask = maskGenerator.GetBytes(seed, dataBlock.Length);
			i = 0;
			while (i < dataBlock.Length)
			{
				dataBlock[i] ^= dataBlockMask[i];
				i++;
			}
			// All checks are ORed into one value and tested once at the end: the leading byte, the
			// label hash and the separator after the zero run. A single error message covers every
			// failure.
			int check = encoded[0];
			i = 0;
			while (i < 20)
			{
				check |= dataBlock[i] ^ Pkcs1Rsa.OaepLabelHash[i];
				i++;
			}
			i = 20;
			// Skips the zero padding after the label hash. The bound size - 22 keeps i inside the
			// data block, whose length is size - 21.
			while (i < size - 20 - 2 && dataBlock[i] == 0)
			{
				i++;
			}
			check |= dataBlock[i] ^ 1;
			if (check != 0)
			{
				throw new CryptographicException("Invalid cipher text length.");
			}
			// The message starts right after the 01 separator. For a 128-byte key and a 10-byte
			// message, the separator sits at data block index 96 and the message fills indexes 97
			// to 106.
			i++;
			byte[] message = new byte[dataBlock.Length - i];
			Array.Copy(dataBlock, i, message, 0, dataBlock.Length - i);
			return message;
		}

		internal byte[] Pkcs1Decrypt(byte[] rgb)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.keyParts.PrimaryValue == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int size = (this.keyParts.PrimaryValue.dr() + 7) / 8;
			if (size < 11)
			{
				throw new CryptographicException("RSA key too short to decrypt message.");
			}
			byte[] decrypted = this.ApplyPrivateKey(rgb);
			if (decrypted.Length > size)
			{
				throw new CryptographicException("Invalid cipher text length.");
			}
			// Because the leading zero has been trimmed, index 0 here holds the block type byte.
			if (decrypted[0] > 2)
			{
				string value = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
				throw new CryptographicException(value);
			}
			// Looks for the zero that ends the random padding. Ending at index 9 or later means at
			// least eight padding bytes, so for [02, r1..r8, 00, msg…] the message is everything
			// from index 10.
			int i = 1;
			while (i < decrypted.Length && decrypted[i] != 0)
			{
				i++;
			}
			if (i < 9)
			{
				throw new CryptographicException("Inadequate amount of padding in encrypted message.");
			}
			if (i == decrypted.Length)
			{
				throw new CryptographicException("No delimiter between padding and encrypted data found.");
			}
			byte[] message = new byte[decrypted.Length - i - 1];
			Array.Copy(decrypted, i + 1, message, 0, message.Length);
			return message;
		}

		public byte[] Decrypt(byte[] rgb, bool fOAEP)
		{
			byte[] result;
			if (fOAEP)
			{
				result = this.OaepDecrypt(rgb);
			}
			else
			{
				result = this.Pkcs1Decrypt(rgb);
			}
			return result;
		}

		/// <summary>
		/// Always uses PKCS#1 type 2 padding, whatever the caller intends.
		/// </summary>
		public override byte[] DecryptValue(byte[] rgb)
		{
			byte[] result = this.Pkcs1Decrypt(rgb);
			return result;
		}

		internal byte[] OaepEncrypt(byte[] rgb, byte[] padding, RandomNumberGenerator rng)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.keyParts.PrimaryValue == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int size = (this.keyParts.PrimaryValue.dr() + 7) / 8;
			// Reserves 42 bytes for the seed, label hash, separator and leading zero. A 128-byte
			// key therefore accepts messages of at most 86 bytes.
			if (rgb.Length > size - 40 - 2)
			{
				throw new CryptographicException("Message too long.");
			}
			byte[] dataBlock = new byte[size - 20 - 1];
			int offset = 0;
			Array.Copy(Pkcs1Rsa.OaepLabelHash, 0, dataBlock, offset, 20);
			offset += 20;
			// The bytes between the label hash and the 01 separator. They stay zero unless a
			// padding array is given, which is copied in and cut to fit. For size 128 and a
			// 10-byte message, 128 - 10 - 42 = 76 bytes.
			int paddingLength = size - rgb.Length - 40 - 2;
			if (paddingLength > 0 && padding != null)
			{
				if (padding.Length <= paddingLength)
				{
					Array.Copy(padding, 0, dataBlock, offset, padding.Length);
				}
				else
				{
					Array.Copy(padding, 0, dataBlock, offset, paddingLength);
				}
			}
			offset += paddingLength;
			dataBlock[offset++] = 1;
			Array.Copy(rgb, 0, dataBlock, offset, rgb.Length);
			Pbkdf1Sha1 maskGenerator = new Pbkdf1Sha1();
			byte[] seed = KeyUtility.e(rng, 20);
			byte[] dataBlockMask = maskGenerator.GetBytes(seed, dataBlock.Length);
			int i = 0;
			while (i < dataBlock.Length)
			{
				dataBlock[i] ^= dataBlockMask[i];
				i++;
			}
			// The seed mask must be taken from the already-masked data block. OaepDecrypt depends
			// on this order to undo the masking.
			byte[] seedMask = maskGenerator.GetBytes(dataBlock, 20);
			i = 0;
			while (i < 20)
			{
				seed[i] ^= seedMask[i];
				i++;
			}
			// Layout is 00, masked seed at bytes 1 to 20, then the masked data block from byte 21.
			byte[] encoded = new byte[size];
			Array.Copy(seed, 0, encoded, 1, 20);
			Array.Copy(dataBlock, 0, encoded, 21, dataBlock.Length);
			return this.ApplyPublicKey(encoded);
		}

		internal byte[] Pkcs1Encrypt(byte[] rgb, RandomNumberGenerator rng)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.keyParts.PrimaryValue == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int size = (this.keyParts.PrimaryValue.dr() + 7) / 8;
			if (rgb.Length > size - 11)
			{
				throw new CryptographicException("Message too long.");
			}
			// Layout is 00 02, then a span handed to KeyUtility.D, then a zero separator, then the
			// message. For size 128 and 20 bytes of data, the span is indexes 2 to 106, index 107
			// stays zero, and the message fills 108 to 127.
			byte[] encoded = new byte[size];
			encoded[1] = 2;
			KeyUtility.D(encoded, 2, size - rgb.Length - 3);
			Array.Copy(rgb, 0, encoded, size - rgb.Length, rgb.Length);
			return this.ApplyPublicKey(encoded);
		}

		public byte[] Encrypt(byte[] rgb, bool fOAEP)
		{
			byte[] result;
			if (fOAEP)
			{
				// OAEP passes no padding array, so the region before the separator stays all
				// zeros.
				result = this.OaepEncrypt(rgb, null, new RNGCryptoServiceProvider());
			}
			else
			{
				result = this.Pkcs1Encrypt(rgb, new RNGCryptoServiceProvider());
			}
			return result;
		}

		public override byte[] EncryptValue(byte[] rgb)
		{
			byte[] result = this.Pkcs1Encrypt(rgb, new RNGCryptoServiceProvider());
			return result;
		}

		public override RSAParameters ExportParameters(bool includePrivateParameters)
		{
			// With no modulus set, a key is generated and stored, so later exports and every other
			// operation reuse it. Both factors are drawn at half the key size, with 100 passed to
			// the BigNumber constructor.
			if (this.keyParts.PrimaryValue == null)
			{
				this.exponent = new BigNumber("65537");
				Random random = new CryptoRandom();
				this.primeP = new BigNumber(this.KeySizeValue / 2, 100, random);
				this.keyParts.SecondaryValue = new BigNumber(this.KeySizeValue / 2, 100, random);
				this.keyParts.PrimaryValue = this.primeP.p(this.keyParts.SecondaryValue);
				// Draws a new second factor until the product has exactly KeySizeValue bits. When
				// ux compares the pair below zero, primeP first takes the current SecondaryValue.
				while (this.keyParts.PrimaryValue.dr() != this.KeySizeValue)
				{
					if (this.primeP.ux(this.keyParts.SecondaryValue) < 0)
					{
						this.primeP = this.keyParts.SecondaryValue;
					}
					this.keyParts.SecondaryValue = new BigNumber(this.KeySizeValue / 2, 100, random);
					this.keyParts.PrimaryValue = this.primeP.p(this.keyParts.SecondaryValue);
				}
				// Derives the private exponent, TertiaryValue, QuaternaryValue and inverseQ from
				// the public exponent and the factors minus BigNumber.bjj. Export then hands these
				// values out as D, DP, DQ and InverseQ.
				BigNumber pMinusOne = this.primeP.s(BigNumber.bjj);
				BigNumber qMinusOne = this.keyParts.SecondaryValue.s(BigNumber.bjj);
				BigNumber phi = pMinusOne.p(qMinusOne);
				this.privateExponent = this.exponent.d(phi);
				this.keyParts.TertiaryValue = this.exponent.d(pMinusOne);
				this.keyParts.QuaternaryValue = this.exponent.d(qMinusOne);
				this.inverseQ = this.keyParts.SecondaryValue.d(this.primeP);
			}
			RSAParameters result = default(RSAParameters);
			result.Modulus = KeyUtility.u(this.keyParts.PrimaryValue);
			result.Exponent = KeyUtility.u(this.exponent);
			if (includePrivateParameters)
			{
				result.P = KeyUtility.u(this.primeP);
				result.Q = KeyUtility.u(this.keyParts.SecondaryValue);
				result.DP = KeyUtility.u(this.keyParts.TertiaryValue);
				result.DQ = KeyUtility.u(this.keyParts.QuaternaryValue);
				result.InverseQ = KeyUtility.u(this.inverseQ);
				result.D = KeyUtility.u(this.privateExponent);
			}
			return result;
		}

		public override void ImportParameters(RSAParameters parameters)
		{
			BigNumber modulus = null;
			BigNumber publicExponent = null;
			BigNumber secretExponent = null;
			if (parameters.Modulus == null)
			{
				throw new CryptographicException("Missing RSA parameter: Modulus.");
			}
			modulus = new BigNumber(1, parameters.Modulus);
			if (RSBTemplatePanel.ObjectsEqual<object, object>(modulus, BigNumber.q, 107, 7))
			{
				throw new CryptographicException("Invalid RSA parameter: Modulus cannot be zero.");
			}
			// Either exponent alone is accepted, so a key can be imported for public operations
			// only or private operations only.
			if (parameters.Exponent == null && parameters.D == null)
			{
				throw new CryptographicException("Missing RSA parameters: Public or Private exponent must be present.");
			}
			if (parameters.Exponent != null)
			{
				publicExponent = new BigNumber(1, parameters.Exponent);
				if (RSBTemplatePanel.ObjectsEqual<object, object>(publicExponent, BigNumber.q, 38, 74))
				{
					throw new CryptographicException("Invalid RSA parameter: Exponent cannot be zero.");
				}
			}
			if (parameters.D != null)
			{
				secretExponent = new BigNumber(1, parameters.D);
				if (RSBTemplatePanel.ObjectsEqual<object, object>(secretExponent, BigNumber.q, 818, 862))
				{
					throw new CryptographicException("Invalid RSA paramete: D cannot be zero.");
				}
			}
			// Runs only when the instance was built with checkKeySize true, and hands the legal
			// sizes to KeyUtility.dF when KeyUtility.L rejects the modulus.
			if (this.keyParts.IsActive && !KeyUtility.L(this.LegalKeySizesValue, modulus.dd()))
			{
				KeyUtility.dF(this.LegalKeySizesValue);
			}
			this.keyParts.PrimaryValue = modulus;
			this.exponent = publicExponent;
			this.privateExponent = secretExponent;
			// Clears all factor-related values first, so a key imported earlier cannot leave stale
			// factors alongside a new modulus.
			this.primeP = (this.keyParts.SecondaryValue = (this.keyParts.TertiaryValue = (this.keyParts.QuaternaryValue = (this.inverseQ = null))));
			if (parameters.P != null)
			{
				this.primeP = new BigNumber(1, parameters.P);
			}
			if (parameters.Q != null)
			{
				this.keyParts.SecondaryValue = new BigNumber(1, parameters.Q);
			}
			if (parameters.DP != null)
			{
				this.keyParts.TertiaryValue = new BigNumber(1, parameters.DP);
			}
			else
			{
				// When DP is missing, it is derived from the private exponent and primeP. DQ and
				// InverseQ below follow the same pattern, so a key given only D, P and Q still
				// gets every value.
				if (this.privateExponent != null && this.primeP != null)
				{
					this.keyParts.TertiaryValue = this.privateExponent.G(this.primeP.s(BigNumber.bjj));
				}
			}
			if (parameters.DQ != null)
			{
				this.keyParts.QuaternaryValue = new BigNumber(1, parameters.DQ);
			}
			else
			{
				if (this.privateExponent != null && this.keyParts.SecondaryValue != null)
				{
					this.keyParts.QuaternaryValue = this.privateExponent.G(this.keyParts.SecondaryValue.s(BigNumber.bjj));
				}
			}
			if (parameters.InverseQ != null)
			{
				this.inverseQ = new BigNumber(1, parameters.InverseQ);
			}
			else
			{
				if (this.primeP != null && this.keyParts.SecondaryValue != null)
				{
					this.inverseQ = this.keyParts.SecondaryValue.d(this.primeP);
				}
			}
		}

		private byte[] SignHash(byte[] rgbHash, byte[] digestInfo)
		{
			if (rgbHash == null)
			{
				throw new ArgumentNullException("rgbHash");
			}
			// The last byte of each DigestInfo table is taken as the required hash length, so a
			// hash of the wrong length is rejected before any padding is done.
			if (rgbHash.Length != digestInfo[digestInfo.Length - 1])
			{
				throw new CryptographicException("Hash size invalid.");
			}
			if (this.keyParts.PrimaryValue == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int size = (this.keyParts.PrimaryValue.dr() + 7) / 8;
			// Requires room for at least eight FF bytes plus 00 01 and the zero separator next to
			// the prefix and hash.
			if (size < digestInfo.Length + rgbHash.Length + 11)
			{
				throw new CryptographicException("RSA key too short to sign message.");
			}
			byte[] encoded = new byte[size];
			encoded[1] = 1;
			// Normal layout is 00 01 FF…FF 00 prefix hash. The FF run stops at prefixStart - 1, so
			// that byte stays zero as the separator.
			if (digestInfo != Pkcs1Rsa.Md5Sha1DigestInfo)
			{
				int prefixStart = size - digestInfo.Length - rgbHash.Length;
				int i = 2;
				while (i < prefixStart - 1)
				{
					encoded[i] = 255;
					i++;
				}
				Array.Copy(digestInfo, 0, encoded, prefixStart, digestInfo.Length);
				Array.Copy(rgbHash, 0, encoded, prefixStart + digestInfo.Length, rgbHash.Length);
			}
			else
			{
				// The combined layout has no prefix: 00 01, FF bytes, 00, then the hash. For size
				// 128 and a 36-byte hash, paddingLength is 89, indexes 2 to 90 are FF, index 91 is
				// zero, and the hash fills 92 to 127.
				int paddingLength = size - rgbHash.Length - 3;
				int i = 2;
				while (i < paddingLength + 2)
				{
					encoded[i] = 255;
					i++;
				}
				Array.Copy(rgbHash, 0, encoded, paddingLength + 3, rgbHash.Length);
			}
			byte[] result = this.ApplyPrivateKey(encoded);
			// Left-pads with zeros to the modulus length, because the private key output can be
			// shorter.
			if (result.Length < size)
			{
				byte[] padded = new byte[size];
				Array.Copy(result, 0, padded, size - result.Length, result.Length);
				result = padded;
			}
			return result;
		}

		public byte[] SignData(byte[] buffer, object halg)
		{
			HashAlgorithm hashAlgorithm = Pkcs1Rsa.GetHashAlgorithm(halg);
			return this.SignHash(HashComputer.ComputeDigest<HashAlgorithm>(hashAlgorithm, buffer, (char)800, 777), Pkcs1Rsa.GetDigestInfo(hashAlgorithm));
		}

		public byte[] SignBuffer(byte[] buffer, int offset, int count, object halg)
		{
			HashAlgorithm hashAlgorithm = Pkcs1Rsa.GetHashAlgorithm(halg);
			return this.SignHash(MatchElement.HashBytes<HashAlgorithm>(hashAlgorithm, buffer, offset, count, 500, (char)385), Pkcs1Rsa.GetDigestInfo(hashAlgorithm));
		}

		/// <summary>
		/// A read failure while hashing is turned into a CryptographicException.
		/// </summary>
		public byte[] SignStream(StreamAdapter2 inputStream, object halg)
		{
			HashAlgorithm hash = Pkcs1Rsa.GetHashAlgorithm(halg);
			byte[] result;
			try
			{
				result = this.SignHash(rs.U<Stream, HashAlgorithm>(hash, (Stream)inputStream, (char)622, 567), Pkcs1Rsa.GetDigestInfo(hash));
			}
			catch (IOException)
			{
				throw new CryptographicException("Cannot read from input stream.");
			}
			return result;
		}

		public byte[] SignHashByName(byte[] rgbHash, string hashName)
		{
			byte[] result = this.SignHash(rgbHash, Pkcs1Rsa.GetDigestInfoByName(hashName));
			return result;
		}

		private bool VerifySignature(byte[] rgbHash, byte[] digestInfo, byte[] rgbSignature)
		{
			if (rgbHash == null)
			{
				throw new ArgumentNullException("rgbHash");
			}
			if (rgbSignature == null)
			{
				throw new ArgumentNullException("rgbSignature");
			}
			if (rgbHash.Length != digestInfo[digestInfo.Length - 1])
			{
				throw new CryptographicException("Invalid hash size.");
			}
			if (this.keyParts.PrimaryValue == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int size = (this.keyParts.PrimaryValue.dr() + 7) / 8;
			if (size < digestInfo.Length + rgbHash.Length + 11)
			{
				throw new CryptographicException("RSA key too short to decrypt message.");
			}
			// The decoded block is right-aligned to the modulus size before any position is
			// checked, so it lines up with the layout SignHash built.
			byte[] decoded = this.ApplyPublicKey(rgbSignature);
			if (decoded.Length < size)
			{
				byte[] padded = new byte[size];
				Array.Copy(decoded, 0, padded, size - decoded.Length, decoded.Length);
				decoded = padded;
			}
			bool flag;
			if (decoded[0] != 0 || decoded[1] != 1)
			{
				flag = false;
			}
			else
			{
				// Start of the separator for the normal layout. For the combined layout, the
				// one-byte table makes this index one lower, so it must hold FF followed by 00.
				// For size 128 and a 36-byte hash, that is FF at 90 and 00 at 91, matching
				// SignHash.
				int position = size - digestInfo.Length - rgbHash.Length - 1;
				int i = 2;
				// Every byte between the 00 01 header and the position must be FF. The first
				// mismatch returns false straight away.
				while (i < position)
				{
					if (decoded[i] != 255)
					{
						flag = false;
						return flag;
					}
					i++;
				}
				if (digestInfo != Pkcs1Rsa.Md5Sha1DigestInfo)
				{
					if (decoded[position++] != 0)
					{
						flag = false;
						return flag;
					}
					i = 0;
					while (i < digestInfo.Length)
					{
						if (decoded[position] != digestInfo[i])
						{
							flag = false;
							return flag;
						}
						i++;
						position++;
					}
				}
				else
				{
					if (decoded[position++] != 255)
					{
						flag = false;
						return flag;
					}
					if (decoded[position++] != 0)
					{
						flag = false;
						return flag;
					}
				}
				i = 0;
				// The hash is compared last. Any difference returns false rather than throwing.
				while (i < rgbHash.Length)
				{
					if (decoded[position] != rgbHash[i])
					{
						flag = false;
						return flag;
					}
					i++;
					position++;
				}
				flag = true;
			}
			return flag;
		}

		public bool VerifyData(byte[] buffer, object halg, byte[] signature)
		{
			HashAlgorithm hashAlgorithm = Pkcs1Rsa.GetHashAlgorithm(halg);
			bool result = this.VerifySignature(HashComputer.ComputeDigest<HashAlgorithm>(hashAlgorithm, buffer, (char)670, 695), Pkcs1Rsa.GetDigestInfo(hashAlgorithm), signature);
			return result;
		}

		public bool VerifyHash(byte[] rgbHash, string hashName, byte[] rgbSignature)
		{
			bool result = this.VerifySignature(rgbHash, Pkcs1Rsa.GetDigestInfoByName(hashName), rgbSignature);
			return result;
		}

		public override string KeyExchangeAlgorithm
		{
			get
			{
				return "RSA-PKCS1-KeyEx";
			}
		}

		public override string SignatureAlgorithm
		{
			get
			{
				return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
			}
		}

		~Pkcs1Rsa()
		{
			this.Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// A Random whose values come from RNGCryptoServiceProvider. It is passed to the BigNumber
		/// constructor when a key is generated.
		/// </summary>
		private sealed class CryptoRandom : Random
		{
			private readonly RandomNumberGenerator generator = new RNGCryptoServiceProvider();

			protected override double Sample()
			{
				byte[] buffer = new byte[8];
				this.generator.GetBytes(buffer);
				// Keeps the top 53 bits of a random 64-bit value and divides by 2^53, giving a
				// double in [0, 1) with every step exactly representable.
				return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
			}

			public override int Next()
			{
				return (int)(this.Sample() * int.MaxValue);
			}

			public override int Next(int minValue, int maxValue)
			{
				if (minValue > maxValue)
				{
					throw new ArgumentOutOfRangeException("minValue");
				}
				// Computes the range in long, so int.MinValue to int.MaxValue does not overflow.
				// The result stays below maxValue.
				return (int)(minValue + (long)(this.Sample() * ((long)maxValue - minValue)));
			}

			public override void NextBytes(byte[] buffer)
			{
				if (buffer == null)
				{
					throw new ArgumentNullException("buffer");
				}
				// Fills the whole buffer directly from the generator, without going through
				// Sample.
				this.generator.GetBytes(buffer);
			}
		}

		/// <summary>
		/// Sets up the fixed tables. In each DigestInfo table, the last byte is the hash length
		/// that SignHash and VerifySignature require.
		/// </summary>
		static Pkcs1Rsa()
		{
			Pkcs1Rsa.OaepLabelHash = new byte[]
			{
				218,
				57,
				163,
				238,
				94,
				107,
				75,
				13,
				50,
				85,
				191,
				239,
				149,
				96,
				24,
				144,
				175,
				216,
				7,
				9
			};
			Pkcs1Rsa.Md2DigestInfo = new byte[]
			{
				48,
				32,
				48,
				12,
				6,
				8,
				42,
				134,
				72,
				134,
				247,
				13,
				2,
				2,
				5,
				0,
				4,
				16
			};
			Pkcs1Rsa.Md5DigestInfo = new byte[]
			{
				48,
				32,
				48,
				12,
				6,
				8,
				42,
				134,
				72,
				134,
				247,
				13,
				2,
				5,
				5,
				0,
				4,
				16
			};
			Pkcs1Rsa.Sha1DigestInfo = new byte[]
			{
				48,
				33,
				48,
				9,
				6,
				5,
				43,
				14,
				3,
				2,
				26,
				5,
				0,
				4,
				20
			};
			Pkcs1Rsa.Sha256DigestInfo = new byte[]
			{
				48,
				49,
				48,
				13,
				6,
				9,
				96,
				134,
				72,
				1,
				101,
				3,
				4,
				2,
				1,
				5,
				0,
				4,
				32
			};
			Pkcs1Rsa.Sha384DigestInfo = new byte[]
			{
				48,
				65,
				48,
				13,
				6,
				9,
				96,
				134,
				72,
				1,
				101,
				3,
				4,
				2,
				2,
				5,
				0,
				4,
				48
			};
			Pkcs1Rsa.Sha512DigestInfo = new byte[]
			{
				48,
				81,
				48,
				13,
				6,
				9,
				96,
				134,
				72,
				1,
				101,
				3,
				4,
				2,
				3,
				5,
				0,
				4,
				64
			};
			Pkcs1Rsa.Sha224DigestInfo = new byte[]
			{
				48,
				45,
				48,
				13,
				6,
				9,
				96,
				134,
				72,
				1,
				101,
				3,
				4,
				2,
				4,
				5,
				0,
				4,
				28
			};
			Pkcs1Rsa.Md5Sha1DigestInfo = new byte[]
			{
				36
			};
		}
	}
}
