/*
 * Provides RSA block padding in the PKCS #1 v1.5 layout around BigNumber values, a cipher-suite
 * registry that pairs a symmetric cipher with an HMAC and picks a suite from a peer's offered ids,
 * certificate filter settings, and protocol constants with distinguished-name helpers. RsaCipher
 * builds or strips padded blocks around the BigNumber o call. CipherSuite keeps static registered
 * instances and hands out initialized clones. Each clone owns its cipher, HMAC and cached
 * transforms. ClientSettings takes filter values through its setters first; each later Emit call
 * tests one offered certificate against them and records a hit in a shared flag.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
namespace shared30l{
	/// <summary>
	/// Static helpers that wrap raw byte arrays in BigNumber (always with 1 as the first
	/// constructor argument) and format or check the padded block around the o call; every failure
	/// here is a ServiceException with code 220.
	/// </summary>
	internal sealed class RsaCipher
	{
		/// <summary>
		/// Wraps all three arrays in BigNumber and defers to DecryptCore; the result is either the
		/// payload after the padding or, in the short-block case described there, the whole block
		/// unchanged.
		/// </summary>
		public static byte[] Decrypt(byte[] data, byte[] modulus, byte[] exponent)
		{
			byte[] result = DecryptCore(data, new BigNumber(1, modulus), new BigNumber(1, exponent));
			return result;
		}
		
		private static byte[] DecryptCore(byte[] data, BigNumber modulus, BigNumber exponent)
		{
			// length is a() divided by 8 and rounded up: an a() of 1024 gives 128, and 1025 gives
			// 129. It is the size a full padded block is measured against.
			int length = (modulus.a() + 7) / 8;
			BigNumber input = new BigNumber(1, data);
			// Work goes on only when rG returns -1 for the input against modulus; any other result
			// throws before o is ever called.
			bool belowModulus = input.rG(modulus) == -1;
			if (!belowModulus)
			{
				throw new ServiceException(220, "RSA Error: Encrypted data is greater than modulus.");
			}
			BigNumber decrypted = input.o(exponent, modulus);
			byte[] block = decrypted.I();
			// A block of exactly length - 1 bytes is treated as formatted, with its first byte as
			// the block type; for length 128 that means 127 bytes.
			bool isPadded = block.Length == length - 1;
			byte[] result;
			if (!isPadded)
			{
				// Any other size is returned unchanged only if it is at most length - 11 bytes
				// (117 when length is 128); a longer block throws, and the message changes when
				// its first byte is above 2.
				bool hasRoom = block.Length <= length - 11;
				if (!hasRoom)
				{
					string message = "RSA Error: Inadequate amount of padding in encrypted message.";
					bool validType = block[0] <= 2;
					string finalMessage;
					if (!validType)
					{
						finalMessage = "RSA Error: cipher text may not have been created using the public key corresponding to the specified private key data.";
					}
					else
					{
						finalMessage = message;
					}
					throw new ServiceException(220, finalMessage);
				}
				result = block;
			}
			else
			{
				// The type byte must be 0, 1 or 2, since a byte cannot be negative.
				bool validType = block[0] <= 2;
				if (!validType)
				{
					throw new ServiceException(220, "RSA Error: Incorrect encryption-block formatting.");
				}
				// Scans from offset 1 for the first zero byte, which ends the padding, so every
				// padding byte before it has to be nonzero.
				int index = 1;
				while (index < block.Length && block[index] != 0)
				{
					index++;
				}
				// An index below 9 means fewer than 8 padding bytes lay between the type byte and
				// the zero; for example, a zero at offset 5 leaves only 4.
				bool tooShort = index < 9;
				if (tooShort)
				{
					throw new ServiceException(220, "RSA Error: Inadequate amount of padding in encrypted message.");
				}
				bool noDelimiter = index == block.Length;
				if (!noDelimiter)
				{
					// The payload is everything after the zero: a 127-byte block with its zero at
					// offset 100 yields 26 bytes.
					byte[] payload = new byte[block.Length - index - 1];
					BufferCopier.c(block, index + 1, payload, 0, payload.Length);
					result = payload;
				}
				else
				{
					throw new ServiceException(220, "RSA Error: No delimiter between padding and encrypted data found.");
				}
			}
			return result;
		}
		
		/// <summary>
		/// signature true builds block type 1 with 0xFF filler; false builds type 2 with random
		/// nonzero filler. The padded block is then passed through o.
		/// </summary>
		public static byte[] Encrypt(byte[] data, byte[] modulus, byte[] exponent, bool signature)
		{
			byte[] result = EncryptCore(data, new BigNumber(1, modulus), new BigNumber(1, exponent), signature);
			return result;
		}
		
		private static byte[] EncryptCore(byte[] data, BigNumber modulus, BigNumber exponent, bool signature)
		{
			// Uses the same rounding as DecryptCore, and the block below is built to exactly
			// length bytes.
			int length = (modulus.a() + 7) / 8;
			// Three bytes are fixed overhead: the leading zero, the type byte and the delimiter
			// zero. Length 128 with 20 data bytes leaves 105 padding bytes, so more than length -
			// 11 data bytes fails the 8-byte minimum.
			int paddingLength = length - 3 - data.Length;
			bool tooLong = paddingLength < 8;
			if (tooLong)
			{
				throw new ServiceException(220, "Cannot apply RSA encryption: data is too long.");
			}
			byte[] block = new byte[length];
			// Layout is [0][type][padding][0][data], and it fills the array exactly because 3 +
			// paddingLength + data.Length equals length.
			block[0] = 0;
			bool blockTypeOne = signature;
			if (blockTypeOne)
			{
				block[1] = 1;
				for (int index = 0; index < paddingLength; index++)
				{
					block[2 + index] = byte.MaxValue;
				}
			}
			else
			{
				block[1] = 2;
				RandomSource random = new RandomSource();
				for (int index = 0; index < paddingLength; index++)
				{
					// The +1 turns a 0 from NextIndex into 1; a zero byte here would be found
					// first by the delimiter scan in DecryptCore and would cut the padding short.
					block[2 + index] = (byte)(random.NextIndex(255) + 1);
				}
			}
			// The delimiter zero sits right after the padding at offset 2 + paddingLength, and the
			// data begins one byte later.
			block[2 + paddingLength] = 0;
			BufferCopier.c(data, 0, block, 3 + paddingLength, data.Length);
			BigNumber input = new BigNumber(1, block);
			BigNumber output = input.o(exponent, modulus);
			byte[] result = output.I();
			// Brings the output of I() to exactly length bytes where it can: a length + 1 array
			// that starts with zero loses that byte. An array of length + 1 whose first byte is
			// nonzero is returned as it is.
			bool hasExtraByte = result.Length == length + 1;
			if (hasExtraByte)
			{
				bool leadingZero = result[0] == 0;
				if (leadingZero)
				{
					byte[] trimmed = new byte[result.Length - 1];
					BufferCopier.c(result, 1, trimmed, 0, trimmed.Length);
					result = trimmed;
				}
			}
			else
			{
				// A short array is left-padded with zeros; for example, 127 bytes for length 128
				// get one zero in front, and the copy starts at offset 1.
				bool isShort = result.Length < length;
				if (isShort)
				{
					byte[] padded = new byte[length];
					for (int index = 0; index < length - result.Length; index++)
					{
						padded[index] = 0;
					}
					BufferCopier.c(result, 0, padded, length - result.Length, result.Length);
					result = padded;
				}
				else
				{
					// Reached only when the array is exactly length bytes or at least length + 2
					// bytes; only the second case throws.
					bool fits = result.Length <= length;
					if (!fits)
					{
						throw new ServiceException(220, "Length mismatch!");
					}
				}
			}
			byte[] encrypted = result;
			return encrypted;
		}
		
		/// <summary>
		/// HashSize is given in bits (160 for SHA-1), so callers wanting bytes divide by 8.
		/// </summary>
		internal static int GetHashSize(HashAlgorithm algorithm, int key1, int key2)
		{
			return algorithm.HashSize;
		}
		
		/// <summary>
		/// Returns the bytes of the extension behind the native handle through the certificate
		/// library's GetExtensionValue.
		/// </summary>
		internal static byte[] ReadExtensionValue(nint extension, int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.CertLib.GetExtensionValue(extension);
		}
	}
	/// <summary>
	/// Holds numeric alert, record-type and state codes, plus thin wrappers over HashAlgorithm,
	/// AssemblyProductAttribute and Timer.
	/// </summary>
	internal sealed class HashUtil
	{
		internal const int AlertCodeInvalidRecord = 143;
		
		internal const int AlertCodeHandshake = 191;
		
		internal const int AlertCodeCertificate = 192;
		
		internal const int AlertCodeCertRevoked = 193;
		
		internal const int AlertCodeCertExpired = 194;
		
		internal const int AlertCodeCertUnknown = 195;
		
		internal const int AlertCodeIllegalParam = 196;
		
		internal const int AlertCodeUnknownCa = 197;
		
		internal const int AlertCodeAccessDenied = 198;
		
		internal const int AlertCodeDecodeError = 199;
		
		/// <summary>
		/// The same value, 220, is the code carried by every ServiceException that RsaCipher
		/// throws.
		/// </summary>
		internal const int AlertCodeDecryptError = 220;
		
		internal const int AlertCodeProtocolVersion = 221;
		
		internal const int AlertCodeInsufficientSecurity = 222;
		
		internal const int AlertCodeInternalError = 223;
		
		internal const int AlertCodeUserCanceled = 228;
		
		internal const int AlertCodeNoRenegotiation = 432;
		
		internal const int AlertCodeUnsupportedExtension = 501;
		
		internal const int RecordTypeChangeCipherSpec = 201;
		
		internal const int RecordTypeAlert = 202;
		
		internal const int RecordTypeHandshake = 203;
		
		internal const int RecordTypeApplicationData = 204;
		
		internal const int StateNone = 0;
		
		internal const int StateClientHello = 1;
		
		internal const int StateServerHello = 2;
		
		internal const int StateCertificate = 3;
		
		internal const int StateKeyExchange = 4;
		
		internal const int StateFinished = 5;
		
		internal const int StateDone = 6;
		
		internal const int StateResumed = 7;
		
		internal const int StateClosed = 8;
		
		/// <summary>
		/// Hashes the whole array in one ComputeHash call.
		/// </summary>
		internal static byte[] ComputeHashBytes(HashAlgorithm algorithm, byte[] data, int key1, int key2)
		{
			return algorithm.ComputeHash(data);
		}
		
		internal static string GetProductName(System.Reflection.AssemblyProductAttribute attribute, int key1, int key2)
		{
			return attribute.Product;
		}
		
		/// <summary>
		/// Adds the handler to the Elapsed event; subscribing the same handler twice makes it run
		/// twice per tick.
		/// </summary>
		internal static void AddElapsedHandler(System.Timers.Timer timer, System.Timers.ElapsedEventHandler handler, int key1, int key2)
		{
			timer.Elapsed += handler;
		}
	}
	/// <summary>
	/// Holds filter values set through its setters and, through Emit, the details of the latest
	/// certificate offered. Text passed to Begin builds up in buffer until ResetStore replaces it.
	/// </summary>
	internal sealed class ClientSettings : ISinkHandler
	{
		/// <summary>
		/// Swaps in a new OutputBuffer, so text from earlier Begin calls no longer reaches
		/// GetFingerprint.
		/// </summary>
		public void ResetStore()
		{
			buffer = new OutputBuffer();
		}
		
		public string GetHostName()
		{
			string value = hostName;
			return value;
		}
		
		public void SetHostName(string value)
		{
			hostName = value;
		}
		
		public string GetUserName()
		{
			string value = userName;
			return value;
		}
		
		public void SetUserName(string value)
		{
			userName = value;
		}
		
		public string GetPassword()
		{
			string value = password;
			return value;
		}
		
		public void SetPassword(string value)
		{
			password = value;
		}
		
		public string GetDomain()
		{
			string value = domain;
			return value;
		}
		
		public void SetDomain(string value)
		{
			domain = value;
		}
		
		public byte[] GetCertificateData()
		{
			byte[] value = certificateData;
			return value;
		}
		
		public string GetTargetName()
		{
			string value = targetName;
			return value;
		}
		
		public string GetCommonName()
		{
			string value = commonName;
			return value;
		}
		
		public string GetIssuer()
		{
			string value = issuer;
			return value;
		}
		
		public string GetSerialNumber()
		{
			string value = serialNumber;
			return value;
		}
		
		/// <summary>
		/// Reads from the same buffer that Begin feeds.
		/// </summary>
		public string GetFingerprint()
		{
			string value = buffer.h();
			return value;
		}
		
		/// <summary>
		/// matched is a one-element flag array shared across calls; once it is set, later calls
		/// still record the certificate fields but skip every check. Otherwise each filter that
		/// StringChecks.e does not report as 0 must pass. password, hostName and userName are
		/// tested with StringChecks.p against issuer, targetName and commonName, and domain against
		/// the key identifier. The first failed test returns and leaves matched[0] unchanged.
		/// </summary>
		public void Emit(byte[] certificateData, string issuer, string targetName, string commonName, bool[] matched)
		{
			// These fields are set before the flag check, so the getters always reflect the latest
			// call.
			this.certificateData = certificateData;
			this.issuer = issuer;
			this.targetName = targetName;
			this.commonName = commonName;
			if (matched[0])
			{
				return;
			}
			bool hasCriteria;
			// When e gives 0 for all four of hostName, userName, password and domain, no filter is
			// active; the method then returns without setting matched, so an unfiltered
			// certificate is never counted as a match.
			if (StringChecks.e(hostName, 887, 788) == 0 && StringChecks.e(userName, 942, 973) == 0 && StringChecks.e(password, 266, 361) == 0)
			{
				hasCriteria = !(StringChecks.e(domain, 862, 829) == 0);
			}
			else
			{
				hasCriteria = true;
			}
			if (!hasCriteria)
			{
				return;
			}
			bool issuerMatches;
			if (StringChecks.e(password, 818, 849) != 0)
			{
				issuerMatches = StringChecks.p(password, issuer, 294, 325);
			}
			else
			{
				issuerMatches = true;
			}
			if (!issuerMatches)
			{
				return;
			}
			bool targetMatches;
			if (StringChecks.e(hostName, 882, 785) != 0)
			{
				targetMatches = StringChecks.p(hostName, targetName, 728, 699);
			}
			else
			{
				targetMatches = true;
			}
			if (!targetMatches)
			{
				return;
			}
			bool commonNameMatches;
			if (StringChecks.e(userName, 216, 187) != 0)
			{
				commonNameMatches = StringChecks.p(userName, commonName, 161, 194);
			}
			else
			{
				commonNameMatches = true;
			}
			if (!commonNameMatches)
			{
				return;
			}
			bool noDomain = StringChecks.e(domain, 942, 973) == 0;
			if (!noDomain)
			{
				try
				{
					// A ServiceException from building the Certificate or reading its key
					// identifier counts as a mismatch and is not passed on to the caller.
					Certificate certificate = new Certificate(certificateData);
					// domain must equal the key identifier exactly, as an ordinal string
					// comparison; a null identifier never matches.
					bool keyMatches = domain.Equals(certificate.GetKeyIdentifier());
					if (!keyMatches)
					{
						return;
					}
				}
				catch (ServiceException)
				{
					return;
				}
			}
			// Reached only when every active filter has passed.
			matched[0] = true;
		}
		
		/// <summary>
		/// Appends CRLF to line before passing it to buffer.nq.
		/// </summary>
		public void Begin(string line)
		{
			this.buffer.nq(CryptoParameters.ConcatStrings(line, "\r\n", 842, 853));
		}
		
		/// <summary>
		/// ResetStore replaces this whole object rather than clearing it.
		/// </summary>
		private OutputBuffer buffer = new OutputBuffer();
		
		/// <summary>
		/// The filter fields start empty; Emit treats a filter as inactive while StringChecks.e
		/// reports 0 for it.
		/// </summary>
		private string hostName = "";
		
		private string userName = "";
		
		private string password = "";
		
		private string domain = "";
		
		private byte[] certificateData;
		
		private string targetName = "";
		
		private string commonName = "";
		
		private string issuer = "";
		
		private string serialNumber = "";
		
		/// <summary>
		/// Walks a certificate's extensions through native handles: passing the handle returned by
		/// the previous call yields the next one.
		/// </summary>
		internal static nint ReadNextExtension(nint certificate, nint previous, int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.CertLib.GetNextExtension(certificate, previous);
		}
	}
	/// <summary>
	/// Describes one cipher suite: its id, suite kind, hash type and cipher name, plus a
	/// per-instance cipher, HMAC and cached transforms. Instances built with register true act as
	/// static registry entries. FindById and Clone hand out fresh initialized copies, so each
	/// holder owns its own cipher state.
	/// </summary>
	internal sealed class CipherSuite
	{
		public const int AlgorithmNull = 0;
		
		public const int AlgorithmRc4 = 1;
		
		public const int AlgorithmDes = 2;
		
		public const int Algorithm3Des = 3;
		
		public const int AlgorithmAes128 = 4;
		
		public const int AlgorithmAes192 = 5;
		
		public const int AlgorithmAes256 = 6;
		
		public const int AlgorithmIdea = 7;
		
		public const int AlgorithmRc2 = 8;
		
		public const int AlgorithmSeed = 9;
		
		public const int AlgorithmCamellia = 10;
		
		public const int KeyExchangeNone = 0;
		
		public const int KeyExchangeRsa = 1;
		
		public const int KeyExchangeDh = 2;
		
		public const int KeyExchangeDhe = 3;
		
		public const int KeyExchangeDhAnon = 4;
		
		public const int KeyExchangeEphemeral = 5;
		
		/// <summary>
		/// Every registered suite, keyed by id; FindById and SelectSuite read from it.
		/// </summary>
		private static AttributeMap suitesById;
		
		internal static CipherSuite SuiteRsaNullMd5;
		
		internal static CipherSuite SuiteRsaNullSha;
		
		internal static CipherSuite SuiteRsaRc4Md5;
		
		internal static CipherSuite SuiteRsaRc4Sha;
		
		internal static CipherSuite SuiteRsaDesSha;
		
		internal static CipherSuite SuiteRsa3DesSha;
		
		internal static CipherSuite SuiteRsaAes128Sha;
		
		internal static CipherSuite SuiteRsaAes256Sha;
		
		internal static CipherSuite SuiteDheRsaAes128Sha;
		
		internal static CipherSuite SuiteDheRsaAes256Sha;
		
		internal static CipherSuite SuiteDhAnonRc4Md5;
		
		internal static CipherSuite SuiteDhAnonAes128Sha;
		
		internal static CipherSuite SuiteDhAnonAes256Sha;
		
		internal static CipherSuite SuiteRsaIdeaSha;
		
		internal static CipherSuite SuiteRsaSeedSha;
		
		internal static CipherSuite SuiteRsaCamelliaSha;
		
		internal static CipherSuite SuiteRsaRc2Md5;
		
		internal static CipherSuite SuiteRsaCamellia256Sha;
		
		internal static CipherSuite SuiteRsaAesGcm;
		
		internal static CipherSuite SuiteRsaNullNone;
		
		/// <summary>
		/// Registered suites whose id has no bit set in 0xFF0000, kept in registration order;
		/// GetIds with * and FindByName read from this list.
		/// </summary>
		private static StringList namedSuites;
		
		private string name;
		
		private int id;
		
		/// <summary>
		/// A kind code from 1 to 10 that decides the key-exchange name and the block, stream,
		/// export and DES-or-null groups below.
		/// </summary>
		private int suiteKind;
		
		/// <summary>
		/// A value of 1 selects the MD5 name, the Pad1 arrays and HMAC-MD5; 2 selects SHA1 and
		/// HMAC-SHA1; 3 only yields the SHA256 name.
		/// </summary>
		private int hashType;
		
		private string cipherName;
		
		private int keySize;
		
		private IMac mac;
		
		private byte[] macKey;
		
		private SymmetricAlgorithm cipher;
		
		private ICryptoTransform encryptor;
		
		private ICryptoTransform decryptor;
		
		/// <summary>
		/// Pad arrays chosen by hash type: the Pad1 arrays for hashType 1 and the Pad2 arrays for
		/// every other value.
		/// </summary>
		public static byte[] MacInnerPad1;
		
		public static byte[] MacInnerPad2;
		
		public static byte[] MacOuterPad1;
		
		public static byte[] MacOuterPad2;
		
		public CipherSuite(string name, int id, int suiteKind, int hashType, string cipherName, int keyBits): this(name, id, suiteKind, hashType, cipherName, keyBits, true)
		{
		}
		
		/// <summary>
		/// keyBits is stored as bytes by integer division: 128 becomes 16, and 44 becomes 5, losing
		/// the remainder. With register true the suite is put into suitesById and, when id &amp;
		/// 0xFF0000 is zero (as for 0x0035 but not 0x010080), also into namedSuites.
		/// </summary>
		public CipherSuite(string name, int id, int suiteKind, int hashType, string cipherName, int keyBits, bool register)
		{
			this.name = name;
			this.id = id;
			this.suiteKind = suiteKind;
			this.hashType = hashType;
			this.cipherName = cipherName;
			this.keySize = keyBits / 8;
			bool skip = !register;
			if (!skip)
			{
				NetworkHelper.SetDictionaryValue(suitesById, id, this);
				skip = !((id & 16711680) == 0);
				if (!skip)
				{
					Asn1Object.AddOrIndexOf(namedSuites, this, 887, 891);
				}
			}
		}
		
		/// <summary>
		/// Must run before any cipher or MAC member is used. It resolves cipherName through
		/// BufferFiller.d and throws CryptographicException when that returns null. It then passes
		/// CBC and PaddingMode.None to the cipher and builds the HMAC, which stays null unless
		/// hashType is 1 or 2.
		/// </summary>
		public void Initialize()
		{
			cipher = BufferFiller.d(cipherName);
			bool found = !(cipher == null);
			if (!found)
			{
				throw new CryptographicException("Cipher Algorithm '" + cipherName + "' not supported");
			}
			BufferFiller.h(cipher, CipherMode.CBC);
			BufferFiller.K(cipher, PaddingMode.None);
			mac = CreateMac();
		}
		
		public string GetCipherName()
		{
			string value = cipherName;
			return value;
		}
		
		/// <summary>
		/// Derived from the HMAC rather than the cipher: the value of BufferFiller.w on mac,
		/// divided by 8.
		/// </summary>
		public int GetBlockSize()
		{
			int value = BufferFiller.w((HashAlgorithm)mac) / 8;
			return value;
		}
		
		/// <summary>
		/// Taken from the cipher through BlockCipherBase.GetBlockSize, not from keySize, which
		/// GetKeySizeBytes returns instead.
		/// </summary>
		public int GetKeySize()
		{
			int value = BlockCipherBase.GetBlockSize(cipher, 266, 257);
			return value;
		}
		
		public int GetKeySizeBytes()
		{
			int value = keySize;
			return value;
		}
		
		/// <summary>
		/// For suite kinds 2, 6, 8 and 10 the size is fixed: 8 when StringChecks.p(cipherName,
		/// "DES") is true and 16 otherwise. Other kinds use keySize, for example 32 for a suite
		/// registered with 256 bits.
		/// </summary>
		public int GetEffectiveKeySize()
		{
			int value;
			bool fullKey = !IsDesOrNull();
			if (!fullKey)
			{
				value = StringChecks.p(cipherName, "DES", 862, 829) ? 8 : 16;
			}
			else
			{
				value = GetKeySizeBytes();
			}
			return value;
		}
		
		/// <summary>
		/// GetKeySize divided by 8, so 128 gives 16.
		/// </summary>
		public int GetIvSize()
		{
			int value = GetKeySize() / 8;
			return value;
		}
		
		public int GetSuiteKind()
		{
			int value = suiteKind;
			return value;
		}
		
		/// <summary>
		/// Maps suiteKind as follows: 1-2 give RSA, 3-4 DH, 5-8 DH Ephemeral and 9-10 DH Anonymous;
		/// any other value yields null.
		/// </summary>
		public string GetKeyExchangeName()
		{
			string value;
			switch (GetSuiteKind())
			{
				case 1:
				case 2:
					value = "RSA";
					break;
				case 3:
				case 4:
					value = "DH";
					break;
				case 5:
				case 6:
				case 7:
				case 8:
					value = "DH Ephemeral";
					break;
				case 9:
				case 10:
					value = "DH Anonymous";
					break;
				default:
					value = null;
					break;
			}
			return value;
		}
		
		/// <summary>
		/// Passes iv to l and key to y on this instance's cipher. The transforms already cached by
		/// GetEncryptor and GetDecryptor are not rebuilt here, so keys set after their first call
		/// do not reach them.
		/// </summary>
		public void SetKeys(byte[] key, byte[] iv)
		{
			BufferFiller.l(cipher, iv);
			BufferFiller.y(cipher, key);
		}
		
		/// <summary>
		/// Keys the HMAC, cast to KeyedHashAlgorithm, and keeps a reference to the caller's array
		/// for GetMacKey, so later changes to that array show through.
		/// </summary>
		public void SetMacKey(byte[] key)
		{
			BufferFiller.U((KeyedHashAlgorithm)mac, key);
			macKey = key;
		}
		
		public byte[] GetMacKey()
		{
			byte[] value = macKey;
			return value;
		}
		
		/// <summary>
		/// Created from cipher on the first call and cached, so every later call and every Encrypt
		/// share that one transform.
		/// </summary>
		public ICryptoTransform GetEncryptor()
		{
			ICryptoTransform value;
			bool exists = !(encryptor == null);
			if (!exists)
			{
				encryptor = DeflateEncoder.CreateEncryptor(cipher, 728, 694);
			}
			value = encryptor;
			return value;
		}
		
		public ICryptoTransform GetDecryptor()
		{
			ICryptoTransform value;
			bool exists = !(decryptor == null);
			if (!exists)
			{
				decryptor = EncryptedRsaKey.GetDecryptor(cipher, 842, 831);
			}
			value = decryptor;
			return value;
		}
		
		/// <summary>
		/// hashType 1 picks MacInnerPad1; every other value, including 2 and 3, picks MacInnerPad2.
		/// </summary>
		public byte[] GetInnerPad()
		{
			byte[] value;
			bool notMd5 = !(hashType == 1);
			if (!notMd5)
			{
				value = MacInnerPad1;
			}
			else
			{
				value = MacInnerPad2;
			}
			return value;
		}
		
		public byte[] GetOuterPad()
		{
			byte[] value;
			bool notMd5 = !(hashType == 1);
			if (!notMd5)
			{
				value = MacOuterPad1;
			}
			else
			{
				value = MacOuterPad2;
			}
			return value;
		}
		
		public string GetHashName()
		{
			string value;
			switch (hashType)
			{
				case 1:
					value = "MD5";
					break;
				case 2:
					value = "SHA1";
					break;
				case 3:
					value = "SHA256";
					break;
				default:
					value = null;
					break;
			}
			return value;
		}
		
		/// <summary>
		/// Hashes data with the HMAC, using whatever key SetMacKey last supplied.
		/// </summary>
		public byte[] ComputeMac(byte[] data)
		{
			byte[] value = DotStuffedFileReader.ComputeHash((HashAlgorithm)mac, data, 947, 957);
			return value;
		}
		
		/// <summary>
		/// Works in place: output is the same array as data, so the caller's buffer is overwritten
		/// and then returned. TransformBlock works on whole blocks, so data.Length has to be a
		/// multiple of the cipher's block size.
		/// </summary>
		public byte[] Encrypt(byte[] data)
		{
			ICryptoTransform transform = GetEncryptor();
			byte[] output = data;
			int written = transform.TransformBlock(data, 0, data.Length, output, 0);
			byte[] result = output;
			return result;
		}
		
		public byte[] Decrypt(byte[] data)
		{
			ICryptoTransform transform = GetDecryptor();
			byte[] output = data;
			int written = transform.TransformBlock(data, 0, data.Length, output, 0);
			byte[] result = output;
			return result;
		}
		
		public int GetId()
		{
			int value = id;
			return value;
		}
		
		/// <summary>
		/// True only for kinds 9 and 10, the same kinds named DH Anonymous above.
		/// </summary>
		public bool IsExport()
		{
			bool value = suiteKind == 9 || suiteKind == 10;
			return value;
		}
		
		/// <summary>
		/// The block group is kinds 1, 2, 4, 7 and 8, and the stream group below is 3, 5 and 6.
		/// Kinds 9 and 10 belong to neither group, which matters in SelectSuite.
		/// </summary>
		public bool IsBlockCipher()
		{
			bool value = suiteKind == 1 || suiteKind == 2 || suiteKind == 4 || suiteKind == 7 || suiteKind == 8;
			return value;
		}
		
		public bool IsStreamCipher()
		{
			bool value = suiteKind == 3 || suiteKind == 5 || suiteKind == 6;
			return value;
		}
		
		/// <summary>
		/// Kinds 2, 6, 8 and 10; GetEffectiveKeySize uses this test to override keySize.
		/// </summary>
		public bool IsDesOrNull()
		{
			bool value = suiteKind == 2 || suiteKind == 8 || suiteKind == 6 || suiteKind == 10;
			return value;
		}
		
		/// <summary>
		/// True when IndexFinder.M returns a non-negative value for names and this suite's ToText
		/// output upper-cased by PrefixedEntry.ToUpperKey.
		/// </summary>
		public bool MatchesName(string names)
		{
			bool value = IndexFinder.M(names, PrefixedEntry.ToUpperKey(KeyedDigestContent.ToText(this, 666, 733), 237, 201), 514, 595) >= 0;
			return value;
		}
		
		/// <summary>
		/// When IndexFinder.M(names, "*") is not -1, every named suite is returned in registration
		/// order. Otherwise each part ArraySlicer.w returns for names and ";" goes through
		/// FindByName, and unknown parts are skipped, so an all-unknown list gives an empty array.
		/// Ids with bits in 0xFF0000 never appear because they are not in namedSuites.
		/// </summary>
		public static int[] GetIds(string names)
		{
			StringList suites = namedSuites;
			string[] parts;
			int index;
			CipherSuite suite;
			int[] ids;
			int[] result;
			bool hasWildcard = !(IndexFinder.M(names, "*", 988, 909) == -1);
			if (!hasWildcard)
			{
				parts = ArraySlicer.w(names, ";", true);
				suites = new StringList();
				index = 0;
				for (; index < parts.Length; )
				{
					suite = FindByName(parts[index]);
					bool missing = suite == null;
					if (!missing)
					{
						Asn1Object.AddOrIndexOf(suites, suite, 233, 229);
					}
					index++;
				}
			}
			ids = new int[suites.nU()];
			index = 0;
			for (; index < ids.Length; )
			{
				ids[index] = ((CipherSuite) suites.N(index)).id;
				index++;
			}
			result = ids;
			return result;
		}
		
		/// <summary>
		/// Returns a Clone, so the caller gets its own initialized cipher, HMAC and transform
		/// caches; the result is null when the id is not registered. The Initialize inside Clone
		/// can throw CryptographicException.
		/// </summary>
		public static CipherSuite FindById(int id)
		{
			CipherSuite suite = (CipherSuite) NetworkHelper.GetDictionaryValue(suitesById, id);
			CipherSuite result;
			bool missing = suite == null;
			if (!missing)
			{
				result = suite.Clone();
			}
			else
			{
				result = null;
			}
			return result;
		}
		
		/// <summary>
		/// Walks ids in the order given and returns the first acceptable registered suite, or null.
		/// Unknown ids and suites rejected by the name filter are skipped, and * accepts every
		/// name. Unlike FindById, it returns the registered instance itself rather than a Clone.
		/// </summary>
		public static CipherSuite SelectSuite(int[] ids, Certificate certificate, string names, bool excludeAnonymous)
		{
			bool matchAll = IndexFinder.M(names, "*", 886, 807) >= 0;
			StringList candidates = new StringList();
			for (int index = 0; index < ids.Length; index++)
			{
				CipherSuite suite = (CipherSuite) NetworkHelper.GetDictionaryValue(suitesById, ids[index]);
				if (suite == null)
				{
					continue;
				}
				bool nameMatches = matchAll || suite.MatchesName(names);
				if (!nameMatches)
				{
					continue;
				}
				// Kinds 9 and 10 are taken without a certificate unless excludeAnonymous is set.
				// Every other suite needs a certificate whose key usage is 1 with a block-group
				// suite or 2 with a stream-group suite. A kind 9 suite with excludeAnonymous set
				// therefore fails both tests and is never chosen.
				bool needsCertificate = !suite.IsExport() ? true : excludeAnonymous;
				if (!needsCertificate)
				{
					Asn1Object.AddOrIndexOf(candidates, suite, 255, 243);
				}
				else
				{
					bool noCertificate = certificate == null;
					if (!noCertificate)
					{
						bool skip = certificate.GetKeyUsage() != 1 || !suite.IsBlockCipher();
						if (!skip)
						{
							Asn1Object.AddOrIndexOf(candidates, suite, 291, 303);
						}
						else
						{
							skip = certificate.GetKeyUsage() != 2 || !suite.IsStreamCipher();
							if (!skip)
							{
								Asn1Object.AddOrIndexOf(candidates, suite, 870, 874);
							}
						}
					}
				}
			}
			CipherSuite result;
			bool empty = candidates.nU() <= 0;
			if (!empty)
			{
				result = (CipherSuite) candidates.N(0);
			}
			else
			{
				result = null;
			}
			return result;
		}
		
		public override string ToString()
		{
			string value = name;
			return value;
		}
		
		/// <summary>
		/// Rebuilds the suite from the stored fields with register false, so the registry is left
		/// untouched. keySize * 8 restores the bit count, turning 16 back into 128. Initialize then
		/// gives the copy its own cipher and HMAC.
		/// </summary>
		public CipherSuite Clone()
		{
			CipherSuite copy = new CipherSuite(name, id, suiteKind, hashType, cipherName, keySize * 8, false);
			copy.Initialize();
			CipherSuite result = copy;
			return result;
		}
		
		/// <summary>
		/// HMAC-MD5 for hashType 1 and HMAC-SHA1 for 2; the result is null for 3 and for anything
		/// else.
		/// </summary>
		private IMac CreateMac()
		{
			IMac value;
			switch (hashType)
			{
				case 1 : 
					value = new HmacMd5Func();
					break;
				case 2 : 
					value = new HmacSha1Func();
					break;
				default : 
					value = null;
					break;
			}
			return value;
		}
		
		/// <summary>
		/// A linear search of namedSuites that returns the first suite for which
		/// StringChecks.p(suiteName, suite.name) is true, or null if there is none.
		/// </summary>
		private static CipherSuite FindByName(string suiteName)
		{
			for (int index = 0; index < namedSuites.nU(); index++)
			{
				CipherSuite suite = (CipherSuite) namedSuites.N(index);
				bool differs = !StringChecks.p(suiteName, suite.name, 337, 306);
				if (!differs)
				{
					return suite;
				}
			}
			return null;
		}
	}
	/// <summary>
	/// Protocol numbers, alert codes and labels, plus helpers for joining arrays, naming alerts and
	/// splitting distinguished names.
	/// </summary>
	internal sealed class TlsConstants
	{
		public const int HandshakeTypeHelloRequest = 0;
		
		public const int HandshakeTypeClientHello = 1;
		
		public const int HandshakeTypeServerHello = 2;
		
		public const int HandshakeTypeCertificate = 3;
		
		public const int HandshakeTypeServerKeyExchange = 4;
		
		public const int HandshakeTypeCertificateRequest = 5;
		
		public const int ProtocolVersion = 768;
		
		public const int ProtocolVersionTls10 = 769;
		
		public const int ProtocolVersionTls11 = 770;
		
		public const int ProtocolVersionTls12 = 771;
		
		public const int ProtocolVersionTls10Alt = 769;
		
		public const int MaxFragmentLength = 48;
		
		public const int MacSizeSha1 = 12;
		
		public const int CipherSuiteBlockSize = 5;
		
		public const int CipherSuiteIvSize = 4;
		
		public const int MacSizeMd5 = 32;
		
		public const int MacSizeSha256 = 48;
		
		public const int MaxRecordSize = 512;
		
		public const int CompressionNone = 0;
		
		public const int CompressionNull = 0;
		
		public const int CompressionDeflate = 1;
		
		public const int CompressionReserved = 2;
		
		public const int FlagNone = 0;
		
		public const byte RecordChangeCipherSpec = 20;
		
		public const byte RecordAlert = 21;
		
		public const byte RecordHandshake = 22;
		
		public const byte RecordApplicationData = 23;
		
		public const byte CloseNotifyLevel = 0;
		
		public const byte WarningLevel = 1;
		
		public const byte FatalLevel = 2;
		
		public const byte ErrorUnexpectedMessage = 11;
		
		public const byte ErrorBadRecordMac = 12;
		
		public const byte ErrorRecordOverflow = 13;
		
		public const byte ErrorDecompression = 14;
		
		public const byte ErrorHandshakeFailure = 15;
		
		public const byte ErrorNoCertificate = 16;
		
		public const byte ErrorBadCertificate = 20;
		
		public const int ClientCertTypeRsa = 1;
		
		public const int ClientCertTypeDss = 2;
		
		public const int ExtensionServerName = 0;
		
		public const int ExtensionEllipticCurves = 10;
		
		public const int ExtensionEcPointFormats = 20;
		
		public const int ExtensionSignatureAlgorithms = 21;
		
		public const int ExtensionHeartbeat = 22;
		
		public const int ExtensionSessionTicket = 30;
		
		public const int ExtensionRenegotiation = 40;
		
		public const int AlertCodeCloseNotify = 41;
		
		public const int AlertCodeUnexpected = 42;
		
		public const int AlertCodeBadRecordMac = 43;
		
		public const int AlertCodeRecordOverflow = 44;
		
		public const int AlertCodeDecompression = 45;
		
		public const int AlertCodeHandshakeFail = 46;
		
		public const int AlertCodeNoCertificate = 47;
		
		public const int AlertCodeBadCert = 48;
		
		public const int AlertCodeUnsupportedCert = 49;
		
		public const int AlertCodeCertRevokedAlt = 50;
		
		public const int AlertCodeCertExpiredAlt = 51;
		
		public const int AlertCodeCertUnknownAlt = 60;
		
		public const int AlertCodeIllegalParamAlt = 70;
		
		public const int AlertCodeUnknownCaAlt = 71;
		
		public const int AlertCodeAccessDeniedAlt = 80;
		
		public const int AlertCodeDecodeErrorAlt = 90;
		
		public const int AlertCodeProtocolVersionAlt = 100;
		
		public const int PrfLabelMasterSecretFlag = 1;
		
		public const int PrfLabelFlag2 = 2;
		
		public const int PrfLabelFlag3 = 3;
		
		public const int PrfLabelFlag4 = 4;
		
		public const int PrfLabelFlag5 = 5;
		
		public const int PrfLabelFlag6 = 6;
		
		public const int PrfLabelFlag20 = 20;
		
		public const int PrfNone = 0;
		
		public const int PrfDefault = 0;
		
		/// <summary>
		/// Label byte arrays are built once when the type loads, through ArraySlicer.rC; they are
		/// shared static arrays, so changing one changes it for every user.
		/// </summary>
		public static byte[] MasterSecretLabel = ArraySlicer.rC("master secret");
		
		public static byte[] ClientFinishedLabel = ArraySlicer.rC("client finished");
		
		public static byte[] ServerFinishedLabel = ArraySlicer.rC("server finished");
		
		public static byte[] KeyExpansionLabel = ArraySlicer.rC("key expansion");
		
		public static byte[] ClientWriteKeyLabel = ArraySlicer.rC("client write key");
		
		public static byte[] ServerWriteKeyLabel = ArraySlicer.rC("server write key");
		
		public static byte[] IvBlockLabel = ArraySlicer.rC("IV block");
		
		public static byte[] ClientLabel = ArraySlicer.rC("CLNT");
		
		public static byte[] ServerLabel = ArraySlicer.rC("SRVR");
		
		public static uint ErrorNone = 0u;
		
		public static uint ErrorUnknownCert = 2148204801u;
		
		public static uint ErrorBadSignature = 2148204809u;
		
		/// <summary>
		/// Allocates first.Length + second.Length bytes and places first, then second, right after
		/// it.
		/// </summary>
		internal static byte[] ConcatTwo(byte[] first, byte[] second)
		{
			byte[] combined = new byte[first.Length + second.Length];
			BufferCopier.c(first, 0, combined, 0, first.Length);
			BufferCopier.c(second, 0, combined, first.Length, second.Length);
			byte[] result = combined;
			return result;
		}
		
		/// <summary>
		/// Same pattern with three arrays: the offsets are 0, first.Length and first.Length +
		/// second.Length.
		/// </summary>
		internal static byte[] ConcatThree(byte[] first, byte[] second, byte[] third)
		{
			byte[] combined = new byte[first.Length + second.Length + third.Length];
			BufferCopier.c(first, 0, combined, 0, first.Length);
			BufferCopier.c(second, 0, combined, first.Length, second.Length);
			BufferCopier.c(third, 0, combined, first.Length + second.Length, third.Length);
			byte[] result = combined;
			return result;
		}
		
		/// <summary>
		/// Maps a numeric alert code to its name; any code without a case gets the default string.
		/// </summary>
		internal static string GetAlertName(int code)
		{
			string name;
			switch (code)
			{
				case 0: name = "CLOSE_NOTIFY"; break;
				case 10: name = "UNEXPECTED_MESSAGE"; break;
				case 20: name = "BAD_RECORD_MAC"; break;
				case 21: name = "DECRYPTION_FAILED"; break;
				case 22: name = "RECORD_OVERFLOW"; break;
				case 30: name = "DECOMPRESSION_FAILURE"; break;
				case 40: name = "HANDSHAKE_FAILURE"; break;
				case 41: name = "NO_CERTIFICATE_RESERVED"; break;
				case 42: name = "BAD_CERTIFICATE"; break;
				case 43: name = "UNSUPPORTED_CERTIFICATE"; break;
				case 44: name = "CERTIFICATE_REVOKED"; break;
				case 45: name = "CERTIFICATE_EXPIRED"; break;
				case 46: name = "CERTIFICATE_UNKNOWN"; break;
				case 47: name = "ILLEGAL_PARAMETER"; break;
				case 48: name = "UNKNOWN_CA"; break;
				case 49: name = "ACCESS_DENIED"; break;
				case 50: name = "DECODE_ERROR"; break;
				case 51: name = "DECRYPT_ERROR"; break;
				case 60: name = "EXPORT_RESTRICTION_RESERVED"; break;
				case 70: name = "PROTOCOL_VERSION"; break;
				case 71: name = "INSUFFICIENT_SECURITY"; break;
				case 80: name = "INTERNAL_ERROR"; break;
				case 90: name = "USER_CANCELED"; break;
				case 100: name = "NO_RENEGOTIATION"; break;
				default: name = "UNKOWN_ALERT"; break;
			}
			return name;
		}
		
		/// <summary>
		/// True for 20 through 23 inclusive, the same range as the RecordChangeCipherSpec to
		/// RecordApplicationData constants.
		/// </summary>
		internal static bool IsRecordType(byte type)
		{
			bool result;
			bool outside = type < 20 || type > 23;
			if (!outside)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}
		
		/// <summary>
		/// Passes text and 16 to ReadOnlyItemAttributes.ParseInt; SplitDistinguishedName uses it on
		/// the two characters gathered after a backslash.
		/// </summary>
		internal static int ParseNumber(string text)
		{
			int value = ReadOnlyItemAttributes.ParseInt(text, 16, 264, 304);
			return value;
		}
		
		/// <summary>
		/// These characters are taken literally after a backslash in a distinguished name: , = +
		/// &lt; &gt; # : ; \ and the double quote.
		/// </summary>
		internal static bool NeedsEscape(char value)
		{
			bool result;
			switch (value)
			{
				case ',':
				case '=':
				case '+':
				case '<':
				case '>':
				case '#':
				case ':':
				case ';':
				case '\\':
					result = true;
					break;
				default:
					result = value == '"';
					break;
			}
			return result;
		}
		
		/// <summary>
		/// Splits the name at unquoted commas with a small state machine. quoted tracks text inside
		/// double quotes, escaped tracks a pending backslash, and hex collects the characters of a
		/// two-character escape. The quote marks themselves are dropped, so CN="a,b",O=c gives
		/// CN=a,b and O=c.
		/// </summary>
		internal static StringList SplitDistinguishedName(string name)
		{
			string part = "";
			StringList parts = new StringList();
			bool escaped = false;
			bool quoted = false;
			string hex = "";
			for (int index = 0; index < name.Length; index++)
			{
				char current = Asn1Object.GetCharAt(name, index, 23, 27);
				if (quoted)
				{
					// Inside quotes, a backslash takes the next character literally and commas do
					// not split.
					if (escaped)
					{
						part = ODataQueryWriter.ConcatValues(part, current, 276, 268);
						escaped = false;
					}
					else if (current == '\\')
					{
						escaped = true;
					}
					else if (current == '"')
					{
						quoted = false;
					}
					else
					{
						part = ODataQueryWriter.ConcatValues(part, current, 31, 7);
					}
				}
				else
				{
					if (escaped)
					{
						// A special character after a backslash is appended as it is; otherwise
						// two characters are gathered, and the int from ParseNumber is appended as
						// one char.
						if (NeedsEscape(current))
						{
							part = ODataQueryWriter.ConcatValues(part, current, 755, 747);
							escaped = false;
						}
						else if (StringChecks.e(hex, 195, 160) == 0)
						{
							hex = ODataQueryWriter.ConcatValues(hex, current, 58, 34);
						}
						else
						{
							hex = ODataQueryWriter.ConcatValues(hex, current, 724, 716);
							part = ODataQueryWriter.ConcatValues(part, (char) ParseNumber(hex), 321, 345);
							escaped = false;
						}
					}
					else if (current == ',')
					{
						// Each part ended by a comma goes through HttpFileService.NormalizePath
						// before it is added, while the final part below is only trimmed.
						Asn1Object.AddOrIndexOf(parts, HttpFileService.NormalizePath(part, 946, 912), 998, 1002);
						part = "";
					}
					else if (current == '\\')
					{
						escaped = true;
						// Clearing hex here makes each new escape start a fresh pair.
						hex = "";
					}
					else if (current == '"')
					{
						quoted = true;
					}
					else
					{
						part = ODataQueryWriter.ConcatValues(part, current, 441, 417);
					}
				}
			}
			// A final part with no comma after it is added unless it is empty; an empty name
			// yields an empty list.
			bool empty = part.Length <= 0;
			if (!empty)
			{
				parts.Add(part.Trim());
			}
			StringList result = parts;
			return result;
		}
		
		/// <summary>
		/// Only the first part that starts with cn= after TransformText is checked.
		/// AttributeNameMatcher.rm(part, 3) is passed with pattern to MatchPatternWithCase, and
		/// that result is returned at once. Later cn= parts are ignored, and a name with no cn=
		/// part gives false.
		/// </summary>
		internal static bool HasCommonName(string distinguishedName, string pattern)
		{
			StringList parts = SplitDistinguishedName(distinguishedName);
			for (int index = 0; index < parts.nU(); index++)
			{
				string part = EncodedSettingsSequence.TransformText((string) parts.N(index), 506, 398);
				bool notCommonName = !HmacHelper.StartsWithPrefix(part, "cn=", 707, 718);
				if (!notCommonName)
				{
					return PatternMatcher.MatchPatternWithCase(pattern, AttributeNameMatcher.rm(part, 3), true);
				}
			}
			return false;
		}
	}
}
