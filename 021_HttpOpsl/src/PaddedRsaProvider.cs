/*
 * Implements RSA on top of BigNumber arithmetic as a subclass of the framework RSA class, covering
 * key import, export and generation, encryption, decryption, signing and verification. The public
 * entry points choose a padding scheme (PKCS#1 v1.5 blocks, OAEP or PSS) and route to private
 * encoders and decoders, which call PublicTransform or PrivateTransform for the raw key step. Key
 * material lives in the modulus and exponent fields plus the shared keyNumbers object, whose
 * Modulus, Result and Exponent slots are exported as D, DP and InverseQ. ImportParameters, or the
 * lazy GenerateKeyPair inside ExportParameters, must set the modulus first; until then every
 * padding operation throws. The static constructor fills the prefix and label tables once.
 */
using System;
using System.Security.Cryptography;

namespace HttpOpsl;

internal sealed class PaddedRsaProvider : RSA
{
	/// <summary>
	/// Null means no key is loaded. Nearly every operation checks this field first, and byte
	/// lengths are derived from modulus.m() as (m() + 7) / 8.
	/// </summary>
	private BigNumber modulus;

	private BigNumber publicExponent;

	/// <summary>
	/// primeP and primeQ feed the CRT path in PrivateTransform. GenerateKeyPair swaps them whenever
	/// primeP.jR(primeQ) is negative.
	/// </summary>
	private BigNumber primeP;

	private BigNumber primeQ;

	/// <summary>
	/// Exported as DQ and used with primeQ in the CRT branch. ImportParameters derives it from D
	/// and primeQ when DQ is absent.
	/// </summary>
	private BigNumber exponentQ;

	/// <summary>
	/// Read only by ImportParameters, which calls CryptoHelpers.r on the legal sizes only when this
	/// is true and the modulus size fails CryptoHelpers.M.
	/// </summary>
	private bool useMachineKeyStore;

	/// <summary>
	/// Shared holder for three private values. The Modulus slot is exported as D, Result as DP and
	/// Exponent as InverseQ, and the constructor and ClearKeys null all three.
	/// </summary>
	private DsaKeyBlob.KeyNumbers keyNumbers;

	/// <summary>
	/// OAEP uses this in place of a label hash when the label is null or empty and the hash length
	/// is 20. It is also the fallback for any length other than 28, 32, 48 or 64, which select the
	/// tables below.
	/// </summary>
	private static readonly byte[] Sha1EmptyHash;

	private static readonly byte[] Sha224EmptyHash;

	private static readonly byte[] Sha256EmptyHash;

	private static readonly byte[] Sha384EmptyHash;

	private static readonly byte[] Sha512EmptyHash;

	/// <summary>
	/// DigestInfo prefixes are written between the padding and the hash in PKCS#1 signature blocks.
	/// The last byte of each must equal the hash length, and both SignPkcs1 and VerifyPkcs1 enforce
	/// that.
	/// </summary>
	private static readonly byte[] Md2Prefix;

	private static readonly byte[] Md5Prefix;

	private static readonly byte[] Sha1Prefix;

	private static readonly byte[] Sha256Prefix;

	private static readonly byte[] Sha384Prefix;

	private static readonly byte[] Sha512Prefix;

	private static readonly byte[] Sha224Prefix;

	private static readonly byte[] Ripemd160Prefix;

	/// <summary>
	/// This table is compared by reference. When it is passed, no prefix bytes are written or
	/// checked, and its single byte only fixes the required hash length at 36.
	/// </summary>
	private static readonly byte[] Md5Sha1Prefix;

	/// <summary>
	/// Zero-length prefix. SignPkcs1 skips the hash-length check for it, so the hash follows the
	/// padding and separator directly.
	/// </summary>
	private static readonly byte[] EmptyPrefix;

	/// <summary>
	/// Shared message for every format failure in Pkcs1Decrypt, so callers cannot tell which check
	/// failed.
	/// </summary>
	private static string InvalidCipherTextMessage;

	/// <summary>
	/// Selects a prefix by the runtime type of the hash object. Any type not listed raises a
	/// CryptographicException.
	/// </summary>
	private static byte[] GetDigestInfoPrefix(HashAlgorithm hashAlgorithm)
	{
		if (hashAlgorithm is Md5Hash)
		{
			return Md5Prefix;
		}
		if (hashAlgorithm is MD2Hash)
		{
			return Md2Prefix;
		}
		if (hashAlgorithm is Sha1Hash)
		{
			return Sha1Prefix;
		}
		if (hashAlgorithm is Sha224Hash)
		{
			return Sha224Prefix;
		}
		if (hashAlgorithm is Sha256Hash)
		{
			return Sha256Prefix;
		}
		if (hashAlgorithm is Sha384Hash)
		{
			return Sha384Prefix;
		}
		if (hashAlgorithm is Sha512Hash)
		{
			return Sha512Prefix;
		}
		if (hashAlgorithm is Md5Sha1Hash)
		{
			return Md5Sha1Prefix;
		}
		if (hashAlgorithm is Ripemd160Hash)
		{
			return Ripemd160Prefix;
		}
		throw new CryptographicException("Unsupported hash.");
	}

	/// <summary>
	/// Upper-cases the name before matching. A null name defaults to the SHA1 prefix, and RIPEMD
	/// accepts both spellings.
	/// </summary>
	private static byte[] GetDigestInfoPrefixByName(string name)
	{
		string text = name;
		if (text != null)
		{
			text = FilterCriteria.ToUpperString<string>(text, 500, 'Ǘ');
		}
		if (text == null || CharsetComparer.y<string, string>(text, "SHA1", '΄', 967))
		{
			return Sha1Prefix;
		}
		if (CharsetComparer.y<string, string>(text, "MD5", 'Ȧ', 613))
		{
			return Md5Prefix;
		}
		if (CharsetComparer.y<string, string>(text, "MD2", 'F', 5))
		{
			return Md2Prefix;
		}
		if (CharsetComparer.y<string, string>(text, "SHA256", 'ȋ', 584))
		{
			return Sha256Prefix;
		}
		if (CharsetComparer.y<string, string>(text, "SHA384", 'ǋ', 392))
		{
			return Sha384Prefix;
		}
		if (CharsetComparer.y<string, string>(text, "SHA512", 'ȳ', 624))
		{
			return Sha512Prefix;
		}
		if (CharsetComparer.y<string, string>(text, "SHA224", 'ʏ', 716))
		{
			return Sha224Prefix;
		}
		if (CharsetComparer.y<string, string>(text, "RIPEMD160", 'ͷ', 820) || CharsetComparer.y<string, string>(text, "RIPEMD-160", 'ɫ', 552))
		{
			return Ripemd160Prefix;
		}
		// This name is matched with a plain Equals on the upper-cased text rather than through
		// CharsetComparer.
		if (text.Equals("MD5SHA1"))
		{
			return Md5Sha1Prefix;
		}
		throw new CryptographicException("Unsupported hash.");
	}

	/// <summary>
	/// A string is resolved through CryptoHelpers.v, and a HashAlgorithm instance is returned as
	/// given. Null throws ArgumentNullException and any other type throws ArgumentException. The
	/// final 'as' turns a resolved object that is not a HashAlgorithm into null.
	/// </summary>
	private static HashAlgorithm GetHashAlgorithm(object algorithm)
	{
		if (algorithm == null)
		{
			throw new ArgumentNullException("halg");
		}
		object obj;
		if (algorithm is string text)
		{
			obj = CryptoHelpers.v(text);
		}
		else
		{
			if (!(algorithm is HashAlgorithm hashAlgorithm))
			{
				throw new ArgumentException("RSA requires a hash.");
			}
			obj = hashAlgorithm;
		}
		return obj as HashAlgorithm;
	}

	public PaddedRsaProvider()
		: this(useMachineKeyStore: false)
	{
	}

	/// <summary>
	/// No key is created here. Generation happens lazily on the first ExportParameters call, using
	/// KeySizeValue as set at that time.
	/// </summary>
	public PaddedRsaProvider(bool useMachineKeyStore)
	{
		keyNumbers = new DsaKeyBlob.KeyNumbers();
		modulus = null;
		publicExponent = null;
		keyNumbers.Modulus = null;
		primeP = null;
		primeQ = null;
		keyNumbers.Exponent = null;
		keyNumbers.Result = null;
		exponentQ = null;
		this.useMachineKeyStore = false;
		this.useMachineKeyStore = useMachineKeyStore;
		// Accepts sizes from 384 to 4096 bits in steps of 8, with a default of 1024.
		LegalKeySizesValue = new KeySizes[1]
		{
			new KeySizes(384, 4096, 8)
		};
		KeySizeValue = 1024;
	}

	/// <summary>
	/// Uses publicExponent and modulus, then left-pads the result with zero bytes to KeySizeValue /
	/// 8. For example, a 127-byte result under a 1024-bit key becomes 128 bytes. A result that is
	/// already long enough is returned unchanged.
	/// </summary>
	private byte[] PublicTransform(byte[] data)
	{
		if (modulus == null || publicExponent == null)
		{
			throw new CryptographicException("RSA parameters not set (public key data missing).");
		}
		BigNumber input = new BigNumber(1, data);
		byte[] result = CryptoHelpers.l(input.Q(publicExponent, modulus));
		if (result.Length < KeySizeValue / 8)
		{
			byte[] padded = new byte[KeySizeValue / 8];
			NetworkHelpers.CopyBytes(result, 0, padded, padded.Length - result.Length, result.Length);
			result = padded;
		}
		return result;
	}

	/// <summary>
	/// Accepts a key that has D plus the modulus, or one that has P, Q and InverseQ. The result may
	/// come back one byte short of the key length, so every caller right-aligns or pads it again.
	/// </summary>
	private byte[] PrivateTransform(byte[] data)
	{
		if (!((keyNumbers.Modulus != null && modulus != null) || (primeP != null && primeQ != null && keyNumbers.Exponent != null)))
		{
			throw new CryptographicException("RSA parameters not set (private key data missing).");
		}
		BigNumber input = new BigNumber(1, data);
		byte[] result;
		// The CRT branch runs only when DP, DQ, P, Q and InverseQ are all present. It computes
		// partial results against primeP and primeQ with their own exponents, then merges them
		// with keyNumbers.Exponent and primeQ. Without all five values, it falls back to D and the
		// modulus.
		if (keyNumbers.Result != null && exponentQ != null && primeP != null && primeQ != null && keyNumbers.Exponent != null)
		{
			BigNumber resultP = input.Q(keyNumbers.Result, primeP);
			BigNumber resultQ = input.Q(exponentQ, primeQ);
			BigNumber factor = resultP.N(resultQ).R(keyNumbers.Exponent).i(primeP);
			BigNumber product = primeQ.R(factor);
			BigNumber combined = resultQ.G(product);
			result = combined.d();
		}
		else
		{
			// Reached when the private key was accepted through P, Q and InverseQ but lacks DP or
			// DQ, and D is also missing.
			if (keyNumbers.Modulus == null || modulus == null)
			{
				throw new CryptographicException("RSA parameters not set (private key data missing).");
			}
			result = input.Q(keyNumbers.Modulus, modulus).d();
		}
		// A single leading zero byte is dropped. Callers such as Pkcs1Decrypt rely on this, so
		// byte 0 is the block type rather than the zero lead byte.
		if (result[0] == 0)
		{
			byte[] trimmed = new byte[result.Length - 1];
			CertificateUtilities.o<byte[], byte[]>(result, 1, trimmed, 0, trimmed.Length, 242, 'û');
			result = trimmed;
		}
		return result;
	}

	/// <summary>
	/// Reverses OaepEncrypt. Without a hash name, the hash length is 20 and SHA-1 hashes any label.
	/// The key must hold at least 2 × hashLength + 2 bytes; a 32-byte hash, for example, needs a
	/// 66-byte key.
	/// </summary>
	internal byte[] OaepDecrypt(byte[] data, byte[] label, object hashAlgorithmName, string mgfHashName)
	{
		if (data == null)
		{
			throw new ArgumentNullException("rgb");
		}
		if (modulus == null)
		{
			throw new CryptographicException("RSA parameters not set.");
		}
		int hashLength = 20;
		HashAlgorithm hashAlgorithm = null;
		if (hashAlgorithmName != null)
		{
			hashAlgorithm = GetHashAlgorithm(hashAlgorithmName);
			hashLength = CryptoHelpers.B(hashAlgorithm) / 8;
		}
		int keyLength = (modulus.m() + 7) / 8;
		if (keyLength < 2 * hashLength + 2)
		{
			throw new CryptographicException("RSA key too short.");
		}
		byte[] decrypted = PrivateTransform(data);
		if (decrypted.Length > keyLength)
		{
			throw new CryptographicException("Invalid cipher text length.");
		}
		// PrivateTransform may return fewer bytes than the key length, so the output is
		// right-aligned into a full keyLength buffer before fields are read at fixed offsets.
		byte[] encoded = new byte[keyLength];
		CertificateUtilities.o<byte[], byte[]>(decrypted, 0, encoded, keyLength - decrypted.Length, decrypted.Length, 475, 'ǒ');
		ByteTransform mgf = new Mgf1Generator();
		// If h throws, the exception is caught and decoding continues with the same generator.
		if (!CertificateCodec.IsNullOrEmpty(mgfHashName))
		{
			try
			{
				(mgf as Mgf1Generator).h(mgfHashName);
			}
			catch (Exception)
			{
			}
		}
		// Layout: encoded[0] is the lead byte, bytes 1 to hashLength are the masked seed, and the
		// remaining keyLength - hashLength - 1 bytes are the masked data block.
		byte[] dataBlock = new byte[keyLength - hashLength - 1];
		CertificateUtilities.o<byte[], byte[]>(encoded, hashLength + 1, dataBlock, 0, keyLength - hashLength - 1, 898, '\u038B');
		// Unmasking runs in the reverse order of encryption. The seed mask comes from the masked
		// data block, and only then can the recovered seed produce the data mask.
		byte[] seedMask = (byte[])mgf.Transform(dataBlock, hashLength);
		byte[] seed = new byte[hashLength];
		for (int index = 0; index < hashLength; index++)
		{
			seed[index] = (byte)(encoded[index + 1] ^ seedMask[index]);
		}
		byte[] dataMask = (byte[])mgf.Transform(seed, dataBlock.Length);
		for (int index = 0; index < dataBlock.Length; index++)
		{
			dataBlock[index] ^= dataMask[index];
		}
		// Errors are collected by OR into one value, and nothing is thrown until the lead byte,
		// the label hash and the separator have all been checked.
		int check = encoded[0];
		byte[] labelHash;
		if (label == null || label.Length == 0)
		{
			if (hashLength == 20)
			{
				labelHash = Sha1EmptyHash;
			}
			else if (hashLength == 28)
			{
				labelHash = Sha224EmptyHash;
			}
			else if (hashLength == 32)
			{
				labelHash = Sha256EmptyHash;
			}
			else if (hashLength == 48)
			{
				labelHash = Sha384EmptyHash;
			}
			else if (hashLength == 64)
			{
				labelHash = Sha512EmptyHash;
			}
			else
			{
				labelHash = Sha1EmptyHash;
			}
		}
		else if (hashAlgorithm != null)
		{
			labelHash = HashComputer.U<HashAlgorithm>(hashAlgorithm, label, 'Ð', 'Ã');
		}
		else
		{
			using (HashAlgorithm sha1 = SHA1.Create())
			{
				labelHash = sha1.ComputeHash(label);
			}
		}
		for (int index = 0; index < hashLength; index++)
		{
			check |= dataBlock[index] ^ labelHash[index];
		}
		int position;
		// Skips the zero padding after the label hash. The bound keeps position inside the data
		// block, and the byte found there must be 1.
		for (position = hashLength; position < keyLength - hashLength - 2 && dataBlock[position] == 0; position++)
		{
		}
		check |= dataBlock[position] ^ 1;
		if (check != 0)
		{
			throw new CryptographicException("Invalid cipher text length.");
		}
		// The message is everything after the 1 byte and may be empty.
		position++;
		byte[] message = new byte[dataBlock.Length - position];
		Array.Copy(dataBlock, position, message, 0, dataBlock.Length - position);
		return message;
	}

	/// <summary>
	/// PKCS#1 v1.5 decryption. The key must be at least 11 bytes, and after PrivateTransform strips
	/// the leading zero, byte 0 is the block type and must not exceed 2.
	/// </summary>
	internal byte[] Pkcs1Decrypt(byte[] data)
	{
		if (data == null)
		{
			throw new ArgumentNullException("rgb");
		}
		if (modulus == null)
		{
			throw new CryptographicException("RSA parameters not set.");
		}
		int keyLength = (modulus.m() + 7) / 8;
		if (keyLength < 11)
		{
			throw new CryptographicException("RSA key too short to decrypt message.");
		}
		byte[] decrypted = PrivateTransform(data);
		if (decrypted.Length > keyLength)
		{
			throw new CryptographicException("Invalid cipher text length.");
		}
		if ((decrypted[0] & 0xFF) > 2)
		{
			throw new CryptographicException(InvalidCipherTextMessage);
		}
		int index;
		// Scans for the zero separator from index 1. Index 9 or more is required, so bytes 1 to 8
		// must be non-zero. For example, [2, r1..r8, 0, m...] passes with the message starting at
		// index 10.
		for (index = 1; index < decrypted.Length && decrypted[index] != 0; index++)
		{
		}
		if (index < 9)
		{
			throw new CryptographicException(InvalidCipherTextMessage);
		}
		// No zero byte was found, so there is no message boundary.
		if (index == decrypted.Length)
		{
			throw new CryptographicException(InvalidCipherTextMessage);
		}
		byte[] message = new byte[decrypted.Length - index - 1];
		CertificateUtilities.o<byte[], byte[]>(decrypted, index + 1, message, 0, message.Length, 434, 'ƻ');
		return message;
	}

	/// <summary>
	/// Chooses OAEP or PKCS#1 v1.5 unpadding. The label, hash name and MGF name matter only for
	/// OAEP.
	/// </summary>
	public byte[] DecryptWithPadding(byte[] data, bool useOaep, byte[] label, object hashAlgorithmName, string mgfHashName)
	{
		byte[] result;
		if (!useOaep)
		{
			result = Pkcs1Decrypt(data);
		}
		else
		{
			result = OaepDecrypt(data, label, hashAlgorithmName, mgfHashName);
		}
		return result;
	}

	/// <summary>
	/// Applies PKCS#1 v1.5 unpadding rather than returning the bare transform result.
	/// </summary>
	public override byte[] DecryptValue(byte[] rgb)
	{
		byte[] result = Pkcs1Decrypt(rgb);
		return result;
	}

	/// <summary>
	/// The input may be at most keyLength - 2 × hashLength - 2 bytes; with a 256-byte key and
	/// SHA-1, that is 214. The data block is laid out as label hash, padding area, 0x01, then the
	/// message. paddingBytes, when given, fill the padding area and are cut to fit; otherwise it
	/// stays zero.
	/// </summary>
	internal byte[] OaepEncrypt(byte[] data, byte[] paddingBytes, RandomNumberGenerator random, byte[] label, object hashAlgorithmName, string mgfHashName)
	{
		if (data == null)
		{
			throw new ArgumentNullException("rgb");
		}
		if (modulus == null)
		{
			throw new CryptographicException("RSA parameters not set.");
		}
		int hashLength = 20;
		HashAlgorithm hashAlgorithm = null;
		if (hashAlgorithmName != null)
		{
			hashAlgorithm = GetHashAlgorithm(hashAlgorithmName);
			hashLength = CryptoHelpers.B(hashAlgorithm) / 8;
		}
		int keyLength = (modulus.m() + 7) / 8;
		if (data.Length > keyLength - 2 * hashLength - 2)
		{
			throw new CryptographicException("Message too long.");
		}
		byte[] dataBlock = new byte[keyLength - hashLength - 1];
		byte[] labelHash;
		if (label == null || label.Length == 0)
		{
			if (hashLength == 20)
			{
				labelHash = Sha1EmptyHash;
			}
			else if (hashLength == 28)
			{
				labelHash = Sha224EmptyHash;
			}
			else if (hashLength == 32)
			{
				labelHash = Sha256EmptyHash;
			}
			else if (hashLength == 48)
			{
				labelHash = Sha384EmptyHash;
			}
			else if (hashLength == 64)
			{
				labelHash = Sha512EmptyHash;
			}
			else
			{
				labelHash = Sha1EmptyHash;
			}
		}
		else if (hashAlgorithm != null)
		{
			labelHash = HashComputer.U<HashAlgorithm>(hashAlgorithm, label, 'Ǎ', 'Ǟ');
		}
		else
		{
			using (HashAlgorithm sha1 = SHA1.Create())
			{
				labelHash = sha1.ComputeHash(label);
			}
		}
		int position = 0;
		CertificateUtilities.o<byte[], byte[]>(labelHash, 0, dataBlock, position, labelHash.Length, 594, 'ɛ');
		position += hashLength;
		// Example: keyLength 128, hashLength 20 and 10 bytes of data give 128 - 10 - 40 - 2 = 76.
		// The data block is 107 bytes: 20 + 76 + 1 + 10.
		int paddingLength = keyLength - data.Length - 2 * hashLength - 2;
		if (paddingLength > 0 && paddingBytes != null)
		{
			if (paddingBytes.Length <= paddingLength)
			{
				CertificateUtilities.o<byte[], byte[]>(paddingBytes, 0, dataBlock, position, paddingBytes.Length, 578, 'ɋ');
			}
			else
			{
				CertificateUtilities.o<byte[], byte[]>(paddingBytes, 0, dataBlock, position, paddingLength, 828, '̵');
			}
		}
		position += paddingLength;
		dataBlock[position++] = 1;
		CertificateUtilities.o<byte[], byte[]>(data, 0, dataBlock, position, data.Length, 159, '\u0096');
		Mgf1Generator mgf = new Mgf1Generator();
		if (!CertificateCodec.IsNullOrEmpty(mgfHashName))
		{
			try
			{
				mgf.h(mgfHashName);
			}
			catch (Exception)
			{
			}
		}
		// The seed is hashLength random bytes. It masks the data block first, and the masked block
		// then masks the seed; OaepDecrypt depends on this order.
		byte[] seed = CryptoHelpers.D(random, hashLength);
		byte[] dataMask = (byte[])mgf.Transform(seed, dataBlock.Length);
		for (int index = 0; index < dataBlock.Length; index++)
		{
			dataBlock[index] ^= dataMask[index];
		}
		byte[] seedMask = (byte[])mgf.Transform(dataBlock, hashLength);
		for (int index = 0; index < hashLength; index++)
		{
			seed[index] ^= seedMask[index];
		}
		// encoded[0] stays zero, the masked seed fills bytes 1 to hashLength, and the masked data
		// block follows.
		byte[] encoded = new byte[keyLength];
		CertificateUtilities.o<byte[], byte[]>(seed, 0, encoded, 1, hashLength, 480, 'ǩ');
		Array.Copy(dataBlock, 0, encoded, hashLength + 1, dataBlock.Length);
		return PublicTransform(encoded);
	}

	/// <summary>
	/// Builds the block 0x00, 0x02, padding, 0x00, data. The data may be at most keyLength - 11
	/// bytes, which leaves at least 8 padding bytes.
	/// </summary>
	internal byte[] Pkcs1Encrypt(byte[] data, RandomNumberGenerator random)
	{
		if (data == null)
		{
			throw new ArgumentNullException("rgb");
		}
		if (modulus == null)
		{
			throw new CryptographicException("RSA parameters not set.");
		}
		int keyLength = (modulus.m() + 7) / 8;
		if (data.Length > keyLength - 11)
		{
			throw new CryptographicException("Message too long.");
		}
		byte[] block = new byte[keyLength];
		block[1] = 2;
		// The padding region starts at index 2 and is keyLength - data.Length - 3 bytes long. With
		// keyLength 128 and 20 bytes of data, it covers indices 2 to 106, index 107 stays zero as
		// the separator, and the data fills 108 to 127.
		CryptoHelpers.v(block, 2, keyLength - data.Length - 3);
		// Any zero in the padding is replaced with 1, so Pkcs1Decrypt's scan cannot stop before
		// the real separator.
		for (int index = 2; index < keyLength - data.Length - 1; index++)
		{
			if (block[index] == 0)
			{
				block[index] = 1;
			}
		}
		CertificateUtilities.o<byte[], byte[]>(data, 0, block, keyLength - data.Length, data.Length, 450, 'ǋ');
		return PublicTransform(block);
	}

	/// <summary>
	/// Creates a new RNGCryptoServiceProvider on each call. OAEP is called without extra padding
	/// bytes, so its padding area stays zero.
	/// </summary>
	public byte[] EncryptWithPadding(byte[] data, bool useOaep, byte[] label, object hashAlgorithmName, string mgfHashName)
	{
		byte[] result;
		if (!useOaep)
		{
			result = Pkcs1Encrypt(data, new RNGCryptoServiceProvider());
		}
		else
		{
			result = OaepEncrypt(data, null, new RNGCryptoServiceProvider(), label, hashAlgorithmName, mgfHashName);
		}
		return result;
	}

	/// <summary>
	/// Applies PKCS#1 v1.5 padding with fresh randomness, so repeated calls on the same input give
	/// different output.
	/// </summary>
	public override byte[] EncryptValue(byte[] rgb)
	{
		byte[] result = Pkcs1Encrypt(rgb, new RNGCryptoServiceProvider());
		return result;
	}

	public override RSAParameters ExportParameters(bool includePrivateParameters)
	{
		// Exporting with no key loaded generates a new key pair of KeySizeValue bits as a side
		// effect.
		if (modulus == null)
		{
			GenerateKeyPair();
		}
		RSAParameters result = default(RSAParameters);
		result.Modulus = CryptoHelpers.l(modulus);
		result.Exponent = CryptoHelpers.l(publicExponent);
		if (includePrivateParameters)
		{
			result.P = CryptoHelpers.l(primeP);
			result.Q = CryptoHelpers.l(primeQ);
			result.DP = CryptoHelpers.l(keyNumbers.Result);
			result.DQ = CryptoHelpers.l(exponentQ);
			result.InverseQ = CryptoHelpers.l(keyNumbers.Exponent);
			result.D = CryptoHelpers.l(keyNumbers.Modulus);
		}
		return result;
	}

	/// <summary>
	/// Requires a non-zero modulus and at least one non-zero exponent. Previous private values are
	/// cleared before the new ones are read, so parts of an old key never mix with the new one.
	/// </summary>
	public override void ImportParameters(RSAParameters parameters)
	{
		BigNumber modulusValue = null;
		BigNumber exponentValue = null;
		BigNumber privateExponent = null;
		if (parameters.Modulus == null)
		{
			throw new CryptographicException("Missing RSA parameter: Modulus.");
		}
		modulusValue = new BigNumber(1, parameters.Modulus);
		if (SequenceCodec.CompareValues<object, object>(modulusValue, BigNumber.si, 526, 593))
		{
			throw new CryptographicException("Invalid RSA parameter: Modulus cannot be zero.");
		}
		if (parameters.Exponent == null && parameters.D == null)
		{
			throw new CryptographicException("Missing RSA parameters: Public or Private exponent must be present.");
		}
		if (parameters.Exponent != null)
		{
			exponentValue = new BigNumber(1, parameters.Exponent);
			if (SequenceCodec.CompareValues<object, object>(exponentValue, BigNumber.si, 178, 237))
			{
				throw new CryptographicException("Invalid RSA parameter: Exponent cannot be zero.");
			}
		}
		if (parameters.D != null)
		{
			privateExponent = new BigNumber(1, parameters.D);
			if (SequenceCodec.CompareValues<object, object>(privateExponent, BigNumber.si, 902, 985))
			{
				throw new CryptographicException("Invalid RSA paramete: D cannot be zero.");
			}
		}
		// KeySizeValue is still taken from the modulus afterwards, whether or not this call runs.
		if (useMachineKeyStore && !CryptoHelpers.M(LegalKeySizesValue, modulusValue.m()))
		{
			CryptoHelpers.r(LegalKeySizesValue);
		}
		KeySizeValue = modulusValue.m();
		modulus = modulusValue;
		publicExponent = exponentValue;
		keyNumbers.Modulus = privateExponent;
		primeP = (primeQ = (keyNumbers.Result = (exponentQ = (keyNumbers.Exponent = null))));
		// Empty arrays count as absent, just like null.
		if (parameters.P != null && parameters.P.Length > 0)
		{
			primeP = new BigNumber(1, parameters.P);
		}
		if (parameters.Q != null && parameters.Q.Length > 0)
		{
			primeQ = new BigNumber(1, parameters.Q);
		}
		if (parameters.DP != null && parameters.DP.Length > 0)
		{
			keyNumbers.Result = new BigNumber(1, parameters.DP);
		}
		else if (keyNumbers.Modulus != null && primeP != null)
		{
			keyNumbers.Result = keyNumbers.Modulus.i(primeP.N(BigNumber.W));
		}
		if (parameters.DQ != null && parameters.DQ.Length > 0)
		{
			exponentQ = new BigNumber(1, parameters.DQ);
		}
		else if (keyNumbers.Modulus != null && primeQ != null)
		{
			exponentQ = keyNumbers.Modulus.i(primeQ.N(BigNumber.W));
		}
		if (parameters.InverseQ != null && parameters.InverseQ.Length > 0)
		{
			keyNumbers.Exponent = new BigNumber(1, parameters.InverseQ);
		}
		else if (primeP != null && primeQ != null)
		{
			keyNumbers.Exponent = primeQ.h(primeP);
		}
	}

	/// <summary>
	/// Builds the type 1 block 0x00, 0x01, 0xFF run, 0x00, prefix, hash, then applies the private
	/// key. The +11 length rule keeps at least 8 bytes of 0xFF.
	/// </summary>
	private byte[] SignPkcs1(byte[] hash, byte[] prefix)
	{
		if (hash == null)
		{
			throw new ArgumentNullException("rgbHash");
		}
		if (prefix.Length > 0 && hash.Length != prefix[prefix.Length - 1])
		{
			throw new CryptographicException("Hash size invalid.");
		}
		if (modulus == null)
		{
			throw new CryptographicException("RSA parameters not set.");
		}
		int keyLength = (modulus.m() + 7) / 8;
		if (keyLength < prefix.Length + hash.Length + 11)
		{
			throw new CryptographicException("RSA key too short to sign message.");
		}
		byte[] block = new byte[keyLength];
		block[1] = 1;
		if (prefix != Md5Sha1Prefix)
		{
			// Example: keyLength 128 with SHA-256 gives a 19-byte prefix and a 32-byte hash, so
			// prefixStart is 77. 0xFF fills indices 2 to 75, index 76 stays zero, and the prefix
			// starts at 77.
			int prefixStart = keyLength - prefix.Length - hash.Length;
			for (int index = 2; index < prefixStart - 1; index++)
			{
				block[index] = byte.MaxValue;
			}
			CertificateUtilities.o<byte[], byte[]>(prefix, 0, block, prefixStart, prefix.Length, 82, '[');
			CertificateUtilities.o<byte[], byte[]>(hash, 0, block, prefixStart + prefix.Length, hash.Length, 151, '\u009E');
		}
		else
		{
			// No prefix bytes are written here. With keyLength 128 and a 36-byte hash,
			// paddingLength is 89, 0xFF fills 2 to 90, index 91 stays zero, and the hash fills 92
			// to 127.
			int paddingLength = keyLength - hash.Length - 3;
			for (int index = 2; index < paddingLength + 2; index++)
			{
				block[index] = byte.MaxValue;
			}
			CertificateUtilities.o<byte[], byte[]>(hash, 0, block, paddingLength + 3, hash.Length, 465, 'ǘ');
		}
		// Padding is restored because PrivateTransform may drop a leading zero byte.
		byte[] signature = PrivateTransform(block);
		return PadToLength(signature, keyLength);
	}

	/// <summary>
	/// Left-pads with zeros to the given length. An array that is already long enough is returned
	/// as the same instance.
	/// </summary>
	private byte[] PadToLength(byte[] data, int length)
	{
		if (data.Length < length)
		{
			byte[] padded = new byte[length];
			CertificateUtilities.o<byte[], byte[]>(data, 0, padded, length - data.Length, data.Length, 655, 'ʆ');
			data = padded;
		}
		return data;
	}

	/// <summary>
	/// The MGF hash name is required. The encoded length is measured in modulus.m() - 1 bits, which
	/// keeps the encoded value below the modulus.
	/// </summary>
	private byte[] SignPss(byte[] hash, object hashAlgorithmName, string mgfHashName, int saltLength, RandomNumberGenerator random)
	{
		if (mgfHashName == null || FileReadStream.GetStringLength<string>(mgfHashName, 736, '˱') == 0)
		{
			throw new ArgumentNullException("mgf1HashAlg");
		}
		if (hash == null)
		{
			throw new ArgumentNullException("rgbHash");
		}
		if (modulus == null)
		{
			throw new CryptographicException("RSA parameters not set.");
		}
		byte[] encoded = EncodePss(hash, hashAlgorithmName, mgfHashName, modulus.m() - 1, saltLength, random);
		byte[] signature = PrivateTransform(encoded);
		int keyLength = (modulus.m() + 7) / 8;
		return PadToLength(signature, keyLength);
	}

	/// <summary>
	/// Builds a PSS encoding. The hash of eight zero bytes, the given hash and the salt becomes
	/// messageHash, and the data block is zeros, 0x01, then the salt, masked with output generated
	/// from messageHash. A negative saltLength means the algorithm's own output size, and zero
	/// means no salt.
	/// </summary>
	private byte[] EncodePss(byte[] hash, object hashAlgorithmName, string mgfHashName, int encodedBits, int saltLength, RandomNumberGenerator random)
	{
		HashAlgorithm hashAlgorithm = GetHashAlgorithm(hashAlgorithmName);
		int encodedLength = (encodedBits + 7) / 8;
		if (saltLength < 0)
		{
			saltLength = CryptoHelpers.B(hashAlgorithm) / 8;
		}
		if (encodedLength < hash.Length + saltLength + 2)
		{
			throw new CryptographicException("RSA key too short to sign message.");
		}
		byte[] salt = new byte[0];
		if (saltLength > 0)
		{
			salt = CryptoHelpers.D(random, saltLength);
		}
		byte[] output = new byte[hash.Length];
		byte[] zeroPadding = new byte[8];
		AttributeSetWriter.TransformHashBlock<HashAlgorithm>(hashAlgorithm, zeroPadding, 0, zeroPadding.Length, output, 0, 166, 195);
		AttributeSetWriter.TransformHashBlock<HashAlgorithm>(hashAlgorithm, hash, 0, hash.Length, output, 0, 206, 171);
		P7bCertificateLoader.HashBlocks<HashAlgorithm>(hashAlgorithm, salt, 0, salt.Length, 711, 713);
		byte[] messageHash = NameSequenceCodec.ComputeHash<HashAlgorithm>(hashAlgorithm, 461, 498);
		int dataBlockLength = encodedLength - hash.Length - 1;
		ByteTransform mgf = new Mgf1Generator();
		try
		{
			(mgf as Mgf1Generator).h(mgfHashName);
		}
		catch (Exception)
		{
		}
		byte[] dataMask = (byte[])mgf.Transform(messageHash, dataBlockLength);
		byte[] dataBlock = new byte[dataBlockLength];
		// The 0x01 separator sits directly before the salt at the end of the data block.
		dataBlock[dataBlockLength - saltLength - 1] = 1;
		CertificateUtilities.o<byte[], byte[]>(salt, 0, dataBlock, dataBlockLength - saltLength, saltLength, 866, 'ͫ');
		for (int index = 0; index < dataBlockLength; index++)
		{
			dataBlock[index] ^= dataMask[index];
		}
		// The minus binds before &, so topBits is (m() - 1) mod 8. With m() = 2048, topBits is 7
		// and the mask 255 >> 1 clears the top bit; with m() = 2049, topBits is 0 and nothing is
		// cleared.
		int topBits = modulus.m() - 1 & 7;
		if (topBits > 0)
		{
			dataBlock[0] &= (byte)(255 >> 8 - topBits);
		}
		byte[] encoded = new byte[dataBlockLength + messageHash.Length + 1];
		CertificateUtilities.o<byte[], byte[]>(dataBlock, 0, encoded, 0, dataBlockLength, 718, 'ˇ');
		Array.Copy(messageHash, 0, encoded, dataBlockLength, messageHash.Length);
		// Fixed trailer byte, which VerifyPssEncoding checks first.
		encoded[encoded.Length - 1] = 188;
		return encoded;
	}

	/// <summary>
	/// Passes the input through HashComputer.U with the resolved algorithm and signs the result
	/// with the prefix that matches the algorithm's type.
	/// </summary>
	public byte[] SignHash(byte[] hash, object hashAlgorithmName)
	{
		HashAlgorithm hashAlgorithm = GetHashAlgorithm(hashAlgorithmName);
		byte[] signature = SignPkcs1(HashComputer.U<HashAlgorithm>(hashAlgorithm, hash, 'ˆ', '˕'), GetDigestInfoPrefix(hashAlgorithm));
		return signature;
	}

	/// <summary>
	/// PKCS#1 looks up the prefix by name, where a null name means SHA1. PSS passes the name
	/// through GetHashAlgorithm and uses fresh randomness for the salt.
	/// </summary>
	public byte[] SignHashWithPadding(byte[] hash, string hashAlgorithmName, bool usePss, string mgfHashName, int saltLength)
	{
		byte[] signature;
		if (!usePss)
		{
			signature = SignPkcs1(hash, GetDigestInfoPrefixByName(hashAlgorithmName));
		}
		else
		{
			signature = SignPss(hash, hashAlgorithmName, mgfHashName, saltLength, new RNGCryptoServiceProvider());
		}
		return signature;
	}

	/// <summary>
	/// The PKCS#1 path signs the hash with no DigestInfo prefix and no hash-length check.
	/// </summary>
	public byte[] SignHashWithDefaultLabel(byte[] hash, bool usePss, string mgfHashName, int saltLength)
	{
		byte[] signature;
		if (!usePss)
		{
			signature = SignPkcs1(hash, EmptyPrefix);
		}
		else
		{
			signature = SignPss(hash, EmptyPrefix, mgfHashName, saltLength, new RNGCryptoServiceProvider());
		}
		return signature;
	}

	/// <summary>
	/// The signature must be exactly keyLength bytes. Anything else throws rather than returning
	/// false, and format errors after the public transform return false instead.
	/// </summary>
	private bool VerifyPss(byte[] hash, object hashAlgorithmName, string mgfHashName, byte[] signature, int saltLength)
	{
		if (hash == null)
		{
			throw new ArgumentNullException("rgbHash");
		}
		if (signature == null)
		{
			throw new ArgumentNullException("rgbSignature");
		}
		if (mgfHashName == null || FileReadStream.GetStringLength<string>(mgfHashName, 504, 'ǩ') == 0)
		{
			throw new ArgumentNullException("mgf1HashAlg");
		}
		if (modulus == null)
		{
			throw new CryptographicException("RSA parameters not set.");
		}
		int keyLength = (modulus.m() + 7) / 8;
		if (signature.Length != keyLength)
		{
			throw new CryptographicException("Invalid signature.");
		}
		byte[] decoded = PublicTransform(signature);
		bool valid = VerifyPssEncoding(hash, PadToLength(decoded, keyLength), hashAlgorithmName, mgfHashName, modulus.m() - 1, saltLength);
		return valid;
	}

	/// <summary>
	/// Undoes EncodePss and returns false on every format mismatch, never throwing, once the inputs
	/// are resolved.
	/// </summary>
	private bool VerifyPssEncoding(byte[] hash, byte[] encoded, object hashAlgorithmName, string mgfHashName, int encodedBits, int saltLength)
	{
		HashAlgorithm hashAlgorithm = GetHashAlgorithm(hashAlgorithmName);
		int hashLength = hash.Length;
		int encodedLength = (encodedBits + 7) / 8;
		if (saltLength < 0)
		{
			saltLength = CryptoHelpers.B(hashAlgorithm) / 8;
		}
		if (encodedLength < hash.Length + saltLength + 2)
		{
			return false;
		}
		if (encoded[encoded.Length - 1] != 188)
		{
			return false;
		}
		int topBits = modulus.m() - 1 & 7;
		// Example: with topBits 7, 255 << 7 tests bit 7 of the first byte, which EncodePss always
		// clears.
		if ((encoded[0] & (255 << topBits)) != 0)
		{
			return false;
		}
		int dataBlockLength = encodedLength - hashLength - 1;
		byte[] maskedDataBlock = new byte[dataBlockLength];
		byte[] storedHash = new byte[hashLength];
		CertificateUtilities.o<byte[], byte[]>(encoded, 0, maskedDataBlock, 0, maskedDataBlock.Length, 512, 'ȉ');
		CertificateUtilities.o<byte[], byte[]>(encoded, maskedDataBlock.Length, storedHash, 0, hashLength, 626, 'ɻ');
		ByteTransform mgf = new Mgf1Generator();
		try
		{
			(mgf as Mgf1Generator).h(mgfHashName);
		}
		catch (Exception)
		{
		}
		byte[] dataMask = (byte[])mgf.Transform(storedHash, dataBlockLength);
		byte[] dataBlock = new byte[dataBlockLength];
		for (int index = 0; index < dataBlockLength; index++)
		{
			dataBlock[index] = (byte)(maskedDataBlock[index] ^ dataMask[index]);
		}
		if (topBits > 0)
		{
			dataBlock[0] &= (byte)(255 >> 8 - topBits);
		}
		int position;
		// Skips zero padding. The byte found must be 1, and any positive saltLength must equal
		// exactly the bytes left after it.
		for (position = 0; dataBlock[position] == 0 && position < dataBlockLength - 1; position++)
		{
		}
		if (dataBlock[position++] != 1)
		{
			return false;
		}
		if (saltLength > 0 && dataBlockLength - position != saltLength)
		{
			return false;
		}
		byte[] salt = new byte[saltLength];
		CertificateUtilities.o<byte[], byte[]>(dataBlock, dataBlockLength - saltLength, salt, 0, saltLength, 764, '˵');
		// Rebuilds the hash from eight zero bytes, the given hash and the recovered salt, as
		// EncodePss did. The loop then compares it with storedHash and stops at the first
		// difference.
		byte[] zeroPadding = new byte[8];
		byte[] computedHash = new byte[hashLength];
		HashInitializer.C<HashAlgorithm>(hashAlgorithm, 389, 404);
		AttributeSetWriter.TransformHashBlock<HashAlgorithm>(hashAlgorithm, zeroPadding, 0, zeroPadding.Length, computedHash, 0, 564, 593);
		AttributeSetWriter.TransformHashBlock<HashAlgorithm>(hashAlgorithm, hash, 0, hash.Length, computedHash, 0, 615, 514);
		P7bCertificateLoader.HashBlocks<HashAlgorithm>(hashAlgorithm, salt, 0, salt.Length, 647, 649);
		computedHash = NameSequenceCodec.ComputeHash<HashAlgorithm>(hashAlgorithm, 48, 15);
		for (int index = 0; index < storedHash.Length; index++)
		{
			if (storedHash[index] != computedHash[index])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Recovers the type 1 block and checks 0x00, 0x01, the 0xFF run and the hash. With checkPrefix
	/// false, the separator and prefix are skipped over but not compared.
	/// </summary>
	private bool VerifyPkcs1(byte[] hash, byte[] prefix, byte[] signature, bool checkPrefix)
	{
		if (hash == null)
		{
			throw new ArgumentNullException("rgbHash");
		}
		if (signature == null)
		{
			throw new ArgumentNullException("rgbSignature");
		}
		if (hash.Length != prefix[prefix.Length - 1])
		{
			throw new CryptographicException("Invalid hash size.");
		}
		if (modulus == null)
		{
			throw new CryptographicException("RSA parameters not set.");
		}
		int keyLength = (modulus.m() + 7) / 8;
		if (keyLength < prefix.Length + hash.Length + 11)
		{
			throw new CryptographicException("RSA key too short to decrypt message.");
		}
		byte[] decoded = PublicTransform(signature);
		decoded = PadToLength(decoded, keyLength);
		if (decoded[0] != 0 || decoded[1] != 1)
		{
			return false;
		}
		// position is the separator index. With keyLength 128, the 15-byte SHA1 prefix and a
		// 20-byte hash, 0xFF is checked at 2 to 91, the separator is at 92, the prefix at 93 to
		// 107 and the hash at 108 to 127.
		int position = keyLength - prefix.Length - hash.Length - 1;
		for (int index = 2; index < position; index++)
		{
			if (decoded[index] != byte.MaxValue)
			{
				return false;
			}
		}
		if (checkPrefix && prefix != Md5Sha1Prefix)
		{
			if (decoded[position++] != 0)
			{
				return false;
			}
			for (int index = 0; index < prefix.Length; index++)
			{
				if (prefix[index] != decoded[position + index])
				{
					return false;
				}
			}
		}
		else
		{
			// Steps over the separator without checking it, so the prefix and hash offsets match
			// the checked branch.
			position++;
		}
		position += prefix.Length;
		for (int index = 0; index < hash.Length; index++)
		{
			if (decoded[position] != hash[index])
			{
				return false;
			}
			position++;
		}
		return true;
	}

	/// <summary>
	/// PKCS#1 resolves the prefix by name, where a null name means SHA1. PSS resolves the name
	/// through GetHashAlgorithm.
	/// </summary>
	public bool VerifyHashWithPadding(byte[] hash, string hashAlgorithmName, byte[] signature, bool usePss, string mgfHashName, int saltLength, bool checkPrefix)
	{
		bool valid;
		if (!usePss)
		{
			valid = VerifyPkcs1(hash, GetDigestInfoPrefixByName(hashAlgorithmName), signature, checkPrefix);
		}
		else
		{
			valid = VerifyPss(hash, hashAlgorithmName, mgfHashName, signature, saltLength);
		}
		return valid;
	}

	/// <summary>
	/// After this, the next ExportParameters call generates a new key, and other operations throw
	/// until a key is imported.
	/// </summary>
	public void ClearKeys()
	{
		modulus = null;
		publicExponent = null;
		keyNumbers.Modulus = null;
		primeP = null;
		primeQ = null;
		keyNumbers.Exponent = null;
		keyNumbers.Result = null;
		exponentQ = null;
	}

	/// <summary>
	/// Uses a fixed public exponent and two primes of KeySizeValue / 2 bits each, retrying until
	/// the modulus has exactly KeySizeValue bits and D fills KeySizeValue / 8 bytes. For
	/// KeySizeValue 1024, each prime is built with 512, and a 1023-bit product starts the loop
	/// again.
	/// </summary>
	private void GenerateKeyPair()
	{
		publicExponent = new BigNumber("65537");
		Random random = new InfoBuilder();
		while (true)
		{
			primeP = new BigNumber(KeySizeValue / 2, 100, random);
			primeQ = new BigNumber(KeySizeValue / 2, 100, random);
			if (primeP.jR(primeQ) < 0)
			{
				BigNumber swap = primeP;
				primeP = primeQ;
				primeQ = swap;
			}
			modulus = primeP.R(primeQ);
			if (modulus.m() == KeySizeValue)
			{
				BigNumber pMinusOne = primeP.N(BigNumber.W);
				BigNumber qMinusOne = primeQ.N(BigNumber.W);
				BigNumber phi = pMinusOne.R(qMinusOne);
				keyNumbers.Modulus = publicExponent.h(phi);
				keyNumbers.Result = publicExponent.h(pMinusOne);
				exponentQ = publicExponent.h(qMinusOne);
				keyNumbers.Exponent = primeQ.h(primeP);
				if ((keyNumbers.Modulus.m() + 7) / 8 == KeySizeValue / 8)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Both algorithm names are constant strings, the same for every key.
	/// </summary>
	public override string SignatureAlgorithm
	{
		get
		{
			return "RSA-PKCS1-KeyEx";
		}
	}

	public override string KeyExchangeAlgorithm
	{
		get
		{
			return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
		}
	}

	/// <summary>
	/// Dispose has an empty body, so finalization releases nothing.
	/// </summary>
	~PaddedRsaProvider()
	{
		Dispose(disposing: false);
	}

	/// <summary>
	/// Key fields stay set after disposal; ClearKeys is the only member that drops them.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
	}

	/// <summary>
	/// Runs once before first use and fills every prefix and label table plus the shared error
	/// message.
	/// </summary>
	static PaddedRsaProvider()
	{
		Sha1EmptyHash = new byte[20]
		{
			218, 57, 163, 238, 94, 107, 75, 13, 50, 85,
			191, 239, 149, 96, 24, 144, 175, 216, 7, 9
		};
		Sha224EmptyHash = new byte[28]
		{
			209, 74, 2, 140, 42, 58, 43, 201, 71, 97,
			2, 187, 40, 130, 52, 196, 21, 162, 176, 31,
			130, 142, 166, 42, 197, 179, 228, 47
		};
		Sha256EmptyHash = new byte[32]
		{
			227, 176, 196, 66, 152, 252, 28, 20, 154, 251,
			244, 200, 153, 111, 185, 36, 39, 174, 65, 228,
			100, 155, 147, 76, 164, 149, 153, 27, 120, 82,
			184, 85
		};
		Sha384EmptyHash = new byte[48]
		{
			56, 176, 96, 167, 81, 172, 150, 56, 76, 217,
			50, 126, 177, 177, 227, 106, 33, 253, 183, 17,
			20, 190, 7, 67, 76, 12, 199, 191, 99, 246,
			225, 218, 39, 78, 222, 191, 231, 111, 101, 251,
			213, 26, 210, 241, 72, 152, 185, 91
		};
		Sha512EmptyHash = new byte[64]
		{
			207, 131, 225, 53, 126, 239, 184, 189, 241, 84,
			40, 80, 214, 109, 128, 7, 214, 32, 228, 5,
			11, 87, 21, 220, 131, 244, 169, 33, 211, 108,
			233, 206, 71, 208, 209, 60, 93, 133, 242, 176,
			255, 131, 24, 210, 135, 126, 236, 47, 99, 185,
			49, 189, 71, 65, 122, 129, 165, 56, 50, 122,
			249, 39, 218, 62
		};
		Md2Prefix = new byte[18]
		{
			48, 32, 48, 12, 6, 8, 42, 134, 72, 134,
			247, 13, 2, 2, 5, 0, 4, 16
		};
		Md5Prefix = new byte[18]
		{
			48, 32, 48, 12, 6, 8, 42, 134, 72, 134,
			247, 13, 2, 5, 5, 0, 4, 16
		};
		Sha1Prefix = new byte[15]
		{
			48, 33, 48, 9, 6, 5, 43, 14, 3, 2,
			26, 5, 0, 4, 20
		};
		Sha256Prefix = new byte[19]
		{
			48, 49, 48, 13, 6, 9, 96, 134, 72, 1,
			101, 3, 4, 2, 1, 5, 0, 4, 32
		};
		Sha384Prefix = new byte[19]
		{
			48, 65, 48, 13, 6, 9, 96, 134, 72, 1,
			101, 3, 4, 2, 2, 5, 0, 4, 48
		};
		Sha512Prefix = new byte[19]
		{
			48, 81, 48, 13, 6, 9, 96, 134, 72, 1,
			101, 3, 4, 2, 3, 5, 0, 4, 64
		};
		Sha224Prefix = new byte[19]
		{
			48, 45, 48, 13, 6, 9, 96, 134, 72, 1,
			101, 3, 4, 2, 4, 5, 0, 4, 28
		};
		Ripemd160Prefix = new byte[15]
		{
			48, 33, 48, 9, 6, 5, 43, 36, 3, 2,
			1, 5, 0, 4, 20
		};
		Md5Sha1Prefix = new byte[1] { 36 };
		EmptyPrefix = new byte[0];
		InvalidCipherTextMessage = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
	}
}
