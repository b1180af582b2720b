/*
 * Static helpers and protocol constants used by the TLS code: array concatenation, alert code
 * names, a record content type check, and a parser for comma-separated name lists with quoting and
 * backslash escapes. MatchesCommonName runs that parser and then scans the items; the other
 * helpers stand alone. The label arrays are encoded once at type initialization and handed out as
 * shared arrays, so a change by any caller affects every later use.
 */
using System;
namespace FenreNix
{
	internal sealed class TlsUtilities
	{
		/// <summary>
		/// Returns a new array of e followed by f; either may be empty, but a null argument throws
		/// when its Length is read.
		/// </summary>
		internal static byte[] ConcatTwo(byte[] e, byte[] f)
		{
			System.Array h = new byte[e.Length + f.Length];
			ByteHelper.CopyArray(e, 0, h as byte[], 0, e.Length);
			ByteHelper.CopyArray(f, 0, (byte[])h, e.Length, f.Length);
			System.Array i = (byte[])h;
			return (byte[])i;
		}

		/// <summary>
		/// Same layout for three parts: e, then f at offset e.Length, then h at e.Length +
		/// f.Length.
		/// </summary>
		internal static byte[] ConcatThree(byte[] e, byte[] f, byte[] h)
		{
			object i = new byte[e.Length + f.Length + h.Length];
			ByteHelper.CopyArray(e, 0, i as byte[], 0, e.Length);
			ByteHelper.CopyArray(f, 0, (byte[])i, e.Length, f.Length);
			ByteHelper.CopyArray(h, 0, i as byte[], e.Length + f.Length, h.Length);
			System.Array k = (byte[])i;
			return (object)k as byte[];
		}

		/// <summary>
		/// The case labels are the Alert constants below, so changing a constant changes the
		/// mapping. 0 gives CLOSE_NOTIFY, and a code without a case, such as 11, gets the default
		/// name.
		/// </summary>
		internal static string AlertDescriptionName(int e)
		{
			System.IComparable<string> f;
			switch (e)
			{
			case 0:
				f = "CLOSE_NOTIFY";
				break;
			case AlertUnexpectedMessage:
				f = "UNEXPECTED_MESSAGE";
				break;
			case AlertBadRecordMac:
				f = "BAD_RECORD_MAC";
				break;
			case AlertDecryptionFailed:
				f = "DECRYPTION_FAILED";
				break;
			case AlertRecordOverflow:
				f = "RECORD_OVERFLOW";
				break;
			case AlertDecompressionFailure:
				f = "DECOMPRESSION_FAILURE";
				break;
			case AlertHandshakeFailure:
				f = "HANDSHAKE_FAILURE";
				break;
			case AlertNoCertificateReserved:
				f = "NO_CERTIFICATE_RESERVED";
				break;
			case AlertBadCertificate:
				f = "BAD_CERTIFICATE";
				break;
			case AlertUnsupportedCertificate:
				f = "UNSUPPORTED_CERTIFICATE";
				break;
			case AlertCertificateRevoked:
				f = "CERTIFICATE_REVOKED";
				break;
			case AlertCertificateExpired:
				f = "CERTIFICATE_EXPIRED";
				break;
			case AlertCertificateUnknown:
				f = "CERTIFICATE_UNKNOWN";
				break;
			case AlertIllegalParameter:
				f = "ILLEGAL_PARAMETER";
				break;
			case AlertUnknownCa:
				f = "UNKNOWN_CA";
				break;
			case AlertAccessDenied:
				f = "ACCESS_DENIED";
				break;
			case AlertDecodeError:
				f = "DECODE_ERROR";
				break;
			case AlertDecryptError:
				f = "DECRYPT_ERROR";
				break;
			case AlertExportRestrictionReserved:
				f = "EXPORT_RESTRICTION_RESERVED";
				break;
			case AlertProtocolVersion:
				f = "PROTOCOL_VERSION";
				break;
			case AlertInsufficientSecurity:
				f = "INSUFFICIENT_SECURITY";
				break;
			case AlertInternalError:
				f = "INTERNAL_ERROR";
				break;
			case AlertUserCanceled:
				f = "USER_CANCELED";
				break;
			case AlertNoRenegotiation:
				f = "NO_RENEGOTIATION";
				break;
			default:
				f = "UNKOWN_ALERT";
				break;
			}
			return (object)f as string;
		}

		/// <summary>
		/// Accepts exactly 20 to 23, the four ContentType constants; 19 and 24 both fail.
		/// </summary>
		internal static bool IsValidContentType(byte e)
		{
			bool f;
			bool h = e < 20 || e > 23;
			if (h)
			{
				f = false;
			}
			else
			{
				f = true;
			}
			return f;
		}

		/// <summary>
		/// Decodes the characters ParseHeaderList gathers in a backslash escape, reading them in
		/// base 16.
		/// </summary>
		internal static int ParseHex(string e)
		{
			int f = PrimitiveElement.ParseInteger<string>(e, 16, 569, 616);
			return f;
		}

		/// <summary>
		/// These ten characters, the double quote included, stand for themselves when a backslash
		/// precedes them in ParseHeaderList.
		/// </summary>
		internal static bool IsSeparatorChar(char e)
		{
			bool h;
			switch (e)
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
				h = true;
				break;
			default:
				h = (e == '"');
				break;
			}
			bool f = h;
			return f;
		}

		/// <summary>
		/// Splits e at commas outside double quotes. k is true inside quotes and i right after a
		/// backslash; f gathers the current item and l a hex escape. Quote characters are dropped.
		/// Each comma-ended item goes through NormalizeText and is added even if empty. The last
		/// item is added trimmed only when non-empty, so CN=a, O="x,y" gives two items, the second
		/// O=x,y.
		/// </summary>
		internal static TrackedArrayList ParseHeaderList(string e)
		{
			object f = "";
			object h = new TrackedArrayList();
			bool i = false;
			bool k = false;
			System.IComparable l = "";
			int n = 0;
			while (n < e.Length)
			{
				char o = ByteSink.D<string>(e, n, 707, '\u02c8');
				// Inside quotes, a backslash takes the next character literally, commas are kept,
				// and only an unescaped quote closes the span.
				if (k)
				{
					if (i)
					{
						f = EntryContext.j<object, object>(f as string, (object)o, 675, 654);
						i = false;
					}
					else
					{
						if (o == '\\')
						{
							i = true;
						}
						else
						{
							if (o == '"')
							{
								k = false;
							}
							else
							{
								f = EntryContext.j<object, object>((string)f, (object)o, 279, 314);
							}
						}
					}
				}
				else
				{
					if (i)
					{
						// Outside quotes, an escaped separator is kept as itself. Any other
						// escaped character starts a hex escape: characters gather in l until the
						// GetHeaderIndex check on l is nonzero, then one more is added and
						// ParseHex of l is appended as one character.
						if (IsSeparatorChar(o))
						{
							f = EntryContext.j<object, object>(f as string, (object)o, 499, 478);
							i = false;
						}
						else
						{
							if (ConfigurationRecord.GetHeaderIndex<string>((string)(object)l, 256, 266) == 0)
							{
								l = EntryContext.j<object, object>((string)(object)l, (object)o, 513, 556);
							}
							else
							{
								l = EntryContext.j<object, object>((string)(object)l, (object)o, 236, 193);
								f = EntryContext.j<object, object>(f as string, (object)(char)ParseHex((object)l as string), 134, 171);
								i = false;
							}
						}
					}
					else
					{
						if (o == ',')
						{
							CollectionHelper.K<System.Collections.ArrayList, object>((TrackedArrayList)h, SignerInfoHandler.NormalizeText<string>(f as string, AlertBadCertificate, 113), 381, 270);
							f = "";
						}
						else
						{
							if (o == '\\')
							{
								i = true;
								l = "";
							}
							else
							{
								if (o == '"')
								{
									k = true;
								}
								else
								{
									f = EntryContext.j<object, object>((string)f, (object)o, 479, 498);
								}
							}
						}
					}
				}
				n++;
			}
			// Text after the final comma has no comma to flush it, so it is added here.
			if (((string)f).Length > 0)
			{
				((TrackedArrayList)h).Add((object)((string)f).Trim());
			}
			System.Collections.ArrayList p = h as TrackedArrayList;
			return (TrackedArrayList)(object)p;
		}

		/// <summary>
		/// Only the first item that starts with cn= after NormalizeText decides. The text after
		/// those three characters is matched against f as a pattern with the flag true, and that
		/// result is returned; with no such item the answer is false.
		/// </summary>
		internal static bool MatchesCommonName(string e, string f)
		{
			System.Collections.ArrayList h = ParseHeaderList(e);
			int i = 0;
			while (i < ((TrackedArrayList)(object)h).CountItems())
			{
				System.IConvertible k = SignerInfoHandler.NormalizeText<string>((string)((object)h as TrackedArrayList).ValueAt(i), 603, 513);
				bool l;
				bool n = AsyncResultBase.MatchPrefix<string, string>((object)k as string, "cn=", '\u013e', 315);
				if (n)
				{
					l = StringMatcher.MatchPatternCase(f, TextConverter.TailOf((string)(object)k, 3), true);
				}
				else
				{
					i++;
					continue;
				}
				return l;
			}
			return false;
		}

		/// <summary>
		/// Hash algorithm identifiers numbered 0 to 5.
		/// </summary>
		public const int HashNone = 0;

		public const int HashMd5 = 1;

		public const int HashSha1 = 2;

		public const int HashSha224 = 3;

		public const int HashSha256 = 4;

		public const int HashSha384 = 5;

		/// <summary>
		/// Protocol versions as 16-bit values; TlsContext compares ProtocolVersion with these same
		/// numbers written as literals, and Tls10VersionAlias repeats 769.
		/// </summary>
		public const int Ssl30Version = 768;

		public const int Tls10Version = 769;

		public const int Tls11Version = 770;

		public const int Tls12Version = 771;

		public const int Tls10VersionAlias = 769;

		/// <summary>
		/// Byte lengths: 48 for master and premaster secrets, 12 for finished verify data, 32 for a
		/// session id.
		/// </summary>
		public const int MasterSecretLength = 48;

		public const int VerifyDataLength = 12;

		public const int OcspStatusRequestType = 5;

		public const int EcdsaSignTypeHint = 4;

		public const int SessionIdLength = 32;

		public const int PreMasterSecretLength = 48;

		/// <summary>
		/// Same value as the literal IsExportRsaKey compares against and GetRsaKeySize returns for
		/// export keys.
		/// </summary>
		public const int MaxRsaKeyBits = 512;

		public const int NullCompressionMethod = 0;

		public const int DefaultExtensionType = 0;

		public const int DeflateCompressionMethod = 1;

		public const int ExtendedCompressionMethod = 2;

		public const int ZeroFieldValue = 0;

		/// <summary>
		/// Record content types; IsValidContentType accepts exactly the range these four span.
		/// </summary>
		public const byte ContentTypeChangeCipherSpec = 20;

		public const byte ContentTypeAlert = 21;

		public const byte ContentTypeHandshake = 22;

		public const byte ContentTypeApplicationData = 23;

		/// <summary>
		/// Handshake message type codes.
		/// </summary>
		public const byte HandshakeTypeHelloRequest = 0;

		public const byte AlertLevelWarning = 1;

		public const byte AlertLevelFatal = 2;

		public const byte HandshakeTypeCertificate = 11;

		public const byte HandshakeTypeServerKeyExchange = 12;

		public const byte HandshakeTypeCertificateRequest = 13;

		public const byte HandshakeTypeServerHelloDone = 14;

		public const byte HandshakeTypeCertificateVerify = 15;

		public const byte HandshakeTypeClientKeyExchange = 16;

		public const byte HandshakeTypeFinished = 20;

		public const int ClientCertTypeRsaSign = 1;

		public const int ClientCertTypeDssSign = 2;

		public const int ZeroCipherFlag = 0;

		/// <summary>
		/// Alert descriptions, also the case labels of AlertDescriptionName.
		/// </summary>
		public const int AlertUnexpectedMessage = 10;

		public const int AlertBadRecordMac = 20;

		public const int AlertDecryptionFailed = 21;

		public const int AlertRecordOverflow = 22;

		public const int AlertDecompressionFailure = 30;

		public const int AlertHandshakeFailure = 40;

		public const int AlertNoCertificateReserved = 41;

		public const int AlertBadCertificate = 42;

		public const int AlertUnsupportedCertificate = 43;

		public const int AlertCertificateRevoked = 44;

		public const int AlertCertificateExpired = 45;

		public const int AlertCertificateUnknown = 46;

		public const int AlertIllegalParameter = 47;

		public const int AlertUnknownCa = 48;

		public const int AlertAccessDenied = 49;

		public const int AlertDecodeError = 50;

		public const int AlertDecryptError = 51;

		public const int AlertExportRestrictionReserved = 60;

		public const int AlertProtocolVersion = 70;

		public const int AlertInsufficientSecurity = 71;

		public const int AlertInternalError = 80;

		public const int AlertUserCanceled = 90;

		public const int AlertNoRenegotiation = 100;

		/// <summary>
		/// These values overlap ClientCertTypeRsaSign and ClientCertTypeDssSign at 1 and 2.
		/// </summary>
		public const int ClientCertTypeRsaFixedDh = 1;

		public const int ClientCertTypeDssFixedDh = 2;

		public const int ClientCertTypeRsaEphemeralDh = 3;

		public const int ClientCertTypeDssEphemeralDh = 4;

		public const int ClientCertTypeFortezza = 5;

		public const int ClientCertTypeRsaFixedEcdh = 6;

		public const int HeartbeatRequestType = 20;

		public const int NoneSignatureAlgorithm = 0;

		public const int AnonymousAuthType = 0;

		public static uint InitialCounter = 0u;

		public static uint SslErrorPrimary = 2148204801u;

		public static uint SslErrorSecondary = 2148204809u;

		/// <summary>
		/// Labels and sender tags are encoded by PemConverter.EncodePlatformDefault at type
		/// initialization. TlsContext.GetFinishedLabel returns the finished labels and tags without
		/// copying them.
		/// </summary>
		public static byte[] MasterSecretLabel = PemConverter.EncodePlatformDefault("master secret");

		public static byte[] ClientFinishedLabel = PemConverter.EncodePlatformDefault("client finished");

		public static byte[] ServerFinishedLabel = PemConverter.EncodePlatformDefault("server finished");

		public static byte[] KeyExpansionLabel = PemConverter.EncodePlatformDefault("key expansion");

		public static byte[] ClientWriteKeyLabel = PemConverter.EncodePlatformDefault("client write key");

		public static byte[] ServerWriteKeyLabel = PemConverter.EncodePlatformDefault("server write key");

		public static byte[] IvBlockLabel = PemConverter.EncodePlatformDefault("IV block");

		public static byte[] ClientSenderTag = PemConverter.EncodePlatformDefault("CLNT");

		public static byte[] ServerSenderTag = PemConverter.EncodePlatformDefault("SRVR");
	}
}
