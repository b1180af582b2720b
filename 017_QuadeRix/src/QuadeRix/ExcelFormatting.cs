/*
 * Static helpers for reading and writing spreadsheet data: A1 and R1C1 address parsing and naming,
 * two-way mappings between integer style codes and the attribute names used in the sheet XML,
 * display text for numeric cells chosen by number-format string, font metric lookups, and XML
 * escaping. The public constants are the integer codes that the lookup methods return and accept.
 * FormatNumber is the main path for display text. It strips the sign, branches on category and
 * exact format text, and hands dates to FormatDate and fractions to FindFraction and
 * SearchFraction. Most lookups fall back to a default code or name instead of throwing.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace QuadeRix
{
	internal sealed class ExcelFormatting
	{
		/// <summary>
		/// Zero-based last row; MaxRowCount below is this plus one.
		/// </summary>
		public const int MaxRowIndex = 1048575;

		/// <summary>
		/// Zero-based last column; MaxColumnCount below is this plus one.
		/// </summary>
		public const int MaxColumnIndex = 16383;

		public const int MaxRowCount = 1048576;

		public const int MaxColumnCount = 16384;

		public const int ErrorCode500 = 500;

		/// <summary>
		/// ErrorCode502 is the code ParseRowColumnName throws for a malformed R1C1 name.
		/// </summary>
		public const int ErrorCode501 = 501;

		public const int ErrorCode502 = 502;

		public const int ErrorCode503 = 503;

		public const int ErrorCode504 = 504;

		public const int ErrorCode505 = 505;

		public const int ErrorCode506 = 506;

		public const int ErrorCode507 = 507;

		public const int ErrorCode508 = 508;

		public const int ErrorCode509 = 509;

		public const int ErrorCode510 = 510;

		public const int ErrorCode511 = 511;

		public const int ErrorCode512 = 512;

		public const int ErrorCode513 = 513;

		public const int ErrorCode514 = 514;

		public const int ErrorCode515 = 515;

		public const int ErrorCode516 = 516;

		/// <summary>
		/// Level constants: DefaultLevel is 0, below LevelOne.
		/// </summary>
		public const int LevelOne = 1;

		public const int LevelTwo = 2;

		public const int LevelThree = 3;

		public const int MaxSheetNameLength = 31;

		public const int DefaultLevel = 0;

		/// <summary>
		/// Horizontal alignment codes, in the order GetHorizontalAlignment returns them and
		/// GetHorizontalAlignmentName reads them.
		/// </summary>
		public const int HAlignGeneral = 0;

		public const int HAlignLeft = 1;

		public const int HAlignCenter = 2;

		public const int HAlignRight = 3;

		public const int HAlignFill = 4;

		public const int HAlignJustify = 5;

		public const int HAlignCenterContinuous = 6;

		public const int HAlignDistributed = 7;

		/// <summary>
		/// Vertical alignment codes shared with GetVerticalAlignment and GetVerticalAlignmentName;
		/// bottom is 0, so it is also the default.
		/// </summary>
		public const int VAlignBottom = 0;

		public const int VAlignTop = 1;

		public const int VAlignCenter = 2;

		public const int VAlignJustify = 3;

		public const int VAlignDistributed = 4;

		public const int DefaultVAlign = 0;

		/// <summary>
		/// Cell type codes; GetCellTypeName maps them to the XML type letters and GetCellType maps
		/// back.
		/// </summary>
		public const int CellTypeString = 0;

		public const int CellTypeNumber = 1;

		public const int CellTypeBoolean = 2;

		public const int CellTypeError = 3;

		public const int CellTypeFormulaString = 4;

		public const int CellTypeInlineString = 5;

		public const int DefaultCellType = 0;

		/// <summary>
		/// Color spec template with five placeholders, which fits the five-argument Format
		/// overload; BuildColorElement turns a filled spec into an element.
		/// </summary>
		public const string ColorFormat = "auto={0};indexed={1};rgb={2};tint={3};theme={4}";

		/// <summary>
		/// The template with every value empty; BuildColorElement returns "" for it, the same as
		/// for an empty spec.
		/// </summary>
		public const string EmptyColorSpec = "auto=;indexed=;rgb=;tint=;theme=";

		/// <summary>
		/// Border style codes 0 to 13, matching GetBorderStyle and GetBorderStyleName one to one.
		/// </summary>
		public const int BorderNone = 0;

		public const int BorderThin = 1;

		public const int BorderMedium = 2;

		public const int BorderDashed = 3;

		public const int BorderDotted = 4;

		public const int BorderThick = 5;

		public const int BorderDouble = 6;

		public const int BorderHair = 7;

		public const int BorderMediumDashed = 8;

		public const int BorderDashDot = 9;

		public const int BorderMediumDashDot = 10;

		public const int BorderDashDotDot = 11;

		public const int BorderMediumDashDotDot = 12;

		public const int BorderSlantDashDot = 13;

		/// <summary>
		/// Highest point size that has an entry in the width and height tables; GetCharWidth and
		/// GetLineHeight extrapolate above it.
		/// </summary>
		public const int MaxFontSize = 100;

		public const int DefaultBorderStyle = 0;

		public const string DefaultFontName = "Calibri";

		public const int DefaultFontSize = 11;

		/// <summary>
		/// Font style codes that combine bold and italic; GetFontStyle returns them.
		/// </summary>
		public const int FontStyleRegular = 0;

		public const int FontStyleBold = 1;

		public const int FontStyleItalic = 2;

		public const int FontStyleBoldItalic = 3;

		public const int DefaultFontStyle = 0;

		/// <summary>
		/// Font effect codes that combine strike with superscript or subscript; GetFontEffect
		/// returns them.
		/// </summary>
		public const int FontEffectNone = 0;

		public const int FontEffectStrike = 1;

		public const int FontEffectSuperscript = 2;

		public const int FontEffectSubscript = 3;

		public const int FontEffectStrikeSuperscript = 4;

		public const int FontEffectStrikeSubscript = 5;

		public const int DefaultFontEffect = 0;

		/// <summary>
		/// Underline codes that GetUnderlineStyle returns; DefaultUnderlineName is the text that
		/// maps to UnderlineSingle.
		/// </summary>
		public const int UnderlineNone = 0;

		public const int UnderlineSingle = 1;

		public const int UnderlineDouble = 2;

		public const int UnderlineSingleAccounting = 3;

		public const int UnderlineDoubleAccounting = 4;

		public const int DefaultUnderline = 0;

		public const string DefaultUnderlineName = "single";

		public const int DefaultNumberFormatId = 0;

		/// <summary>
		/// FormatNumber treats this format like an empty one and returns the number's plain
		/// ToString.
		/// </summary>
		public const string DefaultNumberFormat = "0";

		public const string DefaultDateTimeFormat = "m/d/yyyy h:mm";

		public const string PatternNone = "none";

		public const string PatternSolid = "solid";

		/// <summary>
		/// Boolean text as "0" and "1", the same values GetFontStyle and GetFontEffect compare
		/// against.
		/// </summary>
		public const string FalseText = "0";

		public const string TrueText = "1";

		public const int DefaultCategory = 0;

		public const int CategoryZero = 0;

		public const int CategoryOne = 1;

		public const int CategoryTwo = 2;

		public const int CategoryThree = 3;

		public const string EmptyText = "";

		public const int DefaultPrecision = 2;

		public const string MajorFontName = "Cambria";

		public const string ArialFontName = "Arial";

		/// <summary>
		/// Mutable static fields, not constants: a write here changes the value for every user of
		/// the class.
		/// </summary>
		public static double DefaultRowHeight = 15d;

		public static double DefaultColumnWidth = 8.43;

		/// <summary>
		/// Indexed by month minus one in FormatDate.
		/// </summary>
		public static string[] MonthNames = new string[12] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

		public static string[] MonthAbbreviations = new string[12] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

		/// <summary>
		/// Sunday first, the same order as DayOfWeek, so FormatDate indexes it with the DayOfWeek
		/// value.
		/// </summary>
		public static string[] DayNames = new string[7] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

		/// <summary>
		/// Font names decoded from byte arrays by EncodingHelper.DecodeAsciiText; GetCharWidth and
		/// GetLineHeight compare against them to pick a table.
		/// </summary>
		public static string SimSunFontName = EncodingHelper.DecodeAsciiText(new byte[] { 229, 174, 139, 228, 189, 147 });

		public static string MsPGothicFontName = EncodingHelper.DecodeAsciiText(new byte[] { 239, 188, 173, 239, 188, 179, 32, 239, 188, 176, 227, 130, 180, 227, 130, 183, 227, 131, 131, 227, 130, 175 });

		/// <summary>
		/// Single words decoded the same way; the format strings below embed them as quoted
		/// literals.
		/// </summary>
		public static string YearText = EncodingHelper.DecodeAsciiText(new byte[] { 229, 185, 180 });

		public static string MonthText = EncodingHelper.DecodeAsciiText(new byte[] { 230, 156, 136 });

		public static string DayText = EncodingHelper.DecodeAsciiText(new byte[] { 230, 151, 165 });

		/// <summary>The East Asian date formats: year, month and day; month and day; year and month.</summary>
		public static string YearMonthDayFormat = "yyyy\"" + YearText + "\"m\"" + MonthText + "\"d\"" + DayText + "\"";

		/// <summary>
		/// The format text wraps each literal in double quotes so the format reads it as text and
		/// not as format codes.
		/// </summary>
		public static string MonthDayFormat = "m\"" + MonthText + "\"d\"" + DayText + "\"";

		public static string YearMonthFormat = "yyyy\"" + YearText + "\"m\"" + MonthText + "\"";

		/// <summary>
		/// Pixel widths indexed by point size from 0 to MaxFontSize, used by GetCharWidth; each
		/// font name has its own table and this one serves every other font.
		/// </summary>
		private static int[] DefaultCharWidths = new int[] { 0, 1, 1, 1, 1, 3, 3, 4, 4, 5, 7, 7, 8, 8, 9, 9, 11, 11, 12, 13, 13, 15, 15, 16, 16, 17, 17, 19, 20, 20, 21, 21, 23, 23, 24, 24, 25, 25, 27, 28, 28, 29, 29, 31, 31, 32, 32, 33, 35, 35, 36, 36, 37, 37, 39, 39, 40, 41, 41, 43, 43, 44, 44, 45, 45, 47, 48, 48, 49, 49, 51, 51, 52, 52, 53, 55, 55, 56, 56, 57, 57, 59, 59, 60, 61, 61, 63, 63, 64, 64, 65, 65, 67, 68, 68, 69, 69, 71, 71, 72, 72 };

		private static int[] SimSunCharWidths = new int[] { 0, 1, 1, 1, 1, 3, 3, 4, 4, 5, 5, 7, 7, 8, 8, 9, 9, 11, 11, 12, 12, 13, 13, 15, 15, 16, 16, 17, 17, 19, 19, 20, 20, 21, 21, 23, 23, 24, 24, 25, 25, 27, 27, 28, 28, 29, 29, 31, 31, 32, 32, 33, 33, 35, 35, 36, 36, 37, 37, 39, 39, 40, 40, 41, 41, 43, 43, 44, 44, 45, 45, 47, 47, 48, 48, 49, 49, 51, 51, 52, 52, 53, 53, 55, 55, 56, 56, 57, 57, 59, 59, 60, 60, 61, 61, 63, 63, 64, 64, 65, 65 };

		private static int[] MsPGothicCharWidths = new int[] { 0, 1, 1, 1, 1, 3, 3, 4, 4, 5, 5, 5, 7, 8, 8, 8, 9, 9, 11, 11, 12, 12, 12, 15, 15, 16, 16, 17, 17, 19, 19, 20, 20, 21, 21, 23, 23, 24, 24, 25, 25, 27, 27, 28, 28, 29, 29, 31, 31, 32, 32, 33, 33, 35, 35, 36, 36, 37, 37, 39, 39, 40, 40, 41, 41, 43, 43, 44, 44, 45, 45, 47, 47, 48, 48, 49, 49, 51, 51, 52, 52, 53, 53, 55, 55, 56, 56, 57, 57, 59, 59, 60, 60, 61, 61, 63, 63, 64, 64, 65, 65 };

		private static int[] ArialCharWidths = new int[] { 0, 1, 1, 1, 1, 3, 3, 4, 4, 5, 7, 7, 8, 8, 9, 9, 11, 11, 12, 13, 13, 15, 15, 16, 16, 17, 17, 19, 20, 20, 21, 21, 23, 23, 24, 24, 25, 27, 27, 28, 28, 29, 29, 31, 31, 32, 33, 33, 35, 35, 36, 36, 37, 37, 39, 40, 40, 41, 41, 43, 43, 44, 44, 45, 47, 47, 48, 48, 49, 49, 51, 51, 52, 53, 53, 55, 55, 56, 56, 57, 59, 59, 60, 60, 61, 61, 63, 63, 64, 65, 65, 67, 67, 68, 68, 69, 69, 71, 72, 72, 73 };

		/// <summary>
		/// Pixel line heights indexed by point size, used by GetLineHeight; the table is chosen by
		/// font name in the same way as the width tables.
		/// </summary>
		private static int[] DefaultLineHeights = new int[] { 0, 2, 4, 5, 6, 9, 10, 12, 13, 14, 17, 18, 20, 21, 24, 25, 26, 28, 29, 32, 32, 33, 34, 37, 38, 40, 41, 42, 45, 46, 48, 49, 52, 53, 54, 56, 57, 60, 61, 62, 62, 65, 66, 68, 69, 70, 73, 74, 76, 77, 80, 81, 82, 84, 85, 88, 89, 90, 92, 94, 94, 96, 97, 98, 101, 102, 104, 105, 108, 109, 110, 112, 113, 116, 117, 118, 120, 122, 124, 125, 125, 126, 129, 130, 132, 133, 136, 137, 138, 140, 141, 144, 145, 146, 148, 150, 152, 153, 154, 156, 157 };

		private static int[] SimSunLineHeights = new int[] { 0, 2, 4, 5, 6, 9, 10, 12, 13, 14, 17, 18, 20, 21, 21, 24, 25, 26, 28, 29, 32, 33, 34, 36, 38, 40, 41, 42, 42, 45, 46, 48, 49, 50, 53, 54, 56, 57, 58, 61, 62, 64, 64, 66, 68, 69, 70, 72, 74, 76, 77, 78, 80, 82, 84, 85, 86, 86, 89, 90, 92, 93, 96, 97, 98, 100, 101, 104, 105, 106, 108, 108, 110, 112, 113, 114, 116, 118, 120, 121, 122, 125, 126, 128, 129, 129, 132, 133, 134, 136, 137, 140, 141, 142, 144, 145, 148, 149, 150, 150, 153 };

		private static int[] MsPGothicLineHeights = new int[] { 0, 2, 4, 5, 6, 8, 9, 9, 12, 13, 14, 16, 17, 18, 18, 21, 22, 24, 25, 26, 28, 28, 30, 32, 33, 34, 36, 37, 38, 40, 41, 42, 44, 45, 46, 48, 49, 50, 52, 53, 54, 56, 57, 57, 60, 61, 62, 64, 65, 66, 66, 69, 70, 72, 73, 74, 76, 76, 78, 80, 81, 82, 84, 85, 85, 88, 89, 90, 92, 93, 94, 94, 97, 98, 100, 101, 102, 104, 104, 106, 108, 109, 110, 112, 113, 113, 116, 117, 118, 120, 121, 122, 124, 125, 126, 128, 129, 130, 132, 133, 134 };

		private static int[] ArialLineHeights = new int[] { 0, 2, 4, 5, 6, 9, 10, 12, 13, 16, 17, 18, 20, 20, 22, 24, 25, 26, 29, 30, 32, 33, 34, 37, 38, 38, 40, 42, 44, 45, 46, 49, 50, 52, 53, 54, 57, 58, 58, 60, 62, 64, 65, 66, 68, 70, 72, 73, 74, 77, 78, 78, 80, 82, 84, 85, 86, 88, 90, 92, 93, 94, 97, 98, 98, 100, 102, 104, 105, 106, 108, 110, 112, 113, 114, 117, 117, 118, 120, 121, 124, 125, 126, 128, 130, 132, 133, 134, 137, 137, 138, 140, 141, 144, 145, 146, 148, 150, 152, 153, 154 };

		/// <summary>
		/// Parses an A1 address into a zero-based row and column packed into one long, with the row
		/// in the high 32 bits and the column in the low 32. Letters in either case build a base-26
		/// number with digits 1 to 26, and the digits after them build the row. For "B3", column 2
		/// becomes 1 and row 3 becomes 2, so the result is (2 &lt;&lt; 32) | 1. Parsing stops at
		/// the first character that doesn't fit, so text after the row is ignored.
		/// </summary>
		public static long ParseCellAddress(string address)
		{
			int column = 0;
			int row = 0;
			int index;
			int ch;
			for (index = 0; index < address.Length; index++)
			{
				ch = address[index];
				if (ch >= 97 && ch <= 122)
				{
					column = column * 26 + ch - 97 + 1;
					continue;
				}
				if (ch >= 65 && ch <= 90)
				{
					column = column * 26 + ch - 65 + 1;
					continue;
				}
				break;
			}
			// With no letters the column becomes -1, and the mask below stores it as all ones in
			// the low half.
			column--;
			for (; index < address.Length; index++)
			{
				ch = address[index];
				if (ch < 48 || ch > 57)
				{
					break;
				}
				row = row * 10 + address[index] - 48;
			}
			row--;
			// Each half is masked to 32 bits before the shift and OR, so a negative column cannot
			// spill into the row half.
			return (row & 0xffffffffL) << 32 | (column & 0xffffffffL);
		}

		/// <summary>
		/// Returns the zero-based column for the leading letters of name, using the same base-26
		/// rule as ParseCellAddress. "AA" gives 1*26+1 = 27 and returns 26. Text with no leading
		/// letter returns -1.
		/// </summary>
		public static int GetColumnIndex(string name)
		{
			int index = 0;
			int length = name.Length;
			char ch = '\0';
			int column = 0;
			while (index < length)
			{
				ch = name[index++];
				if (ch >= 'a' && ch <= 'z')
				{
					column = column * 26 + ch - 97 + 1;
					continue;
				}
				if (ch >= 'A' && ch <= 'Z')
				{
					column = column * 26 + ch - 65 + 1;
					continue;
				}
				break;
			}
			return column - 1;
		}

		/// <summary>
		/// Parses an R1C1-style name, lowercased, into zero-based values in row[0] and column[0],
		/// each a one-element array used as an out slot. Both start at -1, so a part that is absent
		/// stays -1. "R3C5" gives row 2 and column 4. A name without a leading 'r' parses only the
		/// column. A null or empty name, a lone "r", a trailing "c" or non-numeric parts throw
		/// ConnectionException with ErrorCode502.
		/// </summary>
		public static void ParseRowColumnName(string name, int[] row, int[] column)
		{
			row[0] = (column[0] = -1);
			if (name == null || name.Length == 0)
			{
				throw new ConnectionException(ErrorCode502, "Cell name cannot be null or empty.");
			}
			name = name.ToLower();
			// The first 'c' separates the row part from the column part.
			int index = name.IndexOf('c');
			if (name[0] == 'r')
			{
				if (name.Length <= 1)
				{
					throw new ConnectionException(ErrorCode502, "Invalid cell name.");
				}
				try
				{
					// Takes the text between the leading 'r' and the 'c', or everything after the
					// 'r' when there is no 'c'.
					row[0] = Convert.ToInt32((index == -1) ? EncodingHelper.SubstringFrom(name, 1) : EncodingHelper.Substring(name, 1, index)) - 1;
				}
				catch (Exception)
				{
					throw new ConnectionException(ErrorCode502, "Invalid cell name.");
				}
			}
			if (index != -1)
			{
				name = EncodingHelper.SubstringFrom(name, index + 1);
				if (name.Length == 0)
				{
					throw new ConnectionException(ErrorCode502, "Invalid cell name.");
				}
				try
				{
					column[0] = int.Parse(name) - 1;
				}
				catch (Exception)
				{
					throw new ConnectionException(ErrorCode502, "Invalid cell name.");
				}
			}
		}

		/// <summary>
		/// A range counts as invalid when any of its four bounds is negative, as when it comes from
		/// parsing that failed; IsRange is the negation.
		/// </summary>
		public static bool IsInvalidRange(CellRange2 range)
		{
			return range.GetFirstColumn() < 0 || range.GetFirstRow() < 0 || range.GetLastColumn() < 0 || range.GetLastRow() < 0;
		}

		/// <summary>
		/// A null sheet returns false. Row and column must be non-negative and no greater than the
		/// sheet's RowCount and ColumnCount.
		/// </summary>
		public static bool IsInSheet(Worksheet sheet, int row, int column)
		{
			if (sheet == null)
			{
				return false;
			}
			if (row < 0 || row > sheet.RowCount())
			{
				return false;
			}
			if (column < 0 || column > sheet.ColumnCount())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Converts a zero-based column to letters. The column is first made one-based, and letters
		/// are then taken as base-26 digits from 1 to 26, each inserted at the front. For column
		/// 27: 28 % 26 = 2 gives 'B', then (28-2)/26 = 1 gives 'A', so the result is "AB".
		/// </summary>
		public static string GetColumnName(int column)
		{
			TextBuffer3 buffer = new TextBuffer3();
			buffer.SetCapacity(0);
			column++;
			while (column > 0)
			{
				int remainder = column % 26;
				// A remainder of 0 stands for 'Z' (26), because this numbering has no zero digit.
				remainder = ((remainder == 0) ? 26 : remainder);
				column = (column - remainder) / 26;
				buffer.InsertChars(0, new char[1] { (char)(65 + remainder - 1) });
			}
			return buffer.ToText();
		}

		/// <summary>
		/// Zero-based row and column to an A1 name: row 0, column 0 gives "A1".
		/// </summary>
		public static string GetCellName(int row, int column)
		{
			string name = GetColumnName(column);
			return name + (row + 1);
		}

		/// <summary>
		/// Joins two A1 cell names with ':'; no check is made that the first corner comes before
		/// the second.
		/// </summary>
		public static string GetRangeName(int firstRow, int firstColumn, int lastRow, int lastColumn)
		{
			return GetCellName(firstRow, firstColumn) + ":" + GetCellName(lastRow, lastColumn);
		}

		/// <summary>
		/// Replaces each literal "{0}" with the argument's ToString, or with "" when it is null.
		/// Unlike string.Format it never throws on extra or missing placeholders.
		/// </summary>
		public static string Format(string text, object arg0)
		{
			string arg = (arg0 == null) ? "" : arg0.ToString();
			return text.Replace("{0}", arg);
		}

		/// <summary>
		/// Placeholders are replaced in order, so text brought in by an earlier argument that
		/// contains a later placeholder, such as "{1}", is replaced again.
		/// </summary>
		public static string Format(string text, object arg0, object arg1)
		{
			string arg = (arg0 == null) ? "" : arg0.ToString();
			text = text.Replace("{0}", arg);
			arg = ((arg1 == null) ? "" : arg1.ToString());
			return text.Replace("{1}", arg);
		}

		public static string Format(string text, object arg0, object arg1, object arg2)
		{
			string arg = (arg0 == null) ? "" : arg0.ToString();
			text = text.Replace("{0}", arg);
			arg = ((arg1 == null) ? "" : arg1.ToString());
			text = text.Replace("{1}", arg);
			arg = ((arg2 == null) ? "" : arg2.ToString());
			return text.Replace("{2}", arg);
		}

		public static string Format(string text, object arg0, object arg1, object arg2, object arg3)
		{
			string arg = (arg0 == null) ? "" : arg0.ToString();
			text = text.Replace("{0}", arg);
			arg = ((arg1 == null) ? "" : arg1.ToString());
			text = text.Replace("{1}", arg);
			arg = ((arg2 == null) ? "" : arg2.ToString());
			text = text.Replace("{2}", arg);
			arg = ((arg3 == null) ? "" : arg3.ToString());
			return text.Replace("{3}", arg);
		}

		public static string Format(string text, object arg0, object arg1, object arg2, object arg3, object arg4)
		{
			string arg = (arg0 == null) ? "" : arg0.ToString();
			text = text.Replace("{0}", arg);
			arg = ((arg1 == null) ? "" : arg1.ToString());
			text = text.Replace("{1}", arg);
			arg = ((arg2 == null) ? "" : arg2.ToString());
			text = text.Replace("{2}", arg);
			arg = ((arg3 == null) ? "" : arg3.ToString());
			text = text.Replace("{3}", arg);
			arg = ((arg4 == null) ? "" : arg4.ToString());
			return text.Replace("{4}", arg);
		}

		/// <summary>
		/// Maps a cell type code to its XML type attribute; unknown codes give "".
		/// </summary>
		public static string GetCellTypeName(int type)
		{
			switch (type)
			{
			case 1:
				return "n";
			case 0:
				return "s";
			case 2:
				return "b";
			case 3:
				return "e";
			case 4:
				return "str";
			case 5:
				return "inlineStr";
			default:
				return "";
			}
		}

		/// <summary>
		/// Inverse of GetCellTypeName, except that an empty or unknown name gives 1 (number), not
		/// the string code 0.
		/// </summary>
		public static int GetCellType(string name)
		{
			if (name.Equals("") || name.Equals("n"))
			{
				return 1;
			}
			if (name.Equals("s"))
			{
				return 0;
			}
			if (name.Equals("b"))
			{
				return 2;
			}
			if (name.Equals("str"))
			{
				return 4;
			}
			if (name.Equals("e"))
			{
				return 3;
			}
			if (name.Equals("inlineStr"))
			{
				return 5;
			}
			return 1;
		}

		/// <summary>
		/// Builds a self-closing element named tag from a ColorFormat-style spec, keeping only the
		/// pairs with a value. With tag "color" and spec "auto=;indexed=;rgb=FF0000;tint=;theme="
		/// it returns &lt;color rgb="FF0000"/&gt;. Values are inserted as they are, without
		/// escaping.
		/// </summary>
		public static string BuildColorElement(string tag, string spec)
		{
			TextBuffer3 buffer = new TextBuffer3();
			if (spec.Equals("") || spec.Equals(EmptyColorSpec))
			{
				return "";
			}
			buffer.AppendString("<" + tag);
			string[] pairs = spec.Split(";".ToCharArray());
			for (int i = 0; i < pairs.Length; i++)
			{
				string[] parts = pairs[i].Split("=".ToCharArray());
				// A pair without '=' or with an empty value adds no attribute.
				if (parts.Length >= 2 && !parts[1].Equals(""))
				{
					buffer.AppendString(Format(" {0}=\"{1}\"", parts[0], parts[1]));
				}
			}
			buffer.AppendString("/>");
			return buffer.ToText();
		}

		/// <summary>
		/// Maps a border style name to its code; empty, "none" or unknown names give BorderNone.
		/// </summary>
		public static int GetBorderStyle(string name)
		{
			if (name.Equals("") || name.Equals("none"))
			{
				return 0;
			}
			if (name.Equals("thin"))
			{
				return 1;
			}
			if (name.Equals("medium"))
			{
				return 2;
			}
			if (name.Equals("dashed"))
			{
				return 3;
			}
			if (name.Equals("dotted"))
			{
				return 4;
			}
			if (name.Equals("thick"))
			{
				return 5;
			}
			if (name.Equals("double"))
			{
				return 6;
			}
			if (name.Equals("hair"))
			{
				return 7;
			}
			if (name.Equals("mediumDashed"))
			{
				return 8;
			}
			if (name.Equals("dashDot"))
			{
				return 9;
			}
			if (name.Equals("mediumDashDot"))
			{
				return 10;
			}
			if (name.Equals("dashDotDot"))
			{
				return 11;
			}
			if (name.Equals("mediumDashDotDot"))
			{
				return 12;
			}
			if (name.Equals("slantDashDot"))
			{
				return 13;
			}
			return 0;
		}

		/// <summary>
		/// Inverse of GetBorderStyle; unknown codes give "none".
		/// </summary>
		public static string GetBorderStyleName(int style)
		{
			switch (style)
			{
			case 0:
				return "none";
			case 1:
				return "thin";
			case 2:
				return "medium";
			case 3:
				return "dashed";
			case 4:
				return "dotted";
			case 5:
				return "thick";
			case 6:
				return "double";
			case 7:
				return "hair";
			case 8:
				return "mediumDashed";
			case 9:
				return "dashDot";
			case 11:
				return "dashDotDot";
			case 10:
				return "mediumDashDot";
			case 12:
				return "mediumDashDotDot";
			case 13:
				return "slantDashDot";
			default:
				return "none";
			}
		}

		/// <summary>
		/// Combines the bold and italic flag texts into a font style code, with empty text read as
		/// "0". Only "0" and "1" are recognized; any other pair, such as "true", gives
		/// FontStyleRegular.
		/// </summary>
		public static int GetFontStyle(string bold, string italic)
		{
			if (bold.Equals(""))
			{
				bold = "0";
			}
			if (italic.Equals(""))
			{
				italic = "0";
			}
			if (bold.Equals("0") && italic.Equals("0"))
			{
				return 0;
			}
			if (bold.Equals("1") && italic.Equals("0"))
			{
				return 1;
			}
			if (bold.Equals("0") && italic.Equals("1"))
			{
				return 2;
			}
			if (bold.Equals("1") && italic.Equals("1"))
			{
				return 3;
			}
			return 0;
		}

		/// <summary>
		/// Maps an underline name to its code; empty, "none" and unknown names give UnderlineNone.
		/// </summary>
		public static int GetUnderlineStyle(string name)
		{
			if (name.Equals("") || name.Equals("none"))
			{
				return 0;
			}
			if (name.Equals(DefaultUnderlineName))
			{
				return 1;
			}
			if (name.Equals("double"))
			{
				return 2;
			}
			if (name.Equals("singleAccounting"))
			{
				return 3;
			}
			if (name.Equals("doubleAccounting"))
			{
				return 4;
			}
			return 0;
		}

		/// <summary>
		/// Combines strike ("0", "1" or empty) with a vertical-align name into one effect code. An
		/// empty align means no script. Any other pair, including a "baseline" align, gives
		/// FontEffectNone.
		/// </summary>
		public static int GetFontEffect(string strike, string verticalAlign)
		{
			if (strike.Equals(""))
			{
				strike = "0";
			}
			if (strike.Equals("0") && verticalAlign.Equals(""))
			{
				return 0;
			}
			if (strike.Equals("1") && verticalAlign.Equals(""))
			{
				return 1;
			}
			if (strike.Equals("0") && verticalAlign.Equals("superscript"))
			{
				return 2;
			}
			if (strike.Equals("0") && verticalAlign.Equals("subscript"))
			{
				return 3;
			}
			if (strike.Equals("1") && verticalAlign.Equals("superscript"))
			{
				return 4;
			}
			if (strike.Equals("1") && verticalAlign.Equals("subscript"))
			{
				return 5;
			}
			return 0;
		}

		/// <summary>
		/// Empty text is read as "bottom"; unknown names also give 0.
		/// </summary>
		public static int GetVerticalAlignment(string name)
		{
			if (name.Equals(""))
			{
				name = "bottom";
			}
			if (name.Equals("bottom"))
			{
				return 0;
			}
			if (name.Equals("top"))
			{
				return 1;
			}
			if (name.Equals("center"))
			{
				return 2;
			}
			if (name.Equals("justify"))
			{
				return 3;
			}
			if (name.Equals("distributed"))
			{
				return 4;
			}
			return 0;
		}

		/// <summary>
		/// Empty text is read as "general"; unknown names also give 0.
		/// </summary>
		public static int GetHorizontalAlignment(string name)
		{
			if (name.Equals(""))
			{
				name = "general";
			}
			if (name.Equals("general"))
			{
				return 0;
			}
			if (name.Equals("left"))
			{
				return 1;
			}
			if (name.Equals("center"))
			{
				return 2;
			}
			if (name.Equals("right"))
			{
				return 3;
			}
			if (name.Equals("fill"))
			{
				return 4;
			}
			if (name.Equals("justify"))
			{
				return 5;
			}
			if (name.Equals("centerContinuous"))
			{
				return 6;
			}
			if (name.Equals("distributed"))
			{
				return 7;
			}
			return 0;
		}

		/// <summary>
		/// Code 0 (general) gives "" rather than "general", and codes out of range give "general".
		/// </summary>
		public static string GetHorizontalAlignmentName(int alignment)
		{
			switch (alignment)
			{
			case 0:
				return "";
			case 1:
				return "left";
			case 2:
				return "center";
			case 3:
				return "right";
			case 4:
				return "fill";
			case 5:
				return "justify";
			case 6:
				return "centerContinuous";
			case 7:
				return "distributed";
			default:
				return "general";
			}
		}

		/// <summary>
		/// Code 0 (bottom) gives "" rather than "bottom", and codes out of range give "bottom".
		/// </summary>
		public static string GetVerticalAlignmentName(int alignment)
		{
			switch (alignment)
			{
			case 0:
				return "";
			case 1:
				return "top";
			case 2:
				return "center";
			case 3:
				return "justify";
			case 4:
				return "distributed";
			default:
				return "bottom";
			}
		}

		/// <summary>
		/// When index is at or past the list's count, calls TrimTo with ten slots beyond index;
		/// otherwise the list is left alone.
		/// </summary>
		public static void EnsureSize(ElementList list, int index)
		{
			if (index >= list.GetCount())
			{
				list.TrimTo(index + 10);
			}
		}

		/// <summary>
		/// Turns a numeric cell's raw text into display text for a number-format category and
		/// format string. Text that isn't numeric, or that matches no branch, comes back unchanged.
		/// Formats are compared as exact strings, including XML entities such as &amp;quot;, so the
		/// format must be passed in that form. The sign is removed first and added back per branch,
		/// so every rounding step sees a non-negative number. The flag is passed through to the
		/// date conversion.
		/// </summary>
		public static string FormatNumber(string category, string format, string value, bool flag)
		{
			double number = 0;
			string text;
			bool positive;
			if (!IsNumeric(value))
			{
				return value;
			}
			text = "";
			// NumberStyles.Any with the invariant culture also accepts thousands separators,
			// parentheses and exponents.
			double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out number);
			if (format.Equals("") || format.Equals("0"))
			{
				// The plain path uses ToString with the current culture, so the decimal separator
				// follows the machine's settings.
				return number.ToString();
			}
			if (format.Equals("@"))
			{
				return value;
			}
			positive = true;
			// From here value holds the text without its sign, and number is parsed again from it;
			// the Fraction branch reads value too.
			if (value[0] == '-')
			{
				positive = false;
				value = EncodingHelper.SubstringFrom(value, 1);
				double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out number);
			}
			if (category.Equals("Number"))
			{
				// Single-element arrays act as out parameters for TryGetNumberFormat.
				int[] style = new int[1];
				int[] decimals = new int[1];
				if (TryGetNumberFormat(format, style, decimals))
				{
					string pattern = "0.";
					for (int i = 0; i < decimals[0]; i++)
					{
						pattern += "0";
					}
					// Example: "0.000;[Red]0.000" with "-1.2345" gives decimals 3, Round makes
					// 1.235, and style 1 returns "1.235", because the red variant shows no sign.
					number = Round(number, decimals[0]);
					text = string.Format("{0:" + pattern + "}", number);
					if (style[0] == 0)
					{
						return positive ? text : ("-" + text);
					}
					if (style[0] == 1)
					{
						return text;
					}
					// Styles 2 and 3 are the parenthesized variants, so a negative value is shown
					// in parentheses.
					return positive ? text : ("(" + text + ")");
				}
				if (format.Equals("#,##0") || format.Equals("#,##0_);(#,##0)"))
				{
					number = Round(number, 0);
					// "{0:N0}" uses the current culture's group separator and shows no decimals.
					text = string.Format("{0:N0}", number);
					if (format.Equals("#,##0"))
					{
						return positive ? text : ("-" + text);
					}
					return positive ? text : ("(" + text + ")");
				}
				if (format.Equals("#,##0.00") || format.Equals("#,##0.00;[Red]#,##0.00") || format.Equals("#,##0.00_);(#,##0.00)") || format.Equals("#,##0.00_);[Red](#,##0.00)") || format.Equals("_(* #,##0.00_);_(* \\(#,##0.00\\);_(* &quot;-&quot;??_);_(@_)"))
				{
					// "{0:N}" isn't rounded here first; it uses the culture's default decimal
					// count and thousands separator.
					text = string.Format("{0:N}", number);
					if (format.Equals("#,##0.00"))
					{
						return positive ? text : ("-" + text);
					}
					if (format.Equals("#,##0.00;[Red]#,##0.00"))
					{
						return text;
					}
					return positive ? text : ("(" + text + ")");
				}
				// Example: 3 rounds to 3 and prints as "3", and the missing '.' is then appended,
				// giving "3.".
				if (format.Equals("###.#"))
				{
					number = Round(number, 1);
					text = string.Format("{0:G}", number);
					if (!text.Contains("."))
					{
						text += ".";
					}
					return positive ? text : ("-" + text);
				}
			}
			if (category.Equals("Currency"))
			{
				int[] style = new int[1];
				int[] decimals = new int[1];
				// TryGetCurrencyFormat gives style 1 for the parenthesized variants; other styles
				// show negatives as "-$".
				if (TryGetCurrencyFormat(format, style, decimals))
				{
					number = Round(number, decimals[0]);
					text = string.Format("{0:N" + decimals[0] + "}", number);
					if (style[0] == 1)
					{
						return positive ? ("$" + text) : ("($" + text + ")");
					}
					return positive ? ("$" + text) : ("-$" + text);
				}
				if (format.Equals("#,##0_-\\ &quot;\\&quot;;#,##0\\-\\ &quot;\\&quot;") || format.Equals("#,##0_-\\ &quot;\\&quot;;[Red]#,##0\\-\\ &quot;\\&quot;"))
				{
					number = Round(number, 0);
					text = string.Format("{0:N}", number);
					if (format.Equals("#,##0_-\\ &quot;\\&quot;;#,##0\\-\\ &quot;\\&quot;"))
					{
						return positive ? (text + " ¥") : (text + "- ¥");
					}
					return text + "- ¥";
				}
				// The fixed formats after this point all use two decimals with group separators.
				number = Round(number, 2);
				text = string.Format("{0:N}", number);
				if (format.Equals("&quot;$&quot;#,##0.00") || format.Equals("&quot;$&quot;#,##0.00;\\-&quot;$&quot;#,##0.00"))
				{
					return positive ? ("$" + text) : ("-$" + text);
				}
				if (format.Equals("&quot;$&quot;#,##0.00;[Red]&quot;$&quot;#,##0.00"))
				{
					return "$" + text;
				}
				if (format.Equals("&quot;$&quot;#,##0.00_);\\(&quot;$&quot;#,##0.00\\)") || format.Equals("&quot;$&quot;#,##0.00_);[Red]\\(&quot;$&quot;#,##0.00\\)") || format.Equals("\\$#,##0.00_);[Red]\\(\\$#,##0.00\\)") || format.Equals("_(&quot;$&quot;* #,##0.00_);_(&quot;$&quot;* \\(#,##0.00\\);_(&quot;$&quot;* &quot;-&quot;??_);_(@_)"))
				{
					return positive ? ("$" + text) : ("($" + text + ")");
				}
				if (format.Equals("#,##0.00_-\\ &quot;\\&quot;;#,##0.00\\-\\ &quot;\\&quot;") || format.Equals("&quot;¥&quot;#,##0.00"))
				{
					return positive ? (text + " ¥") : (text + "- ¥");
				}
				if (format.Equals("#,##0.00_-\\ &quot;\\&quot;;[Red]#,##0.00\\-\\ &quot;\\&quot;"))
				{
					return text + " ¥";
				}
			}
			// Checked before the Percentage category, so "0%" applies under any category. Example:
			// 0.256 rounds to 0.26 and prints as "26%".
			if (format.Equals("0%"))
			{
				number = Round(number, 2);
				text = string.Format("{0:G}%", number * 100d);
				return positive ? text : ("-" + text);
			}
			if (category.Equals("Percentage"))
			{
				int[] decimals = new int[1];
				// Rounding happens before the multiply by 100, which is why TryGetPercentFormat
				// returns two more decimals than the format shows. Example: "0.0%" gives 3, so
				// 0.12345 becomes 0.123 and then "12.3%".
				if (TryGetPercentFormat(format, decimals))
				{
					number = Round(number, decimals[0]);
					text = string.Format("{0:G}%", number * 100d);
					return positive ? text : ("-" + text);
				}
			}
			if (format.Equals("0.00E+00"))
			{
				return number.ToString("0.00E+00");
			}
			if (format.Equals("##0.0E+0"))
			{
				return number.ToString("##0.0E+0");
			}
			if (category.Equals("Special"))
			{
				string first = "";
				string last = "";
				string middle = "";
				// Every Special format works on the value rounded to a whole number.
				number = Round(number, 0);
				if (format.Equals("00000"))
				{
					text = string.Format("{0:00000}", number);
					return positive ? text : ("-" + text);
				}
				// The last four digits after zero-padding become the suffix; the rest is padded to
				// five digits as the prefix.
				if (format.Equals("00000\\-0000"))
				{
					double prefix = 0;
					text = string.Format("{0:00000}", number);
					first = EncodingHelper.Substring(text, 0, text.Length - 4);
					last = EncodingHelper.Substring(text, text.Length - 4, text.Length);
					double.TryParse(first, NumberStyles.Any, CultureInfo.InvariantCulture, out prefix);
					first = string.Format("{0:00000}", prefix);
					return positive ? (first + "-" + last) : ("-" + first + "-" + last);
				}
				// Example: 123456789 gives last "6789", then "12345" split as "123" and "45", so
				// the result is "123-45-6789".
				if (format.Equals("000\\-00\\-0000"))
				{
					double prefix = 0;
					text = string.Format("{0:00000}", number);
					last = EncodingHelper.Substring(text, text.Length - 4, text.Length);
					middle = EncodingHelper.Substring(text, 0, text.Length - 4);
					double.TryParse(middle, NumberStyles.Any, CultureInfo.InvariantCulture, out prefix);
					middle = string.Format("{0:00000}", prefix);
					first = EncodingHelper.Substring(middle, 0, middle.Length - 2);
					middle = EncodingHelper.Substring(middle, middle.Length - 2, middle.Length);
					return positive ? (first + "-" + middle + "-" + last) : ("-" + first + "-" + middle + "-" + last);
				}
				// Example: 5551234567 splits into last "4567", middle "123" and first "555",
				// giving "(555)123-4567".
				if (format.Equals("[&lt;=9999999]###\\-####;\\(###\\)\\ ###\\-####"))
				{
					text = string.Format("{0:0}", number);
					if (text.Length > 4)
					{
						last = EncodingHelper.Substring(text, text.Length - 4, text.Length);
						text = EncodingHelper.Substring(text, 0, text.Length - 4);
						if (text.Length > 3)
						{
							middle = EncodingHelper.Substring(text, text.Length - 3, text.Length);
							first = EncodingHelper.Substring(text, 0, text.Length - 3);
							return positive ? ("(" + first + ")" + middle + "-" + last) : ("-" + first + middle + "-" + last);
						}
						return positive ? (text + "-" + last) : ("-" + text + "-" + last);
					}
					return positive ? ("-" + text) : ("--" + last);
				}
			}
			if (category.Equals("Fraction"))
			{
				int[] denominator = new int[1];
				int[] numerator = new int[1];
				double fraction = 0;
				// value has no sign here, so fraction and whole are non-negative; the sign is
				// already in text as a leading '-'.
				double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out fraction);
				int whole = (int)fraction;
				int maxDenominator = 0;
				bool fixedDenominator = false;
				if (!positive)
				{
					text += "-";
				}
				if (whole > 0)
				{
					text += whole;
				}
				// The "?" forms set the largest denominator to try; the fixed forms use exactly
				// the denominator in the format.
				if (format.Equals("# ?/?"))
				{
					maxDenominator = 9;
				}
				else if (format.Equals("# ??/??"))
				{
					maxDenominator = 99;
				}
				else if (format.Equals("#\\ ???/???"))
				{
					maxDenominator = 999;
				}
				else if (format.Equals("#\\ ?/2"))
				{
					maxDenominator = 2;
					fixedDenominator = true;
				}
				else if (format.Equals("#\\ ?/4"))
				{
					maxDenominator = 4;
					fixedDenominator = true;
				}
				else if (format.Equals("#\\ ?/8"))
				{
					maxDenominator = 8;
					fixedDenominator = true;
				}
				else if (format.Equals("#\\ ?/16"))
				{
					maxDenominator = 16;
					fixedDenominator = true;
				}
				else if (format.Equals("#\\ ?/10"))
				{
					maxDenominator = 10;
					fixedDenominator = true;
				}
				else if (format.Equals("#\\ ??/100"))
				{
					maxDenominator = 100;
					fixedDenominator = true;
				}
				if (maxDenominator > 0)
				{
					if (fraction - whole == 0d)
					{
						// A whole value prints without a fraction part, and a zero value prints as
						// "0".
						return text.Equals("") ? "0" : text;
					}
					// Example: 2.375 with "# ?/8" searches eighths for 0.375 and finds 3/8, giving
					// "2 3/8".
					FindFraction(fraction - whole, denominator, numerator, maxDenominator, fixedDenominator);
					if (numerator[0] == 0)
					{
						return text.Equals("") ? "0" : text;
					}
					return text + ((whole > 0) ? " " : "") + numerator[0] + "/" + denominator[0];
				}
			}
			if (category.Equals("Date&Time"))
			{
				return FormatDate(value, format, flag);
			}
			return value;
		}

		/// <summary>
		/// Recognizes "0." followed by 1 to 30 zeros in four variants. It sets decimals[0] to the
		/// zero count and style[0] to 0 (plain), 1 (";[Red]" copy), 2 (parenthesized) or 3 (red
		/// parenthesized). Returns false for anything else and leaves the arrays untouched.
		/// </summary>
		public static bool TryGetNumberFormat(string format, int[] style, int[] decimals)
		{
			if (format.Equals("0.00") || format.Equals("0.00;[Red]0.00") || format.Equals("0.00_);\\(0.00\\)") || format.Equals("0.00_);[Red]\\(0.00\\)"))
			{
				if (format.Equals("0.00"))
				{
					style[0] = 0;
				}
				else if (format.Equals("0.00;[Red]0.00"))
				{
					style[0] = 1;
				}
				else if (format.Equals("0.00_);\\(0.00\\)"))
				{
					style[0] = 2;
				}
				else
				{
					style[0] = 3;
				}
				decimals[0] = 2;
				return true;
			}
			string pattern = "0.";
			for (int i = 1; i <= 30; i++)
			{
				pattern += "0";
				if (format.Equals(pattern) || format.Equals(pattern + ";[Red]" + pattern) || format.Equals(pattern + "_);\\(" + pattern + "\\)") || format.Equals(pattern + "_);[Red]\\(" + pattern + "\\)"))
				{
					if (format.Equals(pattern))
					{
						style[0] = 0;
					}
					else if (format.Equals(pattern + ";[Red]" + pattern))
					{
						style[0] = 1;
					}
					else if (format.Equals(pattern + "_);\\(" + pattern + "\\)"))
					{
						style[0] = 2;
					}
					else
					{
						style[0] = 3;
					}
					decimals[0] = i;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Like TryGetNumberFormat, but for the XML-escaped dollar pattern with no decimals or 1 to
		/// 30 decimals. Style is 0 for the plain and red forms and 1 for the parenthesized forms.
		/// </summary>
		public static bool TryGetCurrencyFormat(string format, int[] style, int[] decimals)
		{
			string pattern = "&quot;$&quot;#,##0";
			if (format.Equals(pattern) || format.Equals(pattern + ";[Red]" + pattern))
			{
				style[0] = 0;
				decimals[0] = 0;
				return true;
			}
			if (format.Equals(pattern + "_);\\(" + pattern + "\\)") || format.Equals(pattern + "_);[Red]\\(" + pattern + "\\)"))
			{
				style[0] = 1;
				decimals[0] = 0;
				return true;
			}
			// On the first pass pattern ends in ".0", so i = 0 means one decimal; hence i + 1.
			pattern += ".";
			for (int i = 0; i < 30; i++)
			{
				pattern += "0";
				if (format.Equals(pattern) || format.Equals(pattern + ";[Red]" + pattern))
				{
					style[0] = 0;
					decimals[0] = i + 1;
					return true;
				}
				if (format.Equals(pattern + "_);\\(" + pattern + "\\)") || format.Equals(pattern + "_);[Red]\\(" + pattern + "\\)"))
				{
					style[0] = 1;
					decimals[0] = i + 1;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the shown decimals plus 2, because FormatNumber rounds the fraction before
		/// multiplying by 100: "0.00%" matches at i = 2 and gives 4.
		/// </summary>
		public static bool TryGetPercentFormat(string format, int[] decimals)
		{
			string pattern = "0.";
			for (int i = 1; i <= 30; i++)
			{
				pattern += "0";
				if (format.Equals(pattern + "%"))
				{
					decimals[0] = i + 2;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Left-pads single-digit values with '0': 7 gives "07".
		/// </summary>
		private static string TwoDigits(int value)
		{
			string text = value + "";
			if (text.Length < 2)
			{
				text = "0" + text;
			}
			return text;
		}

		/// <summary>
		/// Keeps the last two characters of the year text, so a four-digit year gives its last two
		/// digits.
		/// </summary>
		private static string ShortYear(int year)
		{
			string text = year + "";
			return EncodingHelper.Substring(text, text.Length - 2, text.Length);
		}

		/// <summary>
		/// Turns a serial day number into display text for a known date or time format, or returns
		/// value unchanged when it doesn't parse, doesn't convert, or the format isn't listed. The
		/// conversion and the meaning of flag are left to CellValueConverter.TryGetDateTime.
		/// </summary>
		private static string FormatDate(string value, string format, bool flag)
		{
			double[] serial = new double[1];
			if (!TryParseDouble(value, serial))
			{
				return value;
			}
			DateTime[] dates = new DateTime[1];
			if (!CellValueConverter.TryGetDateTime(serial[0], dates, flag, false))
			{
				return value;
			}
			DateTime date = dates[0];
			int day = date.Day;
			int month = date.Month;
			int year = date.Year;
			int hour = date.Hour;
			int minute = date.Minute;
			int second = date.Second;
			// Shifted to 1..7 with Sunday as 1; DayNames is indexed with weekday - 1.
			int weekday = (int)date.DayOfWeek + 1;
			// The AM/PM designator comes from the current culture and can be empty in some
			// cultures.
			string designator = date.ToString("tt");
			// The "%h" custom format gives the 12-hour hour, 1 to 12.
			int hour12 = Convert.ToInt32(date.ToString("%h"));
			if (format.Equals("m/d/yyyy") || format.Equals("m/d/yyyy;@"))
			{
				return month + "/" + day + "/" + year;
			}
			if (format.Equals("m/d;@"))
			{
				return month + "/" + day;
			}
			if (format.Equals("m/d/yy;@"))
			{
				return month + "/" + day + "/" + ShortYear(year);
			}
			if (format.Equals("[$-F800]dddd\\,\\ mmmm\\ dd\\,\\ yyyy"))
			{
				return DayNames[weekday - 1] + "," + MonthNames[month - 1] + " " + TwoDigits(day) + "," + year;
			}
			if (format.Equals("mm/dd/yy;@"))
			{
				return TwoDigits(month) + "/" + TwoDigits(day) + "/" + ShortYear(year);
			}
			if (format.Equals("[$-409]d\\-mmm;@") || format.Equals("d-mmm") || format.Equals("[$-40C]d\\-mmm;@"))
			{
				return day + "-" + MonthAbbreviations[month - 1];
			}
			if (format.Equals("[$-409]d\\-mmm\\-yy;@") || format.Equals("d-mmm-yy"))
			{
				return day + "-" + MonthAbbreviations[month - 1] + "-" + ShortYear(year);
			}
			if (format.Equals("[$-409]dd\\-mmm\\-yy;@"))
			{
				return TwoDigits(day) + "-" + MonthAbbreviations[month - 1] + "-" + ShortYear(year);
			}
			if (format.Equals("[$-409]mmm\\-yy;@") || format.Equals("mmm-yy"))
			{
				return MonthAbbreviations[month - 1] + "-" + ShortYear(year);
			}
			if (format.Equals("[$-409]mmmm\\-yy;@"))
			{
				return MonthNames[month - 1] + "-" + ShortYear(year);
			}
			if (format.Equals("[$-409]mmmm\\ d\\,\\ yyyy;@"))
			{
				return MonthNames[month - 1] + " " + day + ", " + year;
			}
			if (format.Equals("[$-409]mmmmm;@"))
			{
				return MonthAbbreviations[month - 1].Substring(0, 1);
			}
			if (format.Equals("[$-409]mmmmm\\-yy;@"))
			{
				return MonthAbbreviations[month - 1].Substring(0, 1) + "-" + ShortYear(year);
			}
			if (format.Equals("[$-409]d\\-mmm\\-yyyy;@"))
			{
				return day + "-" + MonthAbbreviations[month - 1] + "-" + year;
			}
			if (format.Equals("[$-409]m/d/yy\\ h:mm\\ AM/PM;@"))
			{
				return month + "/" + day + "/" + ShortYear(year) + " " + hour12 + ":" + TwoDigits(minute) + " " + designator;
			}
			if (format.Equals("m/d/yy\\ h:mm;@"))
			{
				return month + "/" + day + "/" + ShortYear(year) + " " + hour + ":" + TwoDigits(minute);
			}
			if (format.Equals("m/d/yyyy h:mm"))
			{
				return month + "/" + day + "/" + year + " " + hour + ":" + TwoDigits(minute);
			}
			if (format.Equals("[$-409]h:mm\\ AM/PM;@") || format.Equals("h:mm AM/PM"))
			{
				return hour12 + ":" + TwoDigits(minute) + " " + designator;
			}
			if (format.Equals("h:mm:ss;@") || format.Equals("h:mm:ss"))
			{
				return hour + ":" + TwoDigits(minute) + ":" + TwoDigits(second);
			}
			if (format.Equals("h:mm") || format.Equals("h:mm;@"))
			{
				return hour + ":" + TwoDigits(minute);
			}
			if (format.Equals("[$-409]h:mm:ss\\ AM/PM;@") || format.Equals("h:mm:ss AM/PM") || format.Equals("[$-F400]h:mm:ss\\ AM/PM"))
			{
				return hour12 + ":" + TwoDigits(minute) + ":" + TwoDigits(second) + " " + designator;
			}
			if (format.Equals("mm:ss.0;@"))
			{
				return TwoDigits(minute) + ":" + TwoDigits(second) + ".0";
			}
			if (format.Equals("[h]:mm:ss;@") || format.Equals("[h]:mm:ss"))
			{
				// Elapsed-hours format: whole days of the serial times 24 are added to the hour of
				// day, so serial 2.25 with hour 6 gives 54.
				int hours = hour + (int)serial[0] * 24;
				return hours + ":" + TwoDigits(minute) + ":" + TwoDigits(second);
			}
			return value;
		}

		/// <summary>
		/// Finds the numerator and denominator nearest to value, a number in [0, 1), writing them
		/// into the single-element arrays. A fixed denominator searches only that denominator.
		/// Otherwise denominators 2 to maxDenominator are tried in order, and the loop stops on an
		/// exact hit. Replacement needs a strictly smaller error, so on a tie the smaller
		/// denominator kept earlier wins. The error starts at 1, so the first candidate always
		/// replaces it.
		/// </summary>
		private static void FindFraction(double value, int[] denominator, int[] numerator, int maxDenominator, bool fixedDenominator)
		{
			double[] bestError = new double[1] { 1d };
			if (fixedDenominator)
			{
				SearchFraction(value, bestError, maxDenominator, 0, maxDenominator - 1, denominator, numerator);
				return;
			}
			for (int i = 2; i <= maxDenominator; i++)
			{
				SearchFraction(value, bestError, i, 0, i - 1, denominator, numerator);
				if (bestError[0] == 0d)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Binary search over numerators low to high for one divisor, updating the shared best
		/// error and result. Each call checks both ends and the midpoint, then moves to the half on
		/// the value's side. The search ends when the range is one step wide or the midpoint is
		/// exact. Example: value 0.375, divisor 8, range 0 to 7: the ends give errors 0.375 and
		/// 0.5, and midpoint 3 hits 3/8 exactly.
		/// </summary>
		private static void SearchFraction(double value, double[] bestError, int divisor, int low, int high, int[] denominator, int[] numerator)
		{
			double error = Math.Abs((double)low / (double)divisor - value);
			if (error < bestError[0])
			{
				bestError[0] = error;
				numerator[0] = low;
				denominator[0] = divisor;
			}
			error = Math.Abs((double)high / (double)divisor - value);
			if (error < bestError[0])
			{
				bestError[0] = error;
				numerator[0] = high;
				denominator[0] = divisor;
			}
			if (low == high || low + 1 == high)
			{
				return;
			}
			int middle = (low + high) / 2;
			error = Math.Abs((double)middle / (double)divisor - value);
			if (error < bestError[0])
			{
				bestError[0] = error;
				denominator[0] = divisor;
				numerator[0] = middle;
			}
			// The signed error picks the direction: a midpoint above the value pulls high down,
			// and one below pushes low up.
			error = (double)middle / (double)divisor - value;
			if (error > 0d)
			{
				high = middle;
			}
			if (error == 0d)
			{
				numerator[0] = middle;
				denominator[0] = divisor;
				bestError[0] = error;
			}
			else
			{
				if (error < 0d)
				{
					low = middle;
				}
				SearchFraction(value, bestError, divisor, low, high, denominator, numerator);
			}
		}

		/// <summary>
		/// True when the text parses as a double under the same rules FormatNumber uses.
		/// </summary>
		public static bool IsNumeric(string text)
		{
			double[] values = new double[1];
			return TryParseDouble(text, values);
		}

		/// <summary>
		/// Parses with DateTime.TryParse in the current culture and writes the serial for flag into
		/// values[0]. On failure the serial of the default DateTime is still written, so callers
		/// must check the result.
		/// </summary>
		public static bool TryParseDate(string text, double[] values, bool flag)
		{
			DateTime date = default(DateTime);
			bool result = DateTime.TryParse(text, out date);
			values[0] = ExcelDate.ToSerial(date, flag);
			return result;
		}

		/// <summary>
		/// Invariant-culture parse with NumberStyles.Any into values[0], which is set to 0 on
		/// failure.
		/// </summary>
		public static bool TryParseDouble(string text, double[] values)
		{
			return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out values[0]);
		}

		/// <summary>
		/// Measures each digit as the width of two copies minus one copy, which cancels the padding
		/// TextRenderer adds around text, and returns the widest. The font is created at fontSize
		/// points, regular style, and disposed afterwards.
		/// </summary>
		public static int GetMaxDigitWidth(string fontName, int fontSize, int dpi)
		{
			int maxWidth = 0;
			Font font = new Font(fontName, (float)fontSize, FontStyle.Regular);
			try
			{
				for (int digit = 0; digit < 10; digit++)
				{
					Size size = Size.Subtract(TextRenderer.MeasureText(digit + "" + digit, font), TextRenderer.MeasureText(digit + "", font));
					if (size.Width > maxWidth)
					{
						maxWidth = size.Width;
					}
				}
			}
			finally
			{
				if (font != null)
				{
					font.Dispose();
				}
			}
			return maxWidth;
		}

		/// <summary>
		/// Looks up a character width in the table chosen by font name, indexed by point size, then
		/// scales from 96 dpi to the given dpi. Above MaxFontSize it adds one pixel per two points:
		/// size 120 gives table[100] + 10. Example: Arial 11 reads 7, which stays 7 at 96 dpi and
		/// becomes (int)10.5 = 10 at 144 dpi. Negative sizes return 0.
		/// </summary>
		public static int GetCharWidth(string fontName, int fontSize, int dpi)
		{
			int[] table;
			int width;
			if (fontName.Equals(MsPGothicFontName))
			{
				table = MsPGothicCharWidths;
			}
			else if (fontName.Equals(SimSunFontName))
			{
				table = SimSunCharWidths;
			}
			else if (fontName.Equals("Arial"))
			{
				table = ArialCharWidths;
			}
			else
			{
				table = DefaultCharWidths;
			}
			if (fontSize < 0)
			{
				return 0;
			}
			if (fontSize > MaxFontSize)
			{
				width = table[MaxFontSize];
				width += (fontSize - MaxFontSize) / 2;
			}
			else
			{
				width = table[fontSize];
			}
			return (int)((double)width * (double)dpi / 96d);
		}

		/// <summary>
		/// Same lookup and scaling as GetCharWidth, but with the line-height tables and one extra
		/// pixel per point above MaxFontSize. Example: the default table at size 11 reads 18, which
		/// stays 18 at 96 dpi.
		/// </summary>
		public static int GetLineHeight(string fontName, int fontSize, int dpi)
		{
			int[] table;
			int height;
			if (fontName.Equals(MsPGothicFontName))
			{
				table = MsPGothicLineHeights;
			}
			else if (fontName.Equals(SimSunFontName))
			{
				table = SimSunLineHeights;
			}
			else if (fontName.Equals("Arial"))
			{
				table = ArialLineHeights;
			}
			else
			{
				table = DefaultLineHeights;
			}
			if (fontSize < 0)
			{
				return 0;
			}
			if (fontSize > MaxFontSize)
			{
				height = table[MaxFontSize];
				height += fontSize - MaxFontSize;
			}
			else
			{
				height = table[fontSize];
			}
			return (int)((double)height * (double)dpi / 96d);
		}

		/// <summary>
		/// Rendered width in pixels of text at fontSize points, regular style, including
		/// TextRenderer's padding; the font is disposed in the finally block.
		/// </summary>
		public static int MeasureTextWidth(string fontName, int fontSize, int dpi, string text)
		{
			Font font = new Font(fontName, (float)fontSize, FontStyle.Regular);
			try
			{
				Size size = TextRenderer.MeasureText(text, font);
				return size.Width;
			}
			finally
			{
				if (font != null)
				{
					font.Dispose();
				}
			}
		}

		/// <summary>
		/// Rendered height in pixels of text, measured the same way as MeasureTextWidth.
		/// </summary>
		public static int MeasureTextHeight(string fontName, int fontSize, int dpi, string text)
		{
			Font font = new Font(fontName, (float)fontSize, FontStyle.Regular);
			try
			{
				Size size = TextRenderer.MeasureText(text, font);
				return size.Height;
			}
			finally
			{
				if (font != null)
				{
					font.Dispose();
				}
			}
		}

		/// <summary>
		/// Rounds half up by adding 0.5 at the scaled position and truncating: Round(1.25, 1)
		/// scales to 12.5, becomes 13, and returns 1.3. FormatNumber strips the sign first, so it
		/// passes only non-negative values here.
		/// </summary>
		public static double Round(double value, int digits)
		{
			double scaled = value * Math.Pow(10d, digits) + 0.5;
			double truncated = Math.Truncate(scaled);
			return truncated / Math.Pow(10d, digits);
		}

		/// <summary>
		/// Converts a serial day count to a DateTime. The serial becomes milliseconds rounded half
		/// away from zero, and the offset daysToEpoch days is added. Ticks are then built at
		/// millisecond precision. Example: serial 1.5 is 129,600,000 ms, so the result is
		/// daysToEpoch + 1 days plus 12 hours.
		/// </summary>
		public static DateTime SerialToDateTime(double serial)
		{
			int millisecondsPerDay = 86400000;
			long ticksPerMillisecond = 10000L;
			long ticksPerDay = 864000000000L;
			int daysToEpoch = 693593;
			long epochTicks = daysToEpoch * ticksPerDay;
			long milliseconds = (long)(serial * millisecondsPerDay + ((serial >= 0d) ? 0.5 : (-0.5)));
			// For a negative serial the time part is mirrored, so only the day count goes negative
			// and the time of day stays positive. Example: -30 h has remainder -6 h, and
			// subtracting twice that gives -18 h, which is one day back plus 6 h.
			if (milliseconds < 0)
			{
				milliseconds -= milliseconds % millisecondsPerDay * 2L;
			}
			milliseconds += epochTicks / ticksPerMillisecond;
			milliseconds *= ticksPerMillisecond;
			return new DateTime(milliseconds);
		}

		/// <summary>
		/// Replaces the five XML special characters with their named entities and copies every
		/// other character as it is.
		/// </summary>
		public static string EscapeXml(string text)
		{
			TextBuffer3 buffer = new TextBuffer3();
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				switch (ch)
				{
				case '<':
					buffer.AppendString("&lt;");
					break;
				case '>':
					buffer.AppendString("&gt;");
					break;
				case '&':
					buffer.AppendString("&amp;");
					break;
				case '"':
					buffer.AppendString("&quot;");
					break;
				case '\'':
					buffer.AppendString("&apos;");
					break;
				default:
					buffer.AppendChar(ch);
					break;
				}
			}
			return buffer.ToText();
		}

		/// <summary>
		/// Reverses EscapeXml: after '&amp;', characters collect until ';', and the five named
		/// entities (any case) become their characters. Any other entity, numeric ones included, is
		/// dropped without output. Text after an '&amp;' that never meets a ';' is appended at the
		/// end without the '&amp;' when the entity buffer still reports Capacity &gt; 0.
		/// </summary>
		public static string UnescapeXml(string text)
		{
			TextBuffer3 result = new TextBuffer3();
			TextBuffer3 entity = new TextBuffer3();
			bool inEntity = false;
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				string name = entity.ToText();
				if (inEntity)
				{
					if (ch == ';')
					{
						if (EncodingHelper.EqualsIgnoreCaseText(name, "lt"))
						{
							result.AppendChar('<');
						}
						else if (EncodingHelper.EqualsIgnoreCaseText(name, "gt"))
						{
							result.AppendChar('>');
						}
						else if (EncodingHelper.EqualsIgnoreCaseText(name, "apos"))
						{
							result.AppendChar('\'');
						}
						else if (EncodingHelper.EqualsIgnoreCaseText(name, "quot"))
						{
							result.AppendChar('"');
						}
						else if (EncodingHelper.EqualsIgnoreCaseText(name, "amp"))
						{
							result.AppendChar('&');
						}
						inEntity = false;
						// Clears the collected name so the next '&' starts empty.
						entity.SetCapacity(0);
					}
					else
					{
						entity.AppendChar(ch);
					}
				}
				else if (ch == '&')
				{
					inEntity = true;
				}
				else
				{
					result.AppendChar(ch);
				}
			}
			if (entity.Capacity > 0)
			{
				result.AppendBuilder(entity);
			}
			return result.ToText();
		}

		/// <summary>
		/// Packs two ints into a long with high in the upper 32 bits. low isn't masked, so a
		/// negative low sign-extends and overwrites the upper half; it must be non-negative to keep
		/// high intact.
		/// </summary>
		public static long MakeKey(int high, int low)
		{
			return (long)high << 32 | low;
		}

		/// <summary>
		/// True when all four bounds are non-negative.
		/// </summary>
		public static bool IsRange(CellRange2 range) { return !IsInvalidRange(range); }
	}
}
