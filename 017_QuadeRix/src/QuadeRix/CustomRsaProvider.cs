/*
 * Implements RSA on top of the BigIntegerValue arithmetic type: raw modular exponentiation, PKCS#1
 * v1.5 and OAEP-style encryption padding, and PKCS#1 v1.5 signing and verification with
 * hash-identifier prefixes. Key material lives in private fields, filled either by
 * ImportParameters or by generating a fresh key on the first ExportParameters call when no modulus
 * is set. EncryptRaw is the public-key operation and DecryptRaw the private-key one. Each padding
 * method builds or checks a block of exactly the modulus byte length around one of them. Signing
 * goes through DecryptRaw and verification through EncryptRaw, using prefix tables that the static
 * constructor sets up once.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class CustomRsaProvider : RSA
	{
		/// <summary>
		/// Twenty bytes placed at the start of every OAEP data block on encryption and compared
		/// against the unmasked data block on decryption.
		/// </summary>
		private static byte[] emptySha1Hash;

		/// <summary>
		/// Hash prefixes copied in front of the digest when signing; the last byte of each is taken
		/// as the digest length the caller must supply.
		/// </summary>
		private static byte[] md2Prefix;

		private static byte[] md5Prefix;

		private static byte[] sha1Prefix;

		private static byte[] sha256Prefix;

		private static byte[] sha384Prefix;

		private static byte[] sha512Prefix;

		private static byte[] sha224Prefix;

		/// <summary>
		/// Single-byte entry for combined hashes; the padding code tests for it by reference, and
		/// on that path writes no prefix bytes into the block.
		/// </summary>
		private static byte[] md5Sha1Marker;

		/// <summary>
		/// Public modulus; null means no key yet, which every padding method rejects and which
		/// makes ExportParameters generate one.
		/// </summary>
		private BigIntegerValue modulus = null;

		private BigIntegerValue exponent = null;

		/// <summary>
		/// Private exponent; when it is set together with modulus, DecryptRaw uses it instead of
		/// the CRT values.
		/// </summary>
		private BigIntegerValue privateExponent = null;

		/// <summary>
		/// primeQ, inverseQ and exponentQ are the values imported and exported as Q, InverseQ and
		/// DQ.
		/// </summary>
		private BigIntegerValue primeQ = null;

		private BigIntegerValue inverseQ = null;

		private BigIntegerValue exponentQ = null;

		/// <summary>
		/// Read only by ImportParameters, which then rejects moduli outside LegalKeySizesValue.
		/// </summary>
		private bool enforceKeySizes = false;

		/// <summary>
		/// keyHolder.A receives the value imported and exported as P, and keyHolder.x the value
		/// exported as DP; both feed the CRT branch of DecryptRaw.
		/// </summary>
		private MelmeTro.help.mft.pg_edifactintro_rst.RsaKeyHolder keyHolder = new MelmeTro.help.mft.pg_edifactintro_rst.RsaKeyHolder();

		/// <summary>
		/// Random subclass that draws every value from RNGCryptoServiceProvider; ExportParameters
		/// uses it when generating a key.
		/// </summary>
		private sealed class SecureRandom : Random
		{
			private readonly RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

			protected override double Sample()
			{
				byte[] buffer = new byte[8];
				rng.GetBytes(buffer);
				// Keeps the top 53 bits of a random 64-bit word and divides by 2^53, giving a
				// double in [0, 1).
				return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
			}

			public override int Next()
			{
				return (int)(Sample() * int.MaxValue);
			}

			public override int Next(int minValue, int maxValue)
			{
				// The range is computed in long so that, for example, minValue int.MinValue and
				// maxValue int.MaxValue give 4294967295 instead of overflowing int.
				return minValue + (int)(Sample() * ((long)maxValue - minValue));
			}

			public override void NextBytes(byte[] buffer)
			{
				rng.GetBytes(buffer);
			}
		}

		/// <summary>
		/// Maps a hash object to its prefix by runtime type, so only these five classes or their
		/// subclasses can be used by ComputeSignature and IsValidSignature; any other type throws.
		/// </summary>
		private static byte[] GetPrefixForHash(HashAlgorithm hash)
		{
			byte[] prefix;
			if (hash is BlockDigest128)
			{
				prefix = md5Prefix;
			}
			else if (hash is Md2Hash)
			{
				prefix = md2Prefix;
			}
			else if (hash is Sha1HashAlgorithm)
			{
				prefix = sha1Prefix;
			}
			else if (hash is Sha256HashAlgorithm)
			{
				prefix = sha256Prefix;
			}
			else if (hash is DualDigest)
			{
				prefix = md5Sha1Marker;
			}
			else
			{
				throw new CryptographicException("Unsupported hash.");
			}
			return prefix;
		}

		/// <summary>
		/// Name lookup for callers that already hold a digest; surrounding whitespace is trimmed,
		/// the comparison is case-sensitive, and a null name falls back to the SHA1 prefix.
		/// </summary>
		private static byte[] GetPrefixForName(string name)
		{
			byte[] prefix;
			if (name != null)
			{
				name = name.Trim();
			}
			if (name == null || name.Equals("SHA1"))
			{
				prefix = sha1Prefix;
			}
			else if (name.Equals("MD5"))
			{
				prefix = md5Prefix;
			}
			else if (name.Equals("SHA256"))
			{
				prefix = sha256Prefix;
			}
			else if (name.Equals("SHA384"))
			{
				prefix = sha384Prefix;
			}
			else if (name.Equals("SHA512"))
			{
				prefix = sha512Prefix;
			}
			else if (name.Equals("MD5SHA1"))
			{
				prefix = md5Sha1Marker;
			}
			else
			{
				throw new CryptographicException("Unsupported hash.");
			}
			return prefix;
		}

		/// <summary>
		/// Accepts either a HashAlgorithm instance, used as is, or a name passed to
		/// HashAlgorithm.Create; any other object type throws ArgumentException.
		/// </summary>
		private static HashAlgorithm GetHashAlgorithm(object halg)
		{
			if (halg == null)
			{
				throw new ArgumentNullException("halg");
			}
			if (halg is string)
			{
				return HashAlgorithm.Create((string)halg);
			}
			if (halg is HashAlgorithm)
			{
				return (HashAlgorithm)halg;
			}
			throw new ArgumentException("RSA requires a hash.");
		}

		public CustomRsaProvider() : this(false)
		{
		}

		/// <summary>
		/// Only the modulus length check in ImportParameters depends on enforceKeySizes. The legal
		/// range of 384 to 2048 bits in steps of 8 and the 1024-bit default are set on the base
		/// class, and that default is the size ExportParameters generates when no key has been
		/// loaded.
		/// </summary>
		public CustomRsaProvider(bool enforceKeySizes)
		{
			this.modulus = null;
			this.exponent = null;
			this.privateExponent = null;
			this.keyHolder.A = null;
			this.primeQ = null;
			this.inverseQ = null;
			this.keyHolder.x = null;
			this.exponentQ = null;
			this.enforceKeySizes = enforceKeySizes;
			base.LegalKeySizesValue = new KeySizes[] { new KeySizes(384, 2048, 8) };
			base.KeySizeValue = 1024;
		}

		/// <summary>
		/// Public-key operation: builds a positive integer from data and returns data^exponent mod
		/// modulus. The result is not padded to the key length, so callers left-pad it when they
		/// need a fixed width.
		/// </summary>
		private byte[] EncryptRaw(byte[] data)
		{
			if (this.modulus == null || this.exponent == null)
			{
				throw new CryptographicException("RSA parameters not set (public key data missing).");
			}
			BigIntegerValue input = new BigIntegerValue(1, data);
			return input.ModPow(this.exponent, this.modulus).ToByteArray();
		}

		/// <summary>
		/// Private-key operation. The direct exponent path is taken whenever privateExponent and
		/// modulus are both set; otherwise the CRT values are required.
		/// </summary>
		private byte[] DecryptRaw(byte[] data)
		{
			if (!((this.privateExponent != null && this.modulus != null) || (this.keyHolder.A != null && this.primeQ != null && this.inverseQ != null)))
			{
				throw new CryptographicException("RSA parameters not set (private key data missing).");
			}
			BigIntegerValue input = new BigIntegerValue(1, data);
			byte[] result = null;
			if (this.privateExponent != null && this.modulus != null)
			{
				result = input.ModPow(this.privateExponent, this.modulus).ToByteArray();
			}
			else
			{
				// CRT recombination: with m1 = c^DP mod P and m2 = c^DQ mod Q, the result is m2 +
				// Q·((m1 − m2)·InverseQ mod P). Example: P=5, Q=3, InverseQ=2, m1=4, m2=1 gives
				// factor (3·2) mod 5 = 1 and result 1 + 3·1 = 4, which is 4 mod 5 and 1 mod 3.
				BigIntegerValue partP = input.ModPow(this.keyHolder.x, this.keyHolder.A);
				BigIntegerValue partQ = input.ModPow(this.exponentQ, this.primeQ);
				BigIntegerValue difference = partP.Subtract(partQ);
				BigIntegerValue factor = difference.Multiply(this.inverseQ).Mod(this.keyHolder.A);
				BigIntegerValue product = this.primeQ.Multiply(factor);
				result = partQ.Add(product).ToByteArray();
			}
			// One leading zero byte is removed from the integer's byte form; callers that need the
			// full key width pad the value back on the left.
			if (result[0] == 0)
			{
				byte[] trimmed = new byte[result.Length - 1];
				Buffer.BlockCopy(result, 1, trimmed, 0, trimmed.Length);
				result = trimmed;
			}
			return result;
		}

		/// <summary>
		/// OAEP decoding with 20-byte seed and hash fields. The decrypted value is left-padded to
		/// keySize and split into a masked seed (bytes 1..20) and a masked data block (the
		/// remaining keySize - 21 bytes), and both masks come from maskGenerator.
		/// </summary>
		internal byte[] DecryptOaep(byte[] rgb)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int keySize = (this.modulus.BitLength() + 7) / 8;
			// Two 20-byte fields plus two marker bytes need at least 42 bytes of modulus.
			if (keySize < 42)
			{
				throw new CryptographicException("RSA key too short.");
			}
			byte[] decrypted = this.DecryptRaw(rgb);
			if (decrypted.Length > keySize)
			{
				throw new CryptographicException("Invalid cipher text length.");
			}
			byte[] encoded = new byte[keySize];
			Buffer.BlockCopy(decrypted, 0, encoded, keySize - decrypted.Length, decrypted.Length);
			Pkcs12DeriveBytes maskGenerator = new Pkcs12DeriveBytes();
			byte[] dataBlock = new byte[keySize - 20 - 1];
			Buffer.BlockCopy(encoded, keySize - dataBlock.Length, dataBlock, 0, keySize - 20 - 1);
			byte[] seedMask = maskGenerator.GetBytes(dataBlock, 20);
			byte[] seed = new byte[20];
			for (int n = 0; n < 20; n++)
			{
				seed[n] = (byte)(encoded[n + 1] ^ seedMask[n]);
			}
			byte[] dataMask = maskGenerator.GetBytes(seed, dataBlock.Length);
			for (int n = 0; n < dataBlock.Length; n++)
			{
				dataBlock[n] ^= dataMask[n];
			}
			// Errors are OR-ed into check rather than returned early. A nonzero first byte, any
			// difference from emptySha1Hash, or a first nonzero byte other than 1 after the zero
			// run each leave check nonzero, and one exception covers them all.
			int check = encoded[0];
			for (int n = 0; n < 20; n++)
			{
				check |= dataBlock[n] ^ emptySha1Hash[n];
			}
			int index = 20;
			// The bound keySize - 22 is the last index of dataBlock, so a block that is all zeros
			// after the hash stops on its last byte instead of running past the end.
			while (index < keySize - 20 - 2 && dataBlock[index] == 0)
			{
				index++;
			}
			check |= dataBlock[index] ^ 1;
			if (check != 0)
			{
				throw new CryptographicException("Invalid cipher text length.");
			}
			// The output is everything after the 1 byte; for a 128-byte key with the 1 at index 90
			// of the 107-byte data block, this gives 16 bytes.
			index++;
			byte[] result = new byte[dataBlock.Length - index];
			Buffer.BlockCopy(dataBlock, index, result, 0, dataBlock.Length - index);
			return result;
		}

		/// <summary>
		/// PKCS#1 v1.5 type 2 decoding. The code reads the block type from decrypted[0] and
		/// searches for the zero separator from index 1 onward.
		/// </summary>
		internal byte[] DecryptPkcs1(byte[] rgb)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int keySize = (this.modulus.BitLength() + 7) / 8;
			if (keySize < 11)
			{
				throw new CryptographicException("RSA key too short to decrypt message.");
			}
			byte[] decrypted = this.DecryptRaw(rgb);
			if (decrypted.Length > keySize)
			{
				throw new CryptographicException("Invalid cipher text length.");
			}
			// Sign-bit arithmetic instead of a branch: (2 - b) >> 31 is -1 only when b exceeds 2,
			// so invalid becomes 1 for a first byte of 3 or more.
			int invalid = ((2 - decrypted[0]) >> 31) & 1;
			int index = 0;
			// index records the first zero byte at or after index 1. isZero is 1 only for a zero
			// byte, notFound is 1 only while index is still 0, and n & -1 is n, so the first match
			// sets index and later matches change nothing.
			for (int n = 1; n < decrypted.Length; n++)
			{
				int isZero = ((decrypted[n] - 1) >> 31) & 1;
				int notFound = ((index - 1) >> 31) & 1;
				index |= n & -(isZero & notFound);
			}
			// Rejects a block with no separator (index 0) or with fewer than eight filler bytes
			// before it. For example, a separator at index 9 has filler in bytes 1..8 and passes,
			// because 9 - 9 is not negative.
			invalid |= ((index - 1) >> 31) & 1;
			invalid |= ((index - 9) >> 31) & 1;
			if (invalid != 0)
			{
				throw new CryptographicException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
			}
			byte[] result = new byte[decrypted.Length - index - 1];
			Buffer.BlockCopy(decrypted, index + 1, result, 0, result.Length);
			return result;
		}

		/// <summary>
		/// Chooses OAEP or PKCS#1 v1.5 decoding; DecryptValue always uses the latter.
		/// </summary>
		public byte[] DecryptPadded(byte[] rgb, bool useOaep)
		{
			byte[] result;
			if (useOaep)
			{
				result = this.DecryptOaep(rgb);
			}
			else
			{
				result = this.DecryptPkcs1(rgb);
			}
			return result;
		}

		public override byte[] DecryptValue(byte[] rgb)
		{
			return this.DecryptPkcs1(rgb);
		}

		/// <summary>
		/// OAEP encoding. The data block holds the 20 emptySha1Hash bytes, then paddingLength
		/// filler bytes, a single 1 and the message, adding up to keySize - 21 bytes. With keySize
		/// 128 and a 16-byte message, paddingLength is 70 and the block is 20 + 70 + 1 + 16 = 107
		/// bytes.
		/// </summary>
		internal byte[] EncryptOaep(byte[] rgb, byte[] padding, RandomNumberGenerator rng)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int keySize = (this.modulus.BitLength() + 7) / 8;
			if (rgb.Length > keySize - 40 - 2)
			{
				throw new CryptographicException("Message too long.");
			}
			byte[] dataBlock = new byte[keySize - 20 - 1];
			int offset = 0;
			Buffer.BlockCopy(emptySha1Hash, 0, dataBlock, offset, 20);
			offset += 20;
			int paddingLength = keySize - rgb.Length - 40 - 2;
			// Filler bytes come from the caller's padding array, cut to paddingLength if it is
			// longer; with no array, or past the array's end, they stay zero.
			if (paddingLength > 0 && padding != null)
			{
				if (padding.Length <= paddingLength)
				{
					Buffer.BlockCopy(padding, 0, dataBlock, offset, padding.Length);
				}
				else
				{
					Buffer.BlockCopy(padding, 0, dataBlock, offset, paddingLength);
				}
			}
			offset += paddingLength;
			dataBlock[offset++] = 1;
			Buffer.BlockCopy(rgb, 0, dataBlock, offset, rgb.Length);
			Pkcs12DeriveBytes maskGenerator = new Pkcs12DeriveBytes();
			byte[] seed = CryptoHelper2.GenerateRandomBytesWith(rng, 20);
			// The order matters for decoding. The data block is masked from the random seed first,
			// and the seed is then masked from the already masked data block; DecryptOaep undoes
			// these steps in reverse.
			byte[] dataMask = maskGenerator.GetBytes(seed, dataBlock.Length);
			for (int n = 0; n < dataBlock.Length; n++)
			{
				dataBlock[n] ^= dataMask[n];
			}
			byte[] seedMask = maskGenerator.GetBytes(dataBlock, 20);
			for (int n = 0; n < 20; n++)
			{
				seed[n] ^= seedMask[n];
			}
			// Byte 0 stays zero, so the encoded value is below the modulus; the masked seed
			// follows at 1..20 and the masked data block at 21 onward.
			byte[] encoded = new byte[keySize];
			Buffer.BlockCopy(seed, 0, encoded, 1, 20);
			Buffer.BlockCopy(dataBlock, 0, encoded, 21, dataBlock.Length);
			return this.EncryptRaw(encoded);
		}

		/// <summary>
		/// PKCS#1 v1.5 type 2 block: 0, 2, random filler, a zero separator, then the message; the
		/// 11-byte margin leaves room for at least eight filler bytes.
		/// </summary>
		internal byte[] EncryptPkcs1(byte[] rgb, RandomNumberGenerator rng)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int keySize = (this.modulus.BitLength() + 7) / 8;
			if (rgb.Length > keySize - 11)
			{
				throw new CryptographicException("Message too long.");
			}
			byte[] block = new byte[keySize];
			block[1] = 2;
			// The fill covers keySize - rgb.Length - 3 bytes from index 2 and ends one byte before
			// the message, so block[keySize - rgb.Length - 1] stays zero as the separator. For
			// keySize 128 and 32 message bytes, filler is at 2..94, the separator at 95 and the
			// message at 96..127.
			CryptoHelper2.FillRandomBytesDefault(block, 2, keySize - rgb.Length - 3);
			Buffer.BlockCopy(rgb, 0, block, keySize - rgb.Length, rgb.Length);
			return this.EncryptRaw(block);
		}

		/// <summary>
		/// A new RNGCryptoServiceProvider is created per call; OAEP gets a null padding array, so
		/// its filler bytes are zero.
		/// </summary>
		public byte[] EncryptPadded(byte[] rgb, bool useOaep)
		{
			byte[] result;
			if (useOaep)
			{
				result = this.EncryptOaep(rgb, null, new RNGCryptoServiceProvider());
			}
			else
			{
				result = this.EncryptPkcs1(rgb, new RNGCryptoServiceProvider());
			}
			return result;
		}

		public override byte[] EncryptValue(byte[] rgb)
		{
			return this.EncryptPkcs1(rgb, new RNGCryptoServiceProvider());
		}

		/// <summary>
		/// Generates a key on first use when none was imported. Two random half-size values are
		/// multiplied, and while the product's bit length differs from KeySizeValue, the larger one
		/// is kept as keyHolder.A and primeQ is redrawn.
		/// </summary>
		public override RSAParameters ExportParameters(bool includePrivateParameters)
		{
			if (this.modulus == null)
			{
				this.exponent = new BigIntegerValue("65537");
				Random random = new SecureRandom();
				this.keyHolder.A = new BigIntegerValue(base.KeySizeValue / 2, 100, random);
				this.primeQ = new BigIntegerValue(base.KeySizeValue / 2, 100, random);
				this.modulus = this.keyHolder.A.Multiply(this.primeQ);
				while (this.modulus.BitLength() != base.KeySizeValue)
				{
					if (this.keyHolder.A.CompareTo(this.primeQ) < 0)
					{
						this.keyHolder.A = this.primeQ;
					}
					this.primeQ = new BigIntegerValue(base.KeySizeValue / 2, 100, random);
					this.modulus = this.keyHolder.A.Multiply(this.primeQ);
				}
				// From phi = (P-1)(Q-1): the private exponent is e^-1 mod phi, DP and DQ are e^-1
				// mod P-1 and Q-1, and InverseQ is Q^-1 mod P, the form the CRT branch of
				// DecryptRaw expects.
				BigIntegerValue pMinusOne = this.keyHolder.A.Subtract(BigIntegerValue.One);
				BigIntegerValue qMinusOne = this.primeQ.Subtract(BigIntegerValue.One);
				BigIntegerValue phi = pMinusOne.Multiply(qMinusOne);
				this.privateExponent = this.exponent.ModInverse(phi);
				this.keyHolder.x = this.exponent.ModInverse(pMinusOne);
				this.exponentQ = this.exponent.ModInverse(qMinusOne);
				this.inverseQ = this.primeQ.ModInverse(this.keyHolder.A);
			}
			// Values are converted through CryptoHelper2.GetUnsignedBytes; the private fields are
			// included only when includePrivateParameters is true.
			RSAParameters parameters = default(RSAParameters);
			parameters.Modulus = CryptoHelper2.GetUnsignedBytes(this.modulus);
			parameters.Exponent = CryptoHelper2.GetUnsignedBytes(this.exponent);
			if (includePrivateParameters)
			{
				parameters.P = CryptoHelper2.GetUnsignedBytes(this.keyHolder.A);
				parameters.Q = CryptoHelper2.GetUnsignedBytes(this.primeQ);
				parameters.DP = CryptoHelper2.GetUnsignedBytes(this.keyHolder.x);
				parameters.DQ = CryptoHelper2.GetUnsignedBytes(this.exponentQ);
				parameters.InverseQ = CryptoHelper2.GetUnsignedBytes(this.inverseQ);
				parameters.D = CryptoHelper2.GetUnsignedBytes(this.privateExponent);
			}
			return parameters;
		}

		/// <summary>
		/// Every input is parsed and checked before any field is assigned, so a rejected parameter
		/// set leaves the previous key in place. A zero modulus, exponent or D is rejected, and at
		/// least one of Exponent and D must be given.
		/// </summary>
		public override void ImportParameters(RSAParameters parameters)
		{
			BigIntegerValue newModulus = null;
			BigIntegerValue newExponent = null;
			BigIntegerValue newPrivateExponent = null;
			if (parameters.Modulus == null)
			{
				throw new CryptographicException("Missing RSA parameter: Modulus.");
			}
			newModulus = new BigIntegerValue(1, parameters.Modulus);
			if (newModulus.Equals(BigIntegerValue.Zero))
			{
				throw new CryptographicException("Invalid RSA parameter: Modulus cannot be zero.");
			}
			if (parameters.Exponent == null && parameters.D == null)
			{
				throw new CryptographicException("Missing RSA parameters: Public or Private exponent must be present.");
			}
			if (parameters.Exponent != null)
			{
				newExponent = new BigIntegerValue(1, parameters.Exponent);
				if (newExponent.Equals(BigIntegerValue.Zero))
				{
					throw new CryptographicException("Invalid RSA parameter: Exponent cannot be zero.");
				}
			}
			if (parameters.D != null)
			{
				newPrivateExponent = new BigIntegerValue(1, parameters.D);
				if (newPrivateExponent.Equals(BigIntegerValue.Zero))
				{
					throw new CryptographicException("Invalid RSA paramete: D cannot be zero.");
				}
			}
			if (this.enforceKeySizes && !CryptoHelper2.IsValidKeySize(base.LegalKeySizesValue, newModulus.BitLength()))
			{
				CryptoHelper2.ThrowInvalidKeySize(base.LegalKeySizesValue);
			}
			this.modulus = newModulus;
			this.exponent = newExponent;
			this.privateExponent = newPrivateExponent;
			// The CRT fields are cleared so that values from a previous key cannot mix with the
			// new one; they are then filled from the parameters or derived.
			this.keyHolder.A = (this.primeQ = (this.inverseQ = (this.keyHolder.x = (this.exponentQ = null))));
			if (parameters.P != null)
			{
				this.keyHolder.A = new BigIntegerValue(1, parameters.P);
			}
			if (parameters.Q != null)
			{
				this.primeQ = new BigIntegerValue(1, parameters.Q);
			}
			if (parameters.DP != null)
			{
				this.keyHolder.x = new BigIntegerValue(1, parameters.DP);
			}
			else
			{
				// A missing DP is derived as D mod (P - 1) when both D and P are present; DQ below
				// follows the same rule with Q.
				if (this.privateExponent != null && this.keyHolder.A != null)
				{
					this.keyHolder.x = this.privateExponent.Mod(this.keyHolder.A.Subtract(BigIntegerValue.One));
				}
			}
			if (parameters.DQ != null)
			{
				this.exponentQ = new BigIntegerValue(1, parameters.DQ);
			}
			else
			{
				if (this.privateExponent != null && this.primeQ != null)
				{
					this.exponentQ = this.privateExponent.Mod(this.primeQ.Subtract(BigIntegerValue.One));
				}
			}
			// A supplied InverseQ ends the method; otherwise it is computed as Q^-1 mod P when
			// both primes are known.
			if (parameters.InverseQ != null)
			{
				this.inverseQ = new BigIntegerValue(1, parameters.InverseQ);
				return;
			}
			if (this.keyHolder.A != null && this.primeQ != null)
			{
				this.inverseQ = this.primeQ.ModInverse(this.keyHolder.A);
			}
		}

		/// <summary>
		/// Builds the PKCS#1 v1.5 type 1 block (0, 1, 0xFF filler, 0, prefix, hash) and applies the
		/// private-key operation. The supplied hash must be exactly as long as the prefix's last
		/// byte states.
		/// </summary>
		private byte[] SignWithPrefix(byte[] rgbHash, byte[] prefix)
		{
			if (rgbHash == null)
			{
				throw new ArgumentNullException("rgbHash");
			}
			if (rgbHash.Length != (int)prefix[prefix.Length - 1])
			{
				throw new CryptographicException("Hash size invalid.");
			}
			if (this.modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int keySize = (this.modulus.BitLength() + 7) / 8;
			if (keySize < prefix.Length + rgbHash.Length + 11)
			{
				throw new CryptographicException("RSA key too short to sign message.");
			}
			byte[] block = new byte[keySize];
			block[1] = 1;
			if (prefix != md5Sha1Marker)
			{
				// With a 15-byte prefix, a 20-byte hash and keySize 128, prefixStart is 93: filler
				// covers 2..91, and byte 92 stays zero as the separator.
				int prefixStart = keySize - prefix.Length - rgbHash.Length;
				for (int n = 2; n < prefixStart - 1; n++)
				{
					block[n] = 255;
				}
				Buffer.BlockCopy(prefix, 0, block, prefixStart, prefix.Length);
				Buffer.BlockCopy(rgbHash, 0, block, prefixStart + prefix.Length, rgbHash.Length);
			}
			else
			{
				// On the marker path no prefix bytes are written. For example, keySize 128 and a
				// 36-byte hash give filler at 2..90, a zero at 91 and the hash at 92..127.
				int paddingLength = keySize - rgbHash.Length - 3;
				for (int n = 2; n < paddingLength + 2; n++)
				{
					block[n] = 255;
				}
				Buffer.BlockCopy(rgbHash, 0, block, paddingLength + 3, rgbHash.Length);
			}
			// The signature is left-padded to keySize, so it always has the modulus length.
			byte[] signature = this.DecryptRaw(block);
			if (signature.Length < keySize)
			{
				byte[] padded = new byte[keySize];
				Buffer.BlockCopy(signature, 0, padded, keySize - signature.Length, signature.Length);
				signature = padded;
			}
			return signature;
		}

		public byte[] ComputeSignature(byte[] buffer, object halg)
		{
			HashAlgorithm hash = GetHashAlgorithm(halg);
			return this.SignWithPrefix(hash.ComputeHash(buffer), GetPrefixForHash(hash));
		}

		public byte[] ComputeSignatureRange(byte[] buffer, int offset, int count, object halg)
		{
			HashAlgorithm hash = GetHashAlgorithm(halg);
			return this.SignWithPrefix(hash.ComputeHash(buffer, offset, count), GetPrefixForHash(hash));
		}

		/// <summary>
		/// An IOException during hashing is rethrown as CryptographicException; other exceptions
		/// pass through.
		/// </summary>
		public byte[] ComputeSignatureFromStream(InputStream input, object halg)
		{
			HashAlgorithm hash = GetHashAlgorithm(halg);
			byte[] result;
			try
			{
				result = this.SignWithPrefix(hash.ComputeHash((Stream)input), GetPrefixForHash(hash));
			}
			catch (IOException)
			{
				throw new CryptographicException("Cannot read from input stream.");
			}
			return result;
		}

		/// <summary>
		/// The caller's digest is used as is; only its length is checked against the named prefix.
		/// </summary>
		public byte[] ComputeSignatureNamed(byte[] rgbHash, string hashName)
		{
			return this.SignWithPrefix(rgbHash, GetPrefixForName(hashName));
		}

		/// <summary>
		/// Reverses SignWithPrefix: applies the public-key operation, pads the result back to
		/// keySize and compares the block byte by byte, returning false at the first mismatch.
		/// </summary>
		private bool VerifyWithPrefix(byte[] rgbHash, byte[] prefix, byte[] rgbSignature)
		{
			if (rgbHash == null)
			{
				throw new ArgumentNullException("rgbHash");
			}
			if (rgbSignature == null)
			{
				throw new ArgumentNullException("rgbSignature");
			}
			if (rgbHash.Length != (int)prefix[prefix.Length - 1])
			{
				throw new CryptographicException("Invalid hash size.");
			}
			if (this.modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int keySize = (this.modulus.BitLength() + 7) / 8;
			if (keySize < prefix.Length + rgbHash.Length + 11)
			{
				throw new CryptographicException("RSA key too short to decrypt message.");
			}
			byte[] block = this.EncryptRaw(rgbSignature);
			if (block.Length < keySize)
			{
				byte[] padded = new byte[keySize];
				Buffer.BlockCopy(block, 0, padded, keySize - block.Length, block.Length);
				block = padded;
			}
			if (block[0] != 0 || block[1] != 1)
			{
				return false;
			}
			// position is the index just before the prefix, and in both branches it ends at
			// keySize - rgbHash.Length, where the hash comparison starts. On the marker path,
			// prefix.Length is 1, and the two bytes before the hash are advanced over without
			// being read.
			int position = keySize - prefix.Length - rgbHash.Length - 1;
			for (int n = 2; n < position; n++)
			{
				if (block[n] != 255)
				{
					return false;
				}
			}
			if (prefix != md5Sha1Marker)
			{
				if (block[position++] != 0)
				{
					return false;
				}
				for (int n = 0; n < prefix.Length; n++)
				{
					if (block[position + n] != prefix[n])
					{
						return false;
					}
				}
			}
			else
			{
				position++;
			}
			position += prefix.Length;
			for (int n = 0; n < rgbHash.Length; n++, position++)
			{
				if (block[position] != rgbHash[n])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Hashes buffer with the chosen algorithm and checks the signature against that digest.
		/// </summary>
		public bool IsValidSignature(byte[] buffer, object halg, byte[] signature)
		{
			HashAlgorithm hash = GetHashAlgorithm(halg);
			return this.VerifyWithPrefix(hash.ComputeHash(buffer), GetPrefixForHash(hash), signature);
		}

		public bool IsValidSignatureNamed(byte[] rgbHash, string hashName, byte[] signature)
		{
			return this.VerifyWithPrefix(rgbHash, GetPrefixForName(hashName), signature);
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

		/// <summary>
		/// Dispose(false) reaches the empty override below, so finalization releases nothing.
		/// </summary>
		~CustomRsaProvider()
		{
			this.Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Runs once before first use. Signing and verification read each prefix's final byte as
		/// the expected hash length, and md5Sha1Marker's single byte serves both as that length and
		/// as the reference the padding code tests for.
		/// </summary>
		static CustomRsaProvider()
		{
			emptySha1Hash = new byte[] { 218, 57, 163, 238, 94, 107, 75, 13, 50, 85, 191, 239, 149, 96, 24, 144, 175, 216, 7, 9 };
			md2Prefix = new byte[] { 48, 32, 48, 12, 6, 8, 42, 134, 72, 134, 247, 13, 2, 2, 5, 0, 4, 16 };
			md5Prefix = new byte[] { 48, 32, 48, 12, 6, 8, 42, 134, 72, 134, 247, 13, 2, 5, 5, 0, 4, 16 };
			sha1Prefix = new byte[] { 48, 33, 48, 9, 6, 5, 43, 14, 3, 2, 26, 5, 0, 4, 20 };
			sha256Prefix = new byte[] { 48, 49, 48, 13, 6, 9, 96, 134, 72, 1, 101, 3, 4, 2, 1, 5, 0, 4, 32 };
			sha384Prefix = new byte[] { 48, 65, 48, 13, 6, 9, 96, 134, 72, 1, 101, 3, 4, 2, 2, 5, 0, 4, 48 };
			sha512Prefix = new byte[] { 48, 81, 48, 13, 6, 9, 96, 134, 72, 1, 101, 3, 4, 2, 3, 5, 0, 4, 64 };
			sha224Prefix = new byte[] { 48, 45, 48, 13, 6, 9, 96, 134, 72, 1, 101, 3, 4, 2, 4, 5, 0, 4, 28 };
			md5Sha1Marker = new byte[] { 36 };
		}
	}
}
