/*
 * Shared compile-time constants for the EDI code: numeric error codes, character codes, small
 * numeric strings, families of small integers named by word (State, Level, Kind, Step and others),
 * attribute and element names, and segment tags for the EDIFACT, X12 and TRADACOMS envelopes. The
 * class has no state and no methods, so any class reads a value by name without creating an
 * instance. Several constants share a value with another constant here or in ErrorCodes, so code
 * that sees only the number cannot always tell which name produced it.
 */
using System.Security;
using System.Web;
using System.Security.Cryptography;
using MelmeTro;

namespace QuadeRix {
	/// <summary>
	/// Every member is const, so each value can serve as a switch case label or as an attribute
	/// argument.
	/// </summary>
	internal sealed class EdiConstants {

		//*********************
		//CONSTANTS SECTION
		//*********************
		public const int ReadFailedCode = 304;
		public const int WriteFailedCode = 306;
		/// <summary>
		/// Values run in sub-ranges 1000–1005, 1010–1015, 1020–1022, 1044, 1099 and 1100–1104;
		/// ErrorCodes declares 1001, 1002 and 1101 again under its own names.
		/// </summary>
		public const int GeneralError = 1000;
		public const int SyntaxError = 1001;
		public const int SegmentOrderError = 1002;
		public const int MissingSegmentError = 1003;
		public const int ElementCountError = 1004;
		public const int ElementLengthError = 1005;
		public const int DelimiterError = 1010;
		public const int CharacterSetError = 1011;
		public const int ControlNumberError = 1012;
		public const int DuplicateError = 1013;
		public const int NestedLoopError = 1014;
		public const int UnexpectedEndError = 1015;
		public const int DataTypeError = 1020;
		public const int CodeValueError = 1021;
		public const int RequiredError = 1022;
		/// <summary>
		/// UnsupportedError and UnknownStandardError are both 1100, so a comparison on the number
		/// treats them alike, and the two cannot both be case labels in one switch.
		/// </summary>
		public const int UnsupportedError = 1100;
		public const int BadReleaseError = 1044;
		/// <summary>
		/// ReleaseNotSetError has the value 1099, the same number EdiDelimiters.ParseString passes
		/// as a literal when it throws.
		/// </summary>
		public const int ReleaseNotSetError = 1099;
		public const int UnknownStandardError = 1100;
		public const int UnknownSegmentError = 1101;
		public const int UnknownElementError = 1102;
		public const int UnknownComponentError = 1103;
		public const int UnknownQualifierError = 1104;
		/// <summary>
		/// NoneCode equals the '\0' that EdiDelimiters stores in an unset slot; the codes after it
		/// are the ASCII values of the named characters, listed from highest to lowest.
		/// </summary>
		public const int NoneCode = 0;
		public const int PeriodCode = 46;
		public const int HyphenCode = 45;
		public const int CommaCode = 44;
		public const int PlusCode = 43;
		public const int AsteriskCode = 42;
		public const int CloseParenCode = 41;
		public const int OpenParenCode = 40;
		public const int BangCode = 33;
		public const int SpaceCode = 32;
		public const int UnitSeparatorCode = 31;
		public const int RecordSeparatorCode = 30;
		public const int CarriageReturnCode = 13;
		public const int FormFeedCode = 12;
		public const int VerticalTabCode = 11;
		public const int LineFeedCode = 10;
		public const int AckCode = 6;
		public const int FiveControlCode = 5;
		public const int FourControlCode = 4;
		public const int ThreeControlCode = 3;
		public const int TwoControlCode = 2;
		public const int OneControlCode = 1;
		/// <summary>
		/// The Text and Value sets give the same strings for "1" to "8" and for "I9", so either
		/// name works in a string comparison; only the Text set has "9", "10", "12", "13" and
		/// "I12", and only the Value set has "I4", "I6", "I7" and "I8".
		/// </summary>
		public const string OneText = "1";
		public const string TwoText = "2";
		public const string ThreeText = "3";
		public const string FourText = "4";
		public const string FiveText = "5";
		public const string SixText = "6";
		public const string SevenText = "7";
		public const string EightText = "8";
		public const string NineText = "9";
		public const string TenText = "10";
		public const string TwelveText = "12";
		public const string ThirteenText = "13";
		public const string I9Text = "I9";
		public const string I12Text = "I12";
		public const string OneValue = "1";
		public const string TwoValue = "2";
		public const string ThreeValue = "3";
		public const string FourValue = "4";
		public const string FiveValue = "5";
		public const string SixValue = "6";
		public const string SevenValue = "7";
		public const string EightValue = "8";
		public const string I4Value = "I4";
		public const string I6Value = "I6";
		public const string I7Value = "I7";
		public const string I8Value = "I8";
		public const string I9Value = "I9";
		/// <summary>
		/// Zero-padded three-character strings; compared with ==, "001" does not equal "1", so a
		/// caller must supply the padded form.
		/// </summary>
		public const string Zero3Text = "000";
		public const string One3Text = "001";
		public const string Fourteen3Text = "014";
		public const string Fifteen3Text = "015";
		public const string TwentyTwoText = "022";
		public const string TwentyFourText = "024";
		/// <summary>
		/// Each word family (State, Level, Kind, Mode, Phase, Step, Role, Mark, Part, Item, and
		/// later Section and Group) maps names to small integers that overlap across families, e.g.
		/// OneState, OneLevel and OneKind are all 1; State and Mark also have a -1 member.
		/// </summary>
		public const int ZeroState = 0;
		public const int OneState = 1;
		public const int TwoState = 2;
		public const int MinusOneState = -1;
		public const int ZeroLevel = 0;
		public const int OneLevel = 1;
		public const int TwoLevel = 2;
		public const int ThreeLevel = 3;
		public const int ZeroKind = 0;
		public const int OneKind = 1;
		public const int TwoKind = 2;
		public const int ThreeKind = 3;
		public const int FourKind = 4;
		public const int FiveKind = 5;
		public const int SixKind = 6;
		public const int ZeroMode = 0;
		public const int OneMode = 1;
		public const int TwoMode = 2;
		public const int ZeroPhase = 0;
		public const int OnePhase = 1;
		public const int OneStep = 1;
		public const int TwoStep = 2;
		public const int ThreeStep = 3;
		public const int FourStep = 4;
		public const int FiveStep = 5;
		public const int SixStep = 6;
		public const int SevenStep = 7;
		public const int ZeroRole = 0;
		public const int OneRole = 1;
		public const int TwoRole = 2;
		public const int ThreeRole = 3;
		public const int ZeroMark = 0;
		public const int OneMark = 1;
		public const int TwoMark = 2;
		public const int ThreeMark = 3;
		public const int FourMark = 4;
		public const int FiveMark = 5;
		public const int SixMark = 6;
		public const int SevenMark = 7;
		public const int EightMark = 8;
		public const int NineMark = 9;
		public const int MinusOneMark = -1;
		public const int ZeroPart = 0;
		public const int OnePart = 1;
		public const int TwoPart = 2;
		public const int ThreePart = 3;
		public const int ZeroItem = 0;
		public const int OneItem = 1;
		public const string EmptyText = "";
		public const string EmptyValue = "";
		/// <summary>
		/// String == in C# is ordinal and case-sensitive, so comparing a read name with these
		/// constants that way treats "minLen" and "MinLen" as different.
		/// </summary>
		public const string TsName = "ts";
		public const string NameAttribute = "name";
		public const string DocTypeAttribute = "docType";
		public const string SpecNameAttribute = "specName";
		public const string VersionAttribute = "version";
		public const string SegAttribute = "seg";
		public const string TagAttribute = "tag";
		public const string SdeAttribute = "sde";
		public const string CdeAttribute = "cde";
		public const string TypeAttribute = "type";
		public const string MinLenAttribute = "minLen";
		public const string MaxLenAttribute = "maxLen";
		public const string MinOccursAttribute = "minOccurs";
		public const string MaxOccursAttribute = "maxOccurs";
		public const string EnumAttribute = "enum";
		/// <summary>
		/// NullChar is the same '\0' that EdiDelimiters uses to mark a delimiter as unset.
		/// </summary>
		public const char NullChar = '\0';
		public const string LoopAttribute = "loop";
		public const string RelValAttribute = "relVal";
		public const string ValTypeAttribute = "valType";
		public const string QualifierAttribute = "qualifier";
		public const string SubjectsAttribute = "subjects";
		/// <summary>
		/// NineValue is an int, unlike the string Value constants above, so it cannot be compared
		/// directly with NineText.
		/// </summary>
		public const int NineValue = 9;
		/// <summary>
		/// EDIFACT service segment tags; UNA, when present, carries the delimiter characters.
		/// </summary>
		public const string UnaSegment = "UNA";
		public const string UnbSegment = "UNB";
		public const string UngSegment = "UNG";
		public const string UnhSegment = "UNH";
		public const string UntSegment = "UNT";
		public const string UneSegment = "UNE";
		public const string UnzSegment = "UNZ";
		public const int OneOhSixCode = 106;
		/// <summary>
		/// X12 envelope tags: ISA/IEA enclose an interchange, GS/GE a functional group and ST/SE a
		/// transaction set, while TA1 is the interchange acknowledgment.
		/// </summary>
		public const string IsaSegment = "ISA";
		public const string GsSegment = "GS";
		public const string StSegment = "ST";
		public const string SeSegment = "SE";
		public const string GeSegment = "GE";
		public const string IeaSegment = "IEA";
		public const string Ta1Segment = "TA1";
		/// <summary>
		/// TRADACOMS tags, kept apart from the EDIFACT and X12 sets above.
		/// </summary>
		public const string StxSegment = "STX";
		public const string BatSegment = "BAT";
		public const string MhdSegment = "MHD";
		public const string MtrSegment = "MTR";
		public const string EobSegment = "EOB";
		public const string EndSegment = "END";
		public const int ZeroSection = 0;
		public const int OneSection = 1;
		public const int ZeroGroup = 0;
		public const int OneGroup = 1;
		public const int TwoGroup = 2;
		public const int ThreeGroup = 3;
		public const int FourGroup = 4;
		public const int FiveGroup = 5;
		public const int SixGroup = 6;
		/// <summary>
		/// InterchangeName, FunctionalGroupName and TransactionSetName have matching end tags
		/// formed by prefixing '/'; TransactionSetTagName repeats TransactionSetName, and TypeTag
		/// repeats TypeAttribute.
		/// </summary>
		public const string InterchangeName = "Interchange";
		public const string FunctionalGroupName = "FunctionalGroup";
		public const string TransactionSetName = "TransactionSet";
		public const string TransactionSetEndTag = "/TransactionSet";
		public const string FunctionalGroupEndTag = "/FunctionalGroup";
		public const string InterchangeEndTag = "/Interchange";
		public const string MetaName = "Meta";
		public const string TypeTag = "type";
		public const string CompositeName = "Composite";
		public const string LoopName = "Loop";
		public const string SegmentTagName = "Segment";
		public const string TransactionSetTagName = "TransactionSet";
		public const string DelimitersName = "Delimiters";
		public const string DescAttribute = "desc";
		public const string SegmentNameAttribute = "SegmentName";
		/// <summary>
		/// TxNoSchemaName is TxPrefix followed by "NoSchema", so a check on the prefix alone also
		/// matches it.
		/// </summary>
		public const string TxPrefix = "TX-";
		public const string TxNoSchemaName = "TX-NoSchema";
		public const string VendorUrl = "http://www.vendor.example";
		public const int OneLimit = 1;
		public const int TwoLimit = 2;
		public const int MaxSizeLimit = 200000;
		public const int MaxCountLimit = 10000;
	} // class.EdiConstants

} // namespace.QuadeRix
