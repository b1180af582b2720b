/*
 * Encodes and decodes key and certificate material. It holds regex patterns for PEM blocks, PEM
 * header lines and SSH public-key lines, and maps distinguished-name short names to OIDs and back.
 * It turns stored RSA and DSA keys into .NET parameter structs, decrypts and encrypts PEM key
 * bodies with Triple DES, and builds a complete PKCS#12 file around a newly generated key and
 * certificate. The static constructor fills the shared pattern, regex and OID tables that
 * ParseDistinguishedName, FindOid and LookupOidName read. BuildPkcs12 drives most private helpers:
 * it wraps the key with ToPkcs1KeyInfo or CreateDsaKeyInfo, encrypts bags with EncryptPbe, signs
 * with CreateHashAlgorithm, adds bags through AddCertificateBag and seals the result with
 * ComputeMac.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace EltaFen
{
	/// <summary>
	/// Holds only static members, so every method works on the shared tables set up once by the
	/// static constructor.
	/// </summary>
	internal sealed class PemKeyCodec
	{
		/// <summary>
		/// Store kinds, numbered 0 to 13; each value is distinct, and the file and blob variants of
		/// a format come in pairs.
		/// </summary>
		public const int StoreUser = 0;

		public const int StoreMachine = 1;

		public const int StorePfxFile = 2;

		public const int StorePfxBlob = 3;

		public const int StoreJksFile = 4;

		public const int StoreJksBlob = 5;

		public const int StorePemKeyFile = 6;

		public const int StorePemKeyBlob = 7;

		public const int StorePublicKeyFile = 8;

		public const int StorePublicKeyBlob = 9;

		public const int StoreSshPublicKeyBlob = 10;

		public const int StoreP7bFile = 11;

		public const int StoreP7bBlob = 12;

		public const int StoreSshPublicKeyFile = 13;

		/// <summary>
		/// Key-type codes: BuildPkcs12 compares issuer.GetKeyType() with 1 for RSA and 2 for DSA;
		/// -1 and 255 sit outside that range.
		/// </summary>
		public const int KeyTypeUnknown = -1;

		public const int KeyTypeNone = 0;

		public const int KeyTypeRsa = 1;

		public const int KeyTypeDsa = 2;

		public const int KeyTypeAny = 255;

		public const int EntryType0 = 0;

		public const int EntryType1 = 1;

		public const int EntryType2 = 2;

		public const int EntryType3 = 3;

		public const int EntryType4 = 4;

		public const int EntryType5 = 5;

		public const int EntryType6 = 6;

		public const int EntryType7 = 7;

		public const int EntryType8 = 8;

		public const int EntryType9 = 9;

		public const int EntryType10 = 10;

		/// <summary>
		/// Tries CRLF before the single characters, so a Windows line end counts as one break
		/// rather than two.
		/// </summary>
		public const string LineBreakPattern = "(?:\\r\\n|\\r|\\n)";

		public const string BlankPattern = "[ \\t]";

		/// <summary>
		/// A run of base64 characters followed by at most two '=' padding characters.
		/// </summary>
		public const string Base64Pattern = "[a-zA-Z0-9+/]+={0,2}";

		/// <summary>
		/// Parallel to KeyUsageNames: the mask at index i pairs with the name at index i, for
		/// example 32 with "Key Encryption".
		/// </summary>
		public static int[] KeyUsageBits;

		public static string[] KeyUsageNames;

		/// <summary>
		/// Source text for PemBlockRegex; the static constructor assembles it.
		/// </summary>
		public static string PemBlockPattern;

		/// <summary>
		/// Group 1 is the header name and group 2 its value, which may run on over lines that end
		/// in a backslash.
		/// </summary>
		public static string PemHeaderPattern;

		/// <summary>
		/// Group 1 is "rsa" or "dsa", group 2 the base64 key blob and group 3 the optional trailing
		/// comment; "ssh-dsa AAAA key1" gives "dsa", "AAAA" and "key1".
		/// </summary>
		public static string SshKeyPattern;

		public static AttributeRegexBuilder PemBlockRegex;

		public static AttributeRegexBuilder PemHeaderRegex;

		public static AttributeRegexBuilder SshKeyRegex;

		/// <summary>
		/// OID-keyed table of short attribute names; FindOid searches it by value, and
		/// LookupOidName reads it by key.
		/// </summary>
		protected internal static ArgumentTable OidNames;

		/// <summary>
		/// Runs once before any member is used, so the patterns, compiled regexes and OID table are
		/// in place before any parsing method reads them.
		/// </summary>
		static PemKeyCodec()
		{
			PemKeyCodec.KeyUsageBits = new int[]
			{
				128,
				64,
				32,
				16,
				8,
				4,
				2,
				1
			};
			PemKeyCodec.KeyUsageNames = new string[]
			{
				"Digital Signatures",
				"Key Authentication",
				"Key Encryption",
				"Data Encryption",
				"Key Agreement",
				"Certificate Signing",
				"Key Signing",
				"Encryption Only"
			};
			// The literal pieces and the numbers between them are joined by
			// SoapResponseWriter.ConcatArgs. Counting the literal parentheses, group 8 holds the
			// optional "Name: value" header lines and group 9 the base64 body lines.
			PemKeyCodec.PemBlockPattern = SoapResponseWriter.ConcatArgs(new object[]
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
			}, '̰', 865);
			// Each match consumes one header line plus its continuations, together with the line
			// break that ends it.
			PemKeyCodec.PemHeaderPattern = "([^: \\t\\r\\n]+)[ \\t]*:((?:[^\\\\\\r\\n]*(?:[ \\t]*\\\\(?:\\r\\n|\\r|\\n))*)+)(?:\\r\\n|\\r|\\n)";
			PemKeyCodec.SshKeyPattern = "ssh-(rsa|dsa) ([a-zA-Z0-9+/]+={0,2})(?: (.*))?";
			PemKeyCodec.PemBlockRegex = new AttributeRegexBuilder(PemKeyCodec.PemBlockPattern, 6);
			PemKeyCodec.PemHeaderRegex = new AttributeRegexBuilder(PemKeyCodec.PemHeaderPattern, 6);
			PemKeyCodec.SshKeyRegex = new AttributeRegexBuilder(PemKeyCodec.SshKeyPattern, 6);
			PemKeyCodec.OidNames = new ArgumentTable();
			FileHelper.H(PemKeyCodec.OidNames, "1.2.840.113549.1.9.1", "E");
			FileHelper.H(PemKeyCodec.OidNames, "2.5.4.3", "CN");
			FileHelper.H(PemKeyCodec.OidNames, "2.5.4.6", "C");
			FileHelper.H(PemKeyCodec.OidNames, "2.5.4.7", "L");
			FileHelper.H(PemKeyCodec.OidNames, "2.5.4.8", "S");
			FileHelper.H(PemKeyCodec.OidNames, "2.5.4.9", "STREET");
			FileHelper.H(PemKeyCodec.OidNames, "2.5.4.10", "O");
			FileHelper.H(PemKeyCodec.OidNames, "2.5.4.11", "OU");
			FileHelper.H(PemKeyCodec.OidNames, "2.5.4.12", "T");
			FileHelper.H(PemKeyCodec.OidNames, "2.5.4.17", "PostalCode");
		}

		/// <summary>
		/// Maps an OID to its short name through FileHelper.j on OidNames; the reverse direction is
		/// FindOid.
		/// </summary>
		public static string LookupOidName(string oid)
		{
			return (string)FileHelper.j(PemKeyCodec.OidNames, oid);
		}

		/// <summary>
		/// Splits text such as CN=Test, O="A,B" into a sequence that holds one RDN per attribute.
		/// Inside quotes a comma is kept, so O gets the value A,B. Spaces are dropped only while a
		/// name is read; a space after '=' stays in the value. An empty string yields an empty
		/// list.
		/// </summary>
		public static RdnSequenceList ParseDistinguishedName(string distinguishedName)
		{
			RdnSequenceList rdnSequenceList = new RdnSequenceList();
			TextBuffer name = new TextBuffer();
			TextBuffer value = new TextBuffer();
			// flag is true while the attribute name is read, flag2 while inside quotes, and flag3
			// when a finished attribute must be emitted.
			bool flag = true;
			bool flag2 = false;
			bool flag3 = false;
			for (int i = 0; i < distinguishedName.Length; i++)
			{
				char c = distinguishedName[i];
				bool flag4 = flag;
				if (flag4)
				{
					flag4 = (c == '=');
					if (flag4)
					{
						flag = false;
					}
					else
					{
						// A space in name mode is skipped, so " O" after a comma becomes "O".
						flag4 = (c != ' ');
						if (flag4)
						{
							name.Append(c);
						}
					}
				}
				else
				{
					flag4 = flag2;
					if (flag4)
					{
						// Inside quotes every character except the closing quote is kept,
						// including commas and backslashes.
						flag4 = (c == '"');
						if (flag4)
						{
							flag2 = false;
						}
						else
						{
							value.Append(c);
						}
					}
					else
					{
						flag4 = (c == '"');
						if (flag4)
						{
							flag2 = true;
						}
						else
						{
							// An unquoted comma ends the current attribute and switches back to
							// name mode.
							flag4 = (c == ',');
							if (flag4)
							{
								flag = true;
								flag3 = true;
							}
							else
							{
								value.Append(c);
							}
						}
					}
					// The last character also flushes the pending attribute, so the final pair
					// needs no trailing comma; a string that ends while still in name mode never
					// reaches this check.
					flag4 = (i == distinguishedName.Length - 1);
					if (flag4)
					{
						flag3 = true;
					}
					flag4 = flag3;
					if (flag4)
					{
						ControlStateCodec attribute = new ControlStateCodec();
						// A known short name becomes its OID; any other name, such as a dotted
						// OID, is kept as written.
						string d = PemKeyCodec.FindOid(name.ToString());
						attribute.CertificateParser.D = d;
						// Chooses the string tag by OID before the value bytes are set, so
						// email-like attributes are encoded differently from the rest.
						attribute.Fallback.tag = PemKeyCodec.GetStringTag(d);
						attribute.Fallback.content = CertificateCodec.EncodeAsciiBytes(value.ToString());
						RdnSequence2 rdn = new RdnSequence2();
						rdn.AddItem(attribute);
						rdnSequenceList.AddItem(rdn);
						// Resets the flag and both buffers so the next attribute starts empty.
						flag3 = false;
						name = new TextBuffer();
						value = new TextBuffer();
					}
				}
			}
			return rdnSequenceList;
		}

		/// <summary>
		/// Walks the entries from FileHelper.V and returns the first key whose paired short name
		/// matches; with no match, the input itself comes back as the OID.
		/// </summary>
		private static string FindOid(string name)
		{
			IEnumerator enumerator = (IEnumerator)FileHelper.V(PemKeyCodec.OidNames);
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				string value = (string)FileHelper.j(PemKeyCodec.OidNames, text);
				bool flag = S3FileService.S3Location.StringEquals<string, string>(name, value, 509, 391);
				if (flag)
				{
					return text;
				}
			}
			return name;
		}

		/// <summary>
		/// The four listed OIDs get ASN.1 tag 22 (IA5String); every other OID gets 19
		/// (PrintableString).
		/// </summary>
		private static int GetStringTag(string oid)
		{
			bool flag = S3FileService.S3Location.StringEquals<string, string>(oid, "1.2.840.113549.1.9.1", 932, 990) || S3FileService.S3Location.StringEquals<string, string>(oid, "0.9.2342.19200300.100.1.25", 720, 682) || S3FileService.S3Location.StringEquals<string, string>(oid, "0.9.2342.19200300.100.1.3", 498, 392) || S3FileService.S3Location.StringEquals<string, string>(oid, "1.2.840.113549.1.9.2", 478, 420);
			int result;
			if (flag)
			{
				result = 22;
			}
			else
			{
				result = 19;
			}
			return result;
		}

		/// <summary>
		/// Uses UTCTime with a two-digit year before 2050 and GeneralizedTime with a four-digit
		/// year from 2050 on. For example, 2049-12-31 23:59:59 gives "491231235959Z", and
		/// 2050-01-01 00:00:00 gives "20500101000000Z".
		/// </summary>
		public static string FormatAsn1Time(DateTime time)
		{
			string text = time.ToString("yyMMddHHmmss", (IFormatProvider)LibraryImport.AliasEntry.InvariantDateFormat('ƃ', 390)) + "Z";
			string text2 = time.ToString("yyyyMMddHHmmss", (IFormatProvider)LibraryImport.AliasEntry.InvariantDateFormat('ˍ', 712)) + "Z";
			bool flag = time.Year >= 2050;
			string result;
			if (flag)
			{
				result = text2;
			}
			else
			{
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Returns a boxed RSAParameters, or null when the certificate offers neither an RSA
		/// private nor an RSA public key object.
		/// </summary>
		public static object ToRsaParameters(Certificate certificate)
		{
			IRsaPublicKeyInfo privateKey = certificate.GetPrivateKey() as IRsaPublicKeyInfo;
			IRsaPublicKey publicKey = certificate.GetKeyContainer() as IRsaPublicKey;
			bool flag = privateKey == null && publicKey == null;
			object result;
			if (flag)
			{
				result = null;
			}
			else
			{
				RSAParameters rsaparameters = default(RSAParameters);
				// The public half is filled only when the key container is an RSA public key and
				// the certificate has a non-empty key name.
				flag = publicKey != null && certificate.GetKeyName().Length > 0;
				if (flag)
				{
					rsaparameters.Modulus = PemKeyCodec.GetBytes(publicKey.lA());
					rsaparameters.Exponent = PemKeyCodec.GetBytes(publicKey.lI());
				}
				// Runs after the public step, so a private key's modulus replaces the public one;
				// the exponent and CRT values come only from the full private-key type.
				flag = privateKey != null && certificate.HasPrivateKey();
				if (flag)
				{
					rsaparameters.Modulus = PemKeyCodec.GetBytes(privateKey.lA());
					rsaparameters.D = PemKeyCodec.GetBytes(privateKey.lh());
					// Without the full private-key type, the result carries only the modulus and D
					// from this branch.
					flag = (privateKey is IRsaPrivateKey);
					if (flag)
					{
						IRsaPrivateKey fullKey = (IRsaPrivateKey)privateKey;
						rsaparameters.Exponent = PemKeyCodec.GetBytes(fullKey.lU());
						rsaparameters.P = PemKeyCodec.GetBytes(fullKey.lr());
						rsaparameters.Q = PemKeyCodec.GetBytes(fullKey.lB());
						rsaparameters.DP = PemKeyCodec.GetBytes(fullKey.le());
						rsaparameters.DQ = PemKeyCodec.GetBytes(fullKey.lK());
						rsaparameters.InverseQ = PemKeyCodec.GetBytes(fullKey.lg());
					}
				}
				result = rsaparameters;
			}
			return result;
		}

		/// <summary>
		/// Mirrors ToRsaParameters for DSA: it returns a boxed DSAParameters, or null when neither
		/// key object is present.
		/// </summary>
		public static object ToDsaParameters(Certificate certificate)
		{
			kP privateKey = certificate.GetPrivateKey() as kP;
			DsaKey publicKey = certificate.GetKeyContainer() as DsaKey;
			bool flag = privateKey == null && publicKey == null;
			object result;
			if (flag)
			{
				result = null;
			}
			else
			{
				DSAParameters dsaparameters = default(DSAParameters);
				FileMetadata domainParameters = null;
				// Y comes from the public key, and only when the certificate has a non-empty key
				// name.
				flag = publicKey != null && certificate.GetKeyName().Length > 0;
				if (flag)
				{
					dsaparameters.Y = PemKeyCodec.GetBytes(publicKey.lV());
					domainParameters = (FileMetadata)publicKey.lP();
				}
				// A private key's domain parameters replace any taken from the public key.
				flag = privateKey != null && certificate.HasPrivateKey();
				if (flag)
				{
					dsaparameters.X = PemKeyCodec.GetBytes(privateKey.lO());
					domainParameters = (FileMetadata)privateKey.lP();
				}
				// P, G and Q stay null when neither key supplied domain parameters.
				flag = (domainParameters != null);
				if (flag)
				{
					dsaparameters.P = PemKeyCodec.GetBytes(domainParameters.lw());
					dsaparameters.G = PemKeyCodec.GetBytes(domainParameters.lF());
					dsaparameters.Q = PemKeyCodec.GetBytes(domainParameters.lC());
				}
				result = dsaparameters;
			}
			return result;
		}

		/// <summary>
		/// Passes null through, so missing key components leave the matching struct fields null.
		/// </summary>
		private static byte[] GetBytes(BigNumber value)
		{
			byte[] result;
			if (value == null)
			{
				result = null;
			}
			else
			{
				result = value.dl();
			}
			return result;
		}

		/// <summary>
		/// Hashes the input with the named algorithm and returns its text form; null or empty input
		/// returns an empty string at once.
		/// </summary>
		public static string ComputeDigest(string hashName, byte[] input)
		{
			bool flag = input == null || input.Length == 0;
			string result;
			if (flag)
			{
				result = "";
			}
			else
			{
				// Starts from an empty array so that a failure to create the algorithm or to hash
				// still produces a text result instead of an exception.
				byte[] data = TextProcessorBase.EmptyBytes;
				try
				{
					HashAlgorithm hashAlgorithm = (HashAlgorithm)ByteBuffer2.CreateHashAlgorithm<string>(hashName, 895, 865);
					data = hashAlgorithm.ComputeHash(input, 0, input.Length);
				}
				catch (Exception)
				{
				}
				// The digest bytes are turned into text by CertificateCodec.TransformBytesRange in
				// mode 8 and then decoded.
				result = CertificateCodec.DecodeDefaultText(CertificateCodec.TransformBytesRange(8, data, 0, data.Length));
			}
			return result;
		}

		/// <summary>
		/// Pulls the base64 body out of a PEM block; when the data holds no PEM block, the original
		/// bytes come back unchanged.
		/// </summary>
		protected internal static byte[] DecodePemBlock(byte[] input)
		{
			string data = CertificateCodec.DecodeAsciiOrLatin1(input);
			MatchReader match = (MatchReader)PemKeyCodec.PemBlockRegex.X(data);
			bool flag = !match.HasMatch();
			byte[] result;
			if (flag)
			{
				result = input;
			}
			else
			{
				// Group 9 is the base64 body; the BEGIN line, header lines and END line are all
				// left out.
				byte[] array = CertificateCodec.EncodeAsciiOrLatin1Bytes(match.GetGroupValue(9));
				result = PemKeyCodec.NormalizeSignBytes(array);
			}
			return result;
		}

		/// <summary>
		/// Input that CertificateCodec.IsAsciiOnly accepts is returned unchanged; anything else
		/// goes through CertificateCodec.TransformBytes with mode 1.
		/// </summary>
		public static byte[] NormalizeSignBytes(byte[] input)
		{
			bool flag = CertificateCodec.IsAsciiOnly(input);
			byte[] result;
			if (flag)
			{
				result = input;
			}
			else
			{
				byte[] value = CertificateCodec.TransformBytes(1, input);
				input = value;
				result = input;
			}
			return result;
		}

		/// <summary>
		/// Decrypts a PEM key body. A null algorithm or "none" returns the data untouched; only
		/// DES-EDE3-CBC and 3des-cbc are accepted, and any other name throws ArchiveException 271.
		/// </summary>
		public static byte[] DecryptKeyData(byte[] data, string password, string algorithm, byte[] salt, bool useZeroIv)
		{
			bool flag = algorithm == null || ByteConverter.EqualsIgnoreCase(algorithm, "none");
			byte[] result;
			if (flag)
			{
				result = data;
			}
			else
			{
				SymmetricAlgorithm tripleDES = null;
				byte[] array = null;
				byte[] array2 = null;
				// These names are compared exactly, while "none" is checked with EqualsIgnoreCase.
				flag = (S3FileService.S3Location.StringEquals<string, string>(algorithm, "DES-EDE3-CBC", 174, 212) || S3FileService.S3Location.StringEquals<string, string>(algorithm, "3des-cbc", 745, 659));
				if (flag)
				{
					array = new byte[24];
					// With useZeroIv the IV is eight zero bytes; otherwise the salt doubles as the
					// IV.
					flag = useZeroIv;
					if (flag)
					{
						array2 = new byte[8];
					}
					try
					{
						tripleDES = (SymmetricAlgorithm)KeyUtility.J("3des");
					}
					catch (Exception ex)
					{
						throw new ArchiveException(271, ArchiveException.k(ex));
					}
					KeyUtility.c(tripleDES, CipherMode.CBC);
				}
				else
				{
					string text = "Cannot open certificate store: unknown algorithm identifer \"" + algorithm + "\".";
					throw new ArchiveException(271, text);
				}
				// No padding is stripped, so the caller receives every decrypted byte, including
				// any padding bytes at the end.
				KeyUtility.n(tripleDES, PaddingMode.None);
				try
				{
					KeyDerivationHelper keyDerivation = new KeyDerivationHelper();
					keyDerivation.SetPassword(password);
					keyDerivation.SetSalt(salt);
					// Fills the 24-byte Triple DES key from the password and salt.
					keyDerivation.DeriveInto(0, array, null, useZeroIv);
					// Any failure here, including data whose length is not a multiple of the
					// 8-byte block, is rethrown as ArchiveException 271.
					ICryptoTransform cryptoTransform = (ICryptoTransform)RestrictBlock.CreateDecryptor<SymmetricAlgorithm>(tripleDES, array, useZeroIv ? array2 : salt, 746, 'ʿ');
					data = cryptoTransform.TransformFinalBlock(data, 0, data.Length);
				}
				catch (Exception ex2)
				{
					string text2 = "Cannot open certificate store: could not decrypt data (" + ArchiveException.k(ex2) + ").";
					throw new ArchiveException(271, text2);
				}
				result = data;
			}
			return result;
		}

		/// <summary>
		/// Encrypts with Triple DES in CBC mode, using the salt both for key derivation and as the
		/// IV.
		/// </summary>
		public static byte[] EncryptDes3Data(byte[] data, string password, byte[] salt)
		{
			SymmetricAlgorithm tripleDES = null;
			byte[] array = new byte[24];
			try
			{
				tripleDES = (SymmetricAlgorithm)KeyUtility.J("3des");
			}
			catch (Exception ex)
			{
				throw new ArchiveException(271, ArchiveException.k(ex));
			}
			KeyUtility.c(tripleDES, CipherMode.CBC);
			// PKCS7 padding always adds 1 to 8 bytes: 20 bytes of input become 24, and 16 bytes
			// become 24.
			KeyUtility.n(tripleDES, PaddingMode.PKCS7);
			try
			{
				KeyDerivationHelper keyDerivation = new KeyDerivationHelper();
				keyDerivation.SetPassword(password);
				keyDerivation.SetSalt(salt);
				// Passes false where DecryptKeyData passes useZeroIv, so this matches decryption
				// with useZeroIv off.
				keyDerivation.DeriveInto(0, array, null, false);
				ICryptoTransform cryptoTransform = (ICryptoTransform)CryptoPacketBuffer.CreateEncryptor<SymmetricAlgorithm>(tripleDES, array, salt, 'Ɇ', 520);
				data = cryptoTransform.TransformFinalBlock(data, 0, data.Length);
			}
			catch (Exception ex2)
			{
				string text = "Could not encrypt data (" + ArchiveException.k(ex2) + ").";
				throw new ArchiveException(271, text);
			}
			return data;
		}

		/// <summary>
		/// Produces a PEM block whose headers name DES-EDE3-CBC and the 8-byte salt, so
		/// DecryptKeyData can reverse it with the same password and useZeroIv off.
		/// </summary>
		public static byte[] EncodePemEncrypted(byte[] data, string label, string password)
		{
			byte[] array = KeyUtility.m(8);
			byte[] array2 = PemKeyCodec.EncryptDes3Data(data, password, array);
			// The salt appears in the DEK-Info header in its TransformBytesFlag mode-8 text form,
			// and a blank line separates the headers from the body.
			string text = "Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC," + CertificateCodec.DecodeAsciiOrLatin1(CertificateCodec.TransformBytesFlag(8, array, true)) + "\r\n\r\n";
			byte[] result = CertificateCodec.WrapPemBlock(array2, label, 5, 64, text);
			return result;
		}

		/// <summary>
		/// Builds an RSAPrivateKey structure with version 0 and wraps it in a key-info sequence
		/// tagged with the rsaEncryption OID.
		/// </summary>
		public static SequenceEncoder ToPkcs1KeyInfo(RSAParameters parameters)
		{
			RsaPrivateKeySequence privateKey = new RsaPrivateKeySequence();
			((AsnInteger)privateKey.Version).IntegerValue = 0;
			// Each component passes through PadInteger, so a value whose top bit is set still
			// encodes as a positive INTEGER.
			privateKey.Modulus.Bytes = PemKeyCodec.PadInteger(parameters.Modulus);
			privateKey.PublicExponent.Bytes = PemKeyCodec.PadInteger(parameters.Exponent);
			privateKey.PrivateExponent.Bytes = PemKeyCodec.PadInteger(parameters.D);
			privateKey.Prime1.Bytes = PemKeyCodec.PadInteger(parameters.P);
			privateKey.Prime2.Bytes = PemKeyCodec.PadInteger(parameters.Q);
			privateKey.Exponent1.Bytes = PemKeyCodec.PadInteger(parameters.DP);
			privateKey.Exponent2.Bytes = PemKeyCodec.PadInteger(parameters.DQ);
			privateKey.Coefficient.Bytes = PemKeyCodec.PadInteger(parameters.InverseQ);
			privateKey.OtherPrimes.definiteLength = false;
			SequenceEncoder keyInfo = new SequenceEncoder();
			((AsnInteger)keyInfo.VersionField).IntegerValue = 0;
			keyInfo.OidField.HeaderSection.D = "1.2.840.113549.1.1.1";
			keyInfo.DataField.Bytes = privateKey.EncodeToBytes();
			keyInfo.ValueField.definiteLength = true;
			return keyInfo;
		}

		/// <summary>
		/// DSA counterpart of ToPkcs1KeyInfo: P, Q and G go into the algorithm parameters, and only
		/// the private value X becomes the key data.
		/// </summary>
		private static SequenceEncoder CreateDsaKeyInfo(DSAParameters parameters)
		{
			KeyInfoSequence dsaParameters = new KeyInfoSequence();
			dsaParameters.Footer.Bytes = PemKeyCodec.PadInteger(parameters.G);
			dsaParameters.Header.Bytes = PemKeyCodec.PadInteger(parameters.P);
			dsaParameters.Data.Bytes = PemKeyCodec.PadInteger(parameters.Q);
			CertificateContextHandle privateValue = new CertificateContextHandle();
			privateValue.Bytes = PemKeyCodec.PadInteger(parameters.X);
			SequenceEncoder keyInfo = new SequenceEncoder();
			((AsnInteger)keyInfo.VersionField).IntegerValue = 0;
			keyInfo.OidField.HeaderSection.D = "1.2.840.10040.4.1";
			keyInfo.OidField.NestedSection = dsaParameters;
			keyInfo.DataField.Bytes = privateValue.EncodeToBytes();
			keyInfo.ValueField.definiteLength = true;
			return keyInfo;
		}

		/// <summary>
		/// Generates a key pair, builds an X.509 v3 certificate that is self-signed or signed by
		/// issuer, and packs the key and certificate into a password-protected PKCS#12 file. The
		/// key bag is encrypted with the 3-key Triple DES PBE, the certificate bag with the 40-bit
		/// RC2 PBE, and an HMAC-SHA1 MAC covers both.
		/// </summary>
		public static byte[] BuildPkcs12(string subject, int serialNumber, string password, int validity, Certificate issuer, ArchiveMetadata metadata, ObjectList extensions, int keySize, string signatureAlgorithm)
		{
			string id = "1.2.840.113549.1.1.1";
			string text = PemKeyCodec.MapSignatureOid(signatureAlgorithm);
			// DSA is chosen when the issuer's or the metadata's value equals "X957_DSA"; the
			// signature OID then becomes DSA with SHA-1, whatever signatureAlgorithm asked for.
			bool flag = issuer != null && S3FileService.S3Location.StringEquals<string, string>(issuer.GetKeyAlgorithmOid(), "X957_DSA", 376, 258);
			if (flag)
			{
				id = "1.2.840.10040.4.1";
				text = "1.2.840.10040.4.3";
			}
			else
			{
				flag = (metadata != null && S3FileService.S3Location.StringEquals<string, string>(metadata.GetKeywords(), "X957_DSA", 413, 487));
				if (flag)
				{
					id = "1.2.840.10040.4.1";
					text = "1.2.840.10040.4.3";
				}
			}
			AsymmetricAlgorithm asymmetricAlgorithm = null;
			SequenceEncoder keyInfo = null;
			// An id outside these two branches would leave keyInfo null; only the RSA and DSA OIDs
			// are assigned above.
			flag = S3FileService.S3Location.StringEquals<string, string>(id, "1.2.840.113549.1.1.1", 326, 316);
			if (flag)
			{
				asymmetricAlgorithm = new Pkcs1Rsa();
				asymmetricAlgorithm.KeySize = keySize;
				RSAParameters rsaparameters = DatabaseHelper.p((RSA)asymmetricAlgorithm, true, 318, 'Ũ');
				keyInfo = PemKeyCodec.ToPkcs1KeyInfo(rsaparameters);
			}
			else
			{
				flag = S3FileService.S3Location.StringEquals<string, string>(id, "1.2.840.10040.4.1", 918, 1004);
				if (flag)
				{
					asymmetricAlgorithm = new oB();
					asymmetricAlgorithm.KeySize = keySize;
					DSAParameters dsaparameters = ((oB)asymmetricAlgorithm).j(true);
					keyInfo = PemKeyCodec.CreateDsaKeyInfo(dsaparameters);
				}
			}
			// PBE parameters: the salt array from KeyUtility, with 2000 iterations.
			DataEnvelope pbeParameters = new DataEnvelope();
			byte[] array = KeyUtility.m(8);
			KeyUtility.h(array);
			pbeParameters.Tags.Bytes = array;
			pbeParameters.Details.IntegerValue = 2000;
			PublicTypeChecker shroudedKey = new PublicTypeChecker();
			shroudedKey.Header.HeaderSection.D = "1.2.840.113549.1.12.1.3";
			shroudedKey.Header.NestedSection = pbeParameters;
			// The key info is encrypted under the 1.2.840.113549.1.12.1.3 scheme, for which
			// EncryptPbe takes a 192-bit key.
			shroudedKey.Body.Bytes = PemKeyCodec.EncryptPbe(keyInfo.EncodeToBytes(), "1.2.840.113549.1.12.1.3", pbeParameters.Tags.Bytes, pbeParameters.Details.IntegerValue, password);
			// localKeyId attribute with a fixed value; the same object is attached to the leaf
			// certificate bag, which pairs it with this key.
			AttributeEncoder localKeyId = new AttributeEncoder();
			localKeyId.HeaderCodec.D = "1.2.840.113549.1.9.21";
			OctetStringValue keyIdValue = new OctetStringValue();
			keyIdValue.Bytes = CertificateCodec.WriteInt(16777216);
			localKeyId.BodyCodec.H(keyIdValue);
			// friendlyName attribute holding 18 random decimal digits.
			AttributeEncoder friendlyName = new AttributeEncoder();
			friendlyName.HeaderCodec.D = "1.2.840.113549.1.9.20";
			string text2 = "";
			Random random = new Random();
			for (int i = 0; i < 18; i++)
			{
				text2 += random.Next(0, 9);
			}
			AsnElement friendlyNameValue = new AsnElement();
			// Tag 30 is BMPString, which is why the digits are encoded as UTF-16BE.
			friendlyNameValue.SetTag(30);
			friendlyNameValue.content = CertificateCodec.EncodeWithEncodingName(text2, "UTF-16BE");
			friendlyName.BodyCodec.H(friendlyNameValue);
			// pkcs8ShroudedKeyBag carrying both attributes.
			SafeBagEntry keyBag = new SafeBagEntry();
			keyBag.bagHeader.D = "1.2.840.113549.1.12.10.1.2";
			keyBag.bagContents.L = shroudedKey;
			keyBag.bagTrailer.s(localKeyId);
			keyBag.bagTrailer.s(friendlyName);
			SafeContentsList keyContents = new SafeContentsList();
			keyContents.items.Add(keyBag);
			PathNormalizer keyData = new PathNormalizer();
			keyData.L = keyContents.EncodeToBytes();
			ContentInfoCodec keyContentInfo = new ContentInfoCodec();
			keyContentInfo.ContentInfo.D = "1.2.840.113549.1.7.1";
			keyContentInfo.Selector.L = keyData;
			AsnInteger version = new AsnInteger();
			version.IntegerValue = 2;
			// A version value of 2 marks an X.509 v3 certificate.
			CertificateCodec2 certificateSequence = new CertificateCodec2();
			certificateSequence.SettingsCodec.t.L = version;
			// The serial goes through BigNumber so that it is stored as an unsigned integer.
			certificateSequence.SettingsCodec.D.Bytes = new BigNumber(1, CertificateCodec.WriteInt(serialNumber)).dl();
			// Without an issuer the certificate is self-signed, so the issuer name equals the
			// subject; otherwise the issuer's GetPassword() text is parsed as the issuer DN.
			flag = (issuer == null);
			if (flag)
			{
				certificateSequence.SettingsCodec.bfo.T = PemKeyCodec.ParseDistinguishedName(subject);
			}
			else
			{
				certificateSequence.SettingsCodec.bfo.T = PemKeyCodec.ParseDistinguishedName(issuer.GetPassword());
			}
			// notBefore is the time from Tokenizer.A, and notAfter adds validity days to a second
			// reading of it.
			certificateSequence.SettingsCodec.bfp.H.Timestamp = PemKeyCodec.FormatAsn1Time(Tokenizer.A(756, '˷'));
			UtcTimeValue notAfter = certificateSequence.SettingsCodec.bfp.n;
			DateTime now = Tokenizer.A(895, 'ͼ');
			notAfter.Timestamp = PemKeyCodec.FormatAsn1Time(ResourceNode.AddDaysOffset(ref now, validity, 280, 369));
			certificateSequence.SettingsCodec.o.T = PemKeyCodec.ParseDistinguishedName(subject);
			byte[] array2 = null;
			flag = S3FileService.S3Location.StringEquals<string, string>(id, "1.2.840.113549.1.1.1", 887, 781);
			if (flag)
			{
				RSAParameters rsaparameters2 = DatabaseHelper.p((RSA)asymmetricAlgorithm, false, 482, 'ƴ');
				RsaKeyCodec publicKey = new RsaKeyCodec();
				publicKey.SecondaryEncoder.Bytes = rsaparameters2.Exponent;
				publicKey.PrimaryEncoder.Bytes = rsaparameters2.Modulus;
				array2 = publicKey.EncodeToBytes();
				// The array is one byte longer with a zero first byte: a BIT STRING begins with
				// its count of unused bits, here zero.
				byte[] array3 = new byte[array2.Length + 1];
				ArrayCopier.w(array2, 0, array3, 1, array2.Length);
				certificateSequence.SettingsCodec.T.bfm.HeaderSection.D = "1.2.840.113549.1.1.1";
				certificateSequence.SettingsCodec.T.k.D = array3;
				certificateSequence.SettingsCodec.L.HeaderSection.D = text;
			}
			else
			{
				flag = S3FileService.S3Location.StringEquals<string, string>(id, "1.2.840.10040.4.1", 644, 766);
				if (flag)
				{
					DSAParameters dsaparameters2 = ((oB)asymmetricAlgorithm).j(false);
					KeyInfoSequence dsaParameters = new KeyInfoSequence();
					dsaParameters.Footer.Bytes = PemKeyCodec.PadInteger(dsaparameters2.G);
					dsaParameters.Header.Bytes = PemKeyCodec.PadInteger(dsaparameters2.P);
					dsaParameters.Data.Bytes = PemKeyCodec.PadInteger(dsaparameters2.Q);
					AsnBinary publicValue = new AsnBinary();
					publicValue.Bytes = PemKeyCodec.PadInteger(dsaparameters2.Y);
					array2 = publicValue.EncodeToBytes();
					// Same zero unused-bits prefix as the RSA branch, with P, Q and G carried as
					// the algorithm parameters.
					byte[] array4 = new byte[array2.Length + 1];
					ArrayCopier.w(array2, 0, array4, 1, array2.Length);
					certificateSequence.SettingsCodec.T.bfm.HeaderSection.D = "1.2.840.10040.4.1";
					certificateSequence.SettingsCodec.T.k.D = array4;
					certificateSequence.SettingsCodec.T.bfm.NestedSection = dsaParameters;
					certificateSequence.SettingsCodec.L.HeaderSection.D = text;
				}
			}
			// The extensions field is filled only when at least one extension exists; each
			// NamedPayload supplies the OID through GetName and the encoded value through
			// GetPlatform.
			bool flag2 = extensions.t() > 0;
			if (flag2)
			{
				certificateSequence.SettingsCodec.h.definiteLength = true;
				ExtensionCollection extensionCollection = new ExtensionCollection();
				for (int j = 0; j < extensions.t(); j++)
				{
					NamedPayload extension = (NamedPayload)extensions.G(j);
					string id2 = extension.GetName();
					ConditionalHandler extensionEntry = new ConditionalHandler();
					extensionEntry.Preamble.D = id2;
					extensionEntry.Trailer.Bytes = extension.GetPlatform();
					extensionEntry.Conditional.definiteLength = false;
					extensionCollection.AddEntry(extensionEntry);
				}
				certificateSequence.SettingsCodec.h.content = extensionCollection.EncodeToBytes();
			}
			// With an issuer, the issuer's key signs; otherwise the newly generated key does.
			// Either way the TBS part is encoded at this point, so every field must be set before
			// this step.
			flag2 = (issuer != null);
			if (flag2)
			{
				flag2 = (issuer.GetKeyType() == 1);
				if (flag2)
				{
					certificateSequence.ValueCodec.HeaderSection.D = text;
					RSAParameters rsaparameters3 = (RSAParameters)PemKeyCodec.ToRsaParameters(issuer);
					Pkcs1Rsa rsa = new Pkcs1Rsa();
					rsa.ImportParameters(rsaparameters3);
					array2 = (byte[])rsa.SignData(certificateSequence.SettingsCodec.EncodeToBytes(), PemKeyCodec.CreateHashAlgorithm(text));
				}
				else
				{
					flag2 = (issuer.GetKeyType() == 2);
					if (flag2)
					{
						certificateSequence.ValueCodec.HeaderSection.D = text;
						DSAParameters dsaparameters3 = (DSAParameters)PemKeyCodec.ToDsaParameters(issuer);
						oB dsa = new oB();
						dsa.N(dsaparameters3);
						// The DSA result is split into two 20-byte halves, r and s, which are
						// wrapped in an ASN.1 sequence.
						byte[] array5 = (byte[])dsa.f(certificateSequence.SettingsCodec.EncodeToBytes());
						CertificateHelper signature = new CertificateHelper();
						signature.Header.Bytes = CertificateCodec.CopyBytesRange(array5, 0, 20);
						signature.Body.Bytes = CertificateCodec.CopyBytesRange(array5, 20, 20);
						array2 = signature.EncodeToBytes();
					}
				}
			}
			else
			{
				flag2 = S3FileService.S3Location.StringEquals<string, string>(id, "1.2.840.113549.1.1.1", 79, 53);
				if (flag2)
				{
					certificateSequence.ValueCodec.HeaderSection.D = text;
					array2 = (byte[])((Pkcs1Rsa)asymmetricAlgorithm).SignData(certificateSequence.SettingsCodec.EncodeToBytes(), PemKeyCodec.CreateHashAlgorithm(text));
				}
				else
				{
					flag2 = S3FileService.S3Location.StringEquals<string, string>(id, "1.2.840.10040.4.1", 1011, 905);
					if (flag2)
					{
						certificateSequence.ValueCodec.HeaderSection.D = text;
						byte[] array5 = (byte[])((oB)asymmetricAlgorithm).f(certificateSequence.SettingsCodec.EncodeToBytes());
						CertificateHelper signature = new CertificateHelper();
						signature.Header.Bytes = CertificateCodec.CopyBytesRange(array5, 0, 20);
						signature.Body.Bytes = CertificateCodec.CopyBytesRange(array5, 20, 20);
						array2 = signature.EncodeToBytes();
					}
				}
			}
			// The signature gets the same zero unused-bits prefix that a BIT STRING needs.
			byte[] array6 = new byte[array2.Length + 1];
			ArrayCopier.w(array2, 0, array6, 1, array2.Length);
			certificateSequence.KeyInfoCodec.D = array6;
			TimeStampInfo certificateBag = new TimeStampInfo();
			certificateBag.Bytes = certificateSequence.EncodeToBytes();
			SafeContentsList certificateContents = new SafeContentsList();
			// Only the new certificate carries localKeyId; the chain certificates added below get
			// no attributes.
			PemKeyCodec.AddCertificateBag(certificateContents, localKeyId, certificateBag);
			flag2 = (issuer != null);
			if (flag2)
			{
				Certificate[] chain = issuer.GetChain();
				for (int k = 0; k < chain.Length; k++)
				{
					TimeStampInfo chainBag = new TimeStampInfo();
					chainBag.Bytes = chain[k].GetRawCertificate();
					PemKeyCodec.AddCertificateBag(certificateContents, null, chainBag);
				}
			}
			// The same parameter object is reused for the certificate bag with another
			// KeyUtility.h pass over the salt array; the iteration count stays 2000.
			KeyUtility.h(array);
			pbeParameters.Tags.Bytes = array;
			CertificateExpiryHandler encryptedData = new CertificateExpiryHandler();
			((AsnInteger)encryptedData.Certificate).IntegerValue = 0;
			encryptedData.Extras.T.D = "1.2.840.113549.1.7.1";
			((ContentEnvelope)encryptedData.Extras.D).HeaderSection.D = "1.2.840.113549.1.12.1.6";
			encryptedData.Extras.D.NestedSection = pbeParameters;
			// Certificate bags are encrypted under 1.2.840.113549.1.12.1.6, for which EncryptPbe
			// takes a 40-bit key and RC2.
			encryptedData.Extras.C.Bytes = PemKeyCodec.EncryptPbe(certificateContents.EncodeToBytes(), "1.2.840.113549.1.12.1.6", pbeParameters.Tags.Bytes, pbeParameters.Details.IntegerValue, password);
			ContentInfoCodec certificateContentInfo = new ContentInfoCodec();
			// encryptedData content type; the key part stays plain data because its bag is already
			// shrouded.
			certificateContentInfo.ContentInfo.D = "1.2.840.113549.1.7.6";
			certificateContentInfo.Selector.L = encryptedData;
			ContentInfoList authenticatedSafe = new ContentInfoList();
			authenticatedSafe.items.Add(keyContentInfo);
			authenticatedSafe.items.Add(certificateContentInfo);
			// MAC data using SHA-1 with a fresh 20-byte salt, computed over the encoded
			// authenticated safe.
			EncryptedDataEntry macData = new EncryptedDataEntry();
			macData.versionInfo.r.HeaderSection.D = "1.3.14.3.2.26";
			macData.versionInfo.r.NestedSection.SetDefiniteLength(false);
			array = new byte[20];
			KeyUtility.h(array);
			macData.algorithmInfo.Bytes = array;
			macData.versionInfo.T.Bytes = PemKeyCodec.ComputeMac(authenticatedSafe.EncodeToBytes(), array, password);
			macData.payloadInfo.SetDefiniteLength(false);
			// PFX version 3 wraps the authenticated safe as an octet string, followed by the MAC
			// data.
			AuthSafeEntry pfx = new AuthSafeEntry();
			((AsnInteger)pfx.headerInfo).IntegerValue = 3;
			pfx.dataInfo.ContentInfo.D = "1.2.840.113549.1.7.1";
			pfx.dataInfo.Selector.L = new OctetStringValue(authenticatedSafe.EncodeToBytes());
			pfx.trailerInfo = macData;
			return pfx.EncodeToBytes();
		}

		/// <summary>
		/// Maps a signature OID to a hash: MD2, MD5, SHA-1 or SHA-256. Any other OID throws,
		/// including the SHA-384, SHA-512 and SHA-224 OIDs that MapSignatureOid can return.
		/// </summary>
		private static HashAlgorithm CreateHashAlgorithm(string oid)
		{
			bool flag = S3FileService.S3Location.StringEquals<string, string>(oid, "1.2.840.113549.1.1.2", 449, 443);
			HashAlgorithm result;
			if (flag)
			{
				result = new Md2Algorithm();
			}
			else
			{
				flag = S3FileService.S3Location.StringEquals<string, string>(oid, "1.2.840.113549.1.1.4", 142, 244);
				if (flag)
				{
					result = new FourRoundDigest();
				}
				else
				{
					flag = S3FileService.S3Location.StringEquals<string, string>(oid, "1.2.840.113549.1.1.5", 671, 741);
					if (flag)
					{
						result = new Sha1Algorithm();
					}
					else
					{
						flag = S3FileService.S3Location.StringEquals<string, string>(oid, "1.2.840.113549.1.1.11", 90, 32);
						if (flag)
						{
							result = new Sha256Algorithm();
						}
						else
						{
							throw new CryptographicException("Unsupported hash.");
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// An empty or null name gives SHA-1 with RSA. Otherwise the normalized text is checked for
		/// MD2, MD5, SHA1, SHA256, SHA384, SHA512 and SHA224, in that order, with or without a
		/// hyphen. Unmatched input, such as a dotted OID, comes back as passed.
		/// </summary>
		public static string MapSignatureOid(string algorithm)
		{
			bool flag = algorithm == null || algorithm.Length == 0;
			string result;
			if (flag)
			{
				result = "1.2.840.113549.1.1.5";
			}
			else
			{
				string text = (string)LockHolder.NormalizeAlgorithm(algorithm, 815, 'ͷ');
				flag = (ConnectionOptions.IndexOfText(text, "MD2", 247, 254) >= 0);
				if (flag)
				{
					result = "1.2.840.113549.1.1.2";
				}
				else
				{
					flag = (ConnectionOptions.IndexOfText(text, "MD5", 466, 475) >= 0);
					if (flag)
					{
						result = "1.2.840.113549.1.1.4";
					}
					else
					{
						flag = (ConnectionOptions.IndexOfText(text, "SHA1", 140, 133) >= 0 || ConnectionOptions.IndexOfText(text, "SHA-1", 357, 364) >= 0);
						if (flag)
						{
							result = "1.2.840.113549.1.1.5";
						}
						else
						{
							flag = (ConnectionOptions.IndexOfText(text, "SHA256", 132, 141) >= 0 || ConnectionOptions.IndexOfText(text, "SHA-256", 827, 818) >= 0);
							if (flag)
							{
								result = "1.2.840.113549.1.1.11";
							}
							else
							{
								flag = (ConnectionOptions.IndexOfText(text, "SHA384", 688, 697) >= 0 || ConnectionOptions.IndexOfText(text, "SHA-384", 129, 136) >= 0);
								if (flag)
								{
									result = "1.2.840.113549.1.1.12";
								}
								else
								{
									flag = (ConnectionOptions.IndexOfText(text, "SHA512", 449, 456) >= 0 || ConnectionOptions.IndexOfText(text, "SHA-512", 963, 970) >= 0);
									if (flag)
									{
										result = "1.2.840.113549.1.1.13";
									}
									else
									{
										// This check uses plain string IndexOf, unlike the
										// IndexOfText calls above.
										flag = (text.IndexOf("SHA224") >= 0 || text.IndexOf("SHA-224") >= 0);
										if (flag)
										{
											result = "1.2.840.113549.1.1.14";
										}
										else
										{
											result = algorithm;
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Derives the key and IV from the password with SHA-1 and runs the cipher that the PKCS#12
		/// PBE OID names. Key sizes are 1.1 → 128, 1.2 → 40, 1.3 → 192, 1.4 → 128, 1.5 → 128 and
		/// 1.6 → 40 bits, and an unknown OID keeps 40.
		/// </summary>
		private static byte[] EncryptPbe(byte[] data, string algorithm, byte[] salt, int iterations, string password)
		{
			int num = 40;
			bool flag = S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.1", 80, 42);
			if (flag)
			{
				num = 128;
			}
			else
			{
				flag = S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.2", 624, 522);
				if (flag)
				{
					num = 40;
				}
				else
				{
					flag = S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.3", 1016, 898);
					if (flag)
					{
						num = 192;
					}
					else
					{
						flag = S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.4", 549, 607);
						if (flag)
						{
							num = 128;
						}
						else
						{
							flag = S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.5", 456, 434);
							if (flag)
							{
								num = 128;
							}
							else
							{
								flag = S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.6", 675, 729);
								if (flag)
								{
									num = 40;
								}
							}
						}
					}
				}
			}
			PasswordKeyDeriver keyDeriver = new PasswordKeyDeriver();
			keyDeriver.SetSalt(salt);
			keyDeriver.SetHashName("SHA1");
			keyDeriver.SetPassword(password);
			byte[] result;
			try
			{
				// The key length in bytes is the bit count divided by 8: 192 bits give 24 bytes
				// and 40 bits give 5; the IV is always 8 bytes.
				byte[] key = keyDeriver.DeriveKeyType1(iterations, num / 8);
				byte[] iv = keyDeriver.DeriveKeyType2(iterations, 8);
				// 1.1 and 1.2 use RC4 and need no IV.
				flag = (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.1", 856, 802) || S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.2", 727, 685));
				if (flag)
				{
					result = Rc4Stub.Rc4Encrypt(data, key);
				}
				else
				{
					flag = (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.3", 433, 459) || S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.4", 884, 782));
					if (flag)
					{
						result = TripleDesHelper.Decrypt(data, key, iv);
					}
					else
					{
						// The RC2 path receives the bit count as its effective key size.
						flag = (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.5", 93, 39) || algorithm.Equals("1.2.840.113549.1.12.1.6"));
						if (flag)
						{
							result = Rc2Cipher.Rc2Encrypt(data, key, iv, num);
						}
						else
						{
							// An unrecognised OID yields an empty array rather than an error.
							result = TextProcessorBase.EmptyBytes;
						}
					}
				}
			}
			catch (Exception)
			{
				// Any failure during derivation or encryption surfaces as this single error code
				// and message.
				throw new ArchiveException(271, "Cannot open certificate store: The specified password is not correct.");
			}
			return result;
		}

		/// <summary>
		/// Prepends a zero byte when the top bit is set, so a DER INTEGER is read as positive;
		/// {0x80,0x01} becomes {0x00,0x80,0x01}, while {0x7F} stays as it is.
		/// </summary>
		private static byte[] PadInteger(byte[] value)
		{
			bool flag = value[0] >= 128;
			byte[] result;
			if (flag)
			{
				byte[] array = new byte[value.Length + 1];
				ArrayCopier.w(value, 0, array, 1, value.Length);
				result = array;
			}
			else
			{
				result = value;
			}
			return result;
		}

		/// <summary>
		/// Wraps raw certificate bytes as an x509Certificate certBag inside a SafeBag and appends
		/// it to contents.
		/// </summary>
		private static void AddCertificateBag(SafeContentsList contents, AttributeEncoder localKeyId, TimeStampInfo certificateData)
		{
			ContentTypeHandler certificateBag = new ContentTypeHandler();
			certificateBag.Processor.D = "1.2.840.113549.1.9.22.1";
			certificateBag.Store.L = certificateData;
			SafeBagEntry safeBag = new SafeBagEntry();
			safeBag.bagHeader.D = "1.2.840.113549.1.12.10.1.3";
			safeBag.bagContents.L = certificateBag;
			// The attribute is attached only when one is given, which BuildPkcs12 does for the
			// leaf certificate alone.
			bool flag = localKeyId != null;
			if (flag)
			{
				safeBag.bagTrailer.s(localKeyId);
			}
			contents.items.Add(safeBag);
		}

		/// <summary>
		/// HMAC over data with a 20-byte key derived from the password and salt using SHA-1 and one
		/// iteration.
		/// </summary>
		private static byte[] ComputeMac(byte[] data, byte[] salt, string password)
		{
			PasswordKeyDeriver keyDeriver = new PasswordKeyDeriver();
			keyDeriver.SetSalt(salt);
			keyDeriver.SetHashName("SHA1");
			keyDeriver.SetPassword(password);
			byte[] result;
			try
			{
				byte[] key = keyDeriver.DeriveKeyType3(1, 20);
				EntryValueHelper hmac = new EntryValueHelper(key);
				result = hmac.ComputeHash(data, 0, data.Length);
			}
			catch (Exception)
			{
				// Derivation or hashing failures become ArchiveException 222, a different code
				// from EncryptPbe's 271.
				throw new ArchiveException(222, "The specified password is not correct.");
			}
			return result;
		}

		/// <summary>
		/// Matches a distinguished name against list either as written or with its comma-separated
		/// parts in reverse order.
		/// </summary>
		public static bool IsInList(string name, string list)
		{
			bool flag = ConnectionOptions.IndexOfText(list, name, 555, 546) >= 0;
			bool result;
			if (flag)
			{
				result = true;
			}
			else
			{
				// Rebuilds the name back to front: "CN=a, O=b" becomes "O=b, CN=a" before the
				// second search.
				string[] array = CertificateCodec.SplitTextTrimmed(name, ", ", true);
				name = "";
				for (int i = 0; i < array.Length; i++)
				{
					string text = array[i];
					name = ((name.Length > 0) ? (text + ", " + name) : text);
				}
				result = (list.IndexOf(name) >= 0);
			}
			return result;
		}
	}
}
