/*
 * Converts RSA and DSA key material and X.509 certificate pieces between the platform's
 * RSAParameters and DSAParameters, XML and PEM text, DER structures and password-protected PKCS#12
 * bytes. Key export starts from a CertificateRecord, which ExportRsaPrivateKey or
 * ExportDsaPrivateKey reduce to parameter structs. The Normalize methods and PadBigInteger then
 * fix their byte widths before XML output. CreatePkcs12 generates a fresh key pair, has
 * BuildPkcs8Info build and sign a certificate around it, and wraps key and certificates in
 * encrypted safe contents with a MAC computed by Pkcs12Crypt and ComputeMac. The static
 * constructor fills the shared OID-to-label table and the regex matchers that every other member
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Collections;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Static helper type with no instance state; every member works on the static tables filled
	/// once by the type initializer.
	/// </summary>
	internal sealed class CryptoKeyCodec
	{
		public const int Option0 = 0;
		public const int Option1 = 1;
		public const int Option2 = 2;
		public const int Option3 = 3;
		public const int Option4 = 4;
		public const int Option5 = 5;
		public const int Option6 = 6;
		public const int Option7 = 7;
		public const int Option8 = 8;
		public const int Option9 = 9;
		public const int Option10 = 10;
		public const int Option11 = 11;
		public const int Option12 = 12;
		public const int Option13 = 13;
		public const int Option14 = 14;
		public const int Option15 = 15;
		public const int Option16 = 16;
		public const int Option17 = 17;
		public const int Option18 = 18;
		/// <summary>
		/// Key kind codes compared against CertificateRecord.GetKeyKind: 1 selects the RSA branches
		/// and 2 the DSA branches; any other value falls through to empty or false results.
		/// </summary>
		public const int KeyKindUnknown = -1;
		public const int KeyKindNone = 0;
		public const int KeyKindRsa = 1;
		public const int KeyKindDsa = 2;
		/// <summary>
		/// Content byte written for an extension's Critical flag in BuildPkcs8Info; a DER BOOLEAN
		/// TRUE is encoded as 0xFF.
		/// </summary>
		public const int BooleanTrue = 255;
		public const int FlagClear = 0;
		public const int FlagSet = 1;
		public const int Slot0 = 0;
		public const int Slot1 = 1;
		public const int Slot2 = 2;
		public const int Slot3 = 3;
		public const int Slot4 = 4;
		public const int Slot5 = 5;
		public const int Slot6 = 6;
		public const int Slot7 = 7;
		public const int Slot8 = 8;
		public const int Slot9 = 9;
		public const int Slot10 = 10;
		/// <summary>
		/// Regex fragments for line breaks, blanks and one base64 run, the same text that is
		/// inlined in the larger patterns built in the type initializer.
		/// </summary>
		public const string NewLinePattern = "(?:\\r\\n|\\r|\\n)";
		public const string OptionalNewLinesPattern = "(?:[\\r\\n|\\r|\\n]*)";
		public const string NewLinesPattern = "(?:[\\r\\n|\\r|\\n]+)";
		public const string SpacePattern = "[ \\t]";
		public const string Base64Pattern = "[a-zA-Z0-9+/]+={0,2}";
		public const int Step1 = 1;
		public const int Step2 = 2;
		public const int Step3 = 3;
		public const int Step4 = 4;
		public const int Step5 = 5;
		public const int Step6 = 6;
		public const int Step7 = 7;
		public const int Step8 = 8;
		public const int Step9 = 9;
		/// <summary>
		/// Parallel to KeyUsageNames: the mask at index i labels the name at index i, so 128 pairs
		/// with "Digital Signatures" and 1 with "Encryption Only"; both arrays must keep eight
		/// entries in the same order.
		/// </summary>
		public static int[] KeyUsageBits;
		public static string[] KeyUsageNames;
		public static string PemBlockPattern;
		public static string PemHeaderPattern;
		public static string SshKeyPattern;
		public static string PuttyKeyPattern;
		/// <summary>
		/// Compiled matchers for the pattern strings above; they are built once in the type
		/// initializer and shared by all callers.
		/// </summary>
		public static ListingPatternParser PemBlockMatcher;
		public static ListingPatternParser PemHeaderMatcher;
		public static ListingPatternParser SshKeyMatcher;
		public static ListingPatternParser PuttyKeyMatcher;
		protected internal static Hashtable OidNames;
		public static int Counter;
		/// <summary>
		/// Type initializer: builds the pattern strings, compiles them into matchers, and registers
		/// the ten name-attribute OIDs, so all of these are ready before any static method runs.
		/// </summary>
		static CryptoKeyCodec()
		{
			CryptoKeyCodec.KeyUsageBits = new int[]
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
			CryptoKeyCodec.KeyUsageNames = new string[]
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
			// Matches one BEGIN/END armoured block for a PRIVATE KEY, PUBLIC KEY or CERTIFICATE,
			// including optional "Name: value" header lines and the base64 body; the numeric items
			// spliced into the pieces complete back-references so the END line must reuse the
			// dashes and label of the BEGIN line.
			CryptoKeyCodec.PemBlockPattern = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]
			{
				"((-{4,5})[ \\t]?BEGIN ((((?:(.+) )?(PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\",
				2,
				")(?:[\\r\\n|\\r|\\n]*)((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:[\\r\\n|\\r|\\n]*)((?:[a-zA-Z0-9+/]+={0,2}(?:[\\r\\n|\\r|\\n]+))+)(\\",
				2,
				"[ \\t]?END \\",
				3,
				"[ \\t]?\\",
				2,
				")(?:[\\r\\n|\\r|\\n]*)"
			}, 604, 'ȟ');
			// Matches one "Name: value" header line, where a trailing backslash before a line
			// break continues the value onto the next line.
			CryptoKeyCodec.PemHeaderPattern = "([^: \\t\\r\\n]+)[ \\t]*:((?:[^\\\\\\r\\n]*(?:[ \\t]*\\\\(?:\\r\\n|\\r|\\n))*)+)(?:\\r\\n|\\r|\\n)";
			// Matches a one-line public key of the form "ssh-rsa <base64> [comment]", capturing
			// the key type, the base64 blob and the optional comment.
			CryptoKeyCodec.SshKeyPattern = "ssh-(rsa|dsa|dss) ([a-zA-Z0-9+/]+={0,2})(?: (.*))?";
			// Matches the text layout of a version 1 or 2 key file: header with key type,
			// Encryption (aes256-cbc or none), Comment, counted public and private base64 lines,
			// and the Private-MAC value, each captured as a group.
			CryptoKeyCodec.PuttyKeyPattern = "PuTTY-User-Key-File-(1|2):[ \\t]*ssh-(rsa|dss)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Encryption:[ \\t]*(aes256-cbc|none)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Comment:[ \\t]*(.*)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Public-Lines:[ \\t]*(\\d+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)([a-zA-Z0-9+/\\s]+={0,2})[ \\t]*(?:[\\r\\n|\\r|\\n]*)Private-Lines:[ \\t]*(\\d+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)([a-zA-Z0-9+/\\s]+={0,2})[ \\t]*(?:[\\r\\n|\\r|\\n]*)Private-MAC:[ \\t]*([a-zA-Z0-9]+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)";
			CryptoKeyCodec.PemBlockMatcher = new ListingPatternParser(CryptoKeyCodec.PemBlockPattern, 6);
			CryptoKeyCodec.PemHeaderMatcher = new ListingPatternParser(CryptoKeyCodec.PemHeaderPattern, 6);
			CryptoKeyCodec.SshKeyMatcher = new ListingPatternParser(CryptoKeyCodec.SshKeyPattern, 6);
			CryptoKeyCodec.PuttyKeyMatcher = new ListingPatternParser(CryptoKeyCodec.PuttyKeyPattern, 6);
			CryptoKeyCodec.OidNames = new Hashtable();
			CryptoKeyCodec.Counter = 0;
			// OID-to-label entries; FindOidByName relies on each label being unique so that the
			// reverse lookup is unambiguous.
			NetworkHelper.SetDictionaryValue(CryptoKeyCodec.OidNames, "1.2.840.113549.1.9.1", "E");
			NetworkHelper.SetDictionaryValue(CryptoKeyCodec.OidNames, "2.5.4.3", "CN");
			NetworkHelper.SetDictionaryValue(CryptoKeyCodec.OidNames, "2.5.4.6", "C");
			NetworkHelper.SetDictionaryValue(CryptoKeyCodec.OidNames, "2.5.4.7", "L");
			NetworkHelper.SetDictionaryValue(CryptoKeyCodec.OidNames, "2.5.4.8", "S");
			NetworkHelper.SetDictionaryValue(CryptoKeyCodec.OidNames, "2.5.4.9", "STREET");
			NetworkHelper.SetDictionaryValue(CryptoKeyCodec.OidNames, "2.5.4.10", "O");
			NetworkHelper.SetDictionaryValue(CryptoKeyCodec.OidNames, "2.5.4.11", "OU");
			NetworkHelper.SetDictionaryValue(CryptoKeyCodec.OidNames, "2.5.4.12", "T");
			NetworkHelper.SetDictionaryValue(CryptoKeyCodec.OidNames, "2.5.4.17", "PostalCode");
		}
		/// <summary>
		/// Tag 24 is the ASN.1 GeneralizedTime form with a four-digit year, tried against eight
		/// layouts with and without fractions and a trailing Z; any other tag is read as UTCTime
		/// with a two-digit year.
		/// </summary>
		public static DateTime ParseAsn1Time(int tag, string text)
		{
			DateTime result;
			if (tag == 24)
			{
				string[] formats = new string[]
				{
					"yyyyMMddHH",
					"yyyyMMddHHmm",
					"yyyyMMddHHmmss",
					"yyyyMMddHHmmss.fff",
					"yyyyMMddHHZ",
					"yyyyMMddHHmmZ",
					"yyyyMMddHHmmssZ",
					"yyyyMMddHHmmss.fffZ"
				};
				result = DateTimeHelper.ParseDateStrict(text, formats, true);
			}
			else
			{
				// The first two digits are the year; values below 50 get "20" prepended, so
				// "491231235959Z" becomes 2049 while "500101000000Z" is handed on with its
				// two-digit year unchanged.
				int num = EncodingHelper.ParseIntOrThrow(EncodingHelper.Substring(text, 0, 2));
				if (num < 50)
				{
					text = PathAndCryptoSupport.JoinPaths("20", text, 755, 724);
				}
				result = DateTimeHelper.ParseDate(text);
			}
			return result;
		}
		public static string LookupOidName(string oid)
		{
			return (string)NetworkHelper.GetDictionaryValue(CryptoKeyCodec.OidNames, oid);
		}
		/// <summary>
		/// Parses distinguished-name text such as CN=Alice, O="Acme, Inc" into an RDN set in which
		/// each name=value pair becomes its own single-attribute RDN, kept in the order written.
		/// </summary>
		public static RdnSetCodec ParseKeyValueList(string text)
		{
			RdnSetCodec rdnSet = new RdnSetCodec();
			TextBuffer3 nameBuffer = new TextBuffer3();
			TextBuffer3 valueBuffer = new TextBuffer3();
			// Three-state scanner: inName collects the attribute name, inQuotes lets commas pass
			// into the value, and complete marks that a pair has just ended and must be emitted.
			bool inName = true;
			bool inQuotes = false;
			bool complete = false;
			int num = 0;
			while (num < EncodeStream.GetStringLength(text, 789, 802))
			{
				char u = DotStuffedReader.CharAt(text, num, 'Ͼ', 1006);
				if (inName)
				{
					if (u == '=')
					{
						inName = false;
					}
					else
					{
						// Spaces in the name part are dropped, so " CN" and "CN" are the same key;
						// spaces in the value are kept, so "CN= Bob" gives the value " Bob".
						if (u != ' ')
						{
							nameBuffer.AppendChar(u);
						}
					}
				}
				else
				{
					if (inQuotes)
					{
						if (u == '"')
						{
							inQuotes = false;
						}
						else
						{
							valueBuffer.AppendChar(u);
						}
					}
					else
					{
						// Quote characters only toggle quoting and are never copied into the
						// value.
						if (u == '"')
						{
							inQuotes = true;
						}
						else
						{
							// An unquoted comma ends the current pair and switches back to name
							// collection for the next one.
							if (u == ',')
							{
								inName = true;
								complete = true;
							}
							else
							{
								valueBuffer.AppendChar(u);
							}
						}
					}
					// The last character of the input also ends a pair, so text without a trailing
					// comma still emits its final attribute; input that ends while still inside a
					// name, such as "CN", emits nothing for it.
					if (num == EncodeStream.GetStringLength(text, 835, 884) - 1)
					{
						complete = true;
					}
					if (complete)
					{
						AlgorithmEnvelopeCodec attribute = new AlgorithmEnvelopeCodec();
						// Labels known to OidNames become their OID; anything else, including a
						// dotted OID written directly, is stored as the identifier unchanged.
						attribute.IdentifierCodec.b = CryptoKeyCodec.FindOidByName(nameBuffer.ToText());
						attribute.ContentCodec.q = CryptoKeyCodec.GetStringTag(attribute.IdentifierCodec.b);
						// The value is encoded as ASCII text, so characters outside that range
						// cannot survive.
						attribute.ContentCodec.i = EncodingHelper.EncodeAsciiText(valueBuffer.ToText());
						RdnSequenceCodec rdn = new RdnSequenceCodec();
						rdn.AddChild(attribute);
						rdnSet.AddChild(rdn);
						complete = false;
						// Fresh buffers keep the next pair from inheriting text of the one just
						// emitted.
						nameBuffer = new TextBuffer3();
						valueBuffer = new TextBuffer3();
					}
				}
				num++;
			}
			return rdnSet;
		}
		/// <summary>
		/// Reverse lookup over OidNames: returns the first OID whose label matches name, or name
		/// itself when none does.
		/// </summary>
		private static string FindOidByName(string name)
		{
			IEnumerator keys = (IEnumerator)NetworkHelper.GetDictionaryKeysEnumerator(CryptoKeyCodec.OidNames);
			while (keys.MoveNext())
			{
				string text = (string)keys.Current;
				if (TextHelper2.Matches(name, (string)NetworkHelper.GetDictionaryValue(CryptoKeyCodec.OidNames, text), 429, 410))
				{
					return text;
				}
			}
			return name;
		}
		/// <summary>
		/// Picks the ASN.1 string tag for an attribute value: 22 (IA5String) for the four listed
		/// OIDs, including the e-mail attribute, and 19 (PrintableString) for every other OID.
		/// </summary>
		private static int GetStringTag(string oid)
		{
			int result;
			if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.1", 249, 206) || TextHelper2.Matches(oid, "0.9.2342.19200300.100.1.25", 124, 75) || TextHelper2.Matches(oid, "0.9.2342.19200300.100.1.3", 245, 194) || TextHelper2.Matches(oid, "1.2.840.113549.1.9.2", 592, 615))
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
		/// Produces both time forms and returns the two-digit-year UTCTime text when the value from
		/// DateFromParts is below 2050, otherwise the four-digit GeneralizedTime text; both always
		/// end in Z.
		/// </summary>
		public static string FormatAsn1Time(DateTime time)
		{
			string text = PathAndCryptoSupport.JoinPaths(time.ToString("yyMMddHHmmss", CultureUtil.GetInvariantCulture(695, 748)), "Z", 981, 1010);
			string value = PathAndCryptoSupport.JoinPaths(time.ToString("yyyyMMddHHmmss", CultureUtil.GetInvariantCulture(440, 483)), "Z", 214, 241);
			object result;
			if (MailClient.DateFromParts(ref time, 'ʁ', 750) < 2050)
			{
				result = text;
			}
			else
			{
				result = value;
			}
			return result as string;
		}
		/// <summary>
		/// Reduces a certificate record to a boxed RSAParameters, or null when it has neither key
		/// half.
		/// </summary>
		public static object ExportRsaPrivateKey(CertificateRecord certificate)
		{
			IRsaPrivateKeyParts privateKey = (IRsaPrivateKeyParts)certificate.GetPrivateKey();
			IRsaPublicKeyParts publicKey = (IRsaPublicKeyParts)certificate.GetPublicKey();
			// An empty store text discards the public half and a record without a private key
			// discards the private half; if both go, BuildRsaParameters returns null.
			if (EncodeStream.GetStringLength(certificate.GetStoreText(), 815, 792) <= 0)
			{
				publicKey = null;
			}
			if (!certificate.HasPrivateKey())
			{
				privateKey = null;
			}
			return CryptoKeyCodec.BuildRsaParameters(privateKey, publicKey);
		}
		/// <summary>
		/// Copies key parts into RSAParameters; null parts stay null in the struct because ToBytes
		/// passes null through.
		/// </summary>
		public static object BuildRsaParameters(IRsaPrivateKeyParts privateKey, IRsaPublicKeyParts publicKey)
		{
			object result;
			if (privateKey == null && publicKey == null)
			{
				result = null;
			}
			else
			{
				RSAParameters rSAParameters = default(RSAParameters);
				if (publicKey != null)
				{
					rSAParameters.Modulus = CryptoKeyCodec.ToBytes(publicKey.GetReader());
					rSAParameters.Exponent = CryptoKeyCodec.ToBytes(publicKey.GetPublicExponent());
				}
				if (privateKey != null)
				{
					// When both halves are present the private key's modulus overwrites the one
					// from the public key, and the public exponent is replaced only when the
					// private key exposes CRT parts.
					rSAParameters.Modulus = CryptoKeyCodec.ToBytes(privateKey.GetReader());
					rSAParameters.D = CryptoKeyCodec.ToBytes(privateKey.GetPrivateExponent());
					if (privateKey is IRsaPrivateCrtKeyParts)
					{
						IRsaPrivateCrtKeyParts keyData = (IRsaPrivateCrtKeyParts)privateKey;
						rSAParameters.Exponent = CryptoKeyCodec.ToBytes(keyData.GetPublicExponent());
						rSAParameters.P = CryptoKeyCodec.ToBytes(keyData.GetPrime1());
						rSAParameters.Q = CryptoKeyCodec.ToBytes(keyData.GetPrime2());
						rSAParameters.DP = CryptoKeyCodec.ToBytes(keyData.GetExponent1());
						rSAParameters.DQ = CryptoKeyCodec.ToBytes(keyData.GetExponent2());
						rSAParameters.InverseQ = CryptoKeyCodec.ToBytes(keyData.GetCoefficient());
					}
				}
				result = rSAParameters;
			}
			return result;
		}
		/// <summary>
		/// DSA counterpart of ExportRsaPrivateKey with the same rules for discarding the public or
		/// private half.
		/// </summary>
		public static object ExportDsaPrivateKey(CertificateRecord certificate)
		{
			IDsaPrivateKeyParts privateKey = (IDsaPrivateKeyParts)certificate.GetPrivateKey();
			IDsaPublicKeyParts publicKey = (IDsaPublicKeyParts)certificate.GetPublicKey();
			if (EncodeStream.GetStringLength(certificate.GetStoreText(), 987, 1004) <= 0)
			{
				publicKey = null;
			}
			if (!certificate.HasPrivateKey())
			{
				privateKey = null;
			}
			return CryptoKeyCodec.BuildDsaParameters(privateKey, publicKey);
		}
		/// <summary>
		/// Fills Y from the public key and X from the private key; P, Q and G come from the domain
		/// parameters of whichever key was read last, so the private key's parameters win when both
		/// are present.
		/// </summary>
		public static object BuildDsaParameters(IDsaPrivateKeyParts privateKey, IDsaPublicKeyParts publicKey)
		{
			object result;
			if (privateKey == null && publicKey == null)
			{
				result = null;
			}
			else
			{
				DSAParameters dSAParameters = default(DSAParameters);
				IDsaParameters parameters = null;
				if (publicKey != null)
				{
					dSAParameters.Y = CryptoKeyCodec.ToBytes(publicKey.GetY());
					parameters = publicKey.GetParameters();
				}
				if (privateKey != null)
				{
					dSAParameters.X = CryptoKeyCodec.ToBytes(privateKey.GetX());
					parameters = privateKey.GetParameters();
				}
				if (parameters != null)
				{
					dSAParameters.P = CryptoKeyCodec.ToBytes(parameters.GetP());
					dSAParameters.G = CryptoKeyCodec.ToBytes(parameters.GetG());
					dSAParameters.Q = CryptoKeyCodec.ToBytes(parameters.GetQ());
				}
				result = dSAParameters;
			}
			return result;
		}
		/// <summary>
		/// Rounds P's bit length to a multiple of 64 after adding 8 bits, which absorbs one leading
		/// sign byte: a 129-byte P gives (1032+8)/64*64 = 1024 bits, so Y, G and P are fitted to
		/// 128 bytes.
		/// </summary>
		public static void NormalizeDsaParameters(ref DSAParameters dSAParameters)
		{
			int num = (dSAParameters.P.Length * 8 + 8) / 64 * 64;
			dSAParameters.Y = CryptoKeyCodec.PadBigInteger(num / 8, dSAParameters.Y);
			dSAParameters.G = CryptoKeyCodec.PadBigInteger(num / 8, dSAParameters.G);
			dSAParameters.P = CryptoKeyCodec.PadBigInteger(num / 8, dSAParameters.P);
			int num2;
			// Q and X widths follow the P size: below 2048 bits they get 20 bytes (160 bits),
			// below 3072 bits 28 bytes, and otherwise 32 bytes.
			if (num < 2048)
			{
				num2 = 160;
			}
			else
			{
				if (num < 3072)
				{
					num2 = 224;
				}
				else
				{
					num2 = 256;
				}
			}
			dSAParameters.Q = CryptoKeyCodec.PadBigInteger(num2 / 8, dSAParameters.Q);
			dSAParameters.X = CryptoKeyCodec.PadBigInteger(num2 / 8, dSAParameters.X);
		}
		/// <summary>
		/// Leaves the struct untouched when Modulus is null; otherwise fits every component to a
		/// width derived from the modulus length.
		/// </summary>
		public static void NormalizeRsaParameters(ref RSAParameters rSAParameters)
		{
			if (rSAParameters.Modulus == null)
			{
				return;
			}
			// Rounds the modulus byte count to a multiple of 8 (remainder 4 or more rounds up) and
			// converts to bits: 129 bytes gives 128*8 = 1024, 127 gives 1024, 132 gives 136*8 =
			// 1088.
			int num = (rSAParameters.Modulus.Length - rSAParameters.Modulus.Length % 8 + ((rSAParameters.Modulus.Length % 8 >= 4) ? 8 : 0)) * 8;
			rSAParameters.Modulus = CryptoKeyCodec.PadBigInteger(num / 8, rSAParameters.Modulus);
			rSAParameters.D = CryptoKeyCodec.PadBigInteger(num / 8, rSAParameters.D);
			// Prime and CRT components are fitted to half the modulus width, for example 64 bytes
			// for a 1024-bit key.
			rSAParameters.P = CryptoKeyCodec.PadBigInteger(num / 16, rSAParameters.P);
			rSAParameters.Q = CryptoKeyCodec.PadBigInteger(num / 16, rSAParameters.Q);
			rSAParameters.DQ = CryptoKeyCodec.PadBigInteger(num / 16, rSAParameters.DQ);
			rSAParameters.InverseQ = CryptoKeyCodec.PadBigInteger(num / 16, rSAParameters.InverseQ);
			rSAParameters.DP = CryptoKeyCodec.PadBigInteger(num / 16, rSAParameters.DP);
		}
		/// <summary>
		/// Left-pads with zero bytes or trims leading bytes so the result is exactly size bytes;
		/// null stays null and an array already that size is returned as the same instance.
		/// </summary>
		public static byte[] PadBigInteger(int size, byte[] bytes)
		{
			byte[] result;
			if (bytes == null)
			{
				result = null;
			}
			else
			{
				int num = size - bytes.Length;
				if (num != 0)
				{
					byte[] array = new byte[bytes.Length + num];
					if (num > 0)
					{
						UtilityHelpers.CopyArray(bytes, 0, array, num, bytes.Length);
					}
					else
					{
						// Negative difference: the leading -num bytes are dropped and the trailing
						// size bytes kept, so a 129-byte value fitted to 128 loses its first byte.
						UtilityHelpers.CopyArray(bytes, -num, array, 0, array.Length);
					}
					result = array;
				}
				else
				{
					result = bytes;
				}
			}
			return result;
		}
		/// <summary>
		/// Returns the key of a certificate record as RSAKeyValue or DSAKeyValue XML, or an empty
		/// string for a null record, an unknown key kind, or a record with no usable key half.
		/// </summary>
		public static string ExportPublicKeyXml(CertificateRecord keyInfo, bool includePrivate)
		{
			object result;
			if (keyInfo == null)
			{
				result = "";
			}
			else
			{
				if (keyInfo.GetKeyKind() == 1)
				{
					object obj = CryptoKeyCodec.ExportRsaPrivateKey(keyInfo);
					if (obj == null)
					{
						result = "";
					}
					else
					{
						RSAParameters rSAParameters = (RSAParameters)obj;
						result = CryptoKeyCodec.RsaParametersToXml(rSAParameters, includePrivate);
					}
				}
				else
				{
					if (keyInfo.GetKeyKind() == 2)
					{
						object obj2 = CryptoKeyCodec.ExportDsaPrivateKey(keyInfo);
						if (obj2 == null)
						{
							result = "";
						}
						else
						{
							DSAParameters dSAParameters = (DSAParameters)obj2;
							result = CryptoKeyCodec.DsaParametersToXml(dSAParameters, includePrivate);
						}
					}
					else
					{
						result = "";
					}
				}
			}
			return result as string;
		}
		/// <summary>
		/// Normalizes widths first so the XML carries fixed-size values; private elements are added
		/// only when includePrivate is true, and any empty or null component is left out.
		/// </summary>
		public static string RsaParametersToXml(RSAParameters rSAParameters, bool includePrivate)
		{
			TextBuffer3 builder = new TextBuffer3();
			CryptoKeyCodec.NormalizeRsaParameters(ref rSAParameters);
			builder.AppendString("<RSAKeyValue>");
			CryptoKeyCodec.AppendXmlElement(builder, "Modulus", rSAParameters.Modulus);
			CryptoKeyCodec.AppendXmlElement(builder, "Exponent", rSAParameters.Exponent);
			if (includePrivate)
			{
				CryptoKeyCodec.AppendXmlElement(builder, "P", rSAParameters.P);
				CryptoKeyCodec.AppendXmlElement(builder, "Q", rSAParameters.Q);
				CryptoKeyCodec.AppendXmlElement(builder, "DP", rSAParameters.DP);
				CryptoKeyCodec.AppendXmlElement(builder, "DQ", rSAParameters.DQ);
				CryptoKeyCodec.AppendXmlElement(builder, "InverseQ", rSAParameters.InverseQ);
				CryptoKeyCodec.AppendXmlElement(builder, "D", rSAParameters.D);
			}
			builder.AppendString("</RSAKeyValue>");
			return builder.ToText() as string;
		}
		/// <summary>
		/// Writes P, Q, G, Y and J, then X only when requested; J is emitted as given because
		/// NormalizeDsaParameters does not touch it.
		/// </summary>
		public static string DsaParametersToXml(DSAParameters dSAParameters, bool includePrivate)
		{
			CryptoKeyCodec.NormalizeDsaParameters(ref dSAParameters);
			TextBuffer3 builder = new TextBuffer3();
			builder.AppendString("<DSAKeyValue>");
			CryptoKeyCodec.AppendXmlElement(builder, "P", dSAParameters.P);
			CryptoKeyCodec.AppendXmlElement(builder, "Q", dSAParameters.Q);
			CryptoKeyCodec.AppendXmlElement(builder, "G", dSAParameters.G);
			CryptoKeyCodec.AppendXmlElement(builder, "Y", dSAParameters.Y);
			CryptoKeyCodec.AppendXmlElement(builder, "J", dSAParameters.J);
			if (includePrivate)
			{
				CryptoKeyCodec.AppendXmlElement(builder, "X", dSAParameters.X);
			}
			builder.AppendString("</DSAKeyValue>");
			return builder.ToText();
		}
		/// <summary>
		/// Writes &lt;name&gt;text&lt;/name&gt; for non-empty values only, where text is the bytes
		/// after EncodingHelper.ProcessBytes, so absent components produce no element at all.
		/// </summary>
		private static void AppendXmlElement(TextBuffer3 builder, string name, byte[] bytes)
		{
			if (bytes != null && bytes.Length > 0)
			{
				builder.AppendString(TransferPump.ReplaceText("<", name, ">", 'i', 'b'));
				builder.AppendString(EncodingHelper.DecodePlatformText(EncodingHelper.ProcessBytes(bytes, false)));
				builder.AppendString(TransferPump.ReplaceText("</", name, ">", '\u0008', '\u0003'));
			}
		}
		/// <summary>
		/// Null-preserving conversion from a BigNumber to its byte array.
		/// </summary>
		private static byte[] ToBytes(BigNumber value)
		{
			byte[] result;
			if (value == null)
			{
				result = null;
			}
			else
			{
				result = value.ToByteArray();
			}
			return result;
		}
		/// <summary>
		/// Reads a whole file into an array sized from the file length; open failures become error
		/// 303 and read failures error 305.
		/// </summary>
		public static byte[] ReadFileBytes(string path)
		{
			FileReadStream fileStream = null;
			try
			{
				fileStream = new FileReadStream(path);
			}
			catch (IOException)
			{
				throw new ConnectionException(303, TransferPump.ReplaceText("Could not open file (", path, ").", 'ΰ', 'λ'));
			}
			FileWrapper fileInfo = new FileWrapper(path);
			byte[] array = new byte[(int)fileInfo.Length];
			int num = 0;
			int num2;
			try
			{
				try
				{
					// Stops when a read returns 0 or the buffer is full; the loop adds each
					// partial read to num so short reads continue from where they stopped.
					while ((num2 = fileStream.ReadBlock(array, num, array.Length - num)) > 0 && num < array.Length)
					{
						num += num2;
					}
				}
				catch (IOException)
				{
					throw new ConnectionException(305, TransferPump.ReplaceText("Could not read file contents (", path, ").", 'Ƅ', 'Ə'));
				}
			}
			finally
			{
				// Close errors are swallowed so they cannot hide the read error or the result.
				try
				{
					fileStream.Close();
				}
				catch (IOException)
				{
				}
			}
			// A file that yields fewer bytes than its reported length is treated as truncated and
			// raises error 305.
			if (num < array.Length)
			{
				throw new ConnectionException(305, TransferPump.ReplaceText("Could not read file contents: reached unexpected EOF (", path, ").", 'Ġ', 'ī'));
			}
			return array;
		}
		/// <summary>
		/// Hashes data with the named algorithm and turns the digest into text with ProcessRange
		/// mode 8; null or empty data returns an empty string.
		/// </summary>
		public static string ComputeHashHex(string hashName, byte[] data)
		{
			string result;
			if (data == null || data.Length == 0)
			{
				result = "";
			}
			else
			{
				byte[] array = SessionBase.emptyBytes;
				try
				{
					HashAlgorithm hashAlgorithm = SocketConnectionBase.CreateHashAlgorithm(hashName, 545, 'ȉ') as HashAlgorithm;
					array = HashComputer.C(hashAlgorithm, data, 33, 116);
				}
				catch (Exception)
				{
				}
				result = EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessRange(8, array, 0, array.Length));
			}
			return result;
		}
		/// <summary>
		/// Runs the PEM block matcher over the data as text; when IsFinished reports false the
		/// input is returned unchanged, otherwise capture group 9 is re-encoded and passed through
		/// EnsureLeadingZero.
		/// </summary>
		protected internal static byte[] DecryptPrivateKeyBlob(byte[] data)
		{
			byte[] result;
			MatchEnumerator match = CryptoKeyCodec.PemBlockMatcher.b(EncodingHelper.DecodePlatformText(data));
			if (!match.IsFinished())
			{
				result = data;
			}
			else
			{
				result = CryptoKeyCodec.EnsureLeadingZero(EncodingHelper.EncodePlatformText(match.GetGroupValue(9)));
			}
			return result;
		}
		/// <summary>
		/// Bytes that are all ASCII are returned as is; any other byte causes the whole array to go
		/// through TransformWithKey with mode 1.
		/// </summary>
		public static byte[] EnsureLeadingZero(byte[] T)
		{
			if (!EncodingHelper.IsAsciiOnly(T))
			{
				T = EncodingHelper.TransformWithKey(1, T);
			}
			byte[] result = T;
			return result;
		}
		/// <summary>
		/// Shortcut for EncryptOrDecryptPkcs8 with the default hash, zero iterations and no
		/// explicit IV.
		/// </summary>
		public static byte[] EncryptPkcs8Bytes(byte[] data, string password, string algorithm, byte[] salt, bool flag)
		{
			return CryptoKeyCodec.EncryptOrDecryptPkcs8(data, password, algorithm, salt, flag, null, 0, null);
		}
		/// <summary>
		/// A null algorithm or "none" returns data unchanged; the three 3DES names get a 24-byte
		/// key, "AES-128-CBC" a 16-byte key, and any other name raises error 271.
		/// </summary>
		public static byte[] EncryptOrDecryptPkcs8(byte[] data, string password, string algorithm, byte[] salt, bool flag, string hashName, int iterations, byte[] iv)
		{
			if (algorithm != null && !EncodingHelper.EqualsIgnoreCaseText(algorithm, "none"))
			{
				byte[] key = null;
				byte[] originalRC = null;
				string str = "";
				int num4;
				if (TextHelper2.Matches(algorithm, "DES-EDE3-CBC", 153, 174) || TextHelper2.Matches(algorithm, "3des-cbc", 459, 508) || TextHelper2.Matches(algorithm, "DES-EDE3-CFB", 147, 164))
				{
					str = "3des";
					num4 = 24;
				}
				else
				{
					if (EncodingHelper.EqualsIgnoreCaseText(algorithm, "AES-128-CBC"))
					{
						str = "aes";
						num4 = 16;
					}
					else
					{
						throw new ConnectionException(271, TransferPump.ReplaceText("Cannot open certificate store: unknown algorithm identifer \"", algorithm, "\".", '\u0093', '\u0098'));
					}
				}
				key = new byte[num4];
				if (flag)
				{
					originalRC = new byte[8];
				}
				SymmetricAlgorithm symmetricAlgorithm;
				try
				{
					symmetricAlgorithm = CryptoHelper.CreateSymmetricAlgorithm(str);
				}
				catch (Exception e)
				{
					throw new ConnectionException(271, ConnectionException.GetExceptionText(e));
				}
				// CFB mode is chosen only for names ending in "CFB"; padding is off, so in CBC
				// mode the data length must be a whole number of cipher blocks or the transform
				// fails and error 271 is raised.
				CryptoHelper.SetMode(symmetricAlgorithm, MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(algorithm, "CFB", 942, 'γ') ? CipherMode.CFB : CipherMode.CBC);
				CryptoHelper.SetPadding(symmetricAlgorithm, PaddingMode.None);
				try
				{
					KeyDerivation derivation = new KeyDerivation();
					if (hashName != null)
					{
						derivation.SetHashName(hashName);
					}
					derivation.SetPassword(password);
					// Only the first 8 salt bytes feed key derivation, while the unsliced salt is
					// still the default IV below.
					if (salt != null && salt.Length > 8)
					{
						derivation.SetSalt(EncodingHelper.SliceBytes(salt, 0, 8));
					}
					else
					{
						derivation.SetSalt(salt);
					}
					derivation.FillDerivedKey(iterations, key, null, flag);
					// IV choice: flag selects 8 zero bytes, otherwise the salt itself; a non-empty
					// iv argument overrides both.
					byte[] rgbIV = flag ? originalRC : salt;
					if (iv != null && iv.Length > 0)
					{
						rgbIV = iv;
					}
					ICryptoTransform icryptoTransform = (ICryptoTransform)CipherRunner.x(symmetricAlgorithm, key, rgbIV, '̻', 885);
					data = icryptoTransform.TransformFinalBlock(data, 0, data.Length);
					return data;
				}
				catch (Exception e)
				{
					throw new ConnectionException(271, "Cannot open certificate store: could not decrypt data (" + ConnectionException.GetExceptionText(e) + ").");
				}
			}
			return data;
		}
		/// <summary>
		/// Encrypts with 3DES-CBC and PKCS7 padding, deriving a 24-byte key from the password and
		/// salt with zero iterations and using the salt as IV, so the caller's salt must be 8
		/// bytes.
		/// </summary>
		public static byte[] Encrypt3Des(byte[] data, string password, byte[] salt)
		{
			SymmetricAlgorithm symmetricAlgorithm = null;
			byte[] key = new byte[24];
			try
			{
				symmetricAlgorithm = CryptoHelper.CreateSymmetricAlgorithm("3des");
			}
			catch (Exception e)
			{
				throw new ConnectionException(271, ConnectionException.GetExceptionText(e));
			}
			CryptoHelper.SetMode(symmetricAlgorithm, CipherMode.CBC);
			CryptoHelper.SetPadding(symmetricAlgorithm, PaddingMode.PKCS7);
			try
			{
				KeyDerivation derivation = new KeyDerivation();
				derivation.SetPassword(password);
				derivation.SetSalt(salt);
				derivation.FillDerivedKey(0, key, null, false);
				ICryptoTransform icryptoTransform = (ICryptoTransform)BlockDigest128.CreateTransform(symmetricAlgorithm, key, salt, 'ʿ', 685);
				data = icryptoTransform.TransformFinalBlock(data, 0, data.Length);
			}
			catch (Exception e2)
			{
				throw new ConnectionException(271, TransferPump.ReplaceText("Could not encrypt data (", ConnectionException.GetExceptionText(e2), ").", 'd', 'o'));
			}
			byte[] result = data;
			return result;
		}
		/// <summary>
		/// Generates a random 8-byte salt, encrypts with Encrypt3Des, and wraps the ciphertext in a
		/// labelled block whose Proc-Type and DEK-Info headers carry the salt so a reader can
		/// rebuild the same key and IV.
		/// </summary>
		public static byte[] EncryptPemPayload(byte[] data, string label, string password)
		{
			byte[] salt = CryptoHelper.GenerateRandomBytes(8);
			byte[] array = CryptoKeyCodec.Encrypt3Des(data, password, salt);
			string text = TransferPump.ReplaceText("Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC,", EncodingHelper.DecodePlatformText(EncodingHelper.ProcessWithModeFlag(8, salt, true)), "\r\n\r\n", 'ƽ', 'ƶ');
			byte[] result = EncodingHelper.BuildPemBlock(array, label, 5, 64, text);
			return result;
		}
		/// <summary>
		/// Only "aes256-cbc" is accepted after the name passes through EncodeValue; "none" or null
		/// returns data unchanged and any other name raises error 271.
		/// </summary>
		public static byte[] DecryptAesPayload(byte[] data, string password, string algorithm)
		{
			if (algorithm != null && !EncodingHelper.EqualsIgnoreCaseText(algorithm, "none"))
			{
				algorithm = TransferEventsBase.EncodeValue(algorithm, 'ƈ', 403);
				SymmetricAlgorithm symmetricAlgorithm = null;
				if (TextHelper2.Matches(algorithm, "aes256-cbc", 352, 343))
				{
					try
					{
						symmetricAlgorithm = CryptoHelper.CreateSymmetricAlgorithm("aes");
					}
					catch (Exception e)
					{
						throw new ConnectionException(271, ConnectionException.GetExceptionText(e));
					}
					CryptoHelper.SetMode(symmetricAlgorithm, CipherMode.CBC);
					CryptoHelper.SetPadding(symmetricAlgorithm, PaddingMode.None);
					try
					{
						// Builds the 32-byte key from two hash rounds over the password: bytes
						// 0-19 are the digest of a 4-byte zero counter followed by the passphrase,
						// bytes 20-31 the first 12 digest bytes of counter 1 followed by the
						// passphrase.
						byte[] passphrase = EncodingHelper.EncodeDefault(password);
						byte[] key = new byte[32];
						Hash160Algorithm sha1 = new Hash160Algorithm();
						byte[] sequence = new byte[4];
						// TransformChunk also writes the four counter bytes into key[0..3], but
						// the copy from the hash value below overwrites them.
						ProviderCommand.TransformChunk(sha1, sequence, 0, 4, key, 0, 471, 431);
						MelmeTro.OpenpgpportOps.AutomationService.TransformData(sha1, passphrase, 0, passphrase.Length, 394, 457);
						NetworkHelper.CopyBuffer(CryptoHelper.GetHashValue(sha1), 0, key, 0, 20);
						// Resets the hash so the second round does not include the first round's
						// input.
						SshClient2.InitializeHash(sha1, 254, '\u0086');
						sequence = new byte[4];
						sequence[3] = 1;
						ProviderCommand.TransformChunk(sha1, sequence, 0, 4, key, 20, 169, 209);
						MelmeTro.OpenpgpportOps.AutomationService.TransformData(sha1, passphrase, 0, passphrase.Length, 926, 989);
						NetworkHelper.CopyBuffer(CryptoHelper.GetHashValue(sha1), 0, key, 20, 12);
						// Decrypts with an all-zero 16-byte IV and no padding, so the input must
						// be a multiple of 16 bytes.
						ICryptoTransform icryptoTransform = (ICryptoTransform)CipherRunner.x(symmetricAlgorithm, key, new byte[16], 'ʪ', 740);
						data = icryptoTransform.TransformFinalBlock(data, 0, data.Length);
					}
					catch (Exception e2)
					{
						throw new ConnectionException(271, TransferPump.ReplaceText("Cannot open certificate store: could not decrypt data (", ConnectionException.GetExceptionText(e2), ").", 'Ŋ', 'Ł'));
					}
					return data;
				}
				throw new ConnectionException(271, "Cannot open certificate store: unknown algorithm identifer \"" + algorithm + "\".");
			}
			return data;
		}
		/// <summary>
		/// Builds an RSA private key structure (version 0, the eight integers, no other primes) and
		/// wraps its encoding in a key-info record whose algorithm OID is the one
		/// MapOidToAlgorithmName calls RSA_RSA.
		/// </summary>
		private static EncryptedData BuildRsaPrivateKeyInfo(RSAParameters rSAParameters)
		{
			RsaPrivateKey2 key = new RsaPrivateKey2();
			key.Version.y = 0;
			// Each integer gets a leading zero when its top bit is set so it stays positive as a
			// DER INTEGER; every component must be non-null and non-empty here.
			key.Modulus.i = CryptoKeyCodec.PrependZeroIfNegative(rSAParameters.Modulus);
			key.PublicExponent.i = CryptoKeyCodec.PrependZeroIfNegative(rSAParameters.Exponent);
			key.PrivateExponent.i = CryptoKeyCodec.PrependZeroIfNegative(rSAParameters.D);
			key.Prime1.i = CryptoKeyCodec.PrependZeroIfNegative(rSAParameters.P);
			key.Prime2.i = CryptoKeyCodec.PrependZeroIfNegative(rSAParameters.Q);
			key.Exponent1.i = CryptoKeyCodec.PrependZeroIfNegative(rSAParameters.DP);
			key.Exponent2.i = CryptoKeyCodec.PrependZeroIfNegative(rSAParameters.DQ);
			key.Coefficient.i = CryptoKeyCodec.PrependZeroIfNegative(rSAParameters.InverseQ);
			key.OtherPrimes.u = false;
			return new EncryptedData
			{
				Version = 
				{
					y = 0
				},
				Salt = 
				{
					i = 
					{
						b = "1.2.840.113549.1.1.1"
					}
				},
				Content = 
				{
					i = key.Encode()
				},
				Trailer = 
				{
					u = true
				}
			};
		}
		/// <summary>
		/// DSA counterpart: P, Q and G go into the algorithm parameters and the encoded private
		/// value X becomes the content, under the OID MapOidToAlgorithmName calls X957_DSA.
		/// </summary>
		private static EncryptedData BuildDsaPrivateKeyInfo(DSAParameters dSAParameters)
		{
			AlgorithmSequence parameters = new AlgorithmSequence();
			parameters.Third.i = CryptoKeyCodec.PrependZeroIfNegative(dSAParameters.G);
			parameters.First.i = CryptoKeyCodec.PrependZeroIfNegative(dSAParameters.P);
			parameters.Second.i = CryptoKeyCodec.PrependZeroIfNegative(dSAParameters.Q);
			PatternMatcher privateValue = new PatternMatcher();
			privateValue.content = CryptoKeyCodec.PrependZeroIfNegative(dSAParameters.X);
			return new EncryptedData
			{
				Version = 
				{
					y = 0
				},
				Salt = 
				{
					i = 
					{
						b = "1.2.840.10040.4.1"
					},
					k = parameters
				},
				Content = 
				{
					i = ((BerElement)privateValue).Encode()
				},
				Trailer = 
				{
					u = true
				}
			};
		}
		/// <summary>
		/// Generates a new key pair, signs a certificate for it, and returns PKCS#12 bytes holding
		/// the encrypted private key, that certificate, the issuer's chain, and a MAC over all of
		/// it keyed by password.
		/// </summary>
		public static byte[] CreatePkcs12(string subject, int serialNumber, string password, int validityDays, CertificateRecord issuer, ConnectionSettings14 keySettings, ElementList extensions, int keySize, string hashAlgorithm)
		{
			string text = "1.2.840.113549.1.1.1";
			// DSA is used when the issuer's key algorithm name or the keySettings note reads
			// "X957_DSA"; the issuer check wins, and in every other case RSA is used.
			if (issuer != null && TextHelper2.Matches(issuer.GetKeyAlgorithmName(), "X957_DSA", 281, 302))
			{
				text = "1.2.840.10040.4.1";
			}
			else
			{
				if (keySettings != null && TextHelper2.Matches(keySettings.GetNote(), "X957_DSA", 102, 81))
				{
					text = "1.2.840.10040.4.1";
				}
			}
			AsymmetricAlgorithm asymmetricAlgorithm = null;
			object key = null;
			EncryptedData privateKeyInfo = null;
			if (TextHelper2.Matches(text, "1.2.840.113549.1.1.1", 201, 254))
			{
				// The new key pair is exported with its private parts; the struct is kept in key
				// for certificate building and self-signing.
				asymmetricAlgorithm = new RsaOaepProvider();
				MelmeTro.src.databaseListMetadata_rsb.ApplyKeySize(asymmetricAlgorithm, keySize, 293, 286);
				RSAParameters rsaParameters = RsaKeyExporter.ExportRsaParameters((RsaOaepProvider)asymmetricAlgorithm, true, '͵', 847);
				privateKeyInfo = CryptoKeyCodec.BuildRsaPrivateKeyInfo(rsaParameters);
				key = rsaParameters;
			}
			else
			{
				if (TextHelper2.Matches(text, "1.2.840.10040.4.1", 69, 114))
				{
					asymmetricAlgorithm = new DsaAlgorithm();
					MelmeTro.src.databaseListMetadata_rsb.ApplyKeySize(asymmetricAlgorithm, keySize, 957, 902);
					DSAParameters dsaParameters = ((DsaAlgorithm)asymmetricAlgorithm).ExportKey(true);
					privateKeyInfo = CryptoKeyCodec.BuildDsaPrivateKeyInfo(dsaParameters);
					key = dsaParameters;
				}
			}
			// Key-bag encryption parameters: a random 8-byte salt and 2000 iterations, which
			// Pkcs12Crypt reads back from the same objects.
			ChainedSequenceCodec pbeParameters = new ChainedSequenceCodec();
			byte[] salt = CryptoHelper.GenerateRandomBytes(8);
			CryptoHelper.FillRandomBytes(salt);
			pbeParameters.HeadCodec.i = salt;
			pbeParameters.TailCodec.y = 2000;
			DerivedPairSequenceCodec keyBag = new DerivedPairSequenceCodec();
			keyBag.FirstCodec.i.b = "1.2.840.113549.1.12.1.3";
			keyBag.FirstCodec.k = pbeParameters;
			// The key info is encrypted under the OID that Pkcs12Crypt maps to a 192-bit key and
			// its Des3Codec branch.
			keyBag.SecondCodec.i = CryptoKeyCodec.Pkcs12Crypt(privateKeyInfo.Encode(), "1.2.840.113549.1.12.1.3", pbeParameters.HeadCodec.i, pbeParameters.TailCodec.y, password);
			// Local key ID attribute; the same object is attached to both the key bag and the
			// certificate bag so readers can pair them.
			Pkcs12Attribute localKeyId = new Pkcs12Attribute();
			localKeyId.h.b = "1.2.840.113549.1.9.21";
			OctetString2 keyIdValue = new OctetString2();
			keyIdValue.content = EncodingHelper.GetBytesInt32(16777216);
			localKeyId.j.A(keyIdValue);
			Pkcs12Attribute friendlyName = new Pkcs12Attribute();
			friendlyName.h.b = "1.2.840.113549.1.9.20";
			string kV = "";
			System.Random random = new System.Random();
			// The friendly name is built from 18 values produced by LetterClassifier.l with bounds
			// 0 and 9, then stored as a BMPString (tag 30) in UTF-16BE.
			for (int i = 0; i < CryptoKeyCodec.Option18; i++)
			{
				kV = (string)MelmeTro.BeldeVio.Profile.ToStringOf(kV, LetterClassifier.l(random, 0, 9, 'J', '9'), 523, 518);
			}
			BerElement nameValue = new BerElement();
			nameValue.SetTag(30);
			nameValue.content = EncodingHelper.EncodeWithCharset(kV, "UTF-16BE");
			friendlyName.j.A(nameValue);
			SafeBag safeBag = new SafeBag();
			safeBag.BagId.b = "1.2.840.113549.1.12.10.1.2";
			safeBag.BagValue.inner = keyBag;
			safeBag.Attributes.A(localKeyId);
			safeBag.Attributes.A(friendlyName);
			SafeContentsSequence keyContents = new SafeContentsSequence();
			keyContents.AddChild(safeBag);
			DataContentParser keyData = new DataContentParser();
			// The key contents are encoded here, before the salt array below is refilled, because
			// pbeParameters and salt are shared with the certificate encryption; encoding later
			// would record the wrong salt for the key bag.
			keyData.content = keyContents.Encode();
			ContentInfoParser keyContentInfo = new ContentInfoParser();
			keyContentInfo.ContentInfo.b = "1.2.840.113549.1.7.1";
			keyContentInfo.ContentHandler.inner = keyData;
			// Builds and signs the certificate for the new key; with an issuer, the issuer's name
			// and key are used instead of a self-signature.
			ContentSequenceParser certificate = CryptoKeyCodec.BuildPkcs8Info(key, subject, serialNumber, validityDays, issuer, extensions, hashAlgorithm);
			OptionalParameterCodec certificateData = new OptionalParameterCodec();
			certificateData.content = certificate.Encode();
			SafeContentsSequence certContents = new SafeContentsSequence();
			CryptoKeyCodec.AddCertificateBag(certContents, localKeyId, certificateData);
			if (issuer != null)
			{
				// Each chain certificate is added as its own bag without the local key ID
				// attribute.
				CertificateRecord[] array = issuer.GetChain();
				for (int i = 0; i < array.Length; i++)
				{
					OptionalParameterCodec chainData = new OptionalParameterCodec();
					chainData.content = array[i].GetCertBytes();
					CryptoKeyCodec.AddCertificateBag(certContents, null, chainData);
				}
			}
			// Refilling reuses the same salt array and pbeParameters for the certificate safe, so
			// both bags record the same 2000 iterations but different salts.
			CryptoHelper.FillRandomBytes(salt);
			pbeParameters.HeadCodec.i = salt;
			VersionedSet encryptedContent = new VersionedSet();
			encryptedContent.Version.y = 0;
			encryptedContent.Body.R.b = "1.2.840.113549.1.7.1";
			encryptedContent.Body.G.i.b = "1.2.840.113549.1.12.1.6";
			encryptedContent.Body.G.k = pbeParameters;
			// Certificate contents are encrypted under the OID that Pkcs12Crypt maps to a 40-bit
			// key and its Rc2Codec branch.
			encryptedContent.Body.d.i = CryptoKeyCodec.Pkcs12Crypt(certContents.Encode(), "1.2.840.113549.1.12.1.6", pbeParameters.HeadCodec.i, pbeParameters.TailCodec.y, password);
			ContentInfoParser certContentInfo = new ContentInfoParser();
			certContentInfo.ContentInfo.b = "1.2.840.113549.1.7.6";
			certContentInfo.ContentHandler.inner = encryptedContent;
			ContentInfoSequence authenticatedSafe = new ContentInfoSequence();
			authenticatedSafe.AddChild(keyContentInfo);
			authenticatedSafe.AddChild(certContentInfo);
			// MAC data names the OID that MapOidToAlgorithmName calls OIWSEC_sha1 and uses a fresh
			// 20-byte random salt.
			SafeContentsInfo macData = new SafeContentsInfo();
			macData.Version.Algorithm.ObjectId.Oid = "1.3.14.3.2.26";
			macData.Version.Algorithm.Parameters.SetDefiniteLength(false);
			salt = new byte[20];
			CryptoHelper.FillRandomBytes(salt);
			macData.Data.i = salt;
			// The MAC covers the encoded authenticated safe; the same encoding is produced again
			// for the PFX body below, so both calls must yield identical bytes.
			macData.Version.fit.i = CryptoKeyCodec.ComputeMac(authenticatedSafe.Encode(), salt, password);
			macData.Trailer.H(false);
			AuthenticatedSafe pfx = new AuthenticatedSafe();
			pfx.Version.y = 3;
			pfx.ContentInfos.ContentInfo.b = "1.2.840.113549.1.7.1";
			pfx.ContentInfos.ContentHandler.inner = new OctetString2(authenticatedSafe.Encode());
			pfx.SafeBags = macData;
			return pfx.Encode();
		}
		/// <summary>
		/// Builds and signs an X.509 certificate for key (boxed RSAParameters or DSAParameters);
		/// with no issuer it is self-signed and the subject is also the issuer name.
		/// </summary>
		public static ContentSequenceParser BuildPkcs8Info(object key, string subject, int serialNumber, int validityDays, CertificateRecord issuer, ElementList extensions, string hashAlgorithm)
		{
			string text = "1.2.840.113549.1.1.1";
			// The signature OID comes from the hash name for RSA; DSA always uses
			// "1.2.840.10040.4.3" regardless of hashAlgorithm.
			string text2 = CryptoKeyCodec.MapHashToSignatureOid(hashAlgorithm);
			if (key is DSAParameters)
			{
				text = "1.2.840.10040.4.1";
				text2 = "1.2.840.10040.4.3";
			}
			IntegerDecoder version = new IntegerDecoder();
			version.y = 2;
			ContentSequenceParser certificate = new ContentSequenceParser();
			certificate.SignedData.l.inner = version;
			// The serial number's four bytes are read as a positive BigNumber, so negative ints do
			// not produce a negative serial.
			certificate.SignedData.i.i = new BigNumber(1, EncodingHelper.GetBytesInt32(serialNumber)).ToByteArray();
			if (issuer == null)
			{
				certificate.SignedData.q.q = CryptoKeyCodec.ParseKeyValueList(subject);
			}
			else
			{
				certificate.SignedData.q.q = CryptoKeyCodec.ParseKeyValueList(issuer.GetSubjectName());
			}
			// Validity starts at the current timestamp and ends validityDays later, each formatted
			// by FormatAsn1Time, so years from 2050 switch to the four-digit form.
			certificate.SignedData.U.H.Value = CryptoKeyCodec.FormatAsn1Time(OpmlReader.GetTimestamp(586, 589));
			TimeValue notAfter = certificate.SignedData.U.y;
			DateTime now = OpmlReader.GetTimestamp(684, 683);
			notAfter.Value = CryptoKeyCodec.FormatAsn1Time(DateHelper.AddDaysTo(ref now, validityDays, 550, 623));
			certificate.SignedData.fik.q = CryptoKeyCodec.ParseKeyValueList(subject);
			byte[] encoded = null;
			if (TextHelper2.Matches(text, "1.2.840.113549.1.1.1", 764, 715))
			{
				RSAParameters rSAParameters = (RSAParameters)key;
				RsaPublicKeyParser publicKey = new RsaPublicKeyParser();
				publicKey.Exponent.i = CryptoKeyCodec.PrependZeroIfNegative(rSAParameters.Exponent);
				publicKey.Modulus.i = CryptoKeyCodec.PrependZeroIfNegative(rSAParameters.Modulus);
				encoded = publicKey.Encode();
				// The subject key bytes get one extra leading zero byte, the unused-bits count of
				// the BIT STRING holding the key.
				byte[] array = new byte[encoded.Length + 1];
				UtilityHelpers.CopyArray(encoded, 0, array, 1, encoded.Length);
				certificate.SignedData.s.R.i.b = "1.2.840.113549.1.1.1";
				certificate.SignedData.s.fii.i = array;
				certificate.SignedData.s.G = publicKey;
				certificate.SignedData.fij.i.b = text2;
			}
			else
			{
				if (TextHelper2.Matches(text, "1.2.840.10040.4.1", 205, 250))
				{
					DSAParameters dSAParameters = (DSAParameters)key;
					AlgorithmSequence parameters = new AlgorithmSequence();
					parameters.Third.i = CryptoKeyCodec.PrependZeroIfNegative(dSAParameters.G);
					parameters.First.i = CryptoKeyCodec.PrependZeroIfNegative(dSAParameters.P);
					parameters.Second.i = CryptoKeyCodec.PrependZeroIfNegative(dSAParameters.Q);
					BitStringDecoder publicKey = new BitStringDecoder();
					publicKey.content = CryptoKeyCodec.PrependZeroIfNegative(dSAParameters.Y);
					encoded = ((BerElement)publicKey).Encode();
					byte[] array2 = new byte[encoded.Length + 1];
					UtilityHelpers.CopyArray(encoded, 0, array2, 1, encoded.Length);
					certificate.SignedData.s.R.i.b = "1.2.840.10040.4.1";
					certificate.SignedData.s.fii.i = array2;
					certificate.SignedData.s.G = publicKey;
					certificate.SignedData.s.R.k = parameters;
					certificate.SignedData.fij.i.b = text2;
				}
			}
			if (extensions != null && extensions.GetCount() > 0)
			{
				// Extensions are written only when the list is non-empty; each BinaryPayload
				// supplies the OID and value, and GetLookupText decides whether Critical is
				// written as TRUE or omitted.
				certificate.SignedData.A.u = true;
				Extensions extensionList = new Extensions();
				for (int i = 0; i < extensions.GetCount(); i++)
				{
					BinaryPayload payload = (BinaryPayload)extensions.GetItem(i);
					string name = payload.GetName();
					Extension extension = new Extension();
					extension.Identifier.b = name;
					extension.Value.i = payload.GetData();
					if (payload.GetLookupText())
					{
						extension.Critical.lengthKnown = true;
						extension.Critical.content = new byte[]
						{
							CryptoKeyCodec.BooleanTrue
						};
					}
					else
					{
						extension.Critical.lengthKnown = false;
					}
					extensionList.AddChild(extension);
				}
				certificate.SignedData.A.i = extensionList.Encode();
			}
			if (issuer != null)
			{
				if (issuer.GetKeyKind() == 1)
				{
					certificate.DigestAlgorithm.i.b = text2;
					// Signing with the issuer needs its private half; ExportRsaPrivateKey returns
					// null when the record has no key, and unboxing that null throws.
					RSAParameters issuerKey = (RSAParameters)CryptoKeyCodec.ExportRsaPrivateKey(issuer);
					RsaOaepProvider rsa = new RsaOaepProvider();
					MelmeTro.pub.Receive_rsb.ImportKeyParameters(rsa, issuerKey, '̩', 'ͱ');
					encoded = (byte[])rsa.SignHash(certificate.SignedData.Encode(), CryptoKeyCodec.CreateHashForOid(text2));
				}
				else
				{
					if (issuer.GetKeyKind() == 2)
					{
						certificate.DigestAlgorithm.i.b = text2;
						DSAParameters issuerKey2 = (DSAParameters)CryptoKeyCodec.ExportDsaPrivateKey(issuer);
						DsaAlgorithm dsa = new DsaAlgorithm();
						dsa.ImportKey(issuerKey2);
						// The DSA signature is treated as 40 bytes: the first 20 become r and the
						// last 20 s, each made a positive integer and packed into a two-element
						// sequence.
						byte[] signature = (byte[])dsa.SignWithDefaultHash(certificate.SignedData.Encode());
						TimeZoneSequence dsaSignature = new TimeZoneSequence();
						dsaSignature.Start.i = CryptoKeyCodec.PrependZeroIfNegative(EncodingHelper.SliceBytes(signature, 0, 20));
						dsaSignature.End.i = CryptoKeyCodec.PrependZeroIfNegative(EncodingHelper.SliceBytes(signature, 20, 20));
						encoded = dsaSignature.Encode();
					}
				}
			}
			else
			{
				if (TextHelper2.Matches(text, "1.2.840.113549.1.1.1", 647, 688))
				{
					certificate.DigestAlgorithm.i.b = text2;
					RsaOaepProvider rsa2 = new RsaOaepProvider();
					MelmeTro.pub.Receive_rsb.ImportKeyParameters(rsa2, (RSAParameters)key, '\u008B', 'Ó');
					encoded = (byte[])rsa2.SignHash(certificate.SignedData.Encode(), CryptoKeyCodec.CreateHashForOid(text2));
				}
				else
				{
					if (TextHelper2.Matches(text, "1.2.840.10040.4.1", 512, 567))
					{
						certificate.DigestAlgorithm.i.b = text2;
						DsaAlgorithm dsa2 = new DsaAlgorithm();
						dsa2.ImportKey((DSAParameters)key);
						byte[] signature2 = (byte[])dsa2.SignWithDefaultHash(certificate.SignedData.Encode());
						TimeZoneSequence dsaSignature2 = new TimeZoneSequence();
						dsaSignature2.Start.i = CryptoKeyCodec.PrependZeroIfNegative(EncodingHelper.SliceBytes(signature2, 0, 20));
						dsaSignature2.End.i = CryptoKeyCodec.PrependZeroIfNegative(EncodingHelper.SliceBytes(signature2, 20, 20));
						encoded = dsaSignature2.Encode();
					}
				}
			}
			// The signature value also gets a leading zero unused-bits byte before being stored as
			// a BIT STRING.
			byte[] array3 = new byte[encoded.Length + 1];
			UtilityHelpers.CopyArray(encoded, 0, array3, 1, encoded.Length);
			certificate.SignatureValue.i = array3;
			return certificate;
		}
		/// <summary>
		/// Decodes certificateData as a certificate and checks its signature with the key from
		/// issuerData.
		/// </summary>
		public static bool VerifySignature(byte[] certificateData, byte[] issuerData)
		{
			CertificateChoice choice = new CertificateChoice();
			choice.DecodeExact(certificateData);
			bool result = CryptoKeyCodec.VerifyCertificateSignature(choice.Certificate, new CertificateRecord(issuerData));
			return result;
		}
		/// <summary>
		/// Re-encodes the to-be-signed part and verifies it with the issuer's key; RSA uses the
		/// hash named by the certificate's digest algorithm OID, and any key kind other than 1 or 2
		/// returns false.
		/// </summary>
		public static bool VerifyCertificateSignature(ContentSequenceParser certificate, CertificateRecord issuer)
		{
			bool result;
			if (issuer.GetKeyKind() == 1)
			{
				RSAParameters key = (RSAParameters)CryptoKeyCodec.ExportRsaPrivateKey(issuer);
				RsaOaepProvider rsa = new RsaOaepProvider();
				MelmeTro.pub.Receive_rsb.ImportKeyParameters(rsa, key, 'ɫ', 'ȳ');
				result = rsa.VerifyHash(certificate.SignedData.Encode(), CryptoKeyCodec.CreateHashForOid(certificate.DigestAlgorithm.i.b), certificate.SignatureValue.i);
			}
			else
			{
				if (issuer.GetKeyKind() == 2)
				{
					DSAParameters key2 = (DSAParameters)CryptoKeyCodec.ExportDsaPrivateKey(issuer);
					DsaAlgorithm dsa = new DsaAlgorithm();
					dsa.ImportKey(key2);
					TimeZoneSequence signature = new TimeZoneSequence();
					// Decoding starts at offset 1 to skip the unused-bits byte, then r and s are
					// joined back into one array for the verifier.
					signature.Decode(certificate.SignatureValue.i, 1);
					byte[] array = new byte[signature.Start.i.Length + signature.End.i.Length];
					UtilityHelpers.CopyArray(signature.Start.i, 0, array, 0, signature.Start.i.Length);
					UtilityHelpers.CopyArray(signature.End.i, 0, array, signature.Start.i.Length, signature.End.i.Length);
					result = dsa.VerifyWithDefaultHash(certificate.SignedData.Encode(), array);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}
		/// <summary>
		/// Maps signature OIDs to hash objects: MD2, MD5, SHA-1 (two OIDs), SHA-256, SHA-384,
		/// SHA-512 and SHA-224; any other OID throws CryptographicException.
		/// </summary>
		private static HashAlgorithm CreateHashForOid(string oid)
		{
			object result;
			if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.2", 37, CryptoKeyCodec.Option18))
			{
				result = new Md2Hash();
			}
			else
			{
				if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.4", 810, 797))
				{
					result = new BlockDigest128();
				}
				else
				{
					if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.5", 195, 244) || TextHelper2.Matches(oid, "1.3.14.3.2.29", 486, 465))
					{
						result = new Hash160Algorithm();
					}
					else
					{
						if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.11", 846, 889))
						{
							result = new Hash256Algorithm();
						}
						else
						{
							if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.12", 537, 558))
							{
								result = new Hash384Algorithm();
							}
							else
							{
								if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.13", 365, 346))
								{
									result = new Hash512Algorithm();
								}
								else
								{
									if (oid.Equals("1.2.840.113549.1.1.14"))
									{
										result = new Hash224Algorithm();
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
			}
			return (HashAlgorithm)result;
		}
		/// <summary>
		/// Maps a hash name to an RSA signature OID by substring search after trimming; null or
		/// empty gives the SHA-1 OID, and an unrecognised name is returned unchanged.
		/// </summary>
		public static string MapHashToSignatureOid(string hashName)
		{
			string result;
			if (hashName == null || EncodeStream.GetStringLength(hashName, 272, 295) <= 0)
			{
				result = "1.2.840.113549.1.1.5";
			}
			else
			{
				string text = EnumParser.TrimText(hashName, 662, 671);
				// Checks run in order and the first hit wins: "SHA-256" misses MD2, MD5, SHA1 and
				// SHA-1, then matches and yields "1.2.840.113549.1.1.11".
				if (ConnectionHandlerBase2.FindTextIndex(text, "MD2", 949, 989) >= 0)
				{
					result = "1.2.840.113549.1.1.2";
				}
				else
				{
					if (ConnectionHandlerBase2.FindTextIndex(text, "MD5", 465, 441) >= 0)
					{
						result = "1.2.840.113549.1.1.4";
					}
					else
					{
						if (ConnectionHandlerBase2.FindTextIndex(text, "SHA1", 975, 935) >= 0 || ConnectionHandlerBase2.FindTextIndex(text, "SHA-1", 165, 205) >= 0)
						{
							result = "1.2.840.113549.1.1.5";
						}
						else
						{
							if (ConnectionHandlerBase2.FindTextIndex(text, "SHA256", 778, 866) >= 0 || ConnectionHandlerBase2.FindTextIndex(text, "SHA-256", 35, 75) >= 0)
							{
								result = "1.2.840.113549.1.1.11";
							}
							else
							{
								if (ConnectionHandlerBase2.FindTextIndex(text, "SHA384", 545, 585) >= 0 || ConnectionHandlerBase2.FindTextIndex(text, "SHA-384", 33, 73) >= 0)
								{
									result = "1.2.840.113549.1.1.12";
								}
								else
								{
									if (ConnectionHandlerBase2.FindTextIndex(text, "SHA512", 563, 603) >= 0 || ConnectionHandlerBase2.FindTextIndex(text, "SHA-512", 887, 799) >= 0)
									{
										result = "1.2.840.113549.1.1.13";
									}
									else
									{
										if (text.IndexOf("SHA224") >= 0 || text.IndexOf("SHA-224") >= 0)
										{
											result = "1.2.840.113549.1.1.14";
										}
										else
										{
											result = hashName;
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
		/// Chooses a key size in bits from the PBE OID (.1 128, .2 40, .3 192, .4 128, .5 128, .6
		/// 40, any other 40), then runs RC4 for .1/.2, Des3Codec for .3/.4 and Rc2Codec for .5/.6.
		/// </summary>
		private static byte[] Pkcs12Crypt(byte[] data, string algorithm, byte[] salt, int iterations, string password)
		{
			int num = 40;
			if (TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.1", 209, 230))
			{
				num = 128;
			}
			else
			{
				if (TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.2", 367, 344))
				{
					num = 40;
				}
				else
				{
					if (TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.3", 238, 217))
					{
						num = 192;
					}
					else
					{
						if (TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.4", 615, 592))
						{
							num = 128;
						}
						else
						{
							if (TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.5", 457, 510))
							{
								num = 128;
							}
							else
							{
								if (TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.6", 96, 87))
								{
									num = 40;
								}
							}
						}
					}
				}
			}
			// Key and 8-byte IV are derived with SHA1 from password, salt and the iteration count;
			// the key length is bits/8, so .3 gives 24 bytes.
			PasswordDeriver2 deriver = new PasswordDeriver2();
			deriver.SetSalt(salt);
			deriver.SetHashName("SHA1");
			deriver.SetPassword(password);
			byte[] array;
			byte[] iV;
			try
			{
				array = deriver.DeriveKeyBytes(iterations, num / 8);
				iV = deriver.DeriveIvBytes(iterations, 8);
				if (TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.1", 440, 399) || TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.2", 918, 929))
				{
					return Rc4Codec.Rc4Encrypt(data, array);
				}
				if (TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.3", 663, 672) || TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.4", 147, 164))
				{
					return Des3Codec.Des3Decrypt(data, array, iV);
				}
				if (TextHelper2.Matches(algorithm, "1.2.840.113549.1.12.1.5", 646, 689) || algorithm.Equals("1.2.840.113549.1.12.1.6"))
				{
					return Rc2Codec.Rc2Process(data, array, iV, num);
				}
			}
			catch (Exception)
			{
				throw new ConnectionException(271, "Cannot open certificate store: The specified password is not correct.");
			}
			// Reached only for OIDs matching none of the cipher branches, which get an empty
			// result.
			return SessionBase.emptyBytes;
		}
		/// <summary>
		/// Prepends 0x00 when the top bit of the first byte is set, so 0x80 0x01 becomes 0x00 0x80
		/// 0x01 and DER reads it as positive; input must be non-null and non-empty.
		/// </summary>
		private static byte[] PrependZeroIfNegative(byte[] bytes)
		{
			byte[] result;
			if (bytes[0] >= 128)
			{
				byte[] array = new byte[bytes.Length + 1];
				UtilityHelpers.CopyArray(bytes, 0, array, 1, bytes.Length);
				result = array;
			}
			else
			{
				result = bytes;
			}
			return result;
		}
		/// <summary>
		/// Wraps certificate bytes in a certificate bag (type OID ...9.22.1) inside a safe bag,
		/// attaching the attribute only when one is given.
		/// </summary>
		private static void AddCertificateBag(SafeContentsSequence contents, Pkcs12Attribute attribute, OptionalParameterCodec certificateData)
		{
			DigestAlgorithmCodec certBag = new DigestAlgorithmCodec();
			certBag.AlgorithmCodec.b = "1.2.840.113549.1.9.22.1";
			certBag.ParametersCodec.inner = certificateData;
			SafeBag safeBag = new SafeBag();
			safeBag.BagId.b = "1.2.840.113549.1.12.10.1.3";
			safeBag.BagValue.inner = certBag;
			if (attribute != null)
			{
				safeBag.Attributes.A(attribute);
			}
			contents.AddChild(safeBag);
		}
		/// <summary>
		/// Derives a 20-byte MAC key from password and salt with SHA1 and one iteration, then
		/// computes HmacSha1 over data; any failure is reported as a wrong password with error 222.
		/// </summary>
		private static byte[] ComputeMac(byte[] data, byte[] salt, string password)
		{
			PasswordDeriver2 deriver = new PasswordDeriver2();
			deriver.SetSalt(salt);
			deriver.SetHashName("SHA1");
			deriver.SetPassword(password);
			byte[] rgbKey;
			byte[] result;
			try
			{
				rgbKey = deriver.DeriveMacBytes(1, 20);
				HmacBase hmac = new HmacSha1(rgbKey);
				result = HashComputer.C(hmac, data, 833, 788);
			}
			catch (Exception)
			{
				throw new ConnectionException(222, "The specified password is not correct.");
			}
			return result;
		}
		/// <summary>
		/// True when name occurs in list as written, or with its RDN order reversed so that "CN=a,
		/// O=b" is also found as "O=b, CN=a".
		/// </summary>
		public static bool IsInDnList(string name, string list)
		{
			bool result;
			if (ConnectionHandlerBase2.FindTextIndex(list, name, 115, 27) >= 0)
			{
				result = true;
			}
			else
			{
				TextBuffer3 reversed = new TextBuffer3();
				int position = 0;
				bool inQuotes = false;
				// Reversal trace for "CN=a, O=b": "CN=a" is built at position 0; the comma inserts
				// ", " at the front and resets position; the space is skipped; "O=b" is then
				// inserted at the front, giving "O=b, CN=a".
				for (int i = 0; i < EncodeStream.GetStringLength(name, 369, 326); i++)
				{
					char c = DotStuffedReader.CharAt(name, i, 'ː', 704);
					if (position == 0 && c == ' ')
					{
						continue;
					}
					// Commas inside double quotes are copied as text rather than treated as
					// separators.
					if (!inQuotes && c == ',')
					{
						position = 0;
						reversed.InsertString(0, ", ");
					}
					else
					{
						if (c == '"')
						{
							inQuotes = !inQuotes;
						}
						reversed.InsertChars(position++, new char[]
						{
							c
						});
					}
				}
				result = list.IndexOf(reversed.ToText()) >= 0;
			}
			return result;
		}
		/// <summary>
		/// Maps an OID to a symbolic name by checking the branches in order and returning the first
		/// match; an OID with no branch is returned unchanged.
		/// </summary>
		public static string MapOidToAlgorithmName(string oid)
		{
			string result;
			if (TextHelper2.Matches(oid, "1.2.840.113549", 644, 691))
			{
				result = "RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1", 543, 552))
			{
				result = "PKCS";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.2", 86, 97))
			{
				result = "RSA_HASH";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.3", 639, 584))
			{
				result = "RSA_ENCRYPT";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1", 378, 333))
			{
				result = "PKCS_1";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.2", 772, 819))
			{
				result = "PKCS_2";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.3", 481, 470))
			{
				result = "PKCS_3";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.4", 821, 770))
			{
				result = "PKCS_4";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.5", 230, 209))
			{
				result = "PKCS_5";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.6", 131, 180))
			{
				result = "PKCS_6";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.7", 52, 3))
			{
				result = "PKCS_7";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.8", 638, 585))
			{
				result = "PKCS_8";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9", 517, 562))
			{
				result = "PKCS_9";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.10", 796, 811))
			{
				result = "PKCS_10";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.12", 729, 750))
			{
				result = "PKCS_12";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.2", 683, 668))
			{
				result = "RSA_MD2";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.3", 775, 816))
			{
				result = "RSA_MD4";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.4", 84, 99))
			{
				result = "RSA_MD5";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.1", 275, 292))
			{
				result = "RSA_RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.2", 303, 280))
			{
				result = "RSA_MD2RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.3", 252, 203))
			{
				result = "RSA_MD4RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.4", 823, 768))
			{
				result = "RSA_MD5RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.5", 194, 245))
			{
				result = "RSA_SHA1RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.6", 761, 718))
			{
				result = "RSA_SETOAEP_RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.11", 390, 433))
			{
				result = "RSA_SHA256RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.12", 406, 417))
			{
				result = "RSA_SHA384RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.13", 642, 693))
			{
				result = "RSA_SHA512RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.1.14", 726, 737))
			{
				result = "RSA_SHA224RSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.3.1", 125, 74))
			{
				result = "RSA_DH";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.7.1", 25, 46))
			{
				result = "RSA_data";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.7.2", 116, 67))
			{
				result = "RSA_signedData";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.7.3", 350, 361))
			{
				result = "RSA_envelopedData";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.7.4", 254, 201))
			{
				result = "RSA_signEnvData";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.7.5", 820, 771))
			{
				result = "RSA_digestedData";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.7.5", 133, 178))
			{
				result = "RSA_hashedData";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.7.6", 515, 564))
			{
				result = "RSA_encryptedData";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.1", 459, 508))
			{
				result = "RSA_emailAddr";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.2", 418, 405))
			{
				result = "RSA_unstructName";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.3", 185, 142))
			{
				result = "RSA_contentType";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.4", 114, 69))
			{
				result = "RSA_messageDigest";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.5", 751, 728))
			{
				result = "RSA_signingTime";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.6", 570, 525))
			{
				result = "RSA_counterSign";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.7", 7, 48))
			{
				result = "RSA_challengePwd";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.8", 483, 468))
			{
				result = "RSA_unstructAddr";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.9", 405, 418))
			{
				result = "RSA_extCertAttrs";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.15", 482, 469))
			{
				result = "RSA_SMIMECapabilities";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.15.1", 946, 901))
			{
				result = "RSA_preferSignedData";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.3.2", 122, 77))
			{
				result = "RSA_RC2CBC";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.3.4", 958, 905))
			{
				result = "RSA_RC4";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.3.7", 487, 464))
			{
				result = "RSA_DES_EDE3_CBC";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.113549.3.9", 894, 841))
			{
				result = "RSA_RC5_CBCPad";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.10046", 749, 730))
			{
				result = "ANSI_x942";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.10046.2.1", 863, 872))
			{
				result = "ANSI_x942_DH";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.10040", 417, 406))
			{
				result = "X957";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.10040.4.1", 117, 66))
			{
				result = "X957_DSA";
			}
			else if (TextHelper2.Matches(oid, "1.2.840.10040.4.3", 845, 890))
			{
				result = "DATA_STRUCTURE";
			}
			else if (TextHelper2.Matches(oid, "2.5", 348, 363))
			{
				result = "DS";
			}
			else if (TextHelper2.Matches(oid, "2.5.8", 348, 363))
			{
				result = "DSALG";
			}
			else if (TextHelper2.Matches(oid, "2.5.8.1", 248, 207))
			{
				result = "DSALG_CRPT";
			}
			else if (TextHelper2.Matches(oid, "2.5.8.2", 996, 979))
			{
				result = "DSALG_HASH";
			}
			else if (TextHelper2.Matches(oid, "2.5.8.3", 130, 181))
			{
				result = "DSALG_SIGN";
			}
			else if (TextHelper2.Matches(oid, "2.5.8.1.1", 779, 828))
			{
				result = "DSALG_RSA";
			}
			else if (TextHelper2.Matches(oid, "1.3.14", 696, 655))
			{
				result = "OIW";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2", 205, 250))
			{
				result = "OIWSEC";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.2", CryptoKeyCodec.Option15, 56))
			{
				result = "OIWSEC_md4RSA";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.3", 725, 738))
			{
				result = "OIWSEC_md5RSA";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.4", 383, 328))
			{
				result = "OIWSEC_md4RSA2";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.6", 721, 742))
			{
				result = "OIWSEC_desECB";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.7", 662, 673))
			{
				result = "OIWSEC_desCBC";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.8", 213, 226))
			{
				result = "OIWSEC_desOFB";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.9", 224, 215))
			{
				result = "OIWSEC_desCFB";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.10", 357, 338))
			{
				result = "OIWSEC_desMAC";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.11", 923, 940))
			{
				result = "OIWSEC_rsaSign";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.12", 161, 150))
			{
				result = "OIWSEC_dsa";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.13", 575, 520))
			{
				result = "OIWSEC_shaDSA";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.14", 705, 758))
			{
				result = "OIWSEC_mdc2RSA";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.15", 815, 792))
			{
				result = "OIWSEC_shaRSA";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.16", 734, 745))
			{
				result = "OIWSEC_dhCommMod";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.17", 356, 339))
			{
				result = "OIWSEC_desEDE";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.18", 932, 915))
			{
				result = "OIWSEC_sha";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.19", 484, 467))
			{
				result = "OIWSEC_mdc2";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.20", 520, 575))
			{
				result = "OIWSEC_dsaComm";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.21", 792, 815))
			{
				result = "OIWSEC_dsaCommSHA";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.22", 661, 674))
			{
				result = "OIWSEC_rsaXchg";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.23", 154, 173))
			{
				result = "OIWSEC_keyHashSeal";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.24", 390, 433))
			{
				result = "OIWSEC_md2RSASign";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.25", 511, 456))
			{
				result = "OIWSEC_md5RSASign";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.26", 861, 874))
			{
				result = "OIWSEC_sha1";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.27", 703, 648))
			{
				result = "OIWSEC_dsaSHA1";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.28", 311, 256))
			{
				result = "OIWSEC_dsaCommSHA1";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.3.2.29", 166, 145))
			{
				result = "OIWSEC_sha1RSASign";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.7.2", 111, 88))
			{
				result = "OIWDIR";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.7.2.1", 169, 158))
			{
				result = "OIWDIR_CRPT";
			}
			else if (TextHelper2.Matches(oid, "1.3.14.7.2.2", 212, 227))
			{
				result = "OIWDIR_HASH";
			}
			else if (oid.Equals("1.3.14.7.2.3"))
			{
				result = "OIWDIR_SIGN";
			}
			else if (oid.Equals("1.3.14.7.2.2.1"))
			{
				result = "OIWDIR_md2";
			}
			else if (oid.Equals("1.3.14.7.2.3.1"))
			{
				result = "OIWDIR_md2RSA";
			}
			else if (oid.Equals("2.16.840.1.101.2.1"))
			{
				result = "INFOSEC";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.1"))
			{
				result = "INFOSEC_sdnsSignature";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.2"))
			{
				result = "INFOSEC_mosaicSignature";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.3"))
			{
				result = "INFOSEC_sdnsConfidentiality";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.4"))
			{
				result = "INFOSEC_mosaicConfidentiality";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.5"))
			{
				result = "INFOSEC_sdnsIntegrity";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.6"))
			{
				result = "INFOSEC_mosaicIntegrity";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.7"))
			{
				result = "INFOSEC_sdnsTokenProtection";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.8"))
			{
				result = "INFOSEC_mosaicTokenProtection";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.9"))
			{
				result = "INFOSEC_sdnsKeyManagement";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.10"))
			{
				result = "INFOSEC_mosaicKeyManagement";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.11"))
			{
				result = "INFOSEC_sdnsKMandSig";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.12"))
			{
				result = "INFOSEC_mosaicKMandSig";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.13"))
			{
				result = "INFOSEC_SuiteASignature";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.14"))
			{
				result = "INFOSEC_SuiteAConfidentiality";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.15"))
			{
				result = "INFOSEC_SuiteAIntegrity";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.16"))
			{
				result = "INFOSEC_SuiteATokenProtection";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.17"))
			{
				result = "INFOSEC_SuiteAKeyManagement";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.18"))
			{
				result = "INFOSEC_SuiteAKMandSig";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.19"))
			{
				result = "INFOSEC_mosaicUpdatedSig";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.20"))
			{
				result = "INFOSEC_mosaicKMandUpdSig";
			}
			else if (oid.Equals("2.16.840.1.101.2.1.1.21"))
			{
				result = "INFOSEC_mosaicUpdatedInteg";
			}
			else
			{
				result = oid;
			}
			return result;
		}
		/// <summary>
		/// Writes RSA parameters as a BER sequence and wraps it with an "RSA PRIVATE KEY" or "RSA
		/// PUBLIC KEY" label, choosing private when D or both P and Q are present.
		/// </summary>
		public static string ExportRsaPem(RSAParameters rSAParameters)
		{
			BerCodec writer = new BerCodec();
			writer.BeginSequence();
			bool flag = (rSAParameters.D != null && rSAParameters.D.Length > 0) || (rSAParameters.P != null && rSAParameters.P.Length > 0 && rSAParameters.Q != null && rSAParameters.Q.Length > 0);
			if (flag)
			{
				// A leading version integer 0 is written only for private keys.
				writer.WriteInteger(0);
			}
			// Each non-empty component is written in a fixed order and empty ones are skipped, so
			// a missing component shifts the positions of those after it.
			if (rSAParameters.Modulus != null && rSAParameters.Modulus.Length > 0)
			{
				writer.WriteBitString(rSAParameters.Modulus);
			}
			if (rSAParameters.Exponent != null && rSAParameters.Exponent.Length > 0)
			{
				writer.WriteBitString(rSAParameters.Exponent);
			}
			if (rSAParameters.D != null && rSAParameters.D.Length > 0)
			{
				writer.WriteBitString(rSAParameters.D);
			}
			if (rSAParameters.P != null && rSAParameters.P.Length > 0)
			{
				writer.WriteBitString(rSAParameters.P);
			}
			if (rSAParameters.Q != null && rSAParameters.Q.Length > 0)
			{
				writer.WriteBitString(rSAParameters.Q);
			}
			if (rSAParameters.DP != null && rSAParameters.DP.Length > 0)
			{
				writer.WriteBitString(rSAParameters.DP);
			}
			if (rSAParameters.DQ != null && rSAParameters.DQ.Length > 0)
			{
				writer.WriteBitString(rSAParameters.DQ);
			}
			if (rSAParameters.InverseQ != null && rSAParameters.InverseQ.Length > 0)
			{
				writer.WriteBitString(rSAParameters.InverseQ);
			}
			string result = EncodingHelper.DecodeBytesToText(EncodingHelper.WrapWithLabel(writer.GetEncodedBytes(), TransferPump.ReplaceText("RSA ", flag ? "PRIVATE" : "PUBLIC", " KEY", 'ϰ', 'ϻ')));
			return result;
		}
		/// <summary>
		/// DSA counterpart: private when X is present, then P, Q, G, Y and X in that order, each
		/// only when non-empty.
		/// </summary>
		public static string ExportDsaPem(DSAParameters dSAParameters)
		{
			BerCodec writer = new BerCodec();
			writer.BeginSequence();
			bool flag = dSAParameters.X != null && dSAParameters.X.Length > 0;
			if (flag)
			{
				writer.WriteInteger(0);
			}
			if (dSAParameters.P != null && dSAParameters.P.Length > 0)
			{
				writer.WriteBitString(dSAParameters.P);
			}
			if (dSAParameters.Q != null && dSAParameters.Q.Length > 0)
			{
				writer.WriteBitString(dSAParameters.Q);
			}
			if (dSAParameters.G != null && dSAParameters.G.Length > 0)
			{
				writer.WriteBitString(dSAParameters.G);
			}
			if (dSAParameters.Y != null && dSAParameters.Y.Length > 0)
			{
				writer.WriteBitString(dSAParameters.Y);
			}
			if (dSAParameters.X != null && dSAParameters.X.Length > 0)
			{
				writer.WriteBitString(dSAParameters.X);
			}
			string result = EncodingHelper.DecodeBytesToText(EncodingHelper.WrapWithLabel(writer.GetEncodedBytes(), TransferPump.ReplaceText("DSA ", flag ? "PRIVATE" : "PUBLIC", " KEY", 'Ϥ', 'ϯ')));
			return result;
		}
		/// <summary>
		/// Parses comma-separated "type:value" entries into subject alternative names; email, uri,
		/// dns, rid and ip are accepted and any other type, including dirname and othername,
		/// throws.
		/// </summary>
		public static MulticastInterfaceList ParseSubjectAltNames(string text)
		{
			MulticastInterfaceList names = new MulticastInterfaceList();
			string[] array = EncodingHelper.SplitTextDefault(text, ",");
			for (int i = 0; i < array.Length; i++)
			{
				string part = array[i];
				int num = SocketSupport.IndexOfChar(part, ':', 898, 964);
				// The colon must not be the first character, so ":x" is rejected; a colon at the
				// end is accepted and gives an empty value.
				if (num <= 0 || num >= EncodeStream.GetStringLength(part, 826, 781))
				{
					throw new ConnectionException("Bad format in SubjectAltNames");
				}
				string type = TransferEventsBase.EncodeValue(EncodingHelper.Substring(part, 0, num), 'ǈ', 467);
				string value = EncodingHelper.SubstringFrom(part, num + 1);
				int num2 = 0;
				SubjectAltName name = new SubjectAltName();
				name.Text = value;
				if (TextHelper2.Matches(type, "email", 703, 647))
				{
					num2 = 1;
				}
				else
				{
					if (TextHelper2.Matches(type, "uri", 98, 90))
					{
						num2 = 6;
					}
					else
					{
						if (TextHelper2.Matches(type, "dns", 224, 216))
						{
							num2 = 2;
						}
						else
						{
							if (TextHelper2.Matches(type, "rid", 483, 475))
							{
								num2 = 8;
							}
							else
							{
								if (TextHelper2.Matches(type, "ip", 744, 720))
								{
									num2 = 7;
								}
								else
								{
									if (TextHelper2.Matches(type, "dirname", 263, 319))
									{
										throw new ConnectionException(PathAndCryptoSupport.JoinPaths(type, " not supported.", 537, 574));
									}
									if (TextHelper2.Matches(type, "othername", 850, 874))
									{
										throw new ConnectionException(PathAndCryptoSupport.JoinPaths(type, " not supported.", 702, 665));
									}
									throw new ConnectionException(type + " not supported.");
								}
							}
						}
					}
				}
				// OR-ing 128 sets the context-specific class bit, so the choices 1 (email), 2
				// (dns), 6 (uri), 7 (ip) and 8 (rid) become implicit tags for the name types.
				name.SetTag(num2 | 128);
				names.AddChild(name);
			}
			return names;
		}
		/// <summary>
		/// Inverse of ParseSubjectAltNames: decodes the bytes and joins "type:value" entries with
		/// commas, skipping names whose Text is null and throwing on unknown tags.
		/// </summary>
		public static string FormatSubjectAltNames(byte[] data)
		{
			MulticastInterfaceList names = new MulticastInterfaceList();
			names.DecodeExact(data);
			string text = "";
			for (int i = 0; i < names.GetChildCount(); i++)
			{
				SubjectAltName name = (SubjectAltName)names.GetChild(i);
				if (name.Text != null)
				{
					// The separator goes in only when text already has content, so the first entry
					// has no leading comma.
					if (EncodeStream.GetStringLength(text, 865, 854) > 0)
					{
						text = PathAndCryptoSupport.JoinPaths(text, ",", 435, 404);
					}
					switch (name.LastTag)
					{
					case 1:
						text = PathAndCryptoSupport.JoinPaths(text, "email:", 30, 57);
						break;
					case 2:
						text = PathAndCryptoSupport.JoinPaths(text, "dns:", 637, 602);
						break;
					// Directory names can be printed as "dirname:" here, although
					// ParseSubjectAltNames does not accept them.
					case 4:
						text = PathAndCryptoSupport.JoinPaths(text, "dirname:", 1015, 976);
						break;
					case 6:
						text = PathAndCryptoSupport.JoinPaths(text, "uri:", 340, 371);
						break;
					case 7:
						text = PathAndCryptoSupport.JoinPaths(text, "ip:", 512, 551);
						break;
					case 8:
						text = PathAndCryptoSupport.JoinPaths(text, "rid:", 633, 606);
						break;
					default:
						throw new ConnectionException("SubjectAltName type is not supported.");
					}
					text = text + name.Text;
				}
			}
			return text;
		}
	}
}
