/*
 * Creates, protects and unpacks certificate and key material: PEM and SSH text patterns,
 * distinguished-name parsing, RSA/DSA parameter extraction, password-based 3DES for PEM blocks,
 * and a full PKCS#12 export. All members are static, and the static constructor must finish before
 * any of them runs, because it builds the compiled patterns and the OidNames map that DN parsing
 * and OID lookups share. ExportPkcs12 is the main pipeline. It generates a key pair, builds and
 * signs a certificate, encrypts the key and certificate bags under the password, then adds a MAC
 * over the result. To sign with an issuer, it reads the issuer's key through ExtractRsaParameters
 * or ExtractDsaParameters and encodes each integer with ToUnsignedInteger.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using Md2Hash = QuadeRix.Md2Hash;
using Md5Hash = System.Security.Cryptography.MD5CryptoServiceProvider;
using Sha1Hmac = System.Security.Cryptography.HMACSHA1;

namespace FenreNix
{
	internal sealed class CertificateCodec
	{
		/// <summary>
		/// Revocation reasons run from 0x00 to 0x0D; ReasonNone is -1, so it can never equal any of
		/// these codes.
		/// </summary>
		public const int ReasonUnspecified = 0x00;
		public const int ReasonKeyCompromise = 0x01;
		public const int ReasonCaCompromise = 0x02;
		public const int ReasonAffiliationChanged = 0x03;
		public const int ReasonSuperseded = 0x04;
		public const int ReasonCessationOfOperation = 0x05;
		public const int ReasonCertificateHold = 0x06;
		public const int ReasonRemoveFromCrl = 0x07;
		public const int ReasonPrivilegeWithdrawn = 0x08;
		public const int ReasonAaCompromise = 0x09;
		public const int ReasonSpare10 = 0x0A;
		public const int ReasonSpare11 = 0x0B;
		public const int ReasonSpare12 = 0x0C;
		public const int ReasonSpare13 = 0x0D;
		public const int ReasonNone = -1;

		public const int UsageNone = 0x00;
		public const int UsageFirst = 0x01;
		public const int UsageSecond = 0x02;
		public const int UsageMax = 0xFF;

		public const int EncodingNone = 0x00;
		public const int EncodingOne = 0x01;
		public const int EncodingTwo = 0x02;
		public const int EncodingThree = 0x03;
		public const int EncodingFour = 0x04;
		public const int EncodingFive = 0x05;
		public const int EncodingSix = 0x06;
		public const int EncodingSeven = 0x07;
		public const int EncodingEight = 0x08;
		public const int EncodingNine = 0x09;
		public const int EncodingTen = 0x0A;
		/// <summary>
		/// These fragments are written out again inside the block and header patterns built in the
		/// static constructor, so editing a constant here does not change those patterns.
		/// </summary>
		public const string LineBreakPattern = "(?:\\r\\n|\\r|\\n)";
		public const string WhitespacePattern = "[ \\t]";
		public const string Base64Pattern = "[a-zA-Z0-9+/]+={0,2}";
		/// <summary>
		/// Parallel to KeyUsageNames: the mask at index i selects the bit named at index i, from
		/// 0x80 for the first name down to 0x01 for the last; both arrays hold eight entries.
		/// </summary>
		public static int[] KeyUsageBits;
		public static string[] KeyUsageNames;

		/// <summary>PEM block parsing expression.</summary>
		public static string PemBlockPattern;

		/// <summary>Header name / value parsing expression.</summary>
		public static string PemHeaderPattern;

		/// <summary>OpenSSH public key name and value expression.</summary>
		public static string SshPublicKeyPattern;

		/// <summary>Compiled PEM block parsing expression.</summary>
		public static RegexMatcher PemBlockRegex;

		/// <summary>Compiled header name/value parsing expression.
		/// </summary>
		public static RegexMatcher PemHeaderRegex;

		/// <summary>Compiled OpenSSH public key name and value expression.
		/// </summary>
		public static RegexMatcher SshKeyRegex;

		/// <summary>Map of OIDs to short distinguished name codes.</summary>
		protected internal static OidNameMap OidNames;

		/// <summary>
		/// Runs once before first use and fills every static pattern, compiled matcher and OID
		/// entry the other methods read.
		/// </summary>
		static CertificateCodec()
		{
			KeyUsageBits = new[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
			KeyUsageNames = new string[] { "Digital Signatures", "Key Authentication",
        "Key Encryption", "Data Encryption", "Key Agreement",
        "Certificate Signing", "Key Signing", "Encryption Only" };
			// The block pattern is joined from string pieces and integers by ConcatStrings, so
			// edit these pieces together; capture-group numbers such as the 9 read in
			// ParseSshKeyBlob depend on how many groups come before.
			object[] patternParts = new object[]
			{
				"((-{4,5})[ \\t]?BEGIN ((((.+) (PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\",
				2,
				")(?:\\r\\n|\\r|\\n)*((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:\\r\\n|\\r|\\n)*((?:[a-zA-Z0-9+/]+={0,2}(?:\\r\\n|\\r|\\n)+)+)(\\",
				2,
				"[ \\t]?END \\",
				3,
				"[ \\t]?\\",
				2,
				")(?:\\r\\n|\\r|\\n)*"
			};
			PemBlockPattern = NativeHelpers.ConcatStrings(patternParts, '5', 109);
			// Group 1 is a header name up to the colon, and group 2 its value, which carries on to
			// the next line when a line ends in a backslash.
			PemHeaderPattern = "([^: \\t\\r\\n]+)[ \\t]*:((?:[^\\\\\\r\\n]*(?:[ \\t]*\\\\(?:\\r\\n|\\r|\\n))*)+)(?:\\r\\n" +
				"|\\r|\\n)";
			// Group 1 is the algorithm after "ssh-", group 2 the base64 body, and optional group 3
			// any text after a following space.
			SshPublicKeyPattern = "ssh-(rsa|dsa) ([a-zA-Z0-9+/]+={0,2})(?: (.*))?";
			PemBlockRegex = new RegexMatcher(PemBlockPattern, 6);
			PemHeaderRegex = new RegexMatcher(PemHeaderPattern, 6);
			SshKeyRegex = new RegexMatcher(SshPublicKeyPattern, 6);
			// Filled once here. LookupOidName reads it forward and FindOid scans it backward, so
			// short codes must stay unique, or FindOid will return whichever OID it meets first.
			OidNames = new OidNameMap();
			NetUtil.SetEntry(OidNames, "1.2.840.113549.1.9.1", "E");
			NetUtil.SetEntry(OidNames, "2.5.4.3", "CN");
			NetUtil.SetEntry(OidNames, "2.5.4.6", "C");
			NetUtil.SetEntry(OidNames, "2.5.4.7", "L");
			NetUtil.SetEntry(OidNames, "2.5.4.8", "S");
			NetUtil.SetEntry(OidNames, "2.5.4.9", "STREET");
			NetUtil.SetEntry(OidNames, "2.5.4.10", "O");
			NetUtil.SetEntry(OidNames, "2.5.4.11", "OU");
			NetUtil.SetEntry(OidNames, "2.5.4.12", "T");
			NetUtil.SetEntry(OidNames, "2.5.4.17", "PostalCode");
		}

		/// <summary>
		///     Returns the short distinguished name code associated with the
		///     given OID.
		/// </summary>
		/// <param name="oid">
		///     The OID to lookup.
		/// </param>
		/// <returns>
		///     Returns the short distinguished name code or null if none
		///     exists.
		/// </returns>
		public static string LookupOidName(string oid)
		{
			// Direct lookup from dotted OID to short code; FindOid performs the reverse mapping by
			// a linear scan.
			string name = (string)NetUtil.GetEntry(OidNames, oid);
			return name;
		}

		/// <summary>
		///     Parses a distinguished name string such as "CN=name, O=org".
		/// </summary>
		/// <param name="text">
		///     The distinguished name text.
		/// </param>
		/// <returns>
		///     The parsed name.
		/// </returns>
		public static RdnSequenceName ParseDistinguishedName(string text)
		{
			// Character-by-character state machine that turns each key=value pair into its own
			// one-attribute RDN, in input order. Example: "CN=host, O=org" gives two RDNs, (CN,
			// "host") and (O, "org"). The pair before the comma is flushed at the comma, and the
			// last pair is flushed at the final character.
			RdnSequenceName name = new RdnSequenceName();
			TextBuilder key = new TextBuilder();
			TextBuilder value = new TextBuilder();
			bool readingKey = true;
			bool quoted = false;
			bool complete = false;
			// readingKey switches to false at '=' and back to true at an unquoted comma; quoted
			// stays true between double quotes so commas inside them stay in the value.
			for (int index = 0; index < text.Length; index++)
			{
				char current = ByteSink.CharAt<string>(text, index, 711, 'ˌ');
				if (readingKey)
				{
					if (current == '=')
					{
						readingKey = false;
					}
					else if (current != ' ')
					{
						key.Append(current);
					}
				}
				else
				{
					// Inside quotes every character except the closing quote is copied, which lets
					// a value such as "a, b" keep its comma; the quote characters themselves are
					// not stored.
					if (quoted)
					{
						if (current == '"')
						{
							quoted = false;
						}
						else
						{
							value.Append(current);
						}
					}
					else if (current == '"')
					{
						quoted = true;
					}
					else if (current == ',')
					{
						readingKey = true;
						complete = true;
					}
					else
					{
						value.Append(current);
					}

					// Compares the index with one less than what GetHeaderIndex returns for the
					// text, so the final pair can be flushed even though no comma follows it. This
					// check sits only on the value branch, so trailing text that never reaches '='
					// is discarded.
					if (index == ConfigurationRecord.GetHeaderIndex<string>(text, 401, 411) - 1)
					{
						complete = true;
					}

					if (complete)
					{
						// Keys are turned back into OIDs through FindOid, and the value is stored
						// as UTF-8 bytes under the string tag chosen by GetValueTag for that OID.
						AttributeTypeAndValue attribute = new AttributeTypeAndValue();
						string oid = FindOid(DeflaterEngine.ToText<object>(key, 'č', 365));
						attribute.Encoder.Value = oid;
						attribute.ValueEncoder.Tag = GetValueTag(oid);
						attribute.ValueEncoder.Contents = PemConverter.EncodeUtf8(DeflaterEngine.ToText<object>(value, 'ͭ', 781));
						RelativeDistinguishedName relativeName = new RelativeDistinguishedName();
						relativeName.Add(attribute);
						name.Add(relativeName);
						complete = false;
						// Fresh builders stop the next pair from inheriting characters of the one
						// just stored.
						key = new TextBuilder();
						value = new TextBuilder();
					}
				}
			}

			return name;
		}

		private static string FindOid(string name)
		{
			IEnumerator keys = (IEnumerator)NetUtil.GetKeyEnumerator(OidNames);
			while (keys.MoveNext())
			{
				string oid = (string)keys.Current;
				string shortName = (string)NetUtil.GetEntry(OidNames, oid);
				if (StringMatcher.StringEquals<string, string>(name, shortName, 'ǆ', 'ǒ'))
				{
					return oid;
				}
			}

			return name;
		}

		private static int GetValueTag(string oid)
		{
			// The four listed OIDs, including the one mapped to "E", get tag 22; every other
			// attribute, including unknown keys, gets tag 19.
			if (StringMatcher.StringEquals<string, string>(oid, "1.2.840.113549.1.9.1", '˽', '˩') || StringMatcher.StringEquals<string, string>(oid, "0.9.2342.19200300.100.1.25", '¸', '¬') || StringMatcher.StringEquals<string, string>(oid, "0.9.2342.19200300.100.1.3", 'ͯ', 'ͻ') || StringMatcher.StringEquals<string, string>(oid, "1.2.840.113549.1.9.2", 'Y', 'M'))
			{
				return 22;
			}

			return 19;
		}

		/// <summary>
		///     Convert a date-time into an RFC 3280 formatted string.
		/// </summary>
		/// <remarks>
		///     The format is YYMMDDHHMMSSZ, or YYYYMMDDHHMMSSZ from 2050 on.
		/// </remarks>
		/// <param name="time">
		///     The date/time to convert in UTC time.
		/// </param>
		/// <returns>
		///     The formatted string.
		/// </returns>
		public static string FormatUtcTime(DateTime time)
		{
			// Both forms are built, and the year picks one: 2049-12-31 23:59:59 gives
			// "491231235959Z", and 2050-01-01 00:00:00 gives "20500101000000Z". No time-zone
			// conversion happens here, so callers must pass UTC.
			string shortForm = MessageFormat.Concat<string, string>(time.ToString("yyMMddHHmmss", (IFormatProvider)Md4Hash.GetInvariantFormat('ε', 'Ρ')), "Z", 'ʘ', 'ʌ');
			string longForm = MessageFormat.Concat<string, string>(time.ToString("yyyyMMddHHmmss", (IFormatProvider)Md4Hash.GetInvariantFormat('L', 'X')), "Z", 'µ', '¡');
			if (CertificateEntry2.GetYear(ref time, 886, 787) >= 2050)
			{
				return longForm;
			}

			return shortForm;
		}

		/// <summary>
		///     Extract the key material from the given key.
		/// </summary>
		/// <param name="certificate">
		///     The key to extract the key material from.
		/// </param>
		/// <returns>
		///     The RSAParameters form of the key material, or null.
		/// </returns>
		public static object ExtractRsaParameters(Certificate certificate)
		{
			// Returns a boxed RSAParameters, or null only when the certificate has neither key
			// object. The casts assume both objects, when present, are of the RSA key interfaces
			// used here.
			IStateOutput privateKey = (IStateOutput)certificate.GetPrivateKeyObject();
			IStateReader publicKey = (IStateReader)certificate.GetPublicKeyObject();
			if (privateKey == null && publicKey == null)
			{
				return null;
			}

			RSAParameters parameters = default(RSAParameters);
			// Public components are copied only when GetHeaderIndex on the public key text is
			// above zero.
			if (ConfigurationRecord.GetHeaderIndex<string>(certificate.GetPublicKey(), 724, 734) > 0)
			{
				parameters.Modulus = ToBytes(publicKey.GetState());
				parameters.Exponent = ToBytes(publicKey.GetReaderState());
			}

			// When a private key exists, its modulus replaces the public one, and D is always set;
			// the remaining CRT components are filled only if the key also exposes the full-state
			// interface.
			if (certificate.HasPrivateKey())
			{
				parameters.Modulus = ToBytes(privateKey.GetState());
				parameters.D = ToBytes(privateKey.GetOutputState());
				IFullState fullKey = privateKey as IFullState;
				if (fullKey != null)
				{
					parameters.Exponent = ToBytes(fullKey.GetPrimaryState());
					parameters.P = ToBytes(fullKey.GetSecondaryState());
					parameters.Q = ToBytes(fullKey.GetTertiaryState());
					parameters.DP = ToBytes(fullKey.GetBackupState());
					parameters.DQ = ToBytes(fullKey.GetCachedState());
					parameters.InverseQ = ToBytes(fullKey.GetSharedState());
				}
			}

			return parameters;
		}

		/// <summary>
		///     Extract the key material from the given key.
		/// </summary>
		/// <param name="certificate">
		///     The key to extract the key material from.
		/// </param>
		/// <returns>
		///     The DSAParameters form of the key material, or null.
		/// </returns>
		public static object ExtractDsaParameters(Certificate certificate)
		{
			// Same layout as the RSA extractor. Y comes from the public key, X from the private
			// key, and P, Q, G come from whichever key's domain object was read last.
			IRecordChannel privateKey = (IRecordChannel)certificate.GetPrivateKeyObject();
			IDuplexChannel publicKey = (IDuplexChannel)certificate.GetPublicKeyObject();
			if (privateKey == null && publicKey == null)
			{
				return null;
			}

			DSAParameters parameters = default(DSAParameters);
			IStateTriple domain = null;
			if (ConfigurationRecord.GetHeaderIndex<string>(certificate.GetPublicKey(), 666, 656) > 0)
			{
				parameters.Y = ToBytes(publicKey.GetChannelState());
				domain = (IStateTriple)publicKey.GetStates();
			}

			if (certificate.HasPrivateKey())
			{
				parameters.X = ToBytes(privateKey.GetRecordState());
				// The private key's domain values overwrite the public key's when both exist.
				domain = (IStateTriple)privateKey.GetStates();
			}

			if (domain != null)
			{
				parameters.P = ToBytes(domain.GetReadState());
				parameters.G = ToBytes(domain.GetSyncState());
				parameters.Q = ToBytes(domain.GetWriteState());
			}

			return parameters;
		}

		/// <summary>
		/// Null stays null, so RSAParameters and DSAParameters fields whose source values are
		/// missing remain unset rather than empty.
		/// </summary>
		private static byte[] ToBytes(BigIntegerWrapper value)
		{
			if (value == null)
			{
				return null;
			}

			return value.ToByteArray();
		}

		/// <summary>
		/// Reads the entire file into one array sized from FileHandle's length, turning open and
		/// read failures into CodecException with codes 303 and 305.
		/// </summary>
		public static byte[] ReadAllFileBytes(string path)
		{
			DeflateReader reader = null;
			try
			{
				reader = new DeflateReader(path);
			}
			catch (System.IO.IOException)
			{
				throw new CodecException(303, RsaRawKey.ConcatStrings<string, string, string>("Could not open file (", path, ").", '\u0083', 152));
			}

			FileHandle file = new FileHandle(path);
			byte[] buffer = new byte[(int)file.Length];
			int count;
			int offset = 0;
			try
			{
				// Read is called before the offset check, so once the buffer is full the last call
				// asks for zero bytes; the loop also ends early when the reader returns zero.
				while ((count = reader.Read(buffer, offset, buffer.Length - offset)) > 0 && offset < buffer.Length)
				{
					offset += count;
				}
			}
			catch (System.IO.IOException)
			{
				throw new CodecException(305, RsaRawKey.ConcatStrings<string, string, string>("Could not read file contents (", path, ").", 'ϻ', 992));
			}
			finally
			{
				// Close failures are swallowed, so they can never hide the exception already
				// thrown from the read loop.
				try
				{
					reader.Close();
				}
				catch (System.IO.IOException)
				{
				}
			}

			// A short read leaves offset below the size taken earlier, and this is reported as an
			// unexpected end of file rather than returning a partly filled array.
			if (offset < buffer.Length)
			{
				throw new CodecException(305, RsaRawKey.ConcatStrings<string, string, string>("Could not read file contents: reached unexpected EOF (", path, ").", '͔', 847));
			}

			return buffer;
		}

		/// <summary>
		///     Create a hash of the given data with the given hash algorithm.
		/// </summary>
		/// <param name="name">
		///     The hash algorithm name.
		/// </param>
		/// <param name="data">
		///     The data to hash.
		/// </param>
		/// <returns>
		///     The encoded hash, or an empty string for empty data.
		/// </returns>
		public static string ComputeHashBase64(string name, byte[] data)
		{
			// Null or empty data returns "" before any hashing is attempted.
			if (data == null || data.Length == 0)
			{
				return "";
			}

			// This default survives when the algorithm cannot be created or hashing fails, because
			// the catch below swallows every exception; an unknown algorithm name therefore yields
			// the encoding of ConnectionBase.emptyBytes rather than an error.
			byte[] hash = ConnectionBase.emptyBytes;
			try
			{
				HashAlgorithm algorithm = ServiceSettings.CreateHashAlgorithm<string>(name, 52, 'L') as HashAlgorithm;
				hash = PacketBuffer.ComputeHash<HashAlgorithm>(algorithm, data, 98, 71);
			}
			catch (Exception)
			{
			}

			return PemConverter.DecodeDefault(PemConverter.EncodeRange(8, hash, 0, hash.Length));
		}

		/// <summary>
		///     Extracts the body of a PEM block from the given data.
		/// </summary>
		/// <param name="data">
		///     The data that may hold a PEM block.
		/// </param>
		/// <returns>
		///     The block body, or the given data if no block is found.
		/// </returns>
		protected internal static byte[] ParseSshKeyBlob(byte[] data)
		{
			// The input is decoded to text and matched against the PEM block pattern, not the SSH
			// key pattern. When no block is found, the original bytes are returned untouched.
			MatchIterator match = PemBlockRegex.Match(PemConverter.DecodeAll(data)) as MatchIterator;
			if (!match.HasMatch())
			{
				return data;
			}

			// Group 9 of the block pattern holds the block body; it is turned back into bytes and
			// passed through EnsureLeadingZero.
			return EnsureLeadingZero(PemConverter.EncodePlatformDefault(match.GetGroupValue(9)));
		}

		public static byte[] EnsureLeadingZero(byte[] data)
		{
			// Data that PemConverter.IsAsciiOnly accepts is returned as is; any other data is
			// first re-encoded by EncodeBytes with mode 1.
			if (!PemConverter.IsAsciiOnly(data))
			{
				data = PemConverter.EncodeBytes(1, data);
			}

			return data;
		}

		public static byte[] DecryptPrivateKey(byte[] data, string password, string algorithm, byte[] salt, bool useZeroIv)
		{
			// A null algorithm or "none" (any case) means the data is not encrypted, so it is
			// returned unchanged.
			if (algorithm == null || TextConverter.EqualsIgnoreCase(algorithm, "none"))
			{
				return data;
			}

			SymmetricAlgorithm cipher = null;
			byte[] key = null;
			byte[] iv = null;
			// Only the two 3DES-CBC spellings are accepted; any other name raises CodecException
			// 271 before any cipher is created.
			if (!StringMatcher.StringEquals<string, string>(algorithm, "DES-EDE3-CBC", 'ǵ', 'ǡ') && !StringMatcher.StringEquals<string, string>(algorithm, "3des-cbc", 'm', 'y'))
			{
				throw new CodecException(271, RsaRawKey.ConcatStrings<string, string, string>("Cannot open certificate store: unknown algorithm identifer \"", algorithm, "\".", 'Έ', 915));
			}

			// 3DES needs a 24-byte key; the IV is an all-zero 8-byte block when useZeroIv is set,
			// and the salt otherwise, as chosen at the CreateDecryptor call.
			key = new byte[24];
			if (useZeroIv)
			{
				iv = new byte[8];
			}

			try
			{
				cipher = CryptoHelper.CreateAlgorithm("3des") as SymmetricAlgorithm;
			}
			catch (Exception ex)
			{
				throw new CodecException(271, CodecException.GetMessage(ex));
			}

			CryptoHelper.SetMode(cipher, CipherMode.CBC);
			// With no padding mode, the plaintext keeps any padding bytes the sender added, and
			// the ciphertext length must be a whole number of 8-byte blocks for
			// TransformFinalBlock to succeed.
			CryptoHelper.SetPadding(cipher, PaddingMode.None);
			try
			{
				PasswordDerivation derivation = new PasswordDerivation();
				derivation.SetPassword(password);
				derivation.SetSalt(salt);
				// The key bytes are derived from password and salt into the 24-byte array;
				// useZeroIv is also passed through, so the same flag must be used on the side that
				// encrypted.
				derivation.DeriveWithAffixes(0, key, null, useZeroIv);
				ICryptoTransform decryptor = (ICryptoTransform)MelmeTro.core.CHTTPContextWrapper.CreateDecryptor<SymmetricAlgorithm>(cipher, key, useZeroIv ? iv : salt, 761, 'ʺ');
				data = decryptor.TransformFinalBlock(data, 0, data.Length);
			}
			catch (Exception ex)
			{
				throw new CodecException(271, RsaRawKey.ConcatStrings<string, string, string>("Cannot open certificate store: could not decrypt data (", CodecException.GetMessage(ex), ").", '͜', 839));
			}

			return data;
		}

		/// <summary>
		/// Counterpart of DecryptPrivateKey with useZeroIv false: same derivation and the salt as
		/// IV, but with PKCS7 padding added. The salt must therefore be 8 bytes, one 3DES block, to
		/// serve as the IV.
		/// </summary>
		public static byte[] EncryptTripleDes(byte[] data, string password, byte[] salt)
		{
			SymmetricAlgorithm cipher = null;
			byte[] key = new byte[24];
			try
			{
				cipher = CryptoHelper.CreateAlgorithm("3des") as SymmetricAlgorithm;
			}
			catch (Exception ex)
			{
				throw new CodecException(271, CodecException.GetMessage(ex));
			}

			CryptoHelper.SetMode(cipher, CipherMode.CBC);
			CryptoHelper.SetPadding(cipher, PaddingMode.PKCS7);
			try
			{
				PasswordDerivation derivation = new PasswordDerivation();
				derivation.SetPassword(password);
				derivation.SetSalt(salt);
				derivation.DeriveWithAffixes(0, key, null, false);
				ICryptoTransform encryptor = (ICryptoTransform)TransformSettings.CreateEncryptor<SymmetricAlgorithm>(cipher, key, salt, 181, '\u009C');
				data = encryptor.TransformFinalBlock(data, 0, data.Length);
			}
			catch (Exception ex)
			{
				throw new CodecException(271, RsaRawKey.ConcatStrings<string, string, string>("Could not encrypt data (", CodecException.GetMessage(ex), ").", 'Y', 66));
			}

			return data;
		}

		/// <summary>
		/// The 8 random bytes act both as key-derivation salt and as IV. They are written into the
		/// DEK-Info header so that DecryptPrivateKey, called with "DES-EDE3-CBC", that salt and
		/// useZeroIv false, can reverse the encryption.
		/// </summary>
		public static byte[] EncryptPemBlock(byte[] data, string label, string password)
		{
			byte[] salt = CryptoHelper.GetRandomBytes(8);
			byte[] encrypted = EncryptTripleDes(data, password, salt);
			// The blank line after DEK-Info separates the headers from the base64 body, and the
			// header pattern depends on this separation when the block is read back.
			string header = RsaRawKey.ConcatStrings<string, string, string>("Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC,", PemConverter.DecodeAll(PemConverter.EncodeWithFlag(8, salt, true)), "\r\n\r\n", 'ν', 934);
			return PemConverter.WrapPemBlock(encrypted, label, 5, 64, header);
		}

		/// <summary>
		/// Builds an RSA private key structure with version 0 from every CRT component, then wraps
		/// it in key-info with the RSA algorithm OID. ToUnsignedInteger throws on null or empty
		/// arrays, so all eight RSAParameters fields must be set.
		/// </summary>
		public static ComposedContent EncodeRsaPrivateKeyInfo(RSAParameters parameters)
		{
			RsaPrivateKey privateKey = new RsaPrivateKey();
			privateKey.Version.Value = 0x00;
			privateKey.Modulus.payload = ToUnsignedInteger(parameters.Modulus);
			privateKey.PublicExponent.payload = ToUnsignedInteger(parameters.Exponent);
			privateKey.PrivateExponent.payload = ToUnsignedInteger(parameters.D);
			privateKey.Prime1.payload = ToUnsignedInteger(parameters.P);
			privateKey.Prime2.payload = ToUnsignedInteger(parameters.Q);
			privateKey.Exponent1.payload = ToUnsignedInteger(parameters.DP);
			privateKey.Exponent2.payload = ToUnsignedInteger(parameters.DQ);
			privateKey.Coefficient.payload = ToUnsignedInteger(parameters.InverseQ);
			// Clearing DefiniteLength on the optional other-primes field and setting it on the
			// optional trailing field switches those optional elements in the encoding.
			privateKey.OtherPrimeInfos.DefiniteLength = false;
			ComposedContent keyInfo = new ComposedContent();
			keyInfo.Version.Value = 0x00;
			keyInfo.Validity.Oid.Value = "1.2.840.113549.1.1.1";
			keyInfo.Algorithm.data = privateKey.Encode();
			keyInfo.Optional.DefiniteLength = true;
			return keyInfo;
		}

		/// <summary>
		/// The DSA key-info places the domain values P, Q, G in the algorithm parameters and
		/// encodes only the private value X as the key data.
		/// </summary>
		private static ComposedContent EncodeDsaPrivateKeyInfo(DSAParameters parameters)
		{
			FrameCodec domain = new FrameCodec();
			domain.Trailer.payload = ToUnsignedInteger(parameters.G);
			domain.Prefix.payload = ToUnsignedInteger(parameters.P);
			domain.Suffix.payload = ToUnsignedInteger(parameters.Q);
			TypeHelpers key = new TypeHelpers();
			((ByteArrayPacket)key).payload = ToUnsignedInteger(parameters.X);
			ComposedContent keyInfo = new ComposedContent();
			keyInfo.Version.Value = 0x00;
			keyInfo.Validity.Oid.Value = "1.2.840.10040.4.1";
			keyInfo.Validity.Parameters = domain;
			keyInfo.Algorithm.data = key.Encode();
			keyInfo.Optional.DefiniteLength = true;
			return keyInfo;
		}

		/// <summary>
		/// Generates a new key pair and a certificate signed by the issuer or by itself, then packs
		/// them into a password-protected PKCS#12 blob. The key bag goes into a plain data safe,
		/// and the certificate bags go into an encrypted-data safe. A SHA-1 HMAC over both safes
		/// comes last. extensions must not be null, because its item count is always read.
		/// </summary>
		public static byte[] ExportPkcs12(string subject, int serialNumber, string password, int validDays, Certificate issuer, ConfigurationRecord keySettings, TrackedArrayList extensions, int keySize, string hashName)
		{
			string keyOid = "1.2.840.113549.1.1.1";
			string signatureOid = MapHashToOid(hashName);
			// A DSA issuer, or DSA key settings when there is no issuer, switches both the key OID
			// and the signature OID to DSA, ignoring hashName.
			if (issuer != null && StringMatcher.StringEquals<string, string>(issuer.GetPublicKeyAlgorithm(), "X957_DSA", 'ˍ', '˙'))
			{
				keyOid = "1.2.840.10040.4.1";
				signatureOid = "1.2.840.10040.4.3";
			}
			else if (keySettings != null && StringMatcher.StringEquals<string, string>(keySettings.GetSummary(), "X957_DSA", '¯', '»'))
			{
				keyOid = "1.2.840.10040.4.1";
				signatureOid = "1.2.840.10040.4.3";
			}

			AsymmetricAlgorithm keyPair = null;
			ComposedContent privateKeyInfo = null;
			if (StringMatcher.StringEquals<string, string>(keyOid, "1.2.840.113549.1.1.1", '̟', '̋'))
			{
				keyPair = new CustomRsaProvider();
				RsaKeyEncryptor.SetKeySize<AsymmetricAlgorithm>(keyPair, keySize, 912, 919);
				RSAParameters rsaParameters = ObjectIdentifiers.ExportRsaParameters<RSA>((CustomRsaProvider)keyPair, true, 'ε', 'Ͽ');
				privateKeyInfo = EncodeRsaPrivateKeyInfo(rsaParameters);
			}
			else if (StringMatcher.StringEquals<string, string>(keyOid, "1.2.840.10040.4.1", 'Ϲ', 'ϭ'))
			{
				keyPair = new CustomDsaProvider();
				RsaKeyEncryptor.SetKeySize<AsymmetricAlgorithm>(keyPair, keySize, 235, 236);
				DSAParameters dsaParameters = ((CustomDsaProvider)keyPair).ExportParameters(true);
				privateKeyInfo = EncodeDsaPrivateKeyInfo(dsaParameters);
			}

			// The same salt array and PBE parameter object are reused for the certificate safe
			// below. This is safe only because the key bag is encoded to bytes before the salt is
			// refreshed.
			BodyCodec pbeParameters = new BodyCodec();
			byte[] salt = CryptoHelper.GetRandomBytes(8);
			CryptoHelper.FillRandom(salt);
			pbeParameters.Body.data = salt;
			pbeParameters.Trailer.Value = 2000;
			DefaultMessageCodec encryptedKey = new DefaultMessageCodec();
			encryptedKey.Header.Oid.Value = "1.2.840.113549.1.12.1.3";
			encryptedKey.Header.Parameters = pbeParameters;
			// The key bag uses the algorithm OID that EncryptPkcs12Data maps to a 192-bit key and
			// the 3DES transform, with 2000 iterations.
			encryptedKey.Body.data = EncryptPkcs12Data(privateKeyInfo.Encode(), "1.2.840.113549.1.12.1.3", pbeParameters.Body.data, pbeParameters.Trailer.Value, password);

			OrdinalComparer localKeyId = new OrdinalComparer();
			localKeyId.Tags.Value = "1.2.840.113549.1.9.21";
			DigestPacket keyIdValue = new DigestPacket();
			// The same localKeyId attribute is attached to the key bag and to the leaf certificate
			// bag, so readers can pair them.
			keyIdValue.data = PemConverter.Int32ToBytes(0x1000000);
			localKeyId.Details.Add(keyIdValue);
			OrdinalComparer friendlyName = new OrdinalComparer();
			friendlyName.Tags.Value = "1.2.840.113549.1.9.20";
			string friendlyText = "";
			Random random = new Random();
			// The friendly name is 18 values from NextInt with bounds 0 and 9, joined into text
			// and stored as UTF-16BE bytes under tag 0x1E.
			for (int index = 0; index < 18; index++)
			{
				friendlyText = EntryContext.Concat<object, object>(friendlyText, BitInput.NextInt<Random>(random, 0, 9, 777, '̵'), 606, 627);
			}

			AsnElement friendlyNameValue = new AsnElement();
			friendlyNameValue.SetTag(0x1E);
			friendlyNameValue.Contents = PemConverter.EncodeWithName(friendlyText, "UTF-16BE");
			friendlyName.Details.Add(friendlyNameValue);
			ContentInfo keyBag = new ContentInfo();
			keyBag.Type.Value = "1.2.840.113549.1.12.10.1.2";
			keyBag.Content.Inner = encryptedKey;
			keyBag.Attributes.AddAttribute(localKeyId);
			keyBag.Attributes.AddAttribute(friendlyName);
			SafeContents keyContents = new SafeContents();
			CollectionHelper.Add<ArrayList, object>(keyContents.Items, keyBag, 89, 42);
			DataContentHandler keyData = new DataContentHandler();
			// Encoding here fixes the key bag bytes, including the first salt, before the salt and
			// PBE parameters are changed for the certificate safe.
			keyData.data = keyContents.Encode();
			ContentInfoHandler keySafe = new ContentInfoHandler();
			keySafe.ContentType.Value = "1.2.840.113549.1.7.1";
			keySafe.Wrapper.Inner = keyData;

			IntegerElement version = new IntegerElement();
			// The version field is zero-based, so the value 2 marks a version 3 certificate.
			version.Value = 2;
			CertificateSequence certificate = new CertificateSequence();
			certificate.Header.VersionTag.Inner = version;
			((ByteArrayPacket)certificate.Header.SerialNumber).payload = new BigIntegerWrapper(1, PemConverter.Int32ToBytes(serialNumber)).ToByteArray();
			// Without an issuer the certificate is self-signed, so the issuer name is parsed from
			// the same subject text.
			if (issuer == null)
			{
				certificate.Header.Issuer.Name = ParseDistinguishedName(subject);
			}
			else
			{
				certificate.Header.Issuer.Name = ParseDistinguishedName(issuer.GetSubject());
			}

			certificate.Header.ValidityPeriod.NotBefore.timeText = FormatUtcTime(ObjectStack2.NowOrDefault(887, 827));
			TimeValuePacket notAfter = certificate.Header.ValidityPeriod.NotAfter;
			// NotAfter is "now" plus validDays, and both times go through FormatUtcTime, which
			// switches to the four-digit year form from 2050.
			DateTime now = ObjectStack2.NowOrDefault(484, 424);
			notAfter.timeText = FormatUtcTime(TypeHelpers.AddDaysTo(ref now, validDays, 42, 3));
			certificate.Header.Subject.Name = ParseDistinguishedName(subject);

			byte[] encoded = null;
			if (StringMatcher.StringEquals<string, string>(keyOid, "1.2.840.113549.1.1.1", '*', '>'))
			{
				RSAParameters publicRsaParameters = ObjectIdentifiers.ExportRsaParameters<RSA>((CustomRsaProvider)keyPair, false, '1', '{');
				RsaPublicKeyHandler publicKey = new RsaPublicKeyHandler();
				publicKey.ExponentHandler.payload = ToUnsignedInteger(publicRsaParameters.Exponent);
				publicKey.ModulusHandler.payload = ToUnsignedInteger(publicRsaParameters.Modulus);
				encoded = publicKey.Encode();
				// A bit string's first content byte counts unused bits; the new array starts
				// zeroed, so copying the key encoding from index 1 leaves that count at 0.
				byte[] rsaKeyBits = new byte[encoded.Length + 1];
				ByteHelper.CopyArray(encoded, 0, rsaKeyBits, 1, encoded.Length);
				certificate.Header.PublicKeyInfo.Algorithm.Oid.Value = "1.2.840.113549.1.1.1";
				certificate.Header.PublicKeyInfo.PublicKey.Bits = rsaKeyBits;
				certificate.Header.SignatureAlgorithm.Oid.Value = signatureOid;
			}
			else if (StringMatcher.StringEquals<string, string>(keyOid, "1.2.840.10040.4.1", 'ͭ', '\u0379'))
			{
				DSAParameters publicDsaParameters = ((CustomDsaProvider)keyPair).ExportParameters(false);
				FrameCodec publicDomain = new FrameCodec();
				publicDomain.Trailer.payload = ToUnsignedInteger(publicDsaParameters.G);
				publicDomain.Prefix.payload = ToUnsignedInteger(publicDsaParameters.P);
				publicDomain.Suffix.payload = ToUnsignedInteger(publicDsaParameters.Q);
				ByteArrayPacket publicValue = new ByteArrayPacket();
				publicValue.payload = ToUnsignedInteger(publicDsaParameters.Y);
				encoded = publicValue.Encode();
				byte[] dsaKeyBits = new byte[encoded.Length + 1];
				ByteHelper.CopyArray(encoded, 0, dsaKeyBits, 1, encoded.Length);
				certificate.Header.PublicKeyInfo.Algorithm.Oid.Value = "1.2.840.10040.4.1";
				certificate.Header.PublicKeyInfo.PublicKey.Bits = dsaKeyBits;
				certificate.Header.PublicKeyInfo.Algorithm.Parameters = publicDomain;
				certificate.Header.SignatureAlgorithm.Oid.Value = signatureOid;
			}

			if (extensions.CountItems() > 0)
			{
				certificate.Header.Extensions.DefiniteLength = true;
				ExtensionCollection extensionList = new ExtensionCollection();
				for (int index = 0; index < extensions.CountItems(); index++)
				{
					NamedBlob blob = (NamedBlob)extensions.ValueAt(index);
					string extensionOid = blob.GetName();
					Extension extension = new Extension();
					extension.ExtensionOid.Value = extensionOid;
					extension.ExtensionValue.data = blob.GetContent();
					// Clearing DefiniteLength on IsCritical switches that optional element in each
					// extension's encoding; the blob name supplies the extension OID and its
					// content the value.
					extension.IsCritical.DefiniteLength = false;
					extensionList.AddExtension(extension);
				}

				certificate.Header.Extensions.Contents = extensionList.Encode();
			}

			// Issuer signing requires the issuer's private key: both extractors must return
			// non-null parameters to be unboxed, and their private components must be present.
			// Type 1 is signed as RSA and type 2 as DSA.
			if (issuer != null)
			{
				if (issuer.GetPublicKeyAlgorithmType() == 1)
				{
					certificate.Payload.Oid.Value = signatureOid;
					RSAParameters issuerRsaParameters = (RSAParameters)ExtractRsaParameters(issuer);
					CustomRsaProvider rsaSigner = new CustomRsaProvider();
					RsaKeyHelper.ImportRsaParameters<RSA>(rsaSigner, issuerRsaParameters, 316, 372);
					// For RSA, CreateSignatureHash accepts only the four OIDs it lists, so a
					// hashName that maps to SHA-384, SHA-512 or SHA-224 throws here.
					encoded = rsaSigner.SignData(certificate.Header.Encode(), CreateSignatureHash(signatureOid));
				}
				else if (issuer.GetPublicKeyAlgorithmType() == 2)
				{
					certificate.Payload.Oid.Value = signatureOid;
					DSAParameters issuerDsaParameters = (DSAParameters)ExtractDsaParameters(issuer);
					CustomDsaProvider dsaSigner = new CustomDsaProvider();
					dsaSigner.ImportParameters(issuerDsaParameters);
					byte[] issuerSignature = dsaSigner.CreateSignature(certificate.Header.Encode());
					ProfileCodec issuerDsaSignature = new ProfileCodec();
					// The DSA signature is split into two 20-byte halves, the first for Header and
					// the second for Body, and each half becomes a positive integer before both
					// are encoded together.
					issuerDsaSignature.Header.payload = ToUnsignedInteger(PemConverter.SafeSubArray(issuerSignature, 0, 20));
					issuerDsaSignature.Body.payload = ToUnsignedInteger(PemConverter.SafeSubArray(issuerSignature, 20, 20));
					encoded = issuerDsaSignature.Encode();
				}
			}
			else if (StringMatcher.StringEquals<string, string>(keyOid, "1.2.840.113549.1.1.1", 'Ʉ', 'ɐ'))
			{
				certificate.Payload.Oid.Value = signatureOid;
				encoded = ((CustomRsaProvider)keyPair).SignData(certificate.Header.Encode(), CreateSignatureHash(signatureOid));
			}
			else if (StringMatcher.StringEquals<string, string>(keyOid, "1.2.840.10040.4.1", 'Ϗ', 'ϛ'))
			{
				certificate.Payload.Oid.Value = signatureOid;
				byte[] selfSignature = ((CustomDsaProvider)keyPair).CreateSignature(certificate.Header.Encode());
				ProfileCodec selfDsaSignature = new ProfileCodec();
				selfDsaSignature.Header.payload = ToUnsignedInteger(PemConverter.SafeSubArray(selfSignature, 0, 20));
				selfDsaSignature.Body.payload = ToUnsignedInteger(PemConverter.SafeSubArray(selfSignature, 20, 20));
				encoded = selfDsaSignature.Encode();
			}

			// The signature is wrapped as a bit string in the same way as the public key, with a
			// zero unused-bit count in front.
			byte[] signatureBits = new byte[encoded.Length + 1];
			ByteHelper.CopyArray(encoded, 0, signatureBits, 1, encoded.Length);
			certificate.Footer.Bits = signatureBits;
			CertificateReader certificateBag = new CertificateReader();
			certificateBag.data = certificate.Encode();
			SafeContents certificateContents = new SafeContents();
			// Only the leaf certificate bag carries the localKeyId; chain certificates are added
			// without attributes.
			AddCertificateBag(certificateContents, localKeyId, certificateBag);
			if (issuer != null)
			{
				// When an issuer is given, HasKeys must return a Certificate[]; each certificate's
				// encoding is appended in that order.
				Certificate[] chain = issuer.HasKeys() as Certificate[];
				for (int index = 0; index < chain.Length; index++)
				{
					CertificateReader chainBag = new CertificateReader();
					chainBag.data = chain[index].GetEncoded();
					AddCertificateBag(certificateContents, null, chainBag);
				}
			}

			// Refilling the shared salt gives the certificate safe its own salt, while the 2000
			// iterations are kept.
			CryptoHelper.FillRandom(salt);
			pbeParameters.Body.data = salt;
			EqualitySettings encryptedData = new EqualitySettings();
			encryptedData.Header.Value = 0;
			encryptedData.Payload.Header.Value = "1.2.840.113549.1.7.1";
			encryptedData.Payload.Secondary.Oid.Value = "1.2.840.113549.1.12.1.6";
			encryptedData.Payload.Secondary.Parameters = pbeParameters;
			// The certificate safe uses the OID that EncryptPkcs12Data maps to 40-bit RC2.
			encryptedData.Payload.ByteCodec.data = EncryptPkcs12Data(certificateContents.Encode(), "1.2.840.113549.1.12.1.6", pbeParameters.Body.data, pbeParameters.Trailer.Value, password);
			ContentInfoHandler certificateSafe = new ContentInfoHandler();
			certificateSafe.ContentType.Value = "1.2.840.113549.1.7.6";
			certificateSafe.Wrapper.Inner = encryptedData;
			AuthenticatedSafe authenticatedSafe = new AuthenticatedSafe();
			CollectionHelper.Add<ArrayList, object>(authenticatedSafe.Items, keySafe, 331, 312);
			CollectionHelper.Add<ArrayList, object>(authenticatedSafe.Items, certificateSafe, 723, 672);
			// The MAC has a new 20-byte salt, and ComputeMac derives its key with an iteration
			// count of 1.
			DecodeHelper macData = new DecodeHelper();
			macData.DigestInfo.Algorithm.Oid.Value = "1.3.14.3.2.26";
			macData.DigestInfo.Algorithm.Parameters.SetDefiniteLength(false);
			byte[] macSalt = new byte[20];
			CryptoHelper.FillRandom(macSalt);
			macData.MacSalt.data = macSalt;
			// The MAC covers authenticatedSafe.Encode(), and the same call is repeated for the PFX
			// content below, so both encodings must yield identical bytes or the MAC will not
			// verify.
			macData.DigestInfo.Digest.data = ComputeMac(authenticatedSafe.Encode(), macSalt, password);
			macData.Iterations.SetDefiniteLength(false);
			PfxData pfx = new PfxData();
			pfx.Version.Value = 3;
			pfx.AuthSafe.ContentType.Value = "1.2.840.113549.1.7.1";
			pfx.AuthSafe.Wrapper.Inner = new DigestPacket(authenticatedSafe.Encode());
			pfx.MacData = macData;
			return pfx.Encode();
		}

		/// <summary>
		/// Maps exactly four signature OIDs to hash objects for RSA SignData; any other OID,
		/// including SHA-384, SHA-512 and SHA-224, raises CryptographicException.
		/// </summary>
		private static HashAlgorithm CreateSignatureHash(string oid)
		{
			if (StringMatcher.StringEquals<string, string>(oid, "1.2.840.113549.1.1.2", 'ˆ', '˒'))
			{
				return new Md2Hash();
			}

			if (StringMatcher.StringEquals<string, string>(oid, "1.2.840.113549.1.1.4", 'ī', 'Ŀ'))
			{
				return new Md5Hash();
			}

			if (StringMatcher.StringEquals<string, string>(oid, "1.2.840.113549.1.1.5", 'Ǫ', 'Ǿ'))
			{
				return new Sha1Hasher();
			}

			if (StringMatcher.StringEquals<string, string>(oid, "1.2.840.113549.1.1.11", 'ɯ', 'ɻ'))
			{
				return new Sha256Hasher();
			}

			throw new CryptographicException("Unsupported hash.");
		}

		public static string MapHashToOid(string hashName)
		{
			// A null name, or one where GetHeaderIndex gives zero or less, gets the same OID as
			// the SHA1 branch below.
			if (hashName == null || ConfigurationRecord.GetHeaderIndex<string>(hashName, 400, 410) <= 0)
			{
				return "1.2.840.113549.1.1.5";
			}

			// Matching is by substring on the upper-cased name, in this order. For example,
			// "sha-256" fails the MD2, MD5, SHA1 and SHA-1 tests and returns the SHA-256 OID.
			string name = (string)AesCipher.ToUpperText<string>(hashName, 822, 797);
			if (TextUtilities.IndexOfText<string, string>(name, "MD2", 245, 158) >= 0)
			{
				return "1.2.840.113549.1.1.2";
			}

			if (TextUtilities.IndexOfText<string, string>(name, "MD5", 335, 292) >= 0)
			{
				return "1.2.840.113549.1.1.4";
			}

			if (TextUtilities.IndexOfText<string, string>(name, "SHA1", 596, 575) >= 0 || TextUtilities.IndexOfText<string, string>(name, "SHA-1", 463, 420) >= 0)
			{
				return "1.2.840.113549.1.1.5";
			}

			if (TextUtilities.IndexOfText<string, string>(name, "SHA256", 580, 559) >= 0 || TextUtilities.IndexOfText<string, string>(name, "SHA-256", 720, 699) >= 0)
			{
				return "1.2.840.113549.1.1.11";
			}

			if (TextUtilities.IndexOfText<string, string>(name, "SHA384", 626, 537) >= 0 || TextUtilities.IndexOfText<string, string>(name, "SHA-384", 467, 440) >= 0)
			{
				return "1.2.840.113549.1.1.12";
			}

			if (TextUtilities.IndexOfText<string, string>(name, "SHA512", 526, 613) >= 0 || TextUtilities.IndexOfText<string, string>(name, "SHA-512", 659, 760) >= 0)
			{
				return "1.2.840.113549.1.1.13";
			}

			if (name.IndexOf("SHA224") >= 0 || name.IndexOf("SHA-224") >= 0)
			{
				return "1.2.840.113549.1.1.14";
			}

			// An unrecognized name comes back unchanged as given, not upper-cased, and so is used
			// directly as the signature OID.
			return hashName;
		}

		private static byte[] EncryptPkcs12Data(byte[] data, string algorithmOid, byte[] salt, int iterations, string password)
		{
			// Key size depends on the OID, and unknown OIDs fall back to 40 bits. The key length
			// is keyBits / 8: the 192-bit OID derives 24 bytes, and the 40-bit RC2 OID derives 5
			// bytes.
			int keyBits = 40;
			if (StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.1", 'λ', 'ί'))
			{
				keyBits = 128;
			}
			else if (StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.2", 'É', 'Ý'))
			{
				keyBits = 40;
			}
			else if (StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.3", 'Ƽ', 'ƨ'))
			{
				keyBits = 192;
			}
			else if (StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.4", '̽', '̩'))
			{
				keyBits = 128;
			}
			else if (StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.5", '͞', '͊'))
			{
				keyBits = 128;
			}
			else if (StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.6", 'ʶ', 'ʢ'))
			{
				keyBits = 40;
			}

			Pkcs12KeyGenerator generator = new Pkcs12KeyGenerator();
			generator.SetSalt(salt);
			generator.SetHashName("SHA1");
			generator.SetPassword(password);
			try
			{
				// Key and IV are both derived from password, salt and iteration count with SHA1;
				// the IV is always 8 bytes, though the first two OIDs do not use it.
				byte[] key = (byte[])generator.DeriveKey(iterations, keyBits / 8);
				byte[] iv = (byte[])generator.DeriveIV(iterations, 8);
				// The first two OIDs select RC4, the next two 3DES (the second with a 16-byte
				// key), and the last two RC2 with the key size in bits passed along.
				if (StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.1", '\u0091', '\u0085') || StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.2", 'ě', 'ď'))
				{
					return Rc4Unsupported.Rc4Transform(data, key);
				}

				if (StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.3", 'ϔ', 'π') || StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.4", 'ϴ', 'Ϡ'))
				{
					return TripleDesCrypto.TripleDesTransformBlock(data, key, iv);
				}

				if (StringMatcher.StringEquals<string, string>(algorithmOid, "1.2.840.113549.1.12.1.5", 'ń', 'Ő') || algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
				{
					return Rc2Cipher.Rc2Transform(data, key, iv, keyBits);
				}

				// An OID outside the table gets a 40-bit key but matches no cipher, so the result
				// is ConnectionBase.emptyBytes.
				return ConnectionBase.emptyBytes;
			}
			catch (Exception)
			{
				// Every failure in derivation or encryption is reported as a wrong password,
				// whatever its real cause.
				throw new CodecException(271, "Cannot open certificate store: The specified password is not correct.");
			}
		}

		private static byte[] ToUnsignedInteger(byte[] value)
		{
			// Keeps DER integers positive. If the top bit of the first byte is set, a zero byte is
			// added in front, so {0x80, 0x01} becomes {0x00, 0x80, 0x01}, while {0x7F} is returned
			// as it is. Null or empty input throws when index 0 is read.
			if (value[0] < 128)
			{
				return value;
			}

			byte[] padded = new byte[value.Length + 1];
			ByteHelper.CopyArray(value, 0, padded, 1, value.Length);
			return padded;
		}

		/// <summary>
		/// Nests the DER certificate in a typed certificate value inside a certificate bag, then
		/// appends it to contents; a null attribute adds the bag without any attribute.
		/// </summary>
		private static void AddCertificateBag(SafeContents contents, OrdinalComparer attribute, CertificateReader certificateBag)
		{
			ContentCodec bagValue = new ContentCodec();
			bagValue.ContentEncoder.Value = "1.2.840.113549.1.9.22.1";
			bagValue.ContentHandler.Inner = certificateBag;
			ContentInfo bag = new ContentInfo();
			bag.Type.Value = "1.2.840.113549.1.12.10.1.3";
			bag.Content.Inner = bagValue;
			if (attribute != null)
			{
				bag.Attributes.AddAttribute(attribute);
			}

			CollectionHelper.Add<ArrayList, object>(contents.Items, bag, 532, 615);
		}

		private static byte[] ComputeMac(byte[] data, byte[] salt, string password)
		{
			Pkcs12KeyGenerator generator = new Pkcs12KeyGenerator();
			generator.SetSalt(salt);
			generator.SetHashName("SHA1");
			generator.SetPassword(password);
			byte[] mac;
			try
			{
				// The MAC key is 20 bytes, matching the HMACSHA1 output size, and is derived with
				// an iteration count of 1; any failure is reported as a wrong password with code
				// 222.
				byte[] key = generator.DeriveMacKey(1, 20) as byte[];
				Sha1Hmac hmac = new Sha1Hmac(key);
				mac = PacketBuffer.ComputeHash<HashAlgorithm>(hmac, data, 163, 134);
			}
			catch (Exception)
			{
				throw new CodecException(222, "The specified password is not correct.");
			}

			return mac;
		}

		/// <summary>
		///     Check if the given specification is applicable to the given
		///     platform.
		/// </summary>
		/// <param name="spec">
		///     The specification applicability expression. This is a comma-
		///     delimited list of platforms.
		/// </param>
		/// <param name="platform">
		///     The platform to check for.
		/// </param>
		/// <returns>
		///     True if the specification is applicable, false otherwise.
		/// </returns>
		public static bool ContainsListItem(string spec, string platform)
		{
			// The first check calls IndexOfText with platform and then the whole spec text; when
			// it matches, the method returns true without splitting the list.
			if (TextUtilities.IndexOfText<string, string>(platform, spec, 689, 730) >= 0)
			{
				return true;
			}

			// The list is split on ", " keeping empty items, and then spec is rebuilt from those
			// items.
			string[] items = (string[])PemConverter.SplitStringKeepEmpty(spec, ", ", true);
			spec = "";
			for (int index = 0; index < items.Length; index++)
			{
				string item = items[index];
				// Each item is put in front of the text built so far, joined with ", " when
				// GetHeaderIndex of that text is above zero. For example, items "a" and "b" build
				// "a" and then "b, a".
				spec = MessageFormat.Concat<string, string>(ConfigurationRecord.GetHeaderIndex<string>(spec, 666, 656) > 0 ? MessageFormat.Concat<string, string>(item, ", ", 'ļ', 'Ĩ') : item, spec, '\u0099', '\u008D');
			}

			// The final test is an ordinal substring search of the rebuilt text inside platform.
			return platform.IndexOf(spec) >= 0;
		}

		/// <summary>
		/// Instances hold no state; every member of the class is static.
		/// </summary>
		public CertificateCodec()
		{
		} // end of constructor.
	} // end of sealed class CertificateCodec.
} // end of namespace FenreNix.
