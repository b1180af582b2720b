/*
 * Holds TLS constants and small stateless helpers. The byte arrays are the ASCII labels used in
 * TLS 1.2 PRF and TLS 1.3 HKDF derivations, plus the Finished and CertificateVerify contexts. The
 * name-to-number mappers convert signature-scheme and named-group names into their TLS code points
 * and back. SplitDistinguishedName breaks a comma-separated subject string into components and
 * unescapes them, and HasCommonName and MatchesSubjectAlternativeName match a host against those
 * components. No helper keeps state between calls, so they can be called in any order.
 */
using System;

namespace HttpOpsl{

	internal sealed class TlsUtilities
	{
		/// <summary>
		/// TLS 1.2 PRF labels for the master secret, the Finished messages and key expansion, each
		/// encoded once when the class initialises.
		/// </summary>
		public static byte[] MasterSecretLabel = CertificateCodec.EncodeAsciiOrLatin1("master secret");
		
		public static byte[] ClientFinishedLabel = CertificateCodec.EncodeAsciiOrLatin1("client finished");
		
		public static byte[] ServerFinishedLabel = CertificateCodec.EncodeAsciiOrLatin1("server finished");
		
		public static byte[] KeyExpansionLabel = CertificateCodec.EncodeAsciiOrLatin1("key expansion");
		
		public static byte[] ClientWriteKeyLabel = CertificateCodec.EncodeAsciiOrLatin1("client write key");
		
		public static byte[] ServerWriteKeyLabel = CertificateCodec.EncodeAsciiOrLatin1("server write key");
		
		public static byte[] IvBlockLabel = CertificateCodec.EncodeAsciiOrLatin1("IV block");
		
		/// <summary>
		/// Four-byte sender tags, kept beside the TLS labels.
		/// </summary>
		public static byte[] ClientSenderTag = CertificateCodec.EncodeAsciiOrLatin1("CLNT");
		
		public static byte[] ServerSenderTag = CertificateCodec.EncodeAsciiOrLatin1("SRVR");
		
		public static uint ErrorCodeA = (uint) 0;
		
		public static uint ErrorCodeB = (uint) 2148204801L;
		
		public static uint ErrorCodeC = (uint) 2148204809L;
		
		/// <summary>
		/// TLS 1.3 key-schedule labels, from the binder keys through the traffic, exporter and
		/// resumption secrets, all fed to HKDF as byte strings.
		/// </summary>
		public static byte[] ExternalPskBinderLabel = CertificateCodec.EncodeAsciiOrLatin1("external psk binder key");
		
		public static byte[] ResumptionPskBinderLabel = CertificateCodec.EncodeAsciiOrLatin1("resumption psk binder key");
		
		public static byte[] ClientEarlyTrafficLabel = CertificateCodec.EncodeAsciiOrLatin1("client early traffic secret");
		
		public static byte[] EarlyExporterLabel = CertificateCodec.EncodeAsciiOrLatin1("early exporter master secret");
		
		public static byte[] ClientHsTrafficLabel = CertificateCodec.EncodeAsciiOrLatin1("client handshake traffic secret");
		
		public static byte[] ServerHsTrafficLabel = CertificateCodec.EncodeAsciiOrLatin1("server handshake traffic secret");
		
		public static byte[] ClientApTrafficLabel = CertificateCodec.EncodeAsciiOrLatin1("client application traffic secret");
		
		public static byte[] ServerApTrafficLabel = CertificateCodec.EncodeAsciiOrLatin1("server application traffic secret");
		
		public static byte[] ExporterMasterLabel = CertificateCodec.EncodeAsciiOrLatin1("exporter master secret");
		
		public static byte[] ResumptionMasterLabel = CertificateCodec.EncodeAsciiOrLatin1("resumption master secret");
		
		public static byte[] FinishedLabel = CertificateCodec.EncodeAsciiOrLatin1("finished");
		
		/// <summary>
		/// Context strings for TLS 1.3 CertificateVerify, one for each side.
		/// </summary>
		public static byte[] ServerCertificateVerifyLabel = CertificateCodec.EncodeAsciiOrLatin1("TLS 1.3, server CertificateVerify");
		
		public static byte[] ClientCertificateVerifyLabel = CertificateCodec.EncodeAsciiOrLatin1("TLS 1.3, client CertificateVerify");
		
		/// <summary>
		/// Short HKDF-Expand-Label forms of the handshake and application traffic labels, plus the
		/// "derived" step label.
		/// </summary>
		public static byte[] ClientHandshakeLabel = CertificateCodec.EncodeAsciiOrLatin1("c hs traffic");
		
		public static byte[] ServerHandshakeLabel = CertificateCodec.EncodeAsciiOrLatin1("s hs traffic");
		
		public static byte[] ClientApplicationLabel = CertificateCodec.EncodeAsciiOrLatin1("c ap traffic");
		
		public static byte[] ServerApplicationLabel = CertificateCodec.EncodeAsciiOrLatin1("s ap traffic");
		
		public static byte[] DerivedLabel = CertificateCodec.EncodeAsciiOrLatin1("derived");
		
		public static byte[] EmptyLabel = CertificateCodec.EncodeAsciiOrLatin1("");
		
		public static byte[] TlsVersionLabel = CertificateCodec.EncodeAsciiOrLatin1("TLS 1.3, ");
		
		/// <summary>
		/// The two eight-byte tags differ only in their last byte, 1 here and 0 in the next array.
		/// </summary>
		public static byte[] Tls13DowngradeTag = new byte[] {68, 79, 87, 78, 71, 82, 68, 1};
		
		public static byte[] Tls12DowngradeTag = new byte[] {68, 79, 87, 78, 71, 82, 68, 0};
	
		public static byte[] EmptyBytes = new byte[0];

		/// <summary>
		/// Allocates an array of exactly both lengths and copies the first input to offset 0 and
		/// the second right after it. For example, 3 bytes and 5 bytes give 8 bytes with the second
		/// part at offset 3. Empty inputs just add nothing, and a null input fails on its Length.
		/// </summary>
		internal static byte[] ConcatBytes(byte[] a, byte[] i)
		{
			System.Array j = new byte[a.Length + i.Length];
			DateTimeUtility.CopyArray(a, 0, (byte[]) j as byte[], 0, a.Length);
			DateTimeUtility.CopyArray(i, 0, (byte[]) j as byte[], a.Length, i.Length);
			object k = (byte[]) j;
			return (byte[]) k;
		}
		/// <summary>
		/// Same as ConcatBytes but for three parts. The third part starts at a.Length + i.Length,
		/// so lengths 2, 4 and 1 put it at offset 6 in a 7-byte result.
		/// </summary>
		internal static byte[] ConcatThreeBytes(byte[] a, byte[] i, byte[] j)
		{
			System.Array k = new byte[a.Length + i.Length + j.Length];
			DateTimeUtility.CopyArray(a, 0, (byte[]) k, 0, a.Length);
			DateTimeUtility.CopyArray(i, 0, (byte[]) k as byte[], a.Length, i.Length);
			DateTimeUtility.CopyArray(j, 0, (byte[]) k as byte[], a.Length + i.Length, j.Length);
			object n = (byte[]) k;
			return n as byte[];
		}
		/// <summary>
		/// Turns an alert code into an upper-case name for messages. Code 1 means ENDOFEARLYDATA
		/// only when the flag is set. Without the flag, code 1 and every unlisted code give the
		/// fallback name.
		/// </summary>
		internal static string AlertName(int a, bool i)
		{
			System.Collections.IEnumerable j;
			// k is false only for the pair (1, true), so that single case is handled before the
			// code lookup.
			bool k = 1 != a || !i;
			if (!k)
			{
				j = "ENDOFEARLYDATA";
			}
			else
			{
				int n = a;
				// The lookup is split into three switches by range: up to 51, 52 to 71, and above
				// 71. Gaps such as 52 or 75 reach a default branch and get the fallback name.
				if (n <= 51)
				{
					switch (n)
					{
						case 0:
		j = "CLOSE_NOTIFY";
		break;
						case 10:
		j = "UNEXPECTED_MESSAGE";
		break;
						case 20:
		j = "BAD_RECORD_MAC";
		break;
						case 21:
		j = "DECRYPTION_FAILED";
		break;
						case 22:
		j = "RECORD_OVERFLOW";
		break;
						case 30:
		j = "DECOMPRESSION_FAILURE";
		break;
						case 40:
		j = "HANDSHAKE_FAILURE";
		break;
						case 41:
		j = "NO_CERTIFICATE_RESERVED";
		break;
						case 42:
		j = "BAD_CERTIFICATE";
		break;
						case 43:
		j = "UNSUPPORTED_CERTIFICATE";
		break;
						case 44:
		j = "CERTIFICATE_REVOKED";
		break;
						case 45:
		j = "CERTIFICATE_EXPIRED";
		break;
						case 46:
		j = "CERTIFICATE_UNKNOWN";
		break;
						case 47:
		j = "ILLEGAL_PARAMETER";
		break;
						case 48:
		j = "UNKNOWN_CA";
		break;
						case 49:
		j = "ACCESS_DENIED";
		break;
						case 50:
		j = "DECODE_ERROR";
		break;
						case 51:
		j = "DECRYPT_ERROR";
		break;
						default:
		j = "UNKOWN_ALERT";
		break;
					}
				}
				else
				{
					if (n <= 71)
					{
						switch (n)
						{
							case 60:
			j = "EXPORT_RESTRICTION_RESERVED";
			break;
							case 70:
			j = "PROTOCOL_VERSION";
			break;
							case 71:
			j = "INSUFFICIENT_SECURITY";
			break;
							default:
			j = "UNKOWN_ALERT";
			break;
						}
					}
					else
					{
						switch (n)
						{
							case 80:
			j = "INTERNAL_ERROR";
			break;
							case 90:
			j = "USER_CANCELED";
			break;
							case 100:
			j = "NO_RENEGOTIATION";
			break;
							default:
			j = "UNKOWN_ALERT";
			break;
						}
					}
				}
			}
			return (object) j as string;
		}

		/// <summary>
		/// Returns true exactly when the byte lies in 20 to 23 inclusive, despite the name. For
		/// example, 22 gives true and 24 gives false.
		/// </summary>
		internal static bool IsOutsideRecordTypes(byte a)
		{
			bool i;
			bool j = a < 20 || a > 23;
			if (!j)
			{
				i = true;
			}
			else
			{
				i = false;
			}
			return i;
		}
		/// <summary>
		/// Reads the string as a base-16 number through TransformBase.ParseRadix.
		/// SplitDistinguishedName uses it to turn a two-digit escape such as "41" into 65.
		/// </summary>
		internal static int ParseHexValue(string a)
		{
			int i = TransformBase.ParseRadix<string>(a, 16, 'U', 79);
			return i;
		}
		/// <summary>
		/// Lists the characters that may follow a backslash literally in a distinguished name. Any
		/// other character after a backslash starts a two-digit hex escape in
		/// SplitDistinguishedName.
		/// </summary>
		internal static bool IsDnSpecialChar(char a)
		{
			bool j;
			switch (a)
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
					j = true;
					break;
				default:
					j = a == '"';
					break;
			}
			bool i = j;
			return i;
		}
		/// <summary>
		/// A character state machine. i collects the current component, k marks a pending backslash
		/// escape, n marks being inside double quotes, and p buffers hex digits. Outside quotes a
		/// comma ends a component. Inside quotes commas are kept, and any escaped character is
		/// copied as is. For example, CN=a\,b, O="x,y" gives "CN=a,b" and then "O=x,y". Empty input
		/// gives an empty list.
		/// </summary>
		internal static BracketList SplitDistinguishedName(string a)
		{
			System.IEquatable<string> i = "";
			System.Collections.ArrayList j = new BracketList();
			bool k = false;
			bool n = false;
			System.IComparable p = "";
			int q = 0;
			object z;
			bool @as;
			while (q < a.Length)
			{
				char r = CharAccessor.m<string>(a, q, 803, 771);
				// @as is reused as the branch flag throughout, so each test is negated before the
				// if.
				@as = !n;
				if (!@as)
				{
					// Inside quotes, a pending escape copies the character unchanged and does not
					// check it for hex.
					@as = !k;
					if (!@as)
					{
						i = StringConcat.E<object, object>((object) i as string, (object) r, 430, 'ǫ');
						k = false;
					}
					else
					{
						@as = !(r == '\\');
						if (!@as)
						{
							k = true;
						}
						else
						{
							// A closing quote only leaves quoted mode; the quote character is not
							// kept in the component.
							@as = !(r == '"');
							if (!@as)
							{
								n = false;
							}
							else
							{
								i = StringConcat.E<object, object>((object) i as string, (object) r, 61, 'x');
							}
						}
					}
				}
				else
				{
					@as = !k;
					if (!@as)
					{
						// Outside quotes, an escaped special character is copied literally and
						// ends the escape.
						@as = !IsDnSpecialChar(r);
						if (!@as)
						{
							i = StringConcat.E<object, object>((string) (object) i, (object) r, 40, 'm');
							k = false;
						}
						else
						{
							// Hex escape: the first digit only fills p and leaves k set. The
							// second digit completes p, and its parsed value is added as one char.
							// For example, \41 adds char 65.
							@as = !(FileReadStream.GetStringLength<string>((string) (object) p, 238, 'ÿ') == 0);
							if (!@as)
							{
								p = StringConcat.E<object, object>((string) (object) p, (object) r, 797, '͘');
							}
							else
							{
								p = StringConcat.E<object, object>((string) (object) p, (object) r, 696, '˽');
								i = StringConcat.E<object, object>((object) i as string, (object) (char) ParseHexValue((object) p as string), 663, '˒');
								k = false;
							}
						}
					}
					else
					{
						@as = !(r == ',');
						if (!@as)
						{
							// A comma outside quotes finishes the component. It is passed through
							// ByteBuffer.DecodeOrTrim and added, then the buffer is reset. So a
							// trailing comma adds nothing extra.
							SequencePipeline.AddUnique<object, System.Collections.ArrayList>((BracketList) j, ByteBuffer.DecodeOrTrim<string>((string) (object) i, 592, 599), 935, '΄');
							i = "";
						}
						else
						{
							@as = !(r == '\\');
							if (!@as)
							{
								// Clearing p here means each new escape starts its hex buffer
								// empty.
								k = true;
								p = "";
							}
							else
							{
								@as = !(r == '"');
								if (!@as)
								{
									// An opening quote is not kept; later characters go through
									// the quoted branch until the closing quote.
									n = true;
								}
								else
								{
									i = StringConcat.E<object, object>((object) i as string, (object) r, 283, 'Ş');
								}
							}
						}
					}
				}
				q++;
			}
			// The last component has no comma after it, so it is added here, trimmed, unless the
			// buffer is empty.
			@as = ((string) (object) i).Length <= 0;
			if (!@as)
			{
				((BracketList) j).Add((object) ((string) (object) i).Trim());
			}
			z = (BracketList) j;
			return (BracketList) z;
		}
		/// <summary>
		/// Splits the subject and looks for a component that starts with "cn=" after
		/// NodeContext.NormalizeCase. The loop stops at the first such component, so only that one
		/// is compared with i. The result is false when no component has the prefix.
		/// </summary>
		internal static bool HasCommonName(string a, string i)
		{
			object j = SplitDistinguishedName(a);
			bool p = false;
			int k = 0;
			while (k < ((BracketList) j).GetCount())
			{
				System.Collections.IEnumerable n = NodeContext.NormalizeCase<string>((string) ((BracketList) j).GetItem(k), 'ǅ', 'ƫ');
				bool q = !KeyFileReader.MatchesPrefix<string, string>((string) (object) n, "cn=", 'Ĳ', 294);
				if (!q)
				{
					// SubstringFrom(n, 3) drops the three-character "cn=" prefix before the
					// comparison.
					p = StringEquals.n(i, CertificateCodec.SubstringFrom((string) (object) n, 3), true);
					break;
				}
				k++;
			}
			return p;
		}
		/// <summary>
		/// Returns false at once when CertificateCodec.IsNullOrEmpty is true for either input.
		/// Otherwise it scans every component until one matches, so a non-matching entry does not
		/// stop the search.
		/// </summary>
		internal static bool MatchesSubjectAlternativeName(string a, string i)
		{
			System.Collections.ArrayList j;
			int k;
			System.IComparable<string> n;
			bool p;
			bool q = !CertificateCodec.IsNullOrEmpty(a) && !CertificateCodec.IsNullOrEmpty(i);
			if (!q)
			{
				p = false;
			}
			else
			{
				j = SplitDistinguishedName(a);
				p = false;
				k = 0;
				while (k < ((BracketList) j).GetCount())
				{
					n = NodeContext.NormalizeCase<string>((string) ((BracketList) j).GetItem(k), 'ʮ', 'ˀ');
					q = (!KeyFileReader.MatchesPrefix<string, string>((string) (object) n, "dns:", 'ι', 941) || !StringEquals.n(i, CertificateCodec.SubstringFrom((string) (object) n, 4), true)) && (!KeyFileReader.MatchesPrefix<string, string>((string) (object) n, "ip:", 'ǃ', 471) || !StringEquals.n(i, CertificateCodec.SubstringFrom((string) (object) n, 3), true));
					if (!q)
					{
						p = true;
						break;
					}
					k++;
				}
			}
			return p;
		}
		/// <summary>
		/// Maps a scheme name to its TLS 1.3 SignatureScheme code point, ignoring case. For the
		/// PKCS#1 and ECDSA entries the high byte is the hash: 1025 is 0x0401 and 1283 is 0x0503.
		/// Any name not listed throws HttpOpsException, naming the scheme.
		/// </summary>
		internal static int SignatureSchemeId(string a)
		{
			int i;
			bool j = !CertificateCodec.EqualsIgnoreCase(a, "rsa_pkcs1_sha256");
			if (!j)
			{
				i = 1025;
			}
			else
			{
				j = !CertificateCodec.EqualsIgnoreCase(a, "rsa_pkcs1_sha384");
				if (!j)
				{
					i = 1281;
				}
				else
				{
					j = !CertificateCodec.EqualsIgnoreCase(a, "rsa_pkcs1_sha512");
					if (!j)
					{
						i = 1537;
					}
					else
					{
						j = !CertificateCodec.EqualsIgnoreCase(a, "ecdsa_secp256r1_sha256");
						if (!j)
						{
							i = 1027;
						}
						else
						{
							j = !CertificateCodec.EqualsIgnoreCase(a, "ecdsa_secp384r1_sha384");
							if (!j)
							{
								i = 1283;
							}
							else
							{
								j = !CertificateCodec.EqualsIgnoreCase(a, "ecdsa_secp521r1_sha512");
								if (!j)
								{
									i = 1539;
								}
								else
								{
									j = !CertificateCodec.EqualsIgnoreCase(a, "rsa_pss_sha256");
									if (!j)
									{
										i = 2052;
									}
									else
									{
										j = !CertificateCodec.EqualsIgnoreCase(a, "rsa_pss_sha384");
										if (!j)
										{
											i = 2053;
										}
										else
										{
											j = !CertificateCodec.EqualsIgnoreCase(a, "rsa_pss_sha512");
											if (!j)
											{
												i = 2054;
											}
											else
											{
												j = !CertificateCodec.EqualsIgnoreCase(a, "ed25519");
												if (!j)
												{
													i = 2055;
												}
												else
												{
													j = !CertificateCodec.EqualsIgnoreCase(a, "ed448");
													if (!j)
													{
														i = 2056;
													}
													else
													{
														throw new HttpOpsException(FeedbackTransformBase.JoinParts<string, string>("Not supported signature scheme:", a, '@', 95));
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return i;
		}
		/// <summary>
		/// Inverse of SignatureSchemeId for the same eleven ids. An unknown id does not throw; it
		/// returns text built by StringConcat.E from the number and an empty string.
		/// </summary>
		internal static string SignatureSchemeName(int a)
		{
			System.IEquatable<string> i;
			bool j = !(a == 1025);
			if (!j)
			{
				i = "rsa_pkcs1_sha256";
			}
			else
			{
				j = !(a == 1281);
				if (!j)
				{
					i = "rsa_pkcs1_sha384";
				}
				else
				{
					j = !(a == 1537);
					if (!j)
					{
						i = "rsa_pkcs1_sha512";
					}
					else
					{
						j = !(a == 1027);
						if (!j)
						{
							i = "ecdsa_secp256r1_sha256";
						}
						else
						{
							j = !(a == 1283);
							if (!j)
							{
								i = "ecdsa_secp384r1_sha384";
							}
							else
							{
								j = !(a == 1539);
								if (!j)
								{
									i = "ecdsa_secp521r1_sha512";
								}
								else
								{
									j = !(a == 2052);
									if (!j)
									{
										i = "rsa_pss_sha256";
									}
									else
									{
										j = !(a == 2053);
										if (!j)
										{
											i = "rsa_pss_sha384";
										}
										else
										{
											j = !(a == 2054);
											if (!j)
											{
												i = "rsa_pss_sha512";
											}
											else
											{
												j = !(a == 2055);
												if (!j)
												{
													i = "ed25519";
												}
												else
												{
													j = !(a == 2056);
													if (!j)
													{
														i = "ed448";
													}
													else
													{
														i = StringConcat.E<object, object>((object) a, "", 667, '˞');
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return (object) i as string;
		}
		/// <summary>
		/// Gives the hash name used with a signature scheme id, with RSA PKCS#1, ECDSA and RSA-PSS
		/// ids sharing SHA256, SHA384 or SHA512. The ed25519 and ed448 ids (2055, 2056) and any
		/// other id throw HttpOpsException.
		/// </summary>
		internal static string GetHashAlgorithmName(int a)
		{
			System.Collections.Generic.IEnumerable<char> i = "";
			object j;
			int k = a;
			switch (k)
			{
				case 1025:
		i = "SHA256";
		break;
				case 1027:
		i = "SHA256";
		break;
				case 1281:
		i = "SHA384";
		break;
				case 1283:
		i = "SHA384";
		break;
				case 1537:
		i = "SHA512";
		break;
				case 1539:
		i = "SHA512";
		break;
				case 2052:
		i = "SHA256";
		break;
				case 2053:
		i = "SHA384";
		break;
				case 2054:
		i = "SHA512";
		break;
				default:
		throw new HttpOpsException(StringConcat.E<object, object>("Unknown signature scheme:", (object) a, 424, 'ǭ'));
			}
			j = (string) (object) i;
			return (string) j;
		}
		/// <summary>
		/// Maps a group name, ignoring case, to its TLS NamedGroup id. FFDHE groups are 256 to 260
		/// and elliptic-curve groups are 23 to 25, 29 and 30. Any other name throws
		/// HttpOpsException.
		/// </summary>
		internal static int NamedGroupId(string a)
		{
			int i;
			bool j = !CertificateCodec.EqualsIgnoreCase(a, "ffdhe_2048");
			if (!j)
			{
				i = 256;
			}
			else
			{
				j = !CertificateCodec.EqualsIgnoreCase(a, "ffdhe_3072");
				if (!j)
				{
					i = 257;
				}
				else
				{
					j = !CertificateCodec.EqualsIgnoreCase(a, "ffdhe_4096");
					if (!j)
					{
						i = 258;
					}
					else
					{
						j = !CertificateCodec.EqualsIgnoreCase(a, "ffdhe_6144");
						if (!j)
						{
							i = 259;
						}
						else
						{
							j = !CertificateCodec.EqualsIgnoreCase(a, "ffdhe_8192");
							if (!j)
							{
								i = 260;
							}
							else
							{
								j = !CertificateCodec.EqualsIgnoreCase(a, "ecdhe_secp256r1");
								if (!j)
								{
									i = 23;
								}
								else
								{
									j = !CertificateCodec.EqualsIgnoreCase(a, "ecdhe_secp384r1");
									if (!j)
									{
										i = 24;
									}
									else
									{
										j = !CertificateCodec.EqualsIgnoreCase(a, "ecdhe_secp521r1");
										if (!j)
										{
											i = 25;
										}
										else
										{
											j = !CertificateCodec.EqualsIgnoreCase(a, "ecdhe_x25519");
											if (!j)
											{
												i = 29;
											}
											else
											{
												j = !CertificateCodec.EqualsIgnoreCase(a, "ecdhe_x448");
												if (!j)
												{
													i = 30;
												}
												else
												{
													throw new HttpOpsException(FeedbackTransformBase.JoinParts<string, string>("Not supported group:", a, '̬', 819));
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return i;
		}
		/// <summary>
		/// Inverse of NamedGroupId. An unknown id returns a descriptive "Unknown group name" string
		/// instead of throwing, so callers cannot tell it from a name by the type alone.
		/// </summary>
		internal static string NamedGroupName(int a)
		{
			System.IComparable i;
			bool j = !(a == 256);
			if (!j)
			{
				i = "ffdhe_2048";
			}
			else
			{
				j = !(a == 257);
				if (!j)
				{
					i = "ffdhe_3072";
				}
				else
				{
					j = !(a == 258);
					if (!j)
					{
						i = "ffdhe_4096";
					}
					else
					{
						j = !(a == 259);
						if (!j)
						{
							i = "ffdhe_6144";
						}
						else
						{
							j = !(a == 260);
							if (!j)
							{
								i = "ffdhe_8192";
							}
							else
							{
								j = !(a == 23);
								if (!j)
								{
									i = "ecdhe_secp256r1";
								}
								else
								{
									j = !(a == 24);
									if (!j)
									{
										i = "ecdhe_secp384r1";
									}
									else
									{
										j = !(a == 25);
										if (!j)
										{
											i = "ecdhe_secp521r1";
										}
										else
										{
											j = !(a == 29);
											if (!j)
											{
												i = "ecdhe_x25519";
											}
											else
											{
												j = !(a == 30);
												if (!j)
												{
													i = "ecdhe_x448";
												}
												else
												{
													i = StringConcat.E<object, object>("Unknown group name for id: ", (object) a, 924, 'ϙ');
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return (string) (object) i;
		}
		/// <summary>
		/// Returns the key size in bits for the FFDHE groups (2048 to 8192) and the three NIST
		/// curves (256, 384, 521). For example, id 25 gives 521. The x25519 and x448 ids (29, 30)
		/// and any unknown id throw HttpOpsException.
		/// </summary>
		internal static int NamedGroupKeySize(int a)
		{
			int i;
			bool j = !(a == 256);
			if (!j)
			{
				i = 2048;
			}
			else
			{
				j = !(a == 257);
				if (!j)
				{
					i = 3072;
				}
				else
				{
					j = !(a == 258);
					if (!j)
					{
						i = 4096;
					}
					else
					{
						j = !(a == 259);
						if (!j)
						{
							i = 6144;
						}
						else
						{
							j = !(a == 260);
							if (!j)
							{
								i = 8192;
							}
							else
							{
								j = !(a == 23);
								if (!j)
								{
									i = 256;
								}
								else
								{
									j = !(a == 24);
									if (!j)
									{
										i = 384;
									}
									else
									{
										j = !(a == 25);
										if (!j)
										{
											i = 521;
										}
										else
										{
											throw new HttpOpsException(StringConcat.E<object, object>("Not supported gid:", (object) a, 192, '\u0085'));
										}
									}
								}
							}
						}
					}
				}
			}
			return i;
		}
	}
}
