/*
 * Holds the numeric codes and byte labels used by the TLS/SSL record layer, handshake messages,
 * alerts and certificate types, plus small static helpers. The helpers join byte arrays, map alert
 * codes to names and test record content types. One helper splits a distinguished-name string on
 * unquoted commas, honoring double quotes and backslash escapes. HasCommonName uses that splitter
 * to find a "cn=" part and match its value against a pattern. The label arrays are static fields
 * rather than constants, so each is built once when the type initializes and the same array is
 * shared by every caller.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	internal sealed class TlsConstants2
	{
		/// <summary>
		/// Stage numbers ascend in handshake order, from StageStart at 0 to StageClosed at 5.
		/// </summary>
		public const int StageStart = 0;
		public const int StageHello = 1;
		public const int StageKeyExchange = 2;
		public const int StageChangeCipher = 3;
		public const int StageFinished = 4;
		public const int StageClosed = 5;
		/// <summary>
		/// Versions are the two protocol version bytes read as one big-endian number: 768 is 0x0300
		/// (3,0) and 771 is 0x0303 (3,3); DefaultVersion has the same value as Tls10Version.
		/// </summary>
		public const int Ssl30Version = 768;
		public const int Tls10Version = 769;
		public const int Tls11Version = 770;
		public const int Tls12Version = 771;
		public const int DefaultVersion = 769;
		public const int MasterSecretLength = 48;
		public const int VerifyDataLength = 12;
		public const int RecordHeaderLength = 5;
		public const int HandshakeHeaderLength = 4;
		public const int RandomLength = 32;
		public const int PreMasterSecretLength = 48;
		public const int ExportKeyBits = 512;
		public const int NoFlags = 0;
		public const int ClientAuthNone = 0;
		public const int ClientAuthRequest = 1;
		public const int ClientAuthRequire = 2;
		public const int CompressionNull = 0;
		/// <summary>
		/// Record content types form the contiguous range 20 to 23, which is exactly what
		/// IsRecordContentType accepts.
		/// </summary>
		public const byte ContentChangeCipherSpec = 20;
		public const byte ContentAlert = 21;
		public const byte ContentHandshake = 22;
		public const byte ContentApplicationData = 23;
		public const byte HandshakeHelloRequest = 0;
		public const byte HandshakeClientHello = 1;
		public const byte HandshakeServerHello = 2;
		public const byte HandshakeCertificate = 11;
		public const byte HandshakeServerKeyExchange = 12;
		public const byte HandshakeCertificateRequest = 13;
		public const byte HandshakeServerHelloDone = 14;
		public const byte HandshakeCertificateVerify = 15;
		public const byte HandshakeClientKeyExchange = 16;
		public const byte HandshakeFinished = 20;
		public const int AlertLevelWarning = 1;
		public const int AlertLevelFatal = 2;
		/// <summary>
		/// Alert description codes; AlertDescriptionName turns each of these into its upper-case
		/// name.
		/// </summary>
		public const int AlertCloseNotify = 0;
		public const int AlertUnexpectedMessage = 10;
		public const int AlertBadRecordMac = 20;
		public const int AlertDecryptionFailed = 21;
		public const int AlertRecordOverflow = 22;
		public const int AlertDecompressionFailure = 30;
		public const int AlertHandshakeFailure = 40;
		public const int AlertNoCertificate = 41;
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
		public const int AlertExportRestriction = 60;
		public const int AlertProtocolVersion = 70;
		public const int AlertInsufficientSecurity = 71;
		public const int AlertInternalError = 80;
		public const int AlertUserCanceled = 90;
		public const int AlertNoRenegotiation = 100;
		public const int CertTypeRsaSign = 1;
		public const int CertTypeDssSign = 2;
		public const int CertTypeRsaFixedDh = 3;
		public const int CertTypeDssFixedDh = 4;
		public const int CertTypeRsaEphemeralDh = 5;
		public const int CertTypeDssEphemeralDh = 6;
		public const int CertTypeFortezzaDms = 20;
		public const int DefaultOption = 0;
		public const int NoOption = 0;
		/// <summary>
		/// ASCII label bytes; ClientLabel and ServerLabel are the 4-byte forms that
		/// TlsContext.GetFinishedLabel picks when IsTls10 holds, the longer "finished" labels
		/// otherwise.
		/// </summary>
		public static byte[] MasterSecretLabel = DataCodec.EncodeAsciiOrLatin1("master secret");
		public static byte[] ClientFinishedLabel = DataCodec.EncodeAsciiOrLatin1("client finished");
		public static byte[] ServerFinishedLabel = DataCodec.EncodeAsciiOrLatin1("server finished");
		public static byte[] KeyExpansionLabel = DataCodec.EncodeAsciiOrLatin1("key expansion");
		public static byte[] ClientWriteKeyLabel = DataCodec.EncodeAsciiOrLatin1("client write key");
		public static byte[] ServerWriteKeyLabel = DataCodec.EncodeAsciiOrLatin1("server write key");
		public static byte[] IvBlockLabel = DataCodec.EncodeAsciiOrLatin1("IV block");
		public static byte[] ClientLabel = DataCodec.EncodeAsciiOrLatin1("CLNT");
		public static byte[] ServerLabel = DataCodec.EncodeAsciiOrLatin1("SRVR");
		/// <summary>
		/// Certificate status codes are compared as unsigned 32-bit values, with zero meaning OK.
		/// </summary>
		public static uint CertStatusOk = 0U;
		public static uint CertStatusExpired = 2148204801U;
		public static uint CertStatusUntrustedRoot = 2148204809U;

		/// <summary>
		/// Returns a new array holding a followed by f, leaving both inputs unchanged; either may
		/// be empty, e.g. [1,2] and [3] give [1,2,3], while a null input throws when its Length is
		/// read.
		/// </summary>
		internal static byte[] Concat(byte[] a, byte[] f)
		{
			Array h = new byte[a.Length + f.Length];
			Array.Copy(
				sourceArray: a,
				sourceIndex: 0,
				destinationArray: (h as byte[])!,
				destinationIndex: 0,
				length: a.Length);

			Array.Copy(
				sourceArray: f,
				sourceIndex: 0,
				destinationArray: (byte[])h!,
				destinationIndex: a.Length,
				length: f.Length);

			object n = (byte[])h;
			return (byte[])n;
		}

		/// <summary>
		/// Same layout as Concat for three arrays: a at offset 0, f at a.Length, h at a.Length +
		/// f.Length.
		/// </summary>
		internal static byte[] ConcatThree(byte[] a, byte[] f, byte[] h)
		{
			Array n = new byte[a.Length + f.Length + h.Length];

			Array.Copy(
				sourceArray: a,
				sourceIndex: 0,
				destinationArray: (n as byte[])!,
				destinationIndex: 0,
				length: a.Length);

			Array.Copy(
				sourceArray: f,
				sourceIndex: 0,
				destinationArray: (n as byte[])!,
				destinationIndex: a.Length,
				length: f.Length);

			Array.Copy(
				sourceArray: h,
				sourceIndex: 0,
				destinationArray: (byte[])n!,
				destinationIndex: a.Length + f.Length,
				length: h.Length);

			object q = (byte[])n;
			return (byte[])q;
		}

		/// <summary>
		/// Maps an alert description code to its name; any code not listed, including negative
		/// values, falls through to the default string.
		/// </summary>
		internal static string AlertDescriptionName(int a)
		{
			string f;
			switch (a)
			{
				case AlertCloseNotify:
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
				case AlertNoCertificate:
					// Codes 41 and 60 yield names ending in _RESERVED, unlike the constant names
					// that hold them.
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
				case AlertExportRestriction:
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

			return f;
		}

		/// <summary>
		/// True for 20 through 23 inclusive, the four Content* values; 19 or 24 give false.
		/// </summary>
		internal static bool IsRecordContentType(byte a) => a is >= 20 and <= 23;

		/// <summary>
		/// Reads a as hexadecimal, so "2C" gives 44; Convert.ToInt32 throws FormatException on text
		/// that is not hex.
		/// </summary>
		internal static int ParseInt(string a) =>
			Convert.ToInt32(a, 16);

		/// <summary>
		/// True for the characters that an escape in a distinguished name may carry literally:
		/// comma, equals, plus, angle brackets, hash, colon, semicolon, backslash and double quote.
		/// </summary>
		internal static bool IsSpecialChar(char a)
		{
			char Char = a;
			if (Char != ',' && Char != '=')
			{
				return Char switch
				{
					'+' or '<' or '>' => true,
					'#' or ':' => true,
					';' or '\\' => true,
					_ => Char == '"'
				};
			}
			return true;
		}

		/// <summary>
		/// Splits a on commas outside quotes into trimmed parts; a backslash before a special
		/// character keeps that character, and a backslash before two other characters reads them
		/// as hex, so "O=x\2Cy, CN=z" gives "O=x,y" and "CN=z".
		/// </summary>
		internal static UntypedList SplitDelimited(string a)
		{
			IComparable? f = "";
			ArrayList h = new UntypedList();
			// n marks a pending escape, q marks being inside double quotes, s collects the hex
			// digits of an escape and f builds the current part.
			bool n = false;
			bool q = false;
			object s = "";
			int z = 0;
			while (z < a.Length)
			{
				char aa = DotStuffedReader.CharAt<string>(a, z, '˞', 718);
				if (q)
				{
					// Inside quotes an escaped character is kept as is, whatever it is, and the
					// escape flag clears.
					if (n)
					{
						f = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((f as string)!, aa, 532, 537);
						n = false;
					}
					else if (aa == '\\')
					{
						n = true;
					}
					else if (aa == '"')
					{
						q = false;
					}
					else
					{
						f = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((f as string)!, aa, 141, 128);
					}
				}
				else if (n)
				{
					// After a backslash outside quotes, a special character ends the escape at
					// once, while any other character starts or completes a two-digit hex code.
					if (IsSpecialChar(aa))
					{
						f = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(f!, aa, 1020, 1009);
						n = false;
					}
					else if (EncodeStream.GetStringLength<string>((s as string)!, 1023, 968) == 0)
					{
						s = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(s!, aa, 321, 332);
					}
					else
					{
						s = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(s!, aa, 5, 8);
						// The two held hex digits become one character code, e.g. "2C" becomes 44.
						f = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(f!, (char)ParseInt((string)s!), 664, 661);
						n = false;
					}
				}
				else if (aa == ',')
				{
					// A comma outside quotes closes the current part: the trimmed text is passed
					// with h to CollectState and f restarts empty.
					SessionHandler.CollectState<ArrayList, object>((h as UntypedList)!, EnumParser.TrimText<string>((f as string)!, 697, 691), 137, 236);
					f = "";
				}
				else if (aa == '\\')
				{
					n = true;
					s = "";
				}
				else if (aa == '"')
				{
					q = true;
				}
				else
				{
					f = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(f!, aa, 527, 514);
				}
				z++;
			}

			// A trailing part is kept only when non-empty, so a trailing comma adds no final empty
			// entry here.
			if (((string)f!).Length > 0)
			{
				h.Add((object?)((string)f!).Trim());
			}

			ArrayList ac = (UntypedList)h!;
			return (ac as UntypedList)!;
		}

		/// <summary>
		/// Walks the parts of a in order; the first part that Matches accepts against "cn=" decides
		/// the result by matching the text after its 3-character prefix against f, and if no part
		/// qualifies the result is false.
		/// </summary>
		internal static bool HasCommonName(string a, string f)
		{
			ArrayList h = SplitDelimited(a);
			for (int n = 0; n < ((UntypedList)h!).CountItems(); n++)
			{
				IComparable<string> q = TransferEventsBase.EncodeValue<string>((string)((h as UntypedList)!).PeekAt(n)!, 'Ì', 215);
				if (TextHelper2.Matches<string, string>((string)q!, "cn=", 607, 615))
				{
					return FenreNix.StringMatcher.MatchPatternCase(f, TextCodec.TailOfString((string)q!, 3), true);
				}
			}

			return false;
		}
	}
}
