/*
 * Signs and verifies messages with Ed25519 (32-byte keys, 64-byte signatures) and Ed448 (57-byte
 * keys, 114-byte signatures), and derives or generates key pairs for both. Plain, context and
 * prehashed variants are provided. Each signing method digests the secret key into a double-width
 * expanded key and clamps bits of its first half. It hashes the second half with the message into
 * a nonce, then hashes the signature's first half, the public key and the message into a
 * challenge. Each verifier rebuilds that same challenge from the signature's first half and tests
 * it against the rest of the signature. Every method checks buffer lengths first and throws
 * CryptographicException before any hashing; the only shared state is the static prefix tables and
 * message strings.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	/// <summary>
	/// All members are static and callers supply every key and signature buffer at the sizes
	/// checked below. Sign and derive methods write into those buffers instead of returning arrays;
	/// only GetPublicKey allocates its result.
	/// </summary>
	internal sealed class EdDsa
	{
		/// <summary>
		/// These are the messages for the CryptographicException thrown by the length checks.
		/// KeyLengthError is used where secret and public key are tested together, and
		/// PublicKeyLengthError where a verifier takes only a public key.
		/// </summary>
		public static string KeyLengthError = "Bad key parameter length";
		public static string PublicKeyLengthError = "Bad public key parameter length";
		public static string SecretKeyLengthError = "Bad secret key parameter length";
		public static string SignatureLengthError = "Bad signature parameter length";
		public static string HashLengthError = "Bad message hash length";
		public static string ContextLengthError = "Bad context parameter length";
		public static string InvalidSecretKeyError = "Invalid secret key";

		/** sign_prefix of the ed25519 RFC 8032 signatures. */
		private static byte[] Ed25519Prefix = new byte[33]
		 {
			83,
			105,
			103,
			69,
			100,
			50,
			53,
			53,
			49,
			57,
			32,
			110,
			111,
			32,
			69,
			100,
			50,
			53,
			53,
			49,
			57,
			32,
			99,
			111,
			108,
			108,
			105,
			115,
			105,
			111,
			110,
			115,
			0
		};

		/// <summary>
		/// It holds the same 33 bytes as Ed25519Prefix except the final byte, 1 instead of 0. The
		/// prehashed Ed25519 methods hash it instead, so their hash inputs never equal those of the
		/// context methods.
		/// </summary>
		private static byte[] Ed25519PrehashPrefix = new byte[33]
		 {
			83,
			105,
			103,
			69,
			100,
			50,
			53,
			53,
			49,
			57,
			32,
			110,
			111,
			32,
			69,
			100,
			50,
			53,
			53,
			49,
			57,
			32,
			99,
			111,
			108,
			108,
			105,
			115,
			105,
			111,
			110,
			115,
			1
		};

		/** sign_prefix of the ed448 RFC 8032 signatures. */
		private static byte[] Ed448Prefix = new byte[9]
		{
			83,
			105,
			103,
			69,
			100,
			52,
			52,
			56,
			0
		};

		/// <summary>
		/// It matches Ed448Prefix except the final byte, 1 instead of 0, and is used only by the
		/// prehashed Ed448 methods, both signing and verifying.
		/// </summary>
		private static byte[] Ed448PrehashPrefix = new byte[9]
		 {
			83,
			105,
			103,
			69,
			100,
			52,
			52,
			56,
			1
		};

		private static byte[] DerivePublicKeyLabel = new byte[8]
		 {
			100,
			101,
			114,
			105,
			118,
			101,
			112,
			107
		};

		private static byte[] SignNonceLabel = new byte[8]
		 {
			115,
			105,
			103,
			110,
			111,
			110,
			99,
			101
		};

		/// <summary>
		/// Ed25519 signing with no prefix or context. The nonce run hashes expanded-key bytes 32 to
		/// 63 and then the message. The challenge run hashes signature bytes 0 to 31, the public
		/// key and the message. The signature buffer may be longer than 64 bytes here, while Verify
		/// accepts exactly 64.
		/// </summary>
		public static void Sign(byte[] message, int offset, int length, byte[] publicKey, byte[] secretKey, byte[] signature)
		{
			if (secretKey.Length != 32 || publicKey.Length != 32)
			{
				throw new CryptographicException(KeyLengthError);
			}
			if (signature.Length < 64)
			{
				throw new CryptographicException(SignatureLengthError);
			}
			MessageBuffer point = new MessageBuffer();
			HashAlgorithm hash = (HashAlgorithm)ArrayZeroer.i("SHA512");
			// The whole 32-byte secret key is digested with the hash object to form the expanded
			// key. Bytes 0 to 31 are clamped below, and bytes 32 to 63 seed the nonce run.
			byte[] expandedKey = (byte[])MacPacketBuffer.ComputeDigest(hash, secretKey, 0, secretKey.Length, 'Ð', 'Ó');
			// Clamping clears the three low bits of byte 0 and clears bit 7 and sets bit 6 of byte
			// 31. For example, 0xFF in byte 0 becomes 0xF8, and 0xFF in byte 31 becomes (0x3F |
			// 0x40) = 0x7F.
			expandedKey[0] &= 248;
			expandedKey[31] = (byte)(expandedKey[31] & 63 | 64);
			// The same hash object is reused for every run, so InitializeHash is called before
			// each new run starts.
			SetOfEncoder.InitializeHash(hash, 55, 18);
			DsaEncodedKey.TransformHashBlock(hash, expandedKey, 32, 32, expandedKey, 32, 'ɑ', 555);
			BlockEncryptor2.TransformFinal(hash, message, offset, length, 321, 312);
			byte[] nonce = (byte[])ArrayZeroer.Y(hash);
			CurveScalarMultiplier.o(nonce);
			CurveScalarMultiplier.MultiplyBase(ref point, nonce);
			CurveScalarMultiplier.y(signature, point);
			// The challenge input order is signature bytes 0 to 31, then the 32-byte public key,
			// then the message. Verify hashes the same three inputs in this order, so reordering
			// them here breaks verification.
			SetOfEncoder.InitializeHash(hash, 984, 1021);
			DsaEncodedKey.TransformHashBlock(hash, signature, 0, 32, signature, 0, '«', 209);
			DsaEncodedKey.TransformHashBlock(hash, publicKey, 0, 32, publicKey, 0, 'ˀ', 698);
			hash.TransformFinalBlock(message, offset, length);
			byte[] challenge = (byte[])ArrayZeroer.Y(hash);
			CurveScalarMultiplier.o(challenge);
			CurveScalarMultiplier.W(signature, 32, challenge, expandedKey, nonce);
		}

		/// <summary>
		/// Ed25519 signing with a context. Both hash runs begin with Ed25519Prefix, the encoded
		/// context length and the context bytes. The context must be 1 to 255 bytes, so an empty
		/// context throws here, although SignPrehashed accepts one.
		/// </summary>
		public static void SignWithContext(byte[] message, int offset, int length, byte[] context, byte[] publicKey, byte[] secretKey, byte[] signature)
		{
			if (secretKey.Length != 32 || publicKey.Length != 32)
			{
				throw new CryptographicException(KeyLengthError);
			}
			if (context.Length == 0 || context.Length > 255)
			{
				throw new CryptographicException(ContextLengthError);
			}
			if (signature.Length < 64)
			{
				throw new CryptographicException(SignatureLengthError);
			}
			MessageBuffer point = new MessageBuffer();
			HashAlgorithm hash = (HashAlgorithm)ArrayZeroer.i("SHA512");
			// MacDataEncoder.ComputeMac produces the expanded key here, where the other signers
			// call MacPacketBuffer.ComputeDigest. The result is clamped the same way, and its
			// bytes 32 to 63 feed the nonce run.
			byte[] expandedKey = (byte[])MacDataEncoder.ComputeMac(hash, secretKey, 323, 367);
			expandedKey[0] &= 248;
			expandedKey[31] = (byte)(expandedKey[31] & 63 | 64);
			SetOfEncoder.InitializeHash(hash, 593, 628);
			DsaEncodedKey.TransformHashBlock(hash, Ed25519Prefix, 0, Ed25519Prefix.Length, Ed25519Prefix, 0, 'ë', 145);
			// The encoded length is computed once and reused in the challenge run, so both runs
			// hash identical length bytes.
			byte[] contextLength = (byte[])CertificateCodec.EncodeIntMinimal(context.Length);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'ƹ', 451);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, '\u0302', 888);
			DsaEncodedKey.TransformHashBlock(hash, expandedKey, 32, 32, expandedKey, 32, 'ɪ', 528);
			BlockEncryptor2.TransformFinal(hash, message, offset, length, 606, 551);
			byte[] nonce = (byte[])ArrayZeroer.Y(hash);
			CurveScalarMultiplier.o(nonce);
			CurveScalarMultiplier.MultiplyBase(ref point, nonce);
			CurveScalarMultiplier.y(signature, point);
			// The challenge run repeats prefix, length and context, then signature bytes 0 to 31
			// and the public key through TransformBlock, and finally the message.
			// VerifyWithContext must hash these in exactly this order.
			SetOfEncoder.InitializeHash(hash, 34, 7);
			DsaEncodedKey.TransformHashBlock(hash, Ed25519Prefix, 0, Ed25519Prefix.Length, Ed25519Prefix, 0, '\u036D', 791);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'Ƣ', 472);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, 'Ƕ', 396);
			hash.TransformBlock(signature, 0, 32, signature, 0);
			hash.TransformBlock(publicKey, 0, 32, publicKey, 0);
			hash.TransformFinalBlock(message, offset, length);
			byte[] challenge = (byte[])ArrayZeroer.Y(hash);
			CurveScalarMultiplier.o(challenge);
			CurveScalarMultiplier.W(signature, 32, challenge, expandedKey, nonce);
		}

		/// <summary>
		/// In the prehashed Ed25519 variant, both runs hash a 64-byte message hash instead of the
		/// message. With prehashed set, the caller's length must be exactly 64; otherwise message
		/// is digested here with the shared hash object. The context may be 0 to 255 bytes.
		/// </summary>
		public static void SignPrehashed(byte[] message, int offset, int length, bool prehashed, byte[] context, byte[] publicKey, byte[] secretKey, byte[] signature)
		{
			if (secretKey.Length != 32 || publicKey.Length != 32)
			{
				throw new CryptographicException(KeyLengthError);
			}
			if (context.Length > 255)
			{
				throw new CryptographicException(ContextLengthError);
			}
			if (signature.Length < 64)
			{
				throw new CryptographicException(SignatureLengthError);
			}
			MessageBuffer point = new MessageBuffer();
			HashAlgorithm hash = (HashAlgorithm)ArrayZeroer.i("SHA512");
			byte[] messageHash;

			if (prehashed)
			{
				if (length != 64)
				{
					throw new CryptographicException(HashLengthError);
				}
				// messageHash is sized to the checked 64 bytes, and later runs read it from index
				// 0 whatever offset the caller used.
				messageHash = new byte[length];
				ElGamalParameters.b(message, offset, messageHash, 0, length, 852, '\u0335');
			}
			else
			{
				// The message is digested first, and InitializeHash follows so that the same
				// object can next digest the secret key.
				messageHash = (byte[])MacPacketBuffer.ComputeDigest(hash, message, offset, length, '1', '2');
				SetOfEncoder.InitializeHash(hash, 148, 177);
			}

			byte[] expandedKey = (byte[])MacPacketBuffer.ComputeDigest(hash, secretKey, 0, secretKey.Length, ')', '*');
			expandedKey[0] &= 248;
			expandedKey[31] = (byte)(expandedKey[31] & 63 | 64);
			SetOfEncoder.InitializeHash(hash, 23, 50);
			// Ed25519PrehashPrefix replaces Ed25519Prefix in both runs, and VerifyPrehashed uses
			// the same prefix so that its challenge matches.
			DsaEncodedKey.TransformHashBlock(hash, Ed25519PrehashPrefix, 0, Ed25519PrehashPrefix.Length, Ed25519PrehashPrefix, 0, 'ϑ', 939);
			byte[] contextLength = (byte[])CertificateCodec.EncodeIntMinimal(context.Length);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, '0', 74);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, 'ρ', 955);
			DsaEncodedKey.TransformHashBlock(hash, expandedKey, 32, 32, expandedKey, 32, 'Ϥ', 926);
			BlockEncryptor2.TransformFinal(hash, messageHash, 0, messageHash.Length, 198, 191);
			byte[] nonce = (byte[])ArrayZeroer.Y(hash);
			CurveScalarMultiplier.o(nonce);
			CurveScalarMultiplier.MultiplyBase(ref point, nonce);
			CurveScalarMultiplier.y(signature, point);
			SetOfEncoder.InitializeHash(hash, 784, 821);
			DsaEncodedKey.TransformHashBlock(hash, Ed25519PrehashPrefix, 0, Ed25519PrehashPrefix.Length, Ed25519PrehashPrefix, 0, '\u009F', 229);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'ɶ', 524);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, 'Ǽ', 390);
			hash.TransformBlock(signature, 0, 32, signature, 0);
			hash.TransformBlock(publicKey, 0, 32, publicKey, 0);
			hash.TransformFinalBlock(messageHash, 0, messageHash.Length);
			byte[] challenge = (byte[])ArrayZeroer.Y(hash);
			CurveScalarMultiplier.o(challenge);
			CurveScalarMultiplier.W(signature, 32, challenge, expandedKey, nonce);
		}

		/// <summary>
		/// Wrong buffer lengths throw. Malformed content such as an undecodable key, an
		/// out-of-range scalar or a mismatch returns false instead. The signature is taken as R in
		/// bytes 0 to 31 and the scalar in bytes 32 to 63.
		/// </summary>
		public static bool Verify(byte[] message, int offset, int length, byte[] publicKey, byte[] signature)
		{
			if (publicKey.Length != 32)
			{
				throw new CryptographicException(PublicKeyLengthError);
			}
			if (signature.Length != 64)
			{
				throw new CryptographicException(SignatureLengthError);
			}
			MessageBuffer publicPoint = new MessageBuffer();
			CommandSet check = new CommandSet();
			HashAlgorithm hash = (HashAlgorithm)ArrayZeroer.i("SHA512");
			// The top three bits of the last scalar byte must be zero. For example, signature[63]
			// = 0x20 gives 0x20 & 0xE0 = 0x20, so the method returns false. It also returns false
			// when r fails on the public key, before any hashing.
			if ((signature[63] & 224) != 0 || !CurveScalarMultiplier.r(ref publicPoint, publicKey))
			{
				return false;
			}
			byte[] scalar = new byte[32];
			// b receives signature offset 32 and length 32 with the separate 32-byte scalar buffer
			// passed to DoubleScalarMultiply.
			ElGamalParameters.b(signature, 32, scalar, 0, 32, 380, 'ĝ');
			// These inputs follow Sign's challenge order: signature bytes 0 to 31, the public key,
			// then the message.
			DsaEncodedKey.TransformHashBlock(hash, signature, 0, 32, signature, 0, 'ǥ', 415);
			DsaEncodedKey.TransformHashBlock(hash, publicKey, 0, 32, publicKey, 0, '\u0300', 826);
			BlockEncryptor2.TransformFinal(hash, message, offset, length, 585, 560);
			byte[] challenge = (byte[])ArrayZeroer.Y(hash);
			CurveScalarMultiplier.o(challenge);
			CurveScalarMultiplier.DoubleScalarMultiply(ref check, challenge, publicPoint, scalar);
			// check is passed to i together with this 32-byte buffer, and the buffer is then
			// compared against R.
			byte[] encoded = new byte[32];
			CurveScalarMultiplier.i(encoded, check);
			// The loop compares byte by byte with the signature's first 32 bytes. The first
			// difference returns false, and only a full match of all 32 returns true.
			int index = 0;
			while (index < 32)
			{
				if (encoded[index] != signature[index])
				{
					return false;
				}
				index++;
			}
			return true;
		}

		/// <summary>
		/// It performs the same checks as Verify plus SignWithContext's 1 to 255 byte context rule.
		/// The challenge run prepends Ed25519Prefix, the encoded context length and the context
		/// before R, the public key and the message.
		/// </summary>
		public static bool VerifyWithContext(byte[] message, int offset, int length, byte[] context, byte[] publicKey, byte[] signature)
		{
			if (publicKey.Length != 32)
			{
				throw new CryptographicException(PublicKeyLengthError);
			}
			if (signature.Length != 64)
			{
				throw new CryptographicException(SignatureLengthError);
			}
			if (context.Length == 0 || context.Length > 255)
			{
				throw new CryptographicException(ContextLengthError);
			}
			MessageBuffer publicPoint = new MessageBuffer();
			CommandSet check = new CommandSet();
			HashAlgorithm hash = (HashAlgorithm)ArrayZeroer.i("SHA512");
			if ((signature[63] & 224) != 0 || !CurveScalarMultiplier.r(ref publicPoint, publicKey))
			{
				return false;
			}
			byte[] scalar = new byte[32];
			ElGamalParameters.b(signature, 32, scalar, 0, 32, 41, 'H');
			byte[] contextLength = (byte[])CertificateCodec.EncodeIntMinimal(context.Length);
			DsaEncodedKey.TransformHashBlock(hash, Ed25519Prefix, 0, Ed25519Prefix.Length, Ed25519Prefix, 0, 'ʏ', 757);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'ˎ', 692);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, 'Ŵ', 270);
			DsaEncodedKey.TransformHashBlock(hash, signature, 0, 32, signature, 0, 'ŭ', 279);
			DsaEncodedKey.TransformHashBlock(hash, publicKey, 0, 32, publicKey, 0, 'Ϳ', 773);
			BlockEncryptor2.TransformFinal(hash, message, offset, length, 290, 347);
			byte[] challenge = (byte[])ArrayZeroer.Y(hash);
			CurveScalarMultiplier.o(challenge);
			CurveScalarMultiplier.DoubleScalarMultiply(ref check, challenge, publicPoint, scalar);
			byte[] encoded = new byte[32];
			CurveScalarMultiplier.i(encoded, check);
			int index = 0;
			while (index < 32)
			{
				if (encoded[index] != signature[index])
				{
					return false;
				}
				index++;
			}
			return true;
		}

		/// <summary>
		/// Unlike Verify, the top-bit and r checks run before a hash object is obtained. A
		/// prehashed input whose length is not 64 throws rather than returning false. The context
		/// may be 0 to 255 bytes, matching SignPrehashed.
		/// </summary>
		public static bool VerifyPrehashed(byte[] message, int offset, int length, bool prehashed, byte[] context, byte[] publicKey, byte[] signature)
		{
			if (publicKey.Length != 32)
			{
				throw new CryptographicException(PublicKeyLengthError);
			}
			if (signature.Length != 64)
			{
				throw new CryptographicException(SignatureLengthError);
			}
			if (context.Length > 255)
			{
				throw new CryptographicException(ContextLengthError);
			}
			MessageBuffer publicPoint = new MessageBuffer();
			CommandSet check = new CommandSet();
			if ((signature[63] & 224) != 0 || !CurveScalarMultiplier.r(ref publicPoint, publicKey))
			{
				return false;
			}
			HashAlgorithm hash = (HashAlgorithm)ArrayZeroer.i("SHA512");
			byte[] messageHash;
			if (prehashed)
			{
				if (length != 64)
				{
					throw new CryptographicException(HashLengthError);
				}
				messageHash = new byte[length];
				ElGamalParameters.b(message, offset, messageHash, 0, length, 977, 'ΰ');
			}
			else
			{
				// A plain message is digested with the same object, and InitializeHash is called
				// before that object starts the challenge run.
				messageHash = (byte[])MacPacketBuffer.ComputeDigest(hash, message, offset, length, 'Ĉ', 'ċ');
				SetOfEncoder.InitializeHash(hash, 287, 314);
			}
			byte[] scalar = new byte[32];
			ElGamalParameters.b(signature, 32, scalar, 0, 32, 52, 'U');
			byte[] contextLength = (byte[])CertificateCodec.EncodeIntMinimal(context.Length);
			// The order is prefix, length, context, R, public key, then the 64-byte message hash,
			// the same sequence SignPrehashed uses for its challenge.
			DsaEncodedKey.TransformHashBlock(hash, Ed25519PrehashPrefix, 0, Ed25519PrehashPrefix.Length, Ed25519PrehashPrefix, 0, 'ʬ', 726);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'ɲ', 520);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, 'µ', 207);
			DsaEncodedKey.TransformHashBlock(hash, signature, 0, 32, signature, 0, 'ȗ', 621);
			DsaEncodedKey.TransformHashBlock(hash, publicKey, 0, 32, publicKey, 0, 'Ɂ', 571);
			BlockEncryptor2.TransformFinal(hash, messageHash, 0, messageHash.Length, 622, 535);
			byte[] challenge = (byte[])ArrayZeroer.Y(hash);
			CurveScalarMultiplier.o(challenge);
			CurveScalarMultiplier.DoubleScalarMultiply(ref check, challenge, publicPoint, scalar);
			byte[] encoded = new byte[32];
			CurveScalarMultiplier.i(encoded, check);
			int index = 0;
			while (index < 32)
			{
				if (encoded[index] != signature[index])
				{
					return false;
				}
				index++;
			}
			return true;
		}

		/// <summary>
		/// It clamps the expanded key exactly as Sign does and passes it to MultiplyBase, writing
		/// the resulting point into publicKey. Both buffers must be exactly 32 bytes.
		/// </summary>
		public static void DerivePublicKey(byte[] secretKey, byte[] publicKey)
		{
			if (secretKey.Length != 32 || publicKey.Length != 32)
			{
				throw new CryptographicException(KeyLengthError);
			}
			MessageBuffer point = new MessageBuffer();
			HashAlgorithm hash = (HashAlgorithm)ArrayZeroer.i("SHA512");
			byte[] expandedKey = (byte[])MacPacketBuffer.ComputeDigest(hash, secretKey, 0, secretKey.Length, 'ɸ', 'ɻ');
			expandedKey[0] &= 248;
			expandedKey[31] = (byte)(expandedKey[31] & 63 | 64);
			CurveScalarMultiplier.MultiplyBase(ref point, expandedKey);
			CurveScalarMultiplier.y(publicKey, point);
		}

		/// <summary>
		/// Both buffers must already be 32 bytes. secretKey is handed to K together with the
		/// generator from U, and only then is publicKey derived from secretKey's contents, so the
		/// two steps cannot be swapped.
		/// </summary>
		public static void GenerateKeyPair(byte[] publicKey, byte[] secretKey)
		{
			if (secretKey.Length != 32 || publicKey.Length != 32)
			{
				throw new CryptographicException(KeyLengthError);
			}

			RandomNumberGenerator random = (RandomNumberGenerator)ArrayZeroer.U("RNG");
			BufferedWriteStream.K(random, secretKey, 'ʻ', 'ʄ');

			DerivePublicKey(secretKey, publicKey);
		}

		/// <summary>
		/// Ed448 signing with an optional context of 0 to 255 bytes. Keys are 57 bytes and the
		/// signature exactly 114. Bytes 0 to 56 hold the nonce point's encoding, bytes 57 to 112
		/// the scalar, and byte 113 is zero.
		/// </summary>
		public static void Sign448(byte[] message, int offset, int length, byte[] context, byte[] publicKey, byte[] secretKey, byte[] signature)
		{
			if (secretKey.Length != 57 || publicKey.Length != 57)
			{
				throw new CryptographicException(KeyLengthError);
			}
			if (context.Length > 255)
			{
				throw new CryptographicException(ContextLengthError);
			}
			if (signature.Length != 114)
			{
				throw new CryptographicException(SignatureLengthError);
			}
			CultureHolder point = new CultureHolder();
			Keccak512 hash = new Keccak512();
			// 912 bits is 114 bytes, twice the key length. Expanded-key bytes 0 to 56 become the
			// secret scalar, and bytes 57 to 113 seed the nonce run.
			hash.SetHashSize(912);
			byte[] expandedKey = (byte[])MacPacketBuffer.ComputeDigest(hash, secretKey, 0, 57, '?', '<');
			// Ed448 clamping clears the two low bits of byte 0 and sets the top bit of byte 55.
			// For example, 0x03 in byte 0 becomes 0x00, and 0x00 in byte 55 becomes 0x80.
			expandedKey[0] &= 252;
			expandedKey[55] |= 128;
			// Fourteen 32-bit words hold 448 bits, the width used for every Ed448 scalar in this
			// class.
			uint[] secretScalar = new uint[14];
			CurveScalarMultiplier.Tp(ref secretScalar, expandedKey);
			SetOfEncoder.InitializeHash(hash, 603, 638);
			// The 912-bit size is set again after each InitializeHash, so every Ed448 run yields
			// 114 bytes.
			hash.SetHashSize(912);
			DsaEncodedKey.TransformHashBlock(hash, Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0, '\u000B', 113);
			byte[] contextLength = (byte[])CertificateCodec.EncodeIntMinimal(context.Length);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, '\u035E', 804);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, 'Ƣ', 472);
			DsaEncodedKey.TransformHashBlock(hash, expandedKey, 57, 57, expandedKey, 57, 'ʴ', 718);
			BlockEncryptor2.TransformFinal(hash, message, offset, length, 739, 666);
			byte[] nonceDigest = (byte[])ArrayZeroer.Y(hash);
			uint[] nonce = new uint[14];
			CurveScalarMultiplier.Y(ref nonce, nonceDigest, nonceDigest.Length);
			CurveScalarMultiplier.hD(point, nonce);
			CurveScalarMultiplier.Ty(signature, point);
			// The challenge run hashes prefix, length and context, then signature bytes 0 to 56,
			// the 57-byte public key and the message. Verify448 hashes exactly this sequence.
			SetOfEncoder.InitializeHash(hash, 727, 754);
			hash.SetHashSize(912);
			DsaEncodedKey.TransformHashBlock(hash, Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0, 'ɜ', 550);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, '\u0360', 794);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, 'ǵ', 399);
			DsaEncodedKey.TransformHashBlock(hash, signature, 0, 57, signature, 0, 'ͽ', 775);
			DsaEncodedKey.TransformHashBlock(hash, publicKey, 0, 57, publicKey, 0, '\u001D', 103);
			BlockEncryptor2.TransformFinal(hash, message, offset, length, 672, 729);
			byte[] challengeDigest = (byte[])ArrayZeroer.Y(hash);
			uint[] challenge = new uint[14];
			CurveScalarMultiplier.Y(ref challenge, challengeDigest, challengeDigest.Length);
			CurveScalarMultiplier.E(ref nonce, 14, challenge, 14, secretScalar, 14, -1);
			byte[] encodedScalar = new byte[56];
			// The scalar is encoded into 56 bytes at signature positions 57 to 112. Byte 113 is
			// then zeroed, and Verify448 rejects any signature where it is not.
			CurveScalarMultiplier.o(ref encodedScalar, nonce, 56);
			Array.Copy(encodedScalar, 0, signature, 57, 56);
			signature[113] = 0;
		}

		/// <summary>
		/// In prehashed Ed448, a 64-byte message hash replaces the message. It is either given by
		/// the caller or digested here with a 512-bit size, after which the object is reinitialized
		/// and set to 912 bits for the key digest. Ed448PrehashPrefix starts both later runs.
		/// </summary>
		public static void SignPrehashed448(byte[] message, int offset, int length, bool prehashed, byte[] context, byte[] publicKey, byte[] secretKey, byte[] signature)
		{
			if (secretKey.Length != 57 || publicKey.Length != 57)
			{
				throw new CryptographicException(KeyLengthError);
			}
			if (context.Length > 255)
			{
				throw new CryptographicException(ContextLengthError);
			}
			if (signature.Length != 114)
			{
				throw new CryptographicException(SignatureLengthError);
			}
			CultureHolder point = new CultureHolder();
			Keccak512 hash = new Keccak512();
			byte[] messageHash;
			if (prehashed)
			{
				if (length != 64)
				{
					throw new CryptographicException(HashLengthError);
				}
				messageHash = new byte[length];
				ElGamalParameters.b(message, offset, messageHash, 0, length, 842, '\u032B');
			}
			else
			{
				// A 512-bit size produces the 64-byte message hash, the same length the prehashed
				// branch demands from callers.
				hash.SetHashSize(512);
				messageHash = (byte[])MacPacketBuffer.ComputeDigest(hash, message, offset, length, '\u0365', '\u0366');
			}
			SetOfEncoder.InitializeHash(hash, 199, 226);
			hash.SetHashSize(912);
			byte[] expandedKey = (byte[])MacPacketBuffer.ComputeDigest(hash, secretKey, 0, 57, 'ʽ', 'ʾ');
			expandedKey[0] &= 252;
			expandedKey[55] |= 128;
			uint[] secretScalar = new uint[14];
			CurveScalarMultiplier.Tp(ref secretScalar, expandedKey);
			SetOfEncoder.InitializeHash(hash, 577, 612);
			hash.SetHashSize(912);
			DsaEncodedKey.TransformHashBlock(hash, Ed448PrehashPrefix, 0, Ed448PrehashPrefix.Length, Ed448PrehashPrefix, 0, 'Ȃ', 632);
			byte[] contextLength = (byte[])CertificateCodec.EncodeIntMinimal(context.Length);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'Ϊ', 976);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, '\u036D', 791);
			DsaEncodedKey.TransformHashBlock(hash, expandedKey, 57, 57, expandedKey, 57, '˘', 674);
			BlockEncryptor2.TransformFinal(hash, messageHash, 0, messageHash.Length, 683, 722);
			byte[] nonceDigest = (byte[])ArrayZeroer.Y(hash);
			uint[] nonce = new uint[14];
			CurveScalarMultiplier.Y(ref nonce, nonceDigest, nonceDigest.Length);
			CurveScalarMultiplier.hD(point, nonce);
			CurveScalarMultiplier.Ty(signature, point);
			SetOfEncoder.InitializeHash(hash, 893, 856);
			hash.SetHashSize(912);
			DsaEncodedKey.TransformHashBlock(hash, Ed448PrehashPrefix, 0, Ed448PrehashPrefix.Length, Ed448PrehashPrefix, 0, '4', 78);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'F', 60);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, 'Ƅ', 510);
			DsaEncodedKey.TransformHashBlock(hash, signature, 0, 57, signature, 0, '˭', 663);
			DsaEncodedKey.TransformHashBlock(hash, publicKey, 0, 57, publicKey, 0, 'Φ', 988);
			hash.TransformFinalBlock(messageHash, 0, messageHash.Length);
			byte[] challengeDigest = (byte[])ArrayZeroer.Y(hash);
			uint[] challenge = new uint[14];
			CurveScalarMultiplier.Y(ref challenge, challengeDigest, challengeDigest.Length);
			CurveScalarMultiplier.E(ref nonce, 14, challenge, 14, secretScalar, 14, -1);
			byte[] encodedScalar = new byte[56];
			CurveScalarMultiplier.o(ref encodedScalar, nonce, 56);
			Array.Copy(encodedScalar, 0, signature, 57, 56);
			signature[113] = 0;
		}

		/// <summary>
		/// It returns false when byte 113 is nonzero, when TB fails on the public key or on the
		/// signature's first 57 bytes, or when Tp returns 0 for the scalar. Wrong buffer lengths
		/// throw instead.
		/// </summary>
		public static bool Verify448(byte[] message, int offset, int length, byte[] context, byte[] publicKey, byte[] signature)
		{
			if (publicKey.Length != 57)
			{
				throw new CryptographicException(PublicKeyLengthError);
			}
			if (signature.Length != 114)
			{
				throw new CryptographicException(SignatureLengthError);
			}
			if (context.Length > 255)
			{
				throw new CryptographicException(ContextLengthError);
			}
			CertChainHolder sum = new CertChainHolder();
			CertChainHolder noncePointFull = new CertChainHolder();
			CertChainHolder scalarBase = new CertChainHolder();
			NumberParser noncePointAffine = new NumberParser();
			CultureHolder publicPoint = new CultureHolder();
			CultureHolder noncePoint = new CultureHolder();
			if (signature[113] != 0 || !CurveScalarMultiplier.TB(ref publicPoint, publicKey) || !CurveScalarMultiplier.TB(ref noncePoint, signature))
			{
				return false;
			}
			byte[] encodedScalar = new byte[57];
			uint[] scalar = new uint[14];
			// b receives signature offset 57 and length 57: the scalar half, including the final
			// byte already checked as zero.
			ElGamalParameters.b(signature, 57, encodedScalar, 0, 57, 834, '\u0323');
			if (CurveScalarMultiplier.Tp(ref scalar, encodedScalar) == 0)
			{
				return false;
			}
			Keccak512 hash = new Keccak512();
			hash.SetHashSize(912);
			// The challenge sequence matches Sign448: prefix, length, context, signature bytes 0
			// to 56, public key, then the message.
			DsaEncodedKey.TransformHashBlock(hash, Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0, 'Ü', 166);
			byte[] contextLength = (byte[])CertificateCodec.EncodeIntMinimal(context.Length);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'ό', 950);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, 'Ŗ', 300);
			DsaEncodedKey.TransformHashBlock(hash, signature, 0, 57, signature, 0, '´', 206);
			DsaEncodedKey.TransformHashBlock(hash, publicKey, 0, 57, publicKey, 0, 'ʾ', 708);
			BlockEncryptor2.TransformFinal(hash, message, offset, length, 995, 922);
			byte[] challengeDigest = (byte[])ArrayZeroer.Y(hash);
			uint[] challenge = new uint[14];
			CurveScalarMultiplier.Y(ref challenge, challengeDigest, challengeDigest.Length);
			uint[] nonceScalar = new uint[14];
			CurveScalarMultiplier.Tp(ref nonceScalar, signature);
			// scalarBase is built from the decoded scalar, and sum from the public point, the
			// challenge and the nonce point. The method's result is whatever TX returns for the
			// pair.
			CurveScalarMultiplier.mv(ref scalarBase, scalar, 448);
			CurveScalarMultiplier.Tv(ref sum, publicPoint);
			CurveScalarMultiplier.hT(ref sum, challenge);
			CurveScalarMultiplier.Tv(ref noncePointFull, noncePoint);
			CurveScalarMultiplier.Tr(ref noncePointAffine, noncePointFull);
			CurveScalarMultiplier.TN(ref sum, noncePointAffine);
			CurveScalarMultiplier.vX(scalarBase);
			CurveScalarMultiplier.vX(sum);
			return CurveScalarMultiplier.TX(sum, scalarBase);
		}

		/// <summary>
		/// It works like Verify448 but uses Ed448PrehashPrefix and a 64-byte message hash. The
		/// byte-113, TB and Tp checks run before the prehashed length test, so a malformed
		/// signature returns false even when the hash length is also wrong.
		/// </summary>
		public static bool VerifyPrehashed448(byte[] message, int offset, int length, bool prehashed, byte[] context, byte[] publicKey, byte[] signature)
		{
			if (publicKey.Length != 57)
			{
				throw new CryptographicException(PublicKeyLengthError);
			}
			if (signature.Length != 114)
			{
				throw new CryptographicException(SignatureLengthError);
			}
			if (context.Length > 255)
			{
				throw new CryptographicException(ContextLengthError);
			}
			CertChainHolder sum = new CertChainHolder();
			CertChainHolder noncePointFull = new CertChainHolder();
			CertChainHolder scalarBase = new CertChainHolder();
			NumberParser noncePointAffine = new NumberParser();
			CultureHolder publicPoint = new CultureHolder();
			CultureHolder noncePoint = new CultureHolder();
			if (signature[113] != 0 || !CurveScalarMultiplier.TB(ref publicPoint, publicKey) || !CurveScalarMultiplier.TB(ref noncePoint, signature))
			{
				return false;
			}
			byte[] encodedScalar = new byte[57];
			uint[] scalar = new uint[14];
			ElGamalParameters.b(signature, 57, encodedScalar, 0, 57, 979, 'β');
			if (CurveScalarMultiplier.Tp(ref scalar, encodedScalar) == 0)
			{
				return false;
			}
			Keccak512 hash = new Keccak512();
			byte[] messageHash;
			if (prehashed)
			{
				if (length != 64)
				{
					throw new CryptographicException(HashLengthError);
				}
				messageHash = new byte[length];
				ElGamalParameters.b(message, offset, messageHash, 0, length, 78, '/');
			}
			else
			{
				hash.SetHashSize(512);
				messageHash = (byte[])MacPacketBuffer.ComputeDigest(hash, message, offset, length, 'ȃ', 'Ȁ');
			}
			SetOfEncoder.InitializeHash(hash, 905, 940);
			hash.SetHashSize(912);
			DsaEncodedKey.TransformHashBlock(hash, Ed448PrehashPrefix, 0, Ed448PrehashPrefix.Length, Ed448PrehashPrefix, 0, '\u031E', 868);
			byte[] contextLength = (byte[])CertificateCodec.EncodeIntMinimal(context.Length);
			DsaEncodedKey.TransformHashBlock(hash, contextLength, 0, contextLength.Length, contextLength, 0, '2', 72);
			DsaEncodedKey.TransformHashBlock(hash, context, 0, context.Length, context, 0, '\u031A', 864);
			DsaEncodedKey.TransformHashBlock(hash, signature, 0, 57, signature, 0, 'Ğ', 356);
			DsaEncodedKey.TransformHashBlock(hash, publicKey, 0, 57, publicKey, 0, 'Î', 180);
			BlockEncryptor2.TransformFinal(hash, messageHash, 0, messageHash.Length, 404, 493);
			byte[] challengeDigest = (byte[])ArrayZeroer.Y(hash);
			uint[] challenge = new uint[14];
			uint[] nonceScalar = new uint[14];
			CurveScalarMultiplier.Y(ref challenge, challengeDigest, challengeDigest.Length);
			CurveScalarMultiplier.Tp(ref nonceScalar, signature);
			CurveScalarMultiplier.mv(ref scalarBase, scalar, 448);
			CurveScalarMultiplier.Tv(ref sum, publicPoint);
			CurveScalarMultiplier.hT(ref sum, challenge);
			CurveScalarMultiplier.Tv(ref noncePointFull, noncePoint);
			CurveScalarMultiplier.Tr(ref noncePointAffine, noncePointFull);
			CurveScalarMultiplier.TN(ref sum, noncePointAffine);
			CurveScalarMultiplier.vX(scalarBase);
			CurveScalarMultiplier.vX(sum);
			return CurveScalarMultiplier.TX(sum, scalarBase);
		}

		/// <summary>
		/// It digests the 57-byte secret key to 114 bytes, clamps bytes 0 and 55 as Sign448 does,
		/// and turns the scalar into the 57-byte encoding written to publicKey.
		/// </summary>
		public static void DerivePublicKey448(byte[] secretKey, byte[] publicKey)
		{
			if (secretKey.Length != 57 || publicKey.Length != 57)
			{
				throw new CryptographicException(KeyLengthError);
			}
			CultureHolder point = new CultureHolder();
			uint[] scalar = new uint[14];
			Keccak512 hash = new Keccak512();
			hash.SetHashSize(912);
			byte[] expandedKey = (byte[])MacPacketBuffer.ComputeDigest(hash, secretKey, 0, 57, 'Ũ', 'ū');
			expandedKey[0] &= 252;
			expandedKey[55] |= 128;
			CurveScalarMultiplier.Tp(ref scalar, expandedKey);
			CurveScalarMultiplier.hD(point, scalar);
			CurveScalarMultiplier.Ty(publicKey, point);
		}

		/// <summary>
		/// Both buffers must be 57 bytes. secretKey is passed to K with the generator from U before
		/// the public key is derived from it.
		/// </summary>
		public static void GenerateKeyPair448(byte[] publicKey, byte[] secretKey)
		{
			if (secretKey.Length != 57 || publicKey.Length != 57)
			{
				throw new CryptographicException(KeyLengthError);
			}

			RandomNumberGenerator random = (RandomNumberGenerator)ArrayZeroer.U("RNG");
			BufferedWriteStream.K(random, secretKey, 'ǳ', 'ǌ');

			DerivePublicKey448(secretKey, publicKey);
		}

		/// <summary>
		/// A null or empty key counts as absent, and with both absent the method returns false.
		/// Present keys must be 32 or 57 bytes, and equal in length when both exist. For example, a
		/// 32-byte public key with a 57-byte secret key returns false, while a lone 57-byte public
		/// key returns true without any derivation.
		/// </summary>
		public static bool CheckKeyPair(byte[] publicKey, byte[] secretKey, bool verify)
		{
			bool valid = true;
			bool hasPublic = publicKey != null && publicKey.Length > 0;
			bool hasSecret = secretKey != null && secretKey.Length > 0;
			if (!hasPublic && !hasSecret)
			{
				valid = false;
			}
			if (hasPublic)
			{
				valid = valid && (publicKey.Length == 32 || publicKey.Length == 57);
			}
			if (hasSecret)
			{
				valid = valid && (secretKey.Length == 32 || secretKey.Length == 57);
				if (hasPublic)
				{
					valid = valid && secretKey.Length == publicKey.Length;
				}
			}
			// Derivation runs only when verify is set, both keys are present and all length rules
			// passed. The result is then a byte comparison of publicKey with the derived key.
			if (valid && verify && hasPublic && hasSecret)
			{
				if (publicKey.Length == 32)
				{
					byte[] derived = new byte[32];
					DerivePublicKey(secretKey, derived);
					valid = CertificateCodec.BytesEqual(publicKey, derived);
				}
				else if (publicKey.Length == 57)
				{
					byte[] derived = new byte[57];
					DerivePublicKey448(secretKey, derived);
					valid = CertificateCodec.BytesEqual(publicKey, derived);
				}
				else
				{
					valid = false;
				}
			}
			return valid;
		}

		/// <summary>
		/// The curve is chosen by secret-key length: 32 selects Ed25519, and every other length
		/// goes to DerivePublicKey448. That method throws KeyLengthError unless the length is 57,
		/// so a 40-byte key allocates a 57-byte buffer and then throws.
		/// </summary>
		public static byte[] GetPublicKey(byte[] secretKey)
		{
			byte[] publicKey;
			if (secretKey.Length == 32)
			{
				publicKey = new byte[32];
				DerivePublicKey(secretKey, publicKey);
			}
			else
			{
				publicKey = new byte[57];
				DerivePublicKey448(secretKey, publicKey);
			}
			return publicKey;
		}
	}
}
