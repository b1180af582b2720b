/*
 * Encodes and decodes certificate and key material. It parses PEM blocks and distinguished names,
 * exports RSA and DSA key parameters from certificates, and encrypts or decrypts PEM and
 * password-protected payloads. It can also build a whole PKCS#12 file around a freshly generated
 * key pair. The static constructor fills the shared tables and regular expressions that
 * ParseDistinguishedName, GetOidName and DecryptPemPayload read. ExportPkcs12 is the longest path:
 * it generates a key and wraps it in an encrypted PKCS#8 bag, builds and signs a certificate using
 * ParseDistinguishedName, FormatUtcTime and PadPositive, encrypts the certificate bags and seals
 * the result with a password MAC.
 */
namespace SyleNia
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Security.Cryptography;

	/// <summary>
	/// All members are static, and the class keeps no per-instance state.
	/// </summary>
	internal sealed class PemCodec
	{
		public const int CodeRk0 = 0;
		public const int CodeRl1 = 1;
		public const int Code2   = 2;
		public const int Code3   = 3;
		public const int Code4   = 4;
		public const int Code5   = 5;
		public const int Code6   = 6;
		public const int Code7   = 7;
		public const int Code8   = 8;
		public const int Code9   = 9;
		public const int Code10  = 10;
		public const int Code11  = 11;
		public const int Code12  = 12;
		public const int Code13  = 13;

		public const int MinusOne = -1;
		public const int Flag0    = 0;
		public const int Flag1    = 1;
		public const int Flag2    = 2;
		public const int AllBits  = 255;

		public const int Usage0  = 0;
		public const int Usage1  = 1;
		public const int Usage2  = 2;
		public const int Usage3  = 3;
		public const int Usage4  = 4;
		public const int Usage5  = 5;
		public const int Usage6  = 6;
		public const int Usage7  = 7;
		public const int Usage8  = 8;
		public const int Usage9  = 9;
		public const int Usage10 = 10;

		public const string NewLinePattern    = "(?:\\r\\n|\\r|\\n)";
		public const string WhitespacePattern = "[ \\t]";
		public const string Base64Pattern     = "[a-zA-Z0-9+/]+={0,2}";

		/// <summary>
		/// Paired by index with KeyUsageNames: mask 128 goes with "Digital Signatures" and mask 1
		/// with "Encryption Only", eight entries each.
		/// </summary>
		public static int[] KeyUsageBitMasks;
		public static string[] KeyUsageNames;

		public static string PrivateKeyPemPattern;
		public static string PemHeaderPattern;
		public static string SshPublicKeyPattern;

		public static AttributePattern PrivateKeyRegex;
		public static AttributePattern PemHeaderRegex;
		public static AttributePattern SshKeyRegex;

		/// <summary>
		/// Maps dotted attribute OIDs to short distinguished-name labels. GetOidName reads it
		/// forward, and GetOidForName scans it in reverse to turn a label back into an OID.
		/// </summary>
		protected internal static ExtendedHashtable OidNames;

		static PemCodec()
		{
			AsnResolverElement.RegisterResolver();
			KeyUsageBitMasks = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };
			KeyUsageNames = new string[] {
				"Digital Signatures"     ,
				"Key Authentication"     ,
				"Key Encryption"         ,
				"Data Encryption"        ,
				"Key Agreement"          ,
				"Certificate Signing"    ,
				"Key Signing"            ,
				"Encryption Only"
			};

			// The BEGIN line's dashes (group 2) and label (group 3) are referenced again on the
			// END line, so both lines must match. Header lines of the form "Name: value" fall in
			// group 8, and the base64 body lines in group 9, which DecryptPemPayload reads.
			PrivateKeyPemPattern = ClientHelpers.JoinObjects(new object[] {
				"((-{4,5})[ \\t]?BEGIN ((((.+) (PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\",
				2,
				")(?:\\r\\n|\\r|\\n)*((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:\\r\\n|\\r|\\n)*((?:[a-zA-Z0-9+/]+={0,2}(?:\\r\\n|\\r|\\n)+)+)(\\",
				2,
				"[ \\t]?END \\",
				3,
				"[ \\t]?\\",
				2,
				")(?:\\r\\n|\\r|\\n)*"
			}, 551, 585);
			// Group 1 is the header name and group 2 its value. A value may continue onto further
			// lines when a line ends with a backslash.
			PemHeaderPattern =
			    "([^: \\t\\r\\n]+)[ \\t]*:((?:[^\\\\\\r\\n]*(?:[ \\t]*\\\\(?:\\r\\n|\\r|\\n))*)+)(?:\\r\\n|\\r|\\n)";
			// Group 1 is rsa or dsa, group 2 the base64 key blob, and group 3 the optional
			// trailing comment.
			SshPublicKeyPattern = 
			    "ssh-(rsa|dsa) ([a-zA-Z0-9+/]+={0,2})(?: (.*))?";

			PrivateKeyRegex = new AttributePattern(PrivateKeyPemPattern, 6);
			PemHeaderRegex = new AttributePattern(PemHeaderPattern, 6);
			SshKeyRegex = new AttributePattern(SshPublicKeyPattern, 6);

			OidNames = new ExtendedHashtable();
			// The ten labels are all distinct, so the reverse lookup in GetOidForName can match at
			// most one entry.
			SystemHelpers2.SetDictionaryValue(OidNames, "1.2.840.113549.1.9.1", "E");
			SystemHelpers2.SetDictionaryValue(OidNames, "2.5.4.3", "CN");
			SystemHelpers2.SetDictionaryValue(OidNames, "2.5.4.6", "C");
			SystemHelpers2.SetDictionaryValue(OidNames, "2.5.4.7", "L");
			SystemHelpers2.SetDictionaryValue(OidNames, "2.5.4.8", "S");
			SystemHelpers2.SetDictionaryValue(OidNames, "2.5.4.9", "STREET");
			SystemHelpers2.SetDictionaryValue(OidNames, "2.5.4.10", "O");
			SystemHelpers2.SetDictionaryValue(OidNames, "2.5.4.11", "OU");
			SystemHelpers2.SetDictionaryValue(OidNames, "2.5.4.12", "T");
			SystemHelpers2.SetDictionaryValue(OidNames, "2.5.4.17", "PostalCode");
		}
		
		public static string GetOidName(string oid)
		{
			return (string)SystemHelpers2.GetDictionaryValue(OidNames, oid);
		}

		/// <summary>
		/// Walks the text one character at a time, switching between attribute-name mode and value
		/// mode. Spaces are dropped only from names. Double quotes group a value and are not kept,
		/// and an unquoted comma ends a field. For example, "CN=Test, O=Org" yields two entries: CN
		/// "Test" and O "Org", because the space after the comma is skipped while reading the name.
		/// </summary>
		public static NameSequence ParseDistinguishedName(string s)
		{
			NameSequence name = new NameSequence();
			StringBuilderWrapper attName = new StringBuilderWrapper();
			StringBuilderWrapper val = new StringBuilderWrapper();
	
			bool bReadingAttr = true;
			bool bInQuotes = false;
			bool bComplete = false;
			
			for (int n = 0; n < s.Length; n++)
			{
				char c = CharAt.Get<string>(s, n, 259, 'ū');
				if (bReadingAttr)
				{
					if (c == '=') // switch to reading value
						bReadingAttr = false;
					else if (c != ' ') // ignore spaces
						attName.AppendChar(c);
				}
				else // reading value part
				{
					if (bInQuotes)
					{
						if (c == '"') // end of quoted text
							bInQuotes = false;
						else
							val.AppendChar(c);
					}
					else
					{
						if (c == '"') // start reading quoted
							bInQuotes = true;
						else if (c == ',') // end of field, switch to next field
						{
							bReadingAttr = true;
							bComplete = true;
						}
						else // read unquoted char
							val.AppendChar(c);
					}
					
					// The end-of-string check sits only in value mode. Input that ends while a
					// name is still being read adds nothing for that field: "CN=A, O" drops the
					// "O", and "CN=" yields no entry at all.
					if (n == CharReader.GetStringLength<string>(s, 4, 'E') - 1) // end of string reached
						bComplete = true;
						
					if (bComplete)
					{
						RelativeDistinguishedName att = new RelativeDistinguishedName();
						string id = GetOidForName(OtherPrimeInfo.ToText<object>(attName, 'į', 351));
						att.AttributeTypeValue.Oid = id;
						att.Attribute.Tag = GetStringType(id);
						att.Attribute.Payload = ByteArrayHelper.StringToBytes(OtherPrimeInfo.ToText<object>(val, 'ˎ', 702));
						// Each attribute becomes its own single-member set, so multi-valued sets
						// are never produced here.
						RdnSequence rdn = new RdnSequence();
						rdn.Add(att);
						name.Add(rdn);
						bComplete = false;
						// Fresh builders are needed so the next field does not inherit the
						// previous name or value.
						attName = new StringBuilderWrapper();
						val = new StringBuilderWrapper();
					}
				} // reading val			
			} // for
			return name;
		} // parse DN
		
		// Get OID from the name table, returns original string, if not found
		private static string GetOidForName(string name)
		{
			// Linear scan over every entry, comparing each stored label with the given name.
			IEnumerator keys = SystemHelpers2.GetKeysEnumerator(OidNames);
			while (keys.MoveNext())
			{
				string oid = (string)keys.Current;
				string shortName = (string)SystemHelpers2.GetDictionaryValue(OidNames, oid);
				if (OidMatcher.IsSame<string, string>(name, shortName, 1005, 908))
					return oid;
			}
			return name;
		}
		
		/// <summary>
		/// Chooses the ASN.1 string tag for an attribute value: 22 (IA5) for the four listed OIDs,
		/// such as the e-mail one, and 19, the PrintableString tag, for everything else, including
		/// CN.
		/// </summary>
		private static int GetStringType(string oid)
		{
			if (OidMatcher.IsSame<string, string>(oid, "1.2.840.113549.1.9.1", 371, 274)
			    || OidMatcher.IsSame<string, string>(oid, "0.9.2342.19200300.100.1.25", 294, 327) 
			    || OidMatcher.IsSame<string, string>(oid, "0.9.2342.19200300.100.1.3", 1004, 909)
			    || OidMatcher.IsSame<string, string>(oid, "1.2.840.113549.1.9.2", 655, 750))
				return 22; // IA5
			return 19;
		}
		
		/// <summary>
		/// Formats the fields of dt as they are, with no time zone conversion, and appends "Z".
		/// Years before 2050 use the two-digit form, for example "491231235959Z" for the end of
		/// 2049. From 2050 on, the four-digit form is used, as in "20500101000000Z".
		/// </summary>
		public static string FormatUtcTime(DateTime dt)
		{
			string utcTime = DsaKeyBase.JoinStrings<string, string>(
				dt.ToString("yyMMddHHmmss", MatchReader.GetInvariantFormatInfo(132, 205)), "Z", 623, 'ɛ');
			string generalizedTime = DsaKeyBase.JoinStrings<string, string>(
				dt.ToString("yyyyMMddHHmmss", MatchReader.GetInvariantFormatInfo(670, 727)), "Z", 353, 'ŕ');
			if (OtherPrimeInfos.GetYear(ref dt, 'ɔ', 632) >= 2050)
				return generalizedTime;
			return utcTime;
		}
		
		/// <summary>
		/// Returns null only when the certificate has neither key. Otherwise it returns a boxed
		/// RSAParameters, which callers must unbox with a cast.
		/// </summary>
		public static object ExportRsaParameters(X509Certificate3 cert)
		{
			IChainSource privateKey = (IChainSource)cert.CertificateDefaults();
			IChainFeeder publicKey = (IChainFeeder)cert.GetPublicKey();
			if (privateKey == null && publicKey == null)
				return null;

			RSAParameters parms = default(RSAParameters);
			// The public modulus and exponent are copied only when the certificate's container
			// name is non-empty.
			if (publicKey != null && CharReader.GetStringLength<string>(cert.GetContainerName(), 34, 'c') > 0)
			{
				parms.Modulus = GetBytes(publicKey.GetModulus());
				parms.Exponent = GetBytes(publicKey.GetPublicExponent());
			}
			// Runs after the public block, so a private key's modulus replaces any public one.
			if (privateKey != null && cert.HasPrivateKey())
			{
				parms.Modulus = GetBytes(privateKey.GetModulus());
				parms.D = GetBytes(privateKey.GetPrivateExponent());
				// The public exponent and CRT values are filled only when the private key exposes
				// them through this interface. Otherwise Exponent keeps whatever the public block
				// set, possibly nothing.
				IChainManager crt = privateKey as IChainManager;
				if (crt != null)
				{
					parms.Exponent = GetBytes(crt.GetPublicExponent());
					parms.P = GetBytes(crt.GetPrimeP());
					parms.Q = GetBytes(crt.GetPrimeQ());
					parms.DP = GetBytes(crt.GetPrimeExponentP());
					parms.DQ = GetBytes(crt.GetPrimeExponentQ());
					parms.InverseQ = GetBytes(crt.GetCrtCoefficient());
				}
			}
			return parms;		
		}
		
		public static object ExportDsaParameters(X509Certificate3 cert)
		{
			IChainBuilder privateKey = (IChainBuilder)cert.CertificateDefaults();
			IChainReader publicKey = (IChainReader)cert.GetPublicKey();
			if (privateKey == null && publicKey == null)
				return null;

			DSAParameters parms = default(DSAParameters);
			object iparms = null;
			if (publicKey != null && CharReader.GetStringLength<string>(cert.GetContainerName(), 277, 'Ŕ') > 0)
			{
				parms.Y = GetBytes(publicKey.GetPublicValue());
				iparms = publicKey.GetParameters();
			}
			if (privateKey != null && cert.HasPrivateKey())
			{
				parms.X = GetBytes(privateKey.GetPublicValue());
				iparms = privateKey.GetParameters();
			}
			// Domain values come from whichever key supplied iparms last, so the private key's
			// parameters win when both are present.
			IChainSet domain = iparms as IChainSet;
			if (domain != null)
			{
				parms.P = GetBytes(domain.GetPrime());
				parms.G = GetBytes(domain.GetGenerator());
				parms.Q = GetBytes(domain.GetSubprime());
			}
			return parms;		
		}
		
		/// <summary>
		/// A null number maps to a null array, leaving the matching struct field unset.
		/// </summary>
		private static byte[] GetBytes(BigNumber param)
		{
			if (null == param)
				return null;
			return param.ToByteArray();
		}

		/// <summary>
		/// Reads a whole file into one array sized from the file length. Each failure is reported
		/// as an SslChainException: 303 when the file cannot be opened, 305 for a read error or a
		/// short read.
		/// </summary>
		public static byte[] ReadAllFileBytes(string path)
		{
			FileStreamWrapper stream = null;
			try
			{
				stream = new FileStreamWrapper(path);
			}
			catch (IOException)
			{
				throw new SslChainException(303,
					WideKeyCipher.ConcatThree<string, string, string>("Could not open file (", path, ").", 256, 'ŏ'));
			}
			FileHandle file = new FileHandle(path);
			byte[] data = new byte[(int)file.Length];
			int read = 0;
			int total = 0;
			try
			{
				try
				{
					// Loops because one Read may return fewer bytes than asked. The loop stops
					// when the buffer is full or Read returns 0.
					while ((read = stream.Read(data, total, data.Length - total)) > 0 && total < data.Length)
						total += read;
				}
				catch (IOException)
				{
					throw new SslChainException(305,
						WideKeyCipher.ConcatThree<string, string, string>("Could not read file contents (", path, ").", 386, 'Ǎ'));
				}
			}
			finally
			{
				// Errors while closing are swallowed so they cannot replace the read result or the
				// exception already being thrown.
				try
				{
					stream.Close();
				}
				catch (IOException)
				{
				}
			}
			// Catches files that shrank, or that returned end-of-stream, before the expected
			// length was read.
			if (total < data.Length)
				throw new SslChainException(305,
					WideKeyCipher.ConcatThree<string, string, string>("Could not read file contents: reached unexpected EOF (", path, ").", 350, 'đ'));
			return data;
		}

		/// <summary>
		/// The digest is chosen by the algorithm argument, not fixed. Null or empty data returns ""
		/// without hashing.
		/// </summary>
		public static string ComputeSha1Hex(string algorithm, byte[] data)
		{
			if (data == null || data.Length == 0)
				return "";
			// A failure in creating or running the digest leaves this empty array in place instead
			// of throwing.
			byte[] hash = SessionBase.EmptyBytes;
			try
			{
				HashAlgorithm digest = HashFactory.Create<string>(algorithm, 587, 'ȩ') as HashAlgorithm;
				hash = HashComputer.ComputeHash<HashAlgorithm>(digest, data, 733, 643);
			}
			catch (Exception)
			{
			}
			return ByteArrayHelper.BytesToText(ByteArrayHelper.ToHexRange(8, hash, 0, hash.Length));
		}

		/// <summary>
		/// Input that does not match the PEM pattern is returned unchanged. Otherwise only the
		/// base64 body (group 9) is decoded, and any headers are ignored.
		/// </summary>
		protected internal static byte[] DecryptPemPayload(byte[] data)
		{
			MatchReader match = PrivateKeyRegex.Find(ByteArrayHelper.BytesToString(data));
			if (!match.HasMatch())
				return data;
			return TrimLeadingZero(ByteArrayHelper.FromBase64(match.GetGroupValue(9)));
		}

		/// <summary>
		/// Drops at most one byte. For example, {0x00, 0x30, ...} becomes {0x30, ...}, while data
		/// already passing the check is returned as is.
		/// </summary>
		public static byte[] TrimLeadingZero(byte[] data)
		{
			if (!ByteArrayHelper.HasNoLeadingZero(data))
				data = ByteArrayHelper.DropLeading(1, data);
			return data;
		}
		
		/// <summary>
		/// Reverses the PEM encryption given by a Proc-Type or DEK-Info pair. Only DES-EDE3-CBC and
		/// 3des-cbc are accepted. Every other algorithm name throws code 271, except null or
		/// "none", which return the data untouched.
		/// </summary>
		public static byte[] DecryptTripleDes(byte[] data, string passPhrase, 
			string proc, byte[] salt, bool encryptIV)
		{
			if ((proc != null) && !TextCodec.EqualsIgnoreCase(proc, "none"))
			{
				SymmetricAlgorithm sym = null;
				byte[] key = null;
				byte[] iv = null;
				if (OidMatcher.IsSame<string, string>(proc, "DES-EDE3-CBC", 235, 138) ||
					OidMatcher.IsSame<string, string>(proc, "3des-cbc", 694, 727))
				{
					key = new byte[24];
					// With encryptIV set, a separate 8-byte iv array is used. Otherwise the salt
					// doubles as the IV.
					if (encryptIV)
						iv = new byte[8];
					try
					{
						sym = BitMath.CreateCipher("3des");
					}
					catch (Exception e) 
					{
						throw new SslChainException(271, SslChainException.GetMessage(e));
					}
					BitMath.SetMode(sym, CipherMode.CBC);
				}
				else
					throw new SslChainException(271,
						WideKeyCipher.ConcatThree<string, string, string>(
							"Cannot open certificate store: unknown algorithm identifer \"", proc, "\".", 580, 'ȋ'));
				// No padding is removed, so the input length must be a multiple of 8 and any
				// padding bytes stay in the result.
				BitMath.SetPadding(sym, PaddingMode.None);
				try
				{
					PbeTransform param = new PbeTransform();
					param.SetPassword(passPhrase);
					param.SetSalt(salt);
					// Derives the 24-byte three-key key from the passphrase and salt.
					param.ProcessCore(0, key, null, encryptIV);
					
					// Create a decryptor.
					ICryptoTransform decryptor = 
						TimeRecord.CreateDecryptorFor<SymmetricAlgorithm>(sym, key, encryptIV ? iv : salt, 428, 'ƛ');
					// Decrypt the data.
					data = decryptor.TransformFinalBlock(data, 0, data.Length);
				}
				catch (Exception e) 
				{
					// Any failure in derivation or decryption is rethrown as code 271 with the
					// inner message.
					throw new SslChainException(271,
						WideKeyCipher.ConcatThree<string, string, string>(
							"Cannot open certificate store: could not decrypt data (",
							SslChainException.GetMessage(e), ").", 749, 'ʢ'));
				}
			}
			return data;
		}
		
		/// <summary>
		/// The iv serves both as the key-derivation salt and as the CBC IV. This lets
		/// DecryptTripleDes, called with that value as its salt and encryptIV false, undo the
		/// operation.
		/// </summary>
		public static byte[] EncryptTripleDes(
			byte[] data, string passPhrase, byte[] iv)
		{
			SymmetricAlgorithm sym = null;
			byte[] key = new byte[24];
			try
			{
				sym = BitMath.CreateCipher("3des");
			}
			catch (Exception e) 
			{
				throw new SslChainException(271, SslChainException.GetMessage(e));
			}
			BitMath.SetMode(sym, CipherMode.CBC);
			// PKCS7 always adds padding: 20 bytes become 24, and 16 bytes become 24.
			BitMath.SetPadding(sym, PaddingMode.PKCS7);
			try
			{
				PbeTransform param = new PbeTransform();
				param.SetPassword(passPhrase);
				param.SetSalt(iv);
				param.ProcessCore(0, key, null, false);
							
				// Create an encryptor.
				ICryptoTransform encryptor = 
					IntParser.CreateEncryptorFor<SymmetricAlgorithm>(sym, key, iv, 83, 'w');
				// Encrypt the data.
				data = encryptor.TransformFinalBlock(data, 0, data.Length);
			}
			catch (Exception e) 
			{
				throw new SslChainException(271,
					WideKeyCipher.ConcatThree<string, string, string>(
						"Could not encrypt data (", SslChainException.GetMessage(e), ").", 304, 'ſ'));
			}
			return data;
		}
		
		/// <summary>
		/// Encrypts the data and wraps it as PEM with a Proc-Type and DEK-Info header. The header
		/// carries the IV in hex so that a reader can pass it back as the salt.
		/// </summary>
		public static byte[] EncryptPemPayload(
			byte[] data, string label, string passPhrase)
		{
			byte[] iv = BitMath.CreateBytes(8);
			byte[] encryptedKey = 
				EncryptTripleDes(data, passPhrase, iv);
			string dekInfo = WideKeyCipher.ConcatThree<string, string, string>(
				"Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC,",
				ByteArrayHelper.BytesToString(ByteArrayHelper.ToHex(8, iv, true)),
				"\r\n\r\n", 50, '}');
			return ByteArrayHelper.ToPem(encryptedKey, label, 5, 64, dekInfo);
		}

		/// <summary>
		/// Fills a sequence with version 0 and the eight RSA integers in the order modulus, public
		/// exponent, private exponent, P, Q, DP, DQ, InverseQ. It then wraps the sequence in a
		/// PrivateKeyInfo under the RSA algorithm OID. All eight parameters must be present,
		/// because PadPositive reads the first byte of each.
		/// </summary>
		public static PrivateKeyInfo BuildRsaPublicKeyInfo(RSAParameters p1)
		{
			CertificateSequence key = new CertificateSequence();
			key.Version.length = 0;
			key.SerialNumber.content = PadPositive(p1.Modulus);
			key.Issuer.content = PadPositive(p1.Exponent);
			key.Validity.content = PadPositive(p1.D);
			key.Subject.content = PadPositive(p1.P);
			key.SubjectPublicKey.content = PadPositive(p1.Q);
			key.Extensions.content = PadPositive(p1.DP);
			key.Signature.content = PadPositive(p1.DQ);
			key.Trailer.content = PadPositive(p1.InverseQ);
			key.OtherPrimes.Implicit = false;
			
			PrivateKeyInfo result = new PrivateKeyInfo();
			result.Version.length = 0;
			result.PrivateKeyAlgorithm.Algorithm.Oid = "1.2.840.113549.1.1.1";
			result.PrivateKey.Payload2 = key.EncodeToBytes();
			result.Attributes.Implicit = true;
			return result;
		}
		
		/// <summary>
		/// P, Q and G go into the algorithm parameters, and X is encoded as the private key payload
		/// under the DSA OID.
		/// </summary>
		private static PrivateKeyInfo BuildDsaPrivateKeyInfo(DSAParameters p1)
		{
			FileInfoNode p = new FileInfoNode();
			p.FooterPart.content = PadPositive(p1.G);
			p.HeaderPart.content = PadPositive(p1.P);
			p.BodyPart.content = PadPositive(p1.Q);
			
			StreamControlHelper x = new StreamControlHelper();
			x.content = PadPositive(p1.X);
			
			PrivateKeyInfo result = new PrivateKeyInfo();
			result.Version.length = 0;
			result.PrivateKeyAlgorithm.Algorithm.Oid = "1.2.840.10040.4.1";
			result.PrivateKeyAlgorithm.Parameters = p;
			result.PrivateKey.Payload2 = x.EncodeToBytes();
			result.Attributes.Implicit = true;
			return result;
		}	
		
		/// <summary>
		/// Generates a new key pair and issues a certificate for it, then packages both as a
		/// password-protected PKCS#12 blob. The certificate is signed by the issuer's key when an
		/// issuer is given, and self-signed otherwise. The extensions list must not be null,
		/// because its count is read unconditionally.
		/// </summary>
		public static byte[] ExportPkcs12(string subject, int serialNumber, string passwd,
			int validityDays, X509Certificate3 issuer, EntryMetadata keyInfo, ObjectList extensions,
			int keySize, string signatureAlgorithm)
		{
			string keyEncAlgorithm = "1.2.840.113549.1.1.1";
			string sigAlgorithm = GetSignatureOid(signatureAlgorithm);
			
			// A DSA issuer or DSA key info switches both the key type and the signature to DSA
			// with SHA-1, overriding signatureAlgorithm.
			if ((issuer != null) && OidMatcher.IsSame<string, string>(issuer.GetKeyAlgorithmOid(), "X957_DSA", 650, 747))
			{
				keyEncAlgorithm = "1.2.840.10040.4.1";
				sigAlgorithm = "1.2.840.10040.4.3"; // DSA/SHA-1
			}
			else if ((keyInfo != null) && OidMatcher.IsSame<string, string>(keyInfo.GetLabel(), "X957_DSA", 637, 540))
			{
				keyEncAlgorithm = "1.2.840.10040.4.1";
				sigAlgorithm = "1.2.840.10040.4.3"; // DSA/SHA-1
			}
			
			AsymmetricAlgorithm k = null;
			PrivateKeyInfo keyBytes = null;
			
			if (OidMatcher.IsSame<string, string>(keyEncAlgorithm, "1.2.840.113549.1.1.1", 701, 732))
			{
				k = new PaddedRsaProvider();
				// The key size must be set before the parameter export, which returns the
				// generated key.
				AsymmetricHelper.SetKeySize<AsymmetricAlgorithm>(k, keySize, 218, '¿');
				RSAParameters parms = DigestAlgorithmSet.ExportRsaParameters<RSA>((PaddedRsaProvider)k, true, 522, 'Ȥ');
				keyBytes = BuildRsaPublicKeyInfo(parms);
			}
			else if (OidMatcher.IsSame<string, string>(keyEncAlgorithm, "1.2.840.10040.4.1", 494, 399))
			{
				k = new DsaManaged();
				AsymmetricHelper.SetKeySize<AsymmetricAlgorithm>(k, keySize, 743, 'ʂ');
				DSAParameters parms = ((DsaManaged)k).ExportParameters(true);
				keyBytes = BuildDsaPrivateKeyInfo(parms);
			}
			
			ControlBinder keyTemplate = new ControlBinder();
			byte[] salt = BitMath.CreateBytes(8);
			BitMath.FillRandom(salt);
			keyTemplate.Reader.Payload2 = salt;
			// An 8-byte salt and 2000 iterations are shared through keyTemplate by the key
			// encryption and, later, the outer certificate encryption.
			keyTemplate.Writer.length = 2000;

			// encrypt the key data.
			NumberFormatter encString = new NumberFormatter();
			encString.EncryptionAlgorithm.Algorithm.Oid = "1.2.840.113549.1.12.1.3";
			encString.EncryptionAlgorithm.Parameters = keyTemplate;
			// This OID makes ApplyPbeCipher use a 192-bit key, that is 24 bytes of triple DES.
			encString.EncryptedData.Payload2 = ApplyPbeCipher(keyBytes.EncodeToBytes(), "1.2.840.113549.1.12.1.3",
				keyTemplate.Reader.Payload2, keyTemplate.Writer.length, passwd);

			Pkcs12Attribute localKeyId = new Pkcs12Attribute();
			localKeyId.Algorithm.Oid = "1.2.840.113549.1.9.21";
			BinaryValue keyId = new BinaryValue();
			// The same localKeyId object is attached to the certificate bag in AddCertificateBag,
			// which links the key to its certificate.
			keyId.Payload2 = ByteArrayHelper.FromInt32(16777216);
			localKeyId.Parameters.Add(keyId);
			
			Pkcs12Attribute friendlyName = new Pkcs12Attribute();
			friendlyName.Algorithm.Oid = "1.2.840.113549.1.9.20";
			string aliasTxt = "";
			Random random = new Random();
			// The alias is 18 random numbers appended in turn to form the friendly name.
			for (int i = 0; i < 18; i++)
				aliasTxt = Deflate64Inflater.Concat<object, object>(aliasTxt,
					SecureRecord.NextValue<Random>(random, 0, 9, 905, 966), 63, 37);
			AsnElementBase alias = new AsnElementBase();
			// Tag 30 is the ASN.1 BMPString, which matches the UTF-16BE payload.
			alias.SetTag(30);
			alias.Payload = ByteArrayHelper.Encode(aliasTxt, "UTF-16BE");
			friendlyName.Parameters.Add(alias);

			SafeBagCodec keyBag = new SafeBagCodec();
			keyBag.Helper.Oid = "1.2.840.113549.1.12.10.1.2";
			keyBag.Tagged.Inner = encString;
			keyBag.Bags.Add(localKeyId);
			keyBag.Bags.Add(friendlyName);
			
			SafeContentsSequence keyContents = new SafeContentsSequence();
			Md5HmacKey.AppendToList<ArrayList, object>(keyContents.Bags, keyBag, 936, 909);
			ControlCodec2 keyData = new ControlCodec2();
			// The key contents are encoded here, before the salt is refilled at the
			// outer-encryption step, so that refill does not reach the key bag's bytes.
			keyData.Payload2 = keyContents.EncodeToBytes();
			ContentInfoCodec keyContentInfo = new ContentInfoCodec();
			keyContentInfo.Info.Oid = "1.2.840.113549.1.7.1";
			keyContentInfo.Content.Inner = keyData;

			// build the certificate.
			AsnLengthElement version = new AsnLengthElement();
			// Version value 2 marks a v3 certificate, which allows the extensions added below.
			version.length = 2;
			ContainerCodec cert = new ContainerCodec();
			cert.Body.VersionTag.Inner = version;
			// Sign 1 keeps the serial positive even when its top bit is set.
			cert.Body.SerialNumber.content = new BigNumber(1, ByteArrayHelper.FromInt32(serialNumber)).ToByteArray();
			if (issuer == null)
				cert.Body.Issuer.content = ParseDistinguishedName(subject);
			else
				cert.Body.Issuer.content = ParseDistinguishedName(issuer.GetFriendlyName());
			cert.Body.PublicKey.NotBefore.Timestamp = FormatUtcTime(BerStream.GetCurrentUtc('Ε', 933));
			DateTime now = BerStream.GetCurrentUtc('¨', 152);
			// NotAfter is the current UTC time plus validityDays days, formatted by FormatUtcTime.
			cert.Body.PublicKey.NotAfter.Timestamp = FormatUtcTime(CredentialsForm.ComputeDate(ref now, validityDays, 'Ĵ', 380));
			cert.Body.Subject.content = ParseDistinguishedName(subject);
			
			byte[] encoded = null;
			if (OidMatcher.IsSame<string, string>(keyEncAlgorithm, "1.2.840.113549.1.1.1", 252, 157))
			{
				RSAParameters parms = DigestAlgorithmSet.ExportRsaParameters<RSA>((PaddedRsaProvider)k, false, 975, 'ϡ');
				RsaKeyCodec publicKey = new RsaKeyCodec();
				publicKey.SecondSegment.content = PadPositive(parms.Exponent);
				publicKey.FirstSegment.content = PadPositive(parms.Modulus);
				encoded = publicKey.EncodeToBytes();
				// The extra leading zero byte is the BIT STRING unused-bits count.
				byte[] keyBits = new byte[encoded.Length + 1];
				ArrayUtil.Copy(encoded, 0, keyBits, 1, encoded.Length);
				cert.Body.SubjectPublicKey.KeyAlgorithm.Algorithm.Oid = "1.2.840.113549.1.1.1";
				cert.Body.SubjectPublicKey.KeyData.Bits = keyBits;
				cert.Body.Signature.Algorithm.Oid = sigAlgorithm;
			}
			else if (OidMatcher.IsSame<string, string>(keyEncAlgorithm, "1.2.840.10040.4.1", 302, 335))
			{
				DSAParameters parms = ((DsaManaged)k).ExportParameters(false);
				FileInfoNode p = new FileInfoNode();
				p.FooterPart.content = PadPositive(parms.G);
				p.HeaderPart.content = PadPositive(parms.P);
				p.BodyPart.content = PadPositive(parms.Q);
				AsnOctetElement y = new AsnOctetElement();
				y.content = PadPositive(parms.Y);
				encoded = y.EncodeToBytes();
				byte[] keyBits = new byte[encoded.Length + 1];
				ArrayUtil.Copy(encoded, 0, keyBits, 1, encoded.Length);
				cert.Body.SubjectPublicKey.KeyAlgorithm.Algorithm.Oid = "1.2.840.10040.4.1";
				cert.Body.SubjectPublicKey.KeyData.Bits = keyBits;
				cert.Body.SubjectPublicKey.KeyAlgorithm.Parameters = p;
				cert.Body.Signature.Algorithm.Oid = sigAlgorithm;
			}
			
			// Each extension supplies its OID as text and its encoded value as bytes, and each is
			// written as non-critical.
			if (extensions.GetCount() > 0)
			{
				cert.Body.Extensions.Implicit = true;
				SerializerList extensionList = new SerializerList();
				for (int i = 0; i < extensions.GetCount(); i++)
				{
					NamedBlob extension = (NamedBlob)extensions.GetValue(i);
					string oid = extension.GetText();
					CompositeSerializer entry = new CompositeSerializer();
					entry.Header.Oid = oid;
					entry.Footer.Payload2 = extension.GetBytes();
					entry.OptionalBody.Implicit = false;
					extensionList.AddSerializer(entry);
				}
				cert.Body.Extensions.Payload = extensionList.EncodeToBytes();
			}
			
			// sign the certificate.
			if (issuer != null)
			{
				if (issuer.GetKeyAlgorithmType() == 1)
				{
					cert.Identity.Algorithm.Oid = sigAlgorithm;
					// The issuer must carry an exportable key. A null result from
					// ExportRsaParameters would make this unboxing cast throw.
					RSAParameters issuerParms = (RSAParameters)ExportRsaParameters(issuer);
					PaddedRsaProvider signer = new PaddedRsaProvider();
					Rc4Stubs.ImportRsaKey<RSA>(signer, issuerParms, 627, 580);
					encoded = signer.SignHash(cert.Body.EncodeToBytes(), CreateHashAlgorithm(sigAlgorithm));
				}
				else if (issuer.GetKeyAlgorithmType() == 2)
				{
					cert.Identity.Algorithm.Oid = sigAlgorithm;
					DSAParameters issuerParms = (DSAParameters)ExportDsaParameters(issuer);
					DsaManaged signer = new DsaManaged();
					signer.ImportParameters(issuerParms);
					byte[] sig = signer.SignBytes(cert.Body.EncodeToBytes());
					CryptoSettingsNode dsaSig = new CryptoSettingsNode();
					// The 40-byte DSA signature is split into r (bytes 0 to 19) and s (bytes 20 to
					// 39), and both are encoded as DER integers.
					dsaSig.FirstPart.content = PadPositive(ByteArrayHelper.Slice(sig, 0, 20));
					dsaSig.SecondPart.content = PadPositive(ByteArrayHelper.Slice(sig, 20, 20));
					encoded = dsaSig.EncodeToBytes();
				}
			}
			else if (OidMatcher.IsSame<string, string>(keyEncAlgorithm, "1.2.840.113549.1.1.1", 78, 47))
			{
				cert.Identity.Algorithm.Oid = sigAlgorithm;
				encoded = ((PaddedRsaProvider)k).SignHash(cert.Body.EncodeToBytes(), CreateHashAlgorithm(sigAlgorithm));
			}
			else if (OidMatcher.IsSame<string, string>(keyEncAlgorithm, "1.2.840.10040.4.1", 97, 0))
			{
				cert.Identity.Algorithm.Oid = sigAlgorithm;
				byte[] sig = ((DsaManaged)k).SignBytes(cert.Body.EncodeToBytes());
				CryptoSettingsNode dsaSig = new CryptoSettingsNode();
				dsaSig.FirstPart.content = PadPositive(ByteArrayHelper.Slice(sig, 0, 20));
				dsaSig.SecondPart.content = PadPositive(ByteArrayHelper.Slice(sig, 20, 20));
				encoded = dsaSig.EncodeToBytes();
			}
			
			// The signature also gets a leading zero unused-bits byte before it goes into the BIT
			// STRING.
			byte[] signature = new byte[encoded.Length + 1];
			ArrayUtil.Copy(encoded, 0, signature, 1, encoded.Length);
			cert.Payload4.Bits = signature;
			
			SocketHelper certValue = new SocketHelper();
			certValue.Payload2 = cert.EncodeToBytes();
			SafeContentsSequence certContents = new SafeContentsSequence();
			AddCertificateBag(certContents, localKeyId, certValue);
			if (issuer != null)
			{
				// Chain certificates are added without localKeyId, so only the new certificate is
				// tied to the key.
				X509Certificate3[] chain = issuer.GetChain();
				for (int i = 0; i < chain.Length; i++)
				{
					SocketHelper chainValue = new SocketHelper();
					chainValue.Payload2 = chain[i].GetRawCertificate();
					AddCertificateBag(certContents, null, chainValue);
				}
			}
			
			// construct the outer encrypted data.
			BitMath.FillRandom(salt);
			keyTemplate.Reader.Payload2 = salt;
			StreamSerializer encData = new StreamSerializer();
			encData.Header.length = 0;
			encData.Body.ContentType.Oid = "1.2.840.113549.1.7.1";
			// This OID selects a 40-bit key in ApplyPbeCipher, a 5-byte RC2 key.
			encData.Body.EncryptionAlgorithm.Algorithm.Oid = "1.2.840.113549.1.12.1.6";
			encData.Body.EncryptionAlgorithm.Parameters = keyTemplate;
			encData.Body.EncryptedContent.Payload2 = ApplyPbeCipher(certContents.EncodeToBytes(), "1.2.840.113549.1.12.1.6",
				keyTemplate.Reader.Payload2, keyTemplate.Writer.length, passwd);
			ContentInfoCodec certContentInfo = new ContentInfoCodec();
			certContentInfo.Info.Oid = "1.2.840.113549.1.7.6";
			certContentInfo.Content.Inner = encData;
			
			// The key content comes first and the encrypted certificate content second.
			ContentInfoSequence data = new ContentInfoSequence();
			Md5HmacKey.AppendToList<ArrayList, object>(data.Items, keyContentInfo, 971, 1006);
			Md5HmacKey.AppendToList<ArrayList, object>(data.Items, certContentInfo, 163, 134);
			
			KeyBagSequence macData = new KeyBagSequence();
			macData.Identifier.DigestAlgorithm.Algorithm.Oid = "1.3.14.3.2.26";
			macData.Identifier.DigestAlgorithm.Parameters.SetImplicit(false);
			salt = new byte[20];
			BitMath.FillRandom(salt);
			macData.Value.Payload2 = salt;
			// The MAC covers this encoding of data, which is the same one placed in the pfx, so
			// data must not change after this point.
			macData.Identifier.Digest.Payload2 = ComputeMac(data.EncodeToBytes(), salt, passwd);
			macData.OptionalTail.SetImplicit(false);
			
			EncryptedBagSequence pfx = new EncryptedBagSequence();
			// The PFX version is 3.
			pfx.LeadingItem.length = 3;
			pfx.TrailingItem.Info.Oid = "1.2.840.113549.1.7.1";
			pfx.TrailingItem.Content.Inner = new BinaryValue(data.EncodeToBytes());
			pfx.OptionalKeyBag = macData;
			return pfx.EncodeToBytes();
		}
		
		/// <summary>
		/// Handles only the MD2, MD5, SHA-1 and SHA-256 RSA OIDs. The SHA-384, SHA-512 and SHA-224
		/// OIDs that GetSignatureOid can return throw here.
		/// </summary>
		private static HashAlgorithm CreateHashAlgorithm(string sigAlg)
		{
			if (OidMatcher.IsSame<string, string>(sigAlg, "1.2.840.113549.1.1.2", 969, 936))
				return new Md2Hash();
			if (OidMatcher.IsSame<string, string>(sigAlg, "1.2.840.113549.1.1.4", 270, 367))
				return new OidMatcher();
			if (OidMatcher.IsSame<string, string>(sigAlg, "1.2.840.113549.1.1.5", 821, 852))
				return new Sha1Hash();
			if (OidMatcher.IsSame<string, string>(sigAlg, "1.2.840.113549.1.1.11", 288, 321))
				return new Sha256Hash();
			throw new CryptographicException("Unsupported hash.");
		}

		/// <summary>
		/// Maps a free-form name to an RSA signature OID by case-insensitive substring tests, and
		/// the first test that matches wins. For example, "sha256WithRSA" becomes "SHA256WITHRSA",
		/// contains "SHA256" and maps to the .11 OID. Null or empty maps to SHA-1 with RSA.
		/// </summary>
		public static string GetSignatureOid(string sigAlgorithm)
		{
			if (sigAlgorithm == null || CharReader.GetStringLength<string>(sigAlgorithm, 694, '˷') <= 0)
				return "1.2.840.113549.1.1.5";
			
			string tmpStr = EntryNameHelper.ToUpperText<string>(sigAlgorithm, 101, 90);
			
			if (CertificateCodec.IndexOfText<string, string>(tmpStr, "MD2", 562, 601) >= 0)
				return "1.2.840.113549.1.1.2";
			if (CertificateCodec.IndexOfText<string, string>(tmpStr, "MD5", 747, 640) >= 0)
				return "1.2.840.113549.1.1.4";
			if (CertificateCodec.IndexOfText<string, string>(tmpStr, "SHA1", 362, 257) >= 0 ||
				CertificateCodec.IndexOfText<string, string>(tmpStr, "SHA-1", 9, 98) >= 0)
				return "1.2.840.113549.1.1.5";
			if (CertificateCodec.IndexOfText<string, string>(tmpStr, "SHA256", 538, 625) >= 0 ||
				CertificateCodec.IndexOfText<string, string>(tmpStr, "SHA-256", 820, 863) >= 0)
				return "1.2.840.113549.1.1.11";
			if (CertificateCodec.IndexOfText<string, string>(tmpStr, "SHA384", 4, 111) >= 0 ||
				CertificateCodec.IndexOfText<string, string>(tmpStr, "SHA-384", 157, 246) >= 0)
				return "1.2.840.113549.1.1.12";
			if (CertificateCodec.IndexOfText<string, string>(tmpStr, "SHA512", 337, 314) >= 0 ||
				CertificateCodec.IndexOfText<string, string>(tmpStr, "SHA-512", 416, 459) >= 0)
				return "1.2.840.113549.1.1.13";
			if (tmpStr.IndexOf("SHA224") >= 0 ||
				tmpStr.IndexOf("SHA-224") >= 0)
				return "1.2.840.113549.1.1.14";
			// Anything unrecognised is returned unchanged, so a dotted OID passes straight
			// through.
			return sigAlgorithm;
		}

		/// <summary>
		/// Runs the PKCS#12 password-based cipher named by the OID. The key length comes from the
		/// OID, with a default of 40 bits. The key and an 8-byte IV are derived with SHA-1 over the
		/// salt and iteration count. The same call serves the encryption in ExportPkcs12.
		/// </summary>
		private static byte[] ApplyPbeCipher(byte[] data, string algorithm, 
			byte[] salt, int iterationCount, string pass)
		{
			int keyBits = 40;
			if (OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.1", 124, 29))
				keyBits = 128;
			else if (OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.2", 382, 287))
				keyBits = 40;
			else if (OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.3", 982, 951))
				keyBits = 192;
			else if (OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.4", 160, 193))
				keyBits = 128;
			else if (OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.5", 715, 682))
				keyBits = 128;
			else if (OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.6", 573, 604))
				keyBits = 40;

			PasswordKeyDeriver deriver = new PasswordKeyDeriver();
			deriver.SetSalt(salt);
			deriver.SetHashName("SHA1");
			deriver.SetPassword(pass);
			try
			{
				// keyBits / 8 gives the key length in bytes: 192 becomes 24 and 40 becomes 5.
				byte[] key = deriver.DeriveKeyMaterialType1(iterationCount, keyBits / 8);
				byte[] iv = deriver.DeriveKeyMaterialType2(iterationCount, 8);
				if (OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.1", 430, 463) ||
					OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.2", 119, 22))
					return Rc4Stubs.DecryptRc4(data, key);
				if (OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.3", 944, 977) ||
					OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.4", 599, 566))
					return IntParser.TransformTripleDes(data, key, iv);
				if (OidMatcher.IsSame<string, string>(algorithm, "1.2.840.113549.1.12.1.5", 831, 862) ||
					algorithm.Equals("1.2.840.113549.1.12.1.6"))
					return Rc2Transforms.DecryptRc2(data, key, iv, keyBits);
				// An OID outside the six handled here yields an empty array rather than an error.
				return SessionBase.EmptyBytes;
			}
			catch (Exception)
			{
				// Any failure, including in derivation, is reported as a wrong password with code
				// 271.
				throw new SslChainException(271, "Cannot open certificate store: The specified password is not correct.");
			}
		}
	
		/// <summary>
		/// Prepends a zero when the top bit is set so the DER integer reads as positive. For
		/// example, {0x80, 0x01} becomes {0x00, 0x80, 0x01}, while {0x7F} is returned unchanged.
		/// The input must hold at least one byte.
		/// </summary>
		private static byte[] PadPositive(byte[] data)
		{
			if (data[0] < 128)
				return data;
			byte[] result = new byte[data.Length + 1];
			ArrayUtil.Copy(data, 0, result, 1, data.Length);
			return result;
		}
		
		/// <summary>
		/// Wraps the encoded certificate in an X.509 certBag, places it in a safe bag and appends
		/// it to contents. The attribute is added only when it is not null.
		/// </summary>
		private static void AddCertificateBag(SafeContentsSequence contents, Pkcs12Attribute attribute, SocketHelper certificate)
		{
			ContentTypeValidator certBag = new ContentTypeValidator();
			certBag.Randomizer.Oid = "1.2.840.113549.1.9.22.1";
			certBag.Header.Inner = certificate;
			SafeBagCodec bag = new SafeBagCodec();
			bag.Helper.Oid = "1.2.840.113549.1.12.10.1.3";
			bag.Tagged.Inner = certBag;
			if (attribute != null)
				bag.Bags.Add(attribute);
			Md5HmacKey.AppendToList<ArrayList, object>(contents.Bags, bag, 119, 82);
		}
		
		/// <summary>
		/// Derives a 20-byte key with a single iteration and returns the HMAC-SHA1 of data under
		/// it. Any failure becomes error 222, a wrong password.
		/// </summary>
		private static byte[] ComputeMac(byte[] data, byte[] salt, string pass)
		{
			PasswordKeyDeriver deriver = new PasswordKeyDeriver();
			deriver.SetSalt(salt);
			deriver.SetHashName("SHA1");
			deriver.SetPassword(pass);
			byte[] result;
			try
			{
				byte[] key = deriver.DeriveKeyMaterialType3(1, 20);
				HmacSha1 hmac = new HmacSha1(key);
				result = HashComputer.ComputeHash<HashAlgorithm>(hmac, data, 186, 228);
			}
			catch (Exception)
			{
				throw new SslChainException(222, "The specified password is not correct.");
			}
			return result;
		}

		public static bool ContainsListItem(string substr, string sOldDN)
		{
			// A direct match is accepted; otherwise the comma separated
			// parts are matched in reverse order.
			if (CertificateCodec.IndexOfText<string, string>(sOldDN, substr, 887, 796) >= 0)
				return true;
				
			// The parts are rebuilt in reverse, each prepended with ", ". For example, "CN=A, O=B"
			// splits into ["CN=A", "O=B"] and becomes "O=B, CN=A".
			string[] x = ByteArrayHelper.Split(substr, ", ", true);
			substr = "";
			for (int i = 0; i < x.Length; i++)
			{
				substr = DsaKeyBase.JoinStrings<string, string>(
					(CharReader.GetStringLength<string>(substr, 594, 'ȓ') > 0) ? 
						DsaKeyBase.JoinStrings<string, string>(x[i], ", ", 840, 'ͼ') : x[i],
					substr, 692, 'ʀ');
			}
	
			return sOldDN.IndexOf(substr) >= 0;
		}
	}
}
