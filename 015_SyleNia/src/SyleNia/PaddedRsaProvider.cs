/*
 * Implements RSA encryption, decryption, signing and verification on BigNumber arithmetic as a
 * subclass of RSA. Each public entry point picks a padding layout (an OAEP-style masked block or a
 * PKCS#1 v1.5 type 2 block for encryption, a type 1 block with a digest prefix for signatures),
 * builds or checks the padded block, and hands the number to PublicOperation or PrivateOperation
 * for the modular exponentiation. Key material sits in the key record plus three exponent fields.
 * It is filled either by ImportParameters or by ExportParameters, which generates a fresh key when
 * no modulus is set; until then the encrypt, decrypt, sign and verify paths throw. The static
 * constructor builds the label hash and digest prefixes that the padding code reads.
 */
using System;
using System.Security.Cryptography;

namespace SyleNia
{
	internal sealed class PaddedRsaProvider : RSA
	{
		/// <summary>
		/// Twenty bytes written at the start of the data block by EncryptOaep and compared byte by
		/// byte by DecryptOaep.
		/// </summary>
		private static byte[] EmptyLabelHash;
		/// <summary>
		/// Each digest prefix is written in front of the hash in a signature block, and its last
		/// byte is the hash length that SignPadded and VerifyPadded demand.
		/// </summary>
		private static byte[] Md2Prefix;
		private static byte[] Md5Prefix;
		private static byte[] Sha1Prefix;
		private static byte[] Sha256Prefix;
		private static byte[] Sha384Prefix;
		private static byte[] Sha512Prefix;
		private static byte[] Sha224Prefix;
		/// <summary>
		/// A one-byte prefix whose single value, 36, serves only as the required hash length; the
		/// sign and verify paths never write it into the block and use a separate layout for it.
		/// </summary>
		private static byte[] Md5Sha1Prefix;
		/// <summary>
		/// Public exponent e; a private key imported with only D leaves it null.
		/// </summary>
		private BigNumber publicExponent;
		private BigNumber privateExponent;
		/// <summary>
		/// CRT exponent for Q, used beside key.DP in PrivateOperation and exported as DQ.
		/// </summary>
		private BigNumber exponentQ;
		/// <summary>
		/// Holds modulus, P, Q, DP, InverseQ and the CheckKeySize flag.
		/// </summary>
		private HashFactory.RsaKeyData key;

		public PaddedRsaProvider()
			: this(false)
		{
		}
		/// <summary>
		/// Legal sizes run from 384 to 2048 bits in steps of 8. The default of 1024 is the size
		/// ExportParameters generates. checkKeySize is read only by ImportParameters.
		/// </summary>
		public PaddedRsaProvider(bool checkKeySize)
		{
			this.key = new HashFactory.RsaKeyData();
			this.key.Modulus = null;
			this.publicExponent = null;
			this.privateExponent = null;
			this.key.P = null;
			this.key.Q = null;
			this.key.InverseQ = null;
			this.key.DP = null;
			this.exponentQ = null;
			this.key.CheckKeySize = checkKeySize;
			KeySizes[] legalSizes = new KeySizes[1];
			legalSizes[0] = new KeySizes(384, 2048, 8);
			this.LegalKeySizesValue = legalSizes;
			this.KeySizeValue = 1024;
		}
		/// <summary>
		/// Reads data as a positive number and raises it to e mod n. The result may be shorter than
		/// the modulus, so callers left-pad it themselves.
		/// </summary>
		private byte[] PublicOperation(byte[] data)
		{
			if (this.key.Modulus == null || this.publicExponent == null)
			{
				throw new CryptographicException("RSA parameters not set (public key data missing).");
			}
			BigNumber input = new BigNumber(1, data);
			return input.ModPow(this.publicExponent, this.key.Modulus).ToByteArray();
		}
		/// <summary>
		/// Needs either d with n, or P, Q and InverseQ; d is preferred when both sets exist.
		/// </summary>
		private byte[] PrivateOperation(byte[] data)
		{
			if ((this.privateExponent == null || this.key.Modulus == null) && (this.key.P == null || this.key.Q == null || this.key.InverseQ == null))
			{
				throw new CryptographicException("RSA parameters not set (private key data missing).");
			}
			BigNumber input = new BigNumber(1, data);
			byte[] result;
			if (this.privateExponent != null && this.key.Modulus != null)
			{
				result = input.ModPow(this.privateExponent, this.key.Modulus).ToByteArray();
			}
			else
			{
				// CRT recombination. Example with p=5, q=11, d=27, dP=3, dQ=7, qInv=1 and c=12:
				// m1=3, m2=1, h=(3-1)*1 mod 5=2, result 1+11*2=23, which equals 12^27 mod 55.
				BigNumber ch = input.ModPow(this.key.DP, this.key.P);
				BigNumber ch2 = input.ModPow(this.exponentQ, this.key.Q);
				BigNumber ch3 = ch.Subtract(ch2).Multiply(this.key.InverseQ).Mod(this.key.P);
				BigNumber ch4 = this.key.Q.Multiply(ch3);
				BigNumber ch5 = ch2.Add(ch4);
				result = ch5.ToByteArray();
			}
			// Drops one leading zero byte so the result is the bare magnitude; callers needing a
			// fixed width left-pad it again.
			if (result[0] == 0)
			{
				byte[] trimmed = new byte[result.Length - 1];
				ArrayUtil.Copy(result, 1, trimmed, 0, trimmed.Length);
				result = trimmed;
			}
			return result;
		}
		/// <summary>
		/// Expects the recovered block as byte 0 zero, bytes 1 to 20 masked seed, the rest masked
		/// data block. A modulus under 42 bytes cannot hold two 20-byte fields plus the framing
		/// bytes.
		/// </summary>
		internal byte[] DecryptOaep(byte[] rgb)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.key.Modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			// Modulus length in whole bytes: 1024 bits gives 128, and 1025 bits gives 129.
			int num = (this.key.Modulus.BitCount() + 7) / 8;
			if (num < 42)
			{
				throw new CryptographicException("RSA key too short.");
			}
			byte[] array = this.PrivateOperation(rgb);
			if (array.Length > num)
			{
				throw new CryptographicException("Invalid cipher text length.");
			}
			byte[] array2 = new byte[num];
			// Left-padding puts back the leading zeros that PrivateOperation drops, so fixed
			// offsets line up.
			ArrayUtil.Copy(array, 0, array2, num - array.Length, array.Length);
			BlockTransform mgf = new Pkcs12KeyDeriver();
			// For a 128-byte modulus this is 107 bytes, starting at index 21.
			byte[] maskedDb = new byte[num - 20 - 1];
			ArrayUtil.Copy(array2, 21, maskedDb, 0, num - 20 - 1);
			// Unmasking runs in the reverse order of EncryptOaep: the seed mask comes from the
			// masked block, then the block mask comes from the recovered seed.
			byte[] seedMask = mgf.Transform(maskedDb, 20);
			byte[] seed = new byte[20];
			for (int i = 0; i < 20; i++)
			{
				seed[i] = (byte)(array2[i + 1] ^ seedMask[i]);
			}
			byte[] dbMask = mgf.Transform(seed, maskedDb.Length);
			for (int j = 0; j < maskedDb.Length; j++)
			{
				maskedDb[j] ^= dbMask[j];
			}
			// Byte 0 and each label-hash difference are OR-ed into one value, so any mismatch
			// leaves it nonzero and every failure raises the same exception.
			int num2 = (int)array2[0];
			for (int k = 0; k < 20; k++)
			{
				num2 |= ((int)maskedDb[k] ^ PaddedRsaProvider.EmptyLabelHash[k]);
			}
			int num3;
			// Skips zero padding after the label hash. The loop stops at num-23, which for 128 is
			// index 106, the last byte of the 107-byte block, so num3 stays in range. The byte
			// found must be exactly 1.
			for (num3 = 20; num3 < num - 20 - 2; num3++)
			{
				if (maskedDb[num3] != 0)
				{
					break;
				}
			}
			num2 |= ((int)maskedDb[num3] ^ 1);
			if (num2 != 0)
			{
				throw new CryptographicException("Invalid cipher text length.");
			}
			// The message begins right after the 1 byte; if that byte is last, the result is
			// empty.
			num3++;
			byte[] array6 = new byte[maskedDb.Length - num3];
			ArrayUtil.Copy(maskedDb, num3, array6, 0, maskedDb.Length - num3);
			return array6;
		}
		/// <summary>
		/// Expects 02, padding, zero separator, message. The leading zero of the block is gone
		/// after PrivateOperation, so array[0] is the block type.
		/// </summary>
		internal byte[] DecryptPkcs1(byte[] rgb)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.key.Modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int num = (this.key.Modulus.BitCount() + 7) / 8;
			if (num < 11)
			{
				throw new CryptographicException("RSA key too short to decrypt message.");
			}
			byte[] array = this.PrivateOperation(rgb);
			if (array.Length > num)
			{
				throw new CryptographicException("Invalid cipher text length.");
			}
			if (array[0] > 2)
			{
				throw new CryptographicException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
			}
			// Scans from index 1 for the zero separator. A separator at index 9 means 8 padding
			// bytes, the least accepted.
			int num2 = 1;
			while (num2 < array.Length && array[num2] != 0)
			{
				num2++;
			}
			if (num2 < 9)
			{
				throw new CryptographicException("Inadequate amount of padding in encrypted message.");
			}
			if (num2 == array.Length)
			{
				throw new CryptographicException("No delimiter between padding and encrypted data found.");
			}
			// The message is everything after the separator, possibly empty.
			byte[] array2 = new byte[array.Length - num2 - 1];
			ArrayUtil.Copy(array, num2 + 1, array2, 0, array2.Length);
			return array2;
		}
		public byte[] Decrypt(byte[] rgb, bool useOaep)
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
		/// <summary>
		/// Always takes the PKCS#1 v1.5 path.
		/// </summary>
		public override byte[] DecryptValue(byte[] rgb)
		{
			return this.DecryptPkcs1(rgb);
		}
		/// <summary>
		/// Builds data block = label hash, num2 filler bytes, a 1 byte, then the message. Filler
		/// comes from the padding argument up to num2 bytes; otherwise it stays zero. Example: num
		/// 128 and a 10-byte message give num2 76, and the block is 20+76+1+10 = 107 bytes.
		/// </summary>
		internal byte[] EncryptOaep(byte[] rgb, byte[] padding, RandomNumberGenerator rng)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.key.Modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int num = (this.key.Modulus.BitCount() + 7) / 8;
			// The largest message is num-42 bytes, e.g. 86 for a 128-byte modulus.
			if (rgb.Length > num - 40 - 2)
			{
				throw new CryptographicException("Message too long.");
			}
			byte[] array = new byte[num - 20 - 1];
			int i = 0;
			ArrayUtil.Copy(PaddedRsaProvider.EmptyLabelHash, 0, array, i, 20);
			i += 20;
			int num2 = num - rgb.Length - 40 - 2;
			if (num2 > 0 && padding != null)
			{
				if (padding.Length > num2)
				{
					ArrayUtil.Copy(padding, 0, array, i, num2);
				}
				else
				{
					ArrayUtil.Copy(padding, 0, array, i, padding.Length);
				}
			}
			i += num2;
			array[i++] = 1;
			ArrayUtil.Copy(rgb, 0, array, i, rgb.Length);
			BlockTransform mgf = new Pkcs12KeyDeriver();
			// A random 20-byte seed masks the data block, then the masked block masks the seed;
			// DecryptOaep reverses both steps.
			byte[] seed = BitMath.GetRandomBytes(rng, 20);
			byte[] dbMask = mgf.Transform(seed, array.Length);
			for (int j = 0; j < array.Length; j++)
			{
				array[j] ^= dbMask[j];
			}
			byte[] seedMask = mgf.Transform(array, 20);
			for (int k = 0; k < 20; k++)
			{
				seed[k] ^= seedMask[k];
			}
			// Final block: byte 0 zero, masked seed at 1 to 20, masked data block from 21.
			byte[] array4 = new byte[num];
			ArrayUtil.Copy(seed, 0, array4, 1, 20);
			ArrayUtil.Copy(array, 0, array4, 21, array.Length);
			return this.PublicOperation(array4);
		}
		internal byte[] EncryptPkcs1(byte[] rgb, RandomNumberGenerator rng)
		{
			if (rgb == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.key.Modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int num = (this.key.Modulus.BitCount() + 7) / 8;
			if (rgb.Length > num - 11)
			{
				throw new CryptographicException("Message too long.");
			}
			// Layout 00 02, random filler, 00, message. Example: num 128 and a 16-byte message
			// give 109 filler bytes at 2 to 110, the zero at 111 and the message at 112 to 127.
			byte[] block = new byte[num];
			block[1] = 2;
			BitMath.FillNonZeroRandom(block, 2, num - rgb.Length - 3);
			ArrayUtil.Copy(rgb, 0, block, num - rgb.Length, rgb.Length);
			byte[] array = this.PublicOperation(block);
			return array;
		}
		/// <summary>
		/// Each call makes its own RNG; the OAEP path passes no filler bytes, so the filler stays
		/// zero.
		/// </summary>
		public byte[] Encrypt(byte[] rgb, bool useOaep)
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
		/// When no modulus is set, this generates a whole new key before exporting, so a first call
		/// creates the key used by later operations.
		/// </summary>
		public override RSAParameters ExportParameters(bool includePrivateParameters)
		{
			if (this.key.Modulus == null)
			{
				this.publicExponent = new BigNumber("65537");
				Random random = new CryptoRandom();
				this.key.P = new BigNumber(this.KeySizeValue / 2, 100, random);
				this.key.Q = new BigNumber(this.KeySizeValue / 2, 100, random);
				this.key.Modulus = this.key.P.Multiply(this.key.Q);
				// Two halves can multiply to one bit short of the target. The larger factor is
				// kept as P and Q is redrawn until the product has exactly KeySizeValue bits.
				while (this.key.Modulus.BitCount() != this.KeySizeValue)
				{
					if (this.key.P.CompareTo(this.key.Q) < 0)
					{
						this.key.P = this.key.Q;
					}
					this.key.Q = new BigNumber(this.KeySizeValue / 2, 100, random);
					this.key.Modulus = this.key.P.Multiply(this.key.Q);
				}
				// d = e^-1 mod (p-1)(q-1); DP, DQ and InverseQ are the CRT values PrivateOperation
				// uses.
				BigNumber ch = this.key.P.Subtract(BigNumber.One);
				BigNumber ch2 = this.key.Q.Subtract(BigNumber.One);
				BigNumber ch3 = ch.Multiply(ch2);
				this.privateExponent = this.publicExponent.ModInverse(ch3);
				this.key.DP = this.publicExponent.ModInverse(ch);
				this.exponentQ = this.publicExponent.ModInverse(ch2);
				this.key.InverseQ = this.key.Q.ModInverse(this.key.P);
			}
			RSAParameters result = default(RSAParameters);
			result.Modulus = BitMath.ToBytes(this.key.Modulus);
			result.Exponent = BitMath.ToBytes(this.publicExponent);
			// Private fields are exported only on request; modulus and exponent always are.
			if (includePrivateParameters)
			{
				result.P = BitMath.ToBytes(this.key.P);
				result.Q = BitMath.ToBytes(this.key.Q);
				result.DP = BitMath.ToBytes(this.key.DP);
				result.DQ = BitMath.ToBytes(this.exponentQ);
				result.InverseQ = BitMath.ToBytes(this.key.InverseQ);
				result.D = BitMath.ToBytes(this.privateExponent);
			}
			return result;
		}
		/// <summary>
		/// Checks that the modulus is present and nonzero, that at least one exponent is given, and
		/// that given exponents are nonzero. The key-size check runs only when CheckKeySize is set.
		/// Then it replaces all key state and derives any missing DP, DQ or InverseQ from d, P and
		/// Q.
		/// </summary>
		public override void ImportParameters(RSAParameters parameters)
		{
			BigNumber modulus = null;
			BigNumber exponent = null;
			BigNumber d = null;
			if (parameters.Modulus == null)
			{
				throw new CryptographicException("Missing RSA parameter: Modulus.");
			}
			modulus = new BigNumber(1, parameters.Modulus);
			if (EntryMetadata.AreEqual<object, object>(modulus, BigNumber.Zero, 111, 122))
			{
				throw new CryptographicException("Invalid RSA parameter: Modulus cannot be zero.");
			}
			if (parameters.Exponent == null && parameters.D == null)
			{
				throw new CryptographicException("Missing RSA parameters: Public or Private exponent must be present.");
			}
			if (parameters.Exponent != null)
			{
				exponent = new BigNumber(1, parameters.Exponent);
				if (EntryMetadata.AreEqual<object, object>(exponent, BigNumber.Zero, 674, 695))
				{
					throw new CryptographicException("Invalid RSA parameter: Exponent cannot be zero.");
				}
			}
			if (parameters.D != null)
			{
				d = new BigNumber(1, parameters.D);
				if (EntryMetadata.AreEqual<object, object>(d, BigNumber.Zero, 204, 217))
				{
					throw new CryptographicException("Invalid RSA paramete: D cannot be zero.");
				}
			}
			if (this.key.CheckKeySize && !BitMath.IsLegalKeySize(this.LegalKeySizesValue, modulus.BitLength()))
			{
				BitMath.ReportIllegalKeySize(this.LegalKeySizesValue);
			}
			this.key.Modulus = modulus;
			this.publicExponent = exponent;
			this.privateExponent = d;
			// Clears the CRT fields first so values from an earlier key never mix with the new
			// modulus.
			this.key.P = (this.key.Q = (this.key.DP = (this.exponentQ = (this.key.InverseQ = null))));
			if (parameters.P != null)
			{
				this.key.P = new BigNumber(1, parameters.P);
			}
			if (parameters.Q != null)
			{
				this.key.Q = new BigNumber(1, parameters.Q);
			}
			if (parameters.DP != null)
			{
				this.key.DP = new BigNumber(1, parameters.DP);
			}
			else
			{
				// DP = d mod (P-1), derived only when d and P are both known; DQ below follows the
				// same rule with Q.
				if (this.privateExponent != null && this.key.P != null)
				{
					this.key.DP = this.privateExponent.Mod(this.key.P.Subtract(BigNumber.One));
				}
			}
			if (parameters.DQ != null)
			{
				this.exponentQ = new BigNumber(1, parameters.DQ);
			}
			else
			{
				if (this.privateExponent != null && this.key.Q != null)
				{
					this.exponentQ = this.privateExponent.Mod(this.key.Q.Subtract(BigNumber.One));
				}
			}
			// A supplied InverseQ is taken as given; otherwise it is computed as Q^-1 mod P when
			// both primes exist.
			if (parameters.InverseQ != null)
			{
				this.key.InverseQ = new BigNumber(1, parameters.InverseQ);
				return;
			}
			if (this.key.P != null && this.key.Q != null)
			{
				this.key.InverseQ = this.key.Q.ModInverse(this.key.P);
			}
		}
		/// <summary>
		/// Builds a type 1 block and signs it with the private key. Example: num 128, a 15-byte
		/// prefix and a 20-byte hash give num2 93. Bytes 2 to 91 are 0xFF, byte 92 stays zero, the
		/// prefix fills 93 to 107 and the hash fills 108 to 127.
		/// </summary>
		private byte[] SignPadded(byte[] rgbHash, byte[] prefix)
		{
			if (rgbHash == null)
			{
				throw new ArgumentNullException("rgbHash");
			}
			if (rgbHash.Length != (int)prefix[prefix.Length - 1])
			{
				throw new CryptographicException("Hash size invalid.");
			}
			if (this.key.Modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int num = (this.key.Modulus.BitCount() + 7) / 8;
			// Minimum modulus length is prefix+hash+11, e.g. 15+20+11 = 46 bytes.
			if (num < prefix.Length + rgbHash.Length + 11)
			{
				throw new CryptographicException("RSA key too short to sign message.");
			}
			byte[] array = new byte[num];
			array[1] = 1;
			if (prefix != PaddedRsaProvider.Md5Sha1Prefix)
			{
				int num2 = num - prefix.Length - rgbHash.Length;
				for (int i = 2; i < num2 - 1; i++)
				{
					array[i] = 255;
				}
				ArrayUtil.Copy(prefix, 0, array, num2, prefix.Length);
				ArrayUtil.Copy(rgbHash, 0, array, num2 + prefix.Length, rgbHash.Length);
			}
			else
			{
				// Prefix-free layout. For num 128 and a 36-byte hash, bytes 2 to 90 are 0xFF, byte
				// 91 is zero and the hash fills 92 to 127.
				int num2 = num - rgbHash.Length - 3;
				for (int i = 2; i < num2 + 2; i++)
				{
					array[i] = 255;
				}
				ArrayUtil.Copy(rgbHash, 0, array, num2 + 3, rgbHash.Length);
			}
			byte[] array2 = this.PrivateOperation(array);
			// Left-pads so every signature is exactly the modulus length.
			if (array2.Length < num)
			{
				byte[] array3 = new byte[num];
				ArrayUtil.Copy(array2, 0, array3, num - array2.Length, array2.Length);
				array2 = array3;
			}
			return array2;
		}
		/// <summary>
		/// Hashes the input with the resolved algorithm and picks the prefix from that algorithm's
		/// type.
		/// </summary>
		public byte[] SignHash(byte[] buffer, object halg)
		{
			HashAlgorithm hashAlgorithm = PaddedRsaProvider.GetHashAlgorithm(halg);
			byte[] result = this.SignPadded(HashComputer.ComputeHash<HashAlgorithm>(hashAlgorithm, buffer, 532, 586), PaddedRsaProvider.GetDigestPrefix(hashAlgorithm));
			return result;
		}
		public byte[] SignBuffer(byte[] buffer, int offset, int count, object halg)
		{
			HashAlgorithm hashAlgorithm = PaddedRsaProvider.GetHashAlgorithm(halg);
			byte[] result = this.SignPadded(DsaKeyBase.ComputeDigest<HashAlgorithm>(hashAlgorithm, buffer, offset, count, 'ȧ', 'Ɉ'), PaddedRsaProvider.GetDigestPrefix(hashAlgorithm));
			return result;
		}
		public byte[] SignStream(ByteStream inputStream, object halg)
		{
			HashAlgorithm hashAlgorithm = PaddedRsaProvider.GetHashAlgorithm(halg);
			byte[] result;
			try
			{
				// Read failures from the stream surface as CryptographicException.
				result = this.SignPadded(SessionSettings.ComputeHashBytes<HashAlgorithm, System.IO.Stream>(hashAlgorithm, (System.IO.Stream)inputStream, 121, 118), PaddedRsaProvider.GetDigestPrefix(hashAlgorithm));
			}
			catch (System.IO.IOException)
			{
				throw new CryptographicException("Cannot read from input stream.");
			}
			return result;
		}
		/// <summary>
		/// Takes an already computed hash; the prefix comes from the name.
		/// </summary>
		public byte[] SignHashByName(byte[] rgbHash, string hashName)
		{
			return this.SignPadded(rgbHash, PaddedRsaProvider.GetDigestPrefixByName(hashName));
		}
		private bool VerifyPadded(byte[] rgbHash, byte[] prefix, byte[] rgbSignature)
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
			if (this.key.Modulus == null)
			{
				throw new CryptographicException("RSA parameters not set.");
			}
			int num = (this.key.Modulus.BitCount() + 7) / 8;
			if (num < prefix.Length + rgbHash.Length + 11)
			{
				throw new CryptographicException("RSA key too short to decrypt message.");
			}
			// Left-pads the recovered block to num bytes so the fixed offsets below apply.
			byte[] array = this.PublicOperation(rgbSignature);
			if (array.Length < num)
			{
				byte[] array2 = new byte[num];
				ArrayUtil.Copy(array, 0, array2, num - array.Length, array.Length);
				array = array2;
			}
			if (array[0] != 0 || array[1] != 1)
			{
				return false;
			}
			// num2 is the index of the zero separator. With num 128, a 15-byte prefix and a
			// 20-byte hash it is 92, so bytes 2 to 91 must be 0xFF.
			int num2 = num - prefix.Length - rgbHash.Length - 1;
			for (int i = 2; i < num2; i++)
			{
				if (array[i] != 255)
				{
					return false;
				}
			}
			// For the one-byte prefix, the separator and prefix bytes are skipped unchecked, and
			// the hash is compared from num2+2 onward.
			if (prefix != PaddedRsaProvider.Md5Sha1Prefix)
			{
				if (array[num2++] != 0)
				{
					return false;
				}
				for (int j = 0; j < prefix.Length; j++)
				{
					if (array[num2 + j] != prefix[j])
					{
						return false;
					}
				}
			}
			else
			{
				num2++;
			}
			num2 += prefix.Length;
			for (int i = 0; i < rgbHash.Length; i++)
			{
				if (array[num2] != rgbHash[i])
				{
					return false;
				}
				num2++;
			}
			return true;
		}
		public bool VerifyHash(byte[] buffer, object halg, byte[] signature)
		{
			HashAlgorithm hashAlgorithm = PaddedRsaProvider.GetHashAlgorithm(halg);
			bool result = this.VerifyPadded(HashComputer.ComputeHash<HashAlgorithm>(hashAlgorithm, buffer, 358, 312), PaddedRsaProvider.GetDigestPrefix(hashAlgorithm), signature);
			return result;
		}
		public bool VerifyHashByName(byte[] rgbHash, string hashName, byte[] signature)
		{
			bool result = this.VerifyPadded(rgbHash, PaddedRsaProvider.GetDigestPrefixByName(hashName), signature);
			return result;
		}
		/// <summary>
		/// Only five algorithm types map to a prefix; any other type, or null, throws.
		/// </summary>
		private static byte[] GetDigestPrefix(HashAlgorithm hashAlgorithm)
		{
			byte[] prefix;
			if (hashAlgorithm is OidMatcher)
			{
				prefix = PaddedRsaProvider.Md5Prefix;
			}
			else
			{
				if (hashAlgorithm is Md2Hash)
				{
					prefix = PaddedRsaProvider.Md2Prefix;
				}
				else
				{
					if (hashAlgorithm is Sha1Hash)
					{
						prefix = PaddedRsaProvider.Sha1Prefix;
					}
					else
					{
						if (hashAlgorithm is Sha256Hash)
						{
							prefix = PaddedRsaProvider.Sha256Prefix;
						}
						else
						{
							if (hashAlgorithm is Md5Sha1Hash)
							{
								prefix = PaddedRsaProvider.Md5Sha1Prefix;
							}
							else
							{
								throw new CryptographicException("Unsupported hash.");
							}
						}
					}
				}
			}
			return prefix;
		}
		/// <summary>
		/// The name is normalized first. A null name defaults to the SHA1 prefix, and MD5SHA1 is
		/// matched by exact equality.
		/// </summary>
		private static byte[] GetDigestPrefixByName(string hashName)
		{
			if (hashName != null)
			{
				hashName = EntryNameHelper.Normalize<string>(hashName, 811, 788);
			}
			byte[] prefix;
			if (hashName == null || OidMatcher.Matches<string, string>(hashName, "SHA1", 526, 623))
			{
				prefix = PaddedRsaProvider.Sha1Prefix;
			}
			else
			{
				if (OidMatcher.Matches<string, string>(hashName, "MD5", 330, 299))
				{
					prefix = PaddedRsaProvider.Md5Prefix;
				}
				else
				{
					if (OidMatcher.Matches<string, string>(hashName, "SHA256", 325, 292))
					{
						prefix = PaddedRsaProvider.Sha256Prefix;
					}
					else
					{
						if (OidMatcher.Matches<string, string>(hashName, "SHA384", 842, 811))
						{
							prefix = PaddedRsaProvider.Sha384Prefix;
						}
						else
						{
							if (OidMatcher.Matches<string, string>(hashName, "SHA512", 1010, 915))
							{
								prefix = PaddedRsaProvider.Sha512Prefix;
							}
							else
							{
								if (hashName.Equals("MD5SHA1"))
								{
									prefix = PaddedRsaProvider.Md5Sha1Prefix;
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
		/// Strings go through HashFactory.Create, and other objects must already be HashAlgorithm
		/// instances. The 'as' cast yields null for a non-hash transform, which GetDigestPrefix
		/// then rejects.
		/// </summary>
		private static HashAlgorithm GetHashAlgorithm(object halg)
		{
			if (halg == null)
			{
				throw new ArgumentNullException("halg");
			}
			ICryptoTransform transform;
			if (halg is string)
			{
				transform = HashFactory.Create<string>((string)halg, 320, 'Ģ');
			}
			else
			{
				if (!(halg is HashAlgorithm))
				{
					throw new ArgumentException("RSA requires a hash.");
				}
				transform = (HashAlgorithm)halg;
			}
			return transform as HashAlgorithm;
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
		/// Random backed by RNGCryptoServiceProvider, handed to BigNumber during key generation.
		/// </summary>
		private sealed class CryptoRandom : Random
		{
			private readonly RandomNumberGenerator rng = new RNGCryptoServiceProvider();
			protected override double Sample()
			{
				byte[] b = new byte[8];
				this.rng.GetBytes(b);
				// 64 random bits shifted right by 11 leave 53. Dividing by 2^53 gives a value in
				// [0, 1), at most (2^53-1)/2^53.
				return (BitConverter.ToUInt64(b, 0) >> 11) / (double)(1UL << 53);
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
				// Long arithmetic keeps wide spans from overflowing: Next(int.MinValue,
				// int.MaxValue) spans 2^32-1. The result lies in [minValue, maxValue).
				return (int)((long)minValue + (long)(this.Sample() * ((long)maxValue - (long)minValue)));
			}
			public override void NextBytes(byte[] buffer)
			{
				// Fills bytes straight from the RNG without going through Sample.
				this.rng.GetBytes(buffer);
			}
		}
		~PaddedRsaProvider()
		{
			this.Dispose(false);
		}
		protected override void Dispose(bool disposing)
		{
		}
		static PaddedRsaProvider()
		{
			// Runs before any of the static arrays below are assigned.
			AsnResolverElement.RegisterResolver();
			PaddedRsaProvider.EmptyLabelHash = new byte[]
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
			PaddedRsaProvider.Md2Prefix = new byte[]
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
			PaddedRsaProvider.Md5Prefix = new byte[]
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
			PaddedRsaProvider.Sha1Prefix = new byte[]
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
			PaddedRsaProvider.Sha256Prefix = new byte[]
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
			PaddedRsaProvider.Sha384Prefix = new byte[]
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
			PaddedRsaProvider.Sha512Prefix = new byte[]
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
			PaddedRsaProvider.Sha224Prefix = new byte[]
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
			byte[] md5Sha1 = new byte[1];
			md5Sha1[0] = 36;
			PaddedRsaProvider.Md5Sha1Prefix = md5Sha1;
		}
	}
}
