/*
 * Maps the numeric codes of the ODETTE file transfer protocol to text and back. Command
 * identifiers, session abort reasons, file refusal reasons and certificate operation names each
 * have a lookup method that switches on the constants declared here. Several constant groups reuse
 * the same numbers, so a value has a meaning only inside the group that a given method switches
 * on. The class also formats codes as strings, picks a buffer size from a mode, and builds a
 * temporary file path by copying a fresh temp file into a requested directory and under a
 * requested name before removing it. Every member is static and keeps no state, so calls can come
 * in any order.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using MelmeTro;

namespace QuadeRix {
	internal sealed class OdetteFtpHelper {
		//ODETTE Command Messages
		private const int SfpaCommand = 50;   //SFPA
		private const int SfnaCommand = 51;   //SFNA
		private const int EfpaCommand = 52;   //EFPA
		private const int EfnaCommand = 53;   //EFNA
		private const int AuchCommand = 65;   //AUCH
		private const int CdtCommand = 67;    //CDT
		private const int DataCommand = 68;   //DATA
		private const int EerpCommand = 69;   //EERP
		private const int EsidCommand = 70;   //ESID
		private const int SfidCommand = 72;   //SFID
		private const int SsrmCommand = 73;   //SSRM
		private const int SecdCommand = 74;   //SECD
		private const int NerpCommand = 78;   //NERP
		private const int RtrCommand = 80;    //RTR
		private const int CdCommand = 82;     //CD
		private const int AurpCommand = 83;   //AURP
		private const int EfidCommand = 84;   //EFID
		private const int SsidCommand = 88;   //SSID

		/// <summary>
		/// Month-first, 24-hour pattern with seconds; day, month, hour, minute and second are each
		/// two digits wide.
		/// </summary>
		public const string DateTimeFormat = "MM/dd/yyyy HH:mm:ss";

		public const string TslSchemaUrl = "http://www.odette.org/tsl/tsl_oftp2.xml";

		/// <summary>
		/// The groups below restart their numbering, so OneOptionA, OneOptionB, OneReason,
		/// OneFileReason and OneRecordReason all equal 1; use the constant from the group that the
		/// receiving method switches on.
		/// </summary>
		public const int ZeroOption = 0;
		public const int OneOptionA = 1;
		public const int TwoOption = 2;

		public const int OneOptionB = 1;

		public const int TwoOptionB = 2;
		public const int ThreeOption = 3;
		public const int FourOption = 4;
		public const int FiveOption = 5;
		public const int SixOption = 6;
		public const int TenOption = 10;
		public const int ElevenOption = 11;
		public const int TwelveOption = 12;
		public const int ThirteenOption = 13;
		public const int FourteenOption = 14;
		public const int FifteenOption = 15;
		public const int SixteenOption = 16;
		public const int SeventeenOption = 17;
		public const int EighteenOption = 18;
		public const int NineteenOption = 19;
		public const int TwentyOption = 20;

		public const int NinetyNineOption = 99;

		/// <summary>
		/// This B group, together with FiftyOption, NinetyOption and NinetyNineOptionB below, is
		/// the set GetSessionAbortText switches on; values in the gaps, such as 5 to 8 and 17 to
		/// 19, have no case there and go to its default branch.
		/// </summary>
		public const int ThreeOptionB = 3;
		public const int FourOptionB = 4;
		public const int NineOption = 9;
		public const int ElevenOptionB = 11;
		public const int TwelveOptionB = 12;
		public const int ThirteenOptionB = 13;
		public const int FourteenOptionB = 14;
		public const int FifteenOptionB = 15;
		public const int SixteenOptionB = 16;
		public const int TwentyOptionB = 20;
		public const int TwentyOneOption = 21;
		public const int TwentyTwoOption = 22;
		public const int TwentyThreeOption = 23;
		public const int TwentyFourOption = 24;
		public const int TwentyFiveOption = 25;
		public const int TwentySixOption = 26;
		public const int TwentySevenOption = 27;
		public const int TwentyEightOption = 28;
		public const int TwentyNineOption = 29;
		public const int ThirtyOption = 30;
		public const int ThirtyOneOption = 31;
		public const int ThirtyTwoOption = 32;
		public const int ThirtyThreeOption = 33;
		public const int ThirtyFourOption = 34;
		public const int ThirtyFiveOption = 35;
		public const int ThirtySixOption = 36;

		public const int FiftyOption = 50;//Transmission stopped by the operator.
		public const int NinetyOption = 90;//File size incompatible with the recipient's protocol version.
		public const int NinetyNineOptionB = 99;//Unspecified.

		public const int ZeroReason = 0;
		public const int OneReason = 1;
		public const int TwoReason = 2;
		public const int ThreeReason = 3;
		public const int FourReason = 4;
		public const int FiveReason = 5;
		public const int SixReason = 6;
		public const int SevenReason = 7;
		public const int EightReason = 8;

		public const int OneFileReason = 1;
		public const int TwoFileReason = 2;
		public const int ThreeFileReason = 3;
		public const int FourFileReason = 4;
		public const int FiveFileReason = 5;
		public const int SixFileReason = 6;
		public const int SevenFileReason = 7;
		public const int EightFileReason = 8;
		public const int NineFileReason = 9;
		public const int TenFileReason = 10;
		public const int ElevenFileReason = 11;
		public const int TwelveFileReason = 12;
		public const int NinetyNineFileReason = 99;

		/// <summary>
		/// Record reasons drive GetFileErrorText and GetExtendedFileErrorText; only the extended
		/// method has cases for 21 to 23.
		/// </summary>
		public const int OneRecordReason = 1;//Invalid filename.
		public const int TwoRecordReason = 2;//Invalid destination.
		public const int ThreeRecordReason = 3;//Invalid origin.
		public const int FourRecordReason = 4;//Storage record format not supported.
		public const int FiveRecordReason = 5;//Maximum record length not supported.
		public const int SixRecordReason = 6;//File size too big.
		public const int TenRecordReason = 10;//Invalid record count.
		public const int ElevenRecordReason = 11;//Invalid byte count.
		public const int TwelveRecordReason = 12;//Access method failure.
		public const int ThirteenRecordReason = 13;//Duplicate file.
		public const int FourteenRecordReason = 14;//File direction refused.
		public const int FifteenRecordReason = 15;//Cipher suite not supported.
		public const int SixteenRecordReason = 16;//Encrypted file not allowed.
		public const int SeventeenRecordReason = 17;//Unencrypted file not allowed.
		public const int EighteenRecordReason = 18;//Compression not allowed.
		public const int NineteenRecordReason = 19;//Signed file not allowed.
		public const int TwentyRecordReason = 20;//Unsigned file not allowed.
		public const int TwentyOneRecordReason = 21;//Invalid file signature.
		public const int TwentyTwoRecordReason = 22;//File decryption failure.
		public const int TwentyThreeRecordReason = 23;//File decompression failure.
		public const int NinetyNineRecordReason = 99;//Unspecified

		/// <summary>
		/// The third certificate operation, 2, has no named constant and is written as a literal in
		/// both ParseCertificateOperation and GetCertificateOperationName.
		/// </summary>
		public const int ZeroCertificateOperation = 0; //Certificate request.
		public const int OneCertificateOperation = 1; //Certificate replace.

		/// <summary>
		/// Splits valid codes into two ranges and passes each range to Profile.ToStringOf with a
		/// different first argument: "0" for 1 to 9 and an empty string for 10 to 12. Anything
		/// else, including 0, negative values and 99, returns the literal "99", so both 13 and 50
		/// come back as "99".
		/// </summary>
		public static string FormatReasonCode(int code) {
			if ((code >= 1) && (code <= 9)) {
				return (MelmeTro.BeldeVio.Profile.ToStringOf("0", code, 77, 64));
			}

			if ((code >= 10) && (code <= 12)) {
				return (MelmeTro.BeldeVio.Profile.ToStringOf("", code, 289, 300));
			}

			return ("99");
		}

		public static string GetAbortReason(int code, string text) {
			// Caller text has priority: when it is non-null and its measured length is positive,
			// the code is ignored, so code 4 with text "x" returns "x".
			if ((text != null) && EncodeStream.GetStringLength(text, 616, 607) > 0) {
				return text;
			}

			switch (code) {
				case 1:
					return ("Command not recognised.");
				case 2:
					return ("Protocol violation.");
				case 3:
					return ("User code not known.");
				case 4:
					return ("Invalid password.");
				case 5:
					return ("Local site emergency close down.");
				case 6:
					return ("Command contained invalid data.");
				case 7:
					return ("Exchange Buffer size error.");
				case 8:
					return ("Resources not available.");
				case 9:
					return ("Time out.");
				case 10:
					return ("Mode or capabilities incompatible.");
				case 11:
					return ("Invalid challenge response.");
				case 12:
					return ("Secure authentication requirements incompatible.");
				// 99 and every unlisted code, such as 0 or 13, share one message.
				case 99:
					return ("Unspecified Abort code.");
				default:
					return ("Unspecified Abort code.");
			}
		}

		/// <summary>
		/// Same shape as FormatReasonCode but with the ranges 1 to 6 and 10 to 20, so 7 to 9 fall
		/// through to "99". Any exception from the formatting call is caught and also yields "99",
		/// so callers never see an exception from this method.
		/// </summary>
		public static string FormatDirectoryCode(int code) {
			try {
				if ((code >= 1) && (code <= 6)) {
					return (MelmeTro.BeldeVio.Profile.ToStringOf("0", code, 876, 865));
				}

				if ((code >= 10) && (code <= 20)) {
					return (MelmeTro.BeldeVio.Profile.ToStringOf("", code, 355, 366));
				}

				return ("99");
			} catch (System.Exception) {
				return ("99");
			}
		}

		/// <summary>
		/// Turns a reason code held as text into its message. Null or empty text is first replaced
		/// by "99", which parses to 99 and gives "Unspecified reason.". Text that fails to parse is
		/// returned unchanged, so "abc" comes back as "abc".
		/// </summary>
		public static string ParseReasonText(string text) {
			if ((text == null) || (EncodeStream.GetStringLength(text, 579, 628) == 0)) {
				text = "99";
			}

			int code;
			try {
				code = NumberParser.ParseIntValue(text, 1011, 930);
				// The lookup uses the short table, so a parsed 21 to 23, or any number without a
				// case, returns an empty string rather than the input text.
				return (GetFileErrorText(code));
			} catch (System.Exception) {
				return (text);
			}
		}

		/// <summary>
		/// Covers record reasons 1 to 6, 10 to 20 and 99; every other code, including 21 to 23,
		/// returns an empty string.
		/// </summary>
		public static string GetFileErrorText(int code) {
			switch (code) {
				case OneRecordReason:
					return ("Invalid filename.");
				case TwoRecordReason:
					return ("Invalid destination.");
				case ThreeRecordReason:
					return ("Invalid origin.");
				case FourRecordReason:
					return ("Storage record format not supported.");
				case FiveRecordReason:
					return ("Maximum record length not supported.");
				case SixRecordReason:
					return ("File size is too big.");
				case TenRecordReason:
					return ("Invalid record count.");
				case ElevenRecordReason:
					return ("Invalid byte count.");
				case TwelveRecordReason:
					return ("Access method failure.");
				case ThirteenRecordReason:
					return ("Duplicate file.");
				case FourteenRecordReason:
					return ("File direction refused.");
				case FifteenRecordReason:
					return ("Cipher suite not supported.");
				case SixteenRecordReason:
					return ("Encrypted file not allowed.");
				case SeventeenRecordReason:
					return ("Unencrypted file not allowed.");
				case EighteenRecordReason:
					return ("Compression not allowed.");
				case NineteenRecordReason:
					return ("Signed file not allowed.");
				case TwentyRecordReason:
					return ("Unsigned file not allowed.");
				case NinetyNineRecordReason:
					return ("Unspecified reason.");
				default:
					return ("");
			}
		}

		/// <summary>
		/// Same table as GetFileErrorText plus 21, 22 and 23, which describe signature, decryption
		/// and decompression failures; codes with no case still return an empty string.
		/// </summary>
		public static string GetExtendedFileErrorText(int code) {
			switch (code) {
				case OneRecordReason:
					return ("Invalid filename.");
				case TwoRecordReason:
					return ("Invalid destination.");
				case ThreeRecordReason:
					return ("Invalid origin.");
				case FourRecordReason:
					return ("Storage record format not supported.");
				case FiveRecordReason:
					return ("Maximum record length not supported.");
				case SixRecordReason:
					return ("File size is too big.");
				case TenRecordReason:
					return ("Invalid record count.");
				case ElevenRecordReason:
					return ("Invalid byte count.");
				case TwelveRecordReason:
					return ("Access method failure.");
				case ThirteenRecordReason:
					return ("Duplicate file.");
				case FourteenRecordReason:
					return ("File direction refused.");
				case FifteenRecordReason:
					return ("Cipher suite not supported.");
				case SixteenRecordReason:
					return ("Encrypted file not allowed.");
				case SeventeenRecordReason:
					return ("Unencrypted file not allowed.");
				case EighteenRecordReason:
					return ("Compression not allowed.");
				case NineteenRecordReason:
					return ("Signed file not allowed.");
				case TwentyRecordReason:
					return ("Unsigned file not allowed.");
				case TwentyOneRecordReason:
					return ("Invalid file signature.");
				case TwentyTwoRecordReason:
					return ("File decryption failure.");
				case TwentyThreeRecordReason:
					return ("File decompression failure.");
				case NinetyNineRecordReason:
					return ("Unspecified reason.");
				default:
					return ("");
			}
		}

		/// <summary>
		/// Cases are matched against the B option group, and the same number can mean something
		/// else in the record reason group: 21 here is an invalid byte count, while record reason
		/// 21 is an invalid file signature.
		/// </summary>
		public static string GetSessionAbortText(int code) {
			switch (code) {
				case ThreeOptionB:
					return ("User code not known");
				case FourOptionB:
					return ("Invalid password");
				case NineOption:
					return ("Unspecified reason");
				case ElevenOptionB:
					return ("Invalid file name");
				case TwelveOptionB:
					return ("Invalid destination");
				case ThirteenOptionB:
					return ("Invalid origin");
				case FourteenOptionB:
					return ("Invalid storage record format.");
				case FifteenOptionB:
					return ("Maximum record length not supported.");
				case SixteenOptionB:
					return ("File size too big.");
				case TwentyOptionB:
					return ("Invalid record count.");
				case TwentyOneOption:
					return ("Invalid byte count.");
				case TwentyTwoOption:
					return ("Access method failure.");
				case TwentyThreeOption:
					return ("Duplicate file.");
				case TwentyFourOption:
					return ("File direction refused.");
				case TwentyFiveOption:
					return ("Cipher suite not supported.");
				case TwentySixOption:
					return ("Encrypted file not allowed.");
				case TwentySevenOption:
					return ("Unencrypted file not allowed.");
				case TwentyEightOption:
					return ("Compression not allowed.");
				case TwentyNineOption:
					return ("Signed file not allowed.");
				case ThirtyOption:
					return ("Unsigned file not allowed");
				case ThirtyOneOption:
					return ("File signature not valid.");
				case ThirtyTwoOption:
					return ("File decompression failed.");
				case ThirtyThreeOption:
					return ("File decryption failed.");
				case ThirtyFourOption:
					return ("File processing failed.");
				case ThirtyFiveOption:
					return ("Not delivered to recipient.");
				case ThirtySixOption:
					return ("Not acknowledged by recipient.");
				case FiftyOption:
					return ("Transmission stopped by the operator.");
				case NinetyOption:
					return ("File size incompatible with recipient's protocol version.");
				case NinetyNineOptionB:
					return ("Unspecified reason.");
				default:
					// Only this branch builds a message from the code itself, passing "Unknown
					// reason(", the code and ")" to Asn1BitString.JoinValues, so an unlisted code
					// such as 7 does not produce an empty string.
					return (Asn1BitString.JoinValues("Unknown reason(", code, ")", 454, 422));
			}
		}

		/// <summary>
		/// Checks the three names in order through TextHelper2.Matches and returns 0, 1 or 2 for
		/// the first match. A name that matches none gives -1, which GetCertificateOperationName
		/// maps to an empty string.
		/// </summary>
		public static int ParseCertificateOperation(string name) {
			if (TextHelper2.Matches(name, "ODETTE_CERTIFICATE_REQUEST", 507, 460)) {
				return (ZeroCertificateOperation);
			}

			if (TextHelper2.Matches(name, "ODETTE_CERTIFICATE_REPLACE", 757, 706)) {
				return (OneCertificateOperation);
			}

			if (TextHelper2.Matches(name, "ODETTE_CERTIFICATE_DELIVER", 599, 608)) {
				return (2);
			}

			return (-1);
		}

		/// <summary>
		/// Inverse of ParseCertificateOperation for 0, 1 and 2, so a name produced here parses back
		/// to the same number; any other value, including -1, gives an empty string.
		/// </summary>
		public static string GetCertificateOperationName(int operation) {
			switch (operation) {
				case ZeroCertificateOperation:
					return ("ODETTE_CERTIFICATE_REQUEST");
				case OneCertificateOperation:
					return ("ODETTE_CERTIFICATE_REPLACE");
				case 2:
					return ("ODETTE_CERTIFICATE_DELIVER");
				default:
					return ("");
			}
		}

		public static string GetCommandDescription(int command) {
			// Starts from a string form of the number, so a command with no case below still gets
			// a description; each matching case overwrites it with the mnemonic and its long name.
			string description = MelmeTro.BeldeVio.Profile.ToStringOf("", command, 563, 574);
			switch (command) {
				case SsrmCommand:
					description = "SSRM (Start Session Ready Message)";
					break;
				case SsidCommand:
					description = "SSID (Start Session)";
					break;
				case SfidCommand:
					description = "SFID (Start File)";
					break;
				case SfpaCommand:
					description = "SFPA (Start File Positive Answer)";
					break;
				case SfnaCommand:
					description = "SFNA (Start File Negative Answer)";
					break;
				case DataCommand:
					description = "DATA (Data Exchange Buffer)";
					break;
				case CdtCommand:
					description = "CDT (Set Credit)";
					break;
				case EfidCommand:
					description = "EFID (End File)";
					break;
				case EfpaCommand:
					description = "EFPA (End File Positive Answer)";
					break;
				case EfnaCommand:
					description = "EFNA (End File Negative Answer)";
					break;
				case EsidCommand:
					description = "ESID (End Session)";
					break;
				case CdCommand:
					description = "CD (Change Direction)";
					break;
				case EerpCommand:
					description = "EERP (End to End Response)";
					break;
				case NerpCommand:
					description = "NERP (Negative End Response)";
					break;
				case RtrCommand:
					description = "RTR (Ready To Receive)";
					break;
				case SecdCommand:
					description = "SECD (Security Change Direction)";
					break;
				case AuchCommand:
					description = "AUCH (Authentication Challenge)";
					break;
				case AurpCommand:
					description = "AURP (Authentication Response)";
					break;
			}
			return (description);
		}

		/// <summary>
		/// Produces a path for a temporary file. A fresh file from FileWrapper.CreateFromDefault is
		/// copied into directory when one is given, then copied to fileName's name inside that
		/// file's directory. Each failed copy removes the current temp file and throws
		/// ConnectionException 304. The final file is removed before the method returns, so the
		/// caller receives a location rather than an existing file.
		/// </summary>
		public static string ReadFileViaTempCopy(string directory, string fileName) {
			FileWrapper tempFile = FileWrapper.CreateFromDefault("ipw", "tmp");
			if (EncodeStream.GetStringLength(directory, 572, 523) > 0) {
				FileWrapper target = new FileWrapper(PathAndCryptoSupport.JoinPaths(directory, tempFile.GetName(), 863, 887));
				if (!tempFile.TryCopyTo(target)) {
					tempFile.TryRemove();
					string[] parts = new string[5] {"Failed to create the temporary file \"", target.GetName(), "\" in the directory \"", directory, "\"."
						};
					throw new ConnectionException(304, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 468, 491));
				}
				// Later steps work on the copy, so the filename step below places its file in the
				// given directory rather than in the default location.
				tempFile = target;
			}

			if (EncodeStream.GetStringLength(fileName, 415, 424) > 0) {
				// The name is passed through FileWrapper.GetName and then joined with tempFile's
				// directory, so the directory part of the result always comes from tempFile and
				// never from fileName.
				fileName = new FileWrapper(fileName).GetName();
				FileWrapper target = new FileWrapper(PathAndCryptoSupport.JoinPaths(tempFile.GetDirectory(), fileName, 447, 407));
				if (!tempFile.TryCopyTo(target)) {
					tempFile.TryRemove();
					string[] parts = new string[5] {"Failed to create the temporary file \"", target.GetName(), "\" in the directory \"", directory, "\"."
						};
					throw new ConnectionException(304, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 857, 870));
				}
				tempFile = target;
			}

			// The path is read before TryRemove because removal is the last step and only the path
			// string is returned.
			string path = tempFile.GetPathOrFallback();
			tempFile.TryRemove();
			return (path);
		}

		/// <summary>
		/// Returns 0 for modes 0 and 1 whatever the other arguments are, and returns 0 whenever
		/// flag is set. Only modes 2 and 3 replace a size of 0 with 4096; any other size passes
		/// through unchanged. Examples: (2, false, 0) gives 4096, (3, false, 2048) gives 2048, (5,
		/// false, 0) gives 0, and (2, true, 8192) gives 0.
		/// </summary>
		public static int GetBufferSize(int mode, bool flag, int size) {
			if ((mode == 0) || (mode == 1)) {
				return (0);
			}

			if (flag) {
				return (0);
			}

			if ((mode == 2) || (mode == 3)) {
				if (size == 0) {
					return (4096);
				}
			}

			return (size);
		}

		/// <summary>
		/// Best-effort removal: any exception, whether it comes from constructing the wrapper or
		/// from the removal itself, is swallowed, so callers never see an exception from this
		/// method.
		/// </summary>
		public static void TryDeleteFile(string path) {
			try {
				(new FileWrapper(path)).TryRemove();
			} catch (System.Exception) {
			}
		}

	}
}
