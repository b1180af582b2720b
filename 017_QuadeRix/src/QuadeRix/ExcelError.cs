/*
 * Defines a fixed set of spreadsheet error values, each pairing a numeric code with its display
 * text, and maps text back to one of them. The constructor is private, so only the static
 * instances exist. Parse returns one of those shared instances or null, so results can be compared
 * by reference.
 */
namespace QuadeRix
{
	//----------------------------------------------------------------------------
	//
	// class ErrorValue
	//
	// Excel file format has error values defined per cell in the file.
	// This is a value enumeration to specify the different values an error
	// value cell can contain.
	//----------------------------------------------------------------------------
	internal sealed class ExcelError
	{
		public static ExcelError DivZero = new ExcelError(7, "#DIV/0!");
		public static ExcelError NotAvailable = new ExcelError(42, "#N/A");
		public static ExcelError Name = new ExcelError(29, "#NAME?");
		public static ExcelError Null = new ExcelError(0, "#NULL!");
		public static ExcelError Number = new ExcelError(36, "#NUM!");
		public static ExcelError Reference = new ExcelError(23, "#REF!");
		public static ExcelError Value = new ExcelError(15, "#VALUE!");
		public static ExcelError Circular = new ExcelError(-1, "#CIRCULARREF!");
		internal static ExcelError Empty = new ExcelError(-2, "");

		/// <summary>
		/// These codes equal the ones passed to the matching static instances; Circular (-1) and
		/// Empty (-2) have no constant.
		/// </summary>
		internal const int DivZeroCode = 0x07;
		internal const int NotAvailableCode = 0x2a;
		internal const int NameCode = 0x1d;
		internal const int NullCode = 0x00;
		internal const int NumberCode = 0x24;
		internal const int ReferenceCode = 0x17;
		internal const int ValueCode = 0x0f;

		private int g;
		/// <summary>
		/// Holds the display text in its Value field, which GetText reads back.
		/// </summary>
		private CDataMySqlProvider.ProviderInfo G;

		private ExcelError(int code, string s)
		{
			G = new CDataMySqlProvider.ProviderInfo();

			this.g = code;

			string tmpobject = s;
			
			G.Value = tmpobject;
		}

		public int GetCode()
		{
			int val = this.g;

			return val;
		}

		public string GetText()
		{
			string txt = G.Value;

			return txt;
		}

		public static ExcelError Parse(string s)
		{
			// Null text, empty text or text not starting with '#' returns null without any
			// comparison.
			if (s != null && s.Length != 0 && s[0] == '#')
			{
				s = EnumParser.TrimText<string>(s, 754, 763);
				// Candidates are tried in a fixed order and the first match wins. Value and
				// Circular, checked last, use plain string equality, and unmatched text gives
				// null.
				if (TextHelper2.Matches<string, string>(DivZero.GetText(), s, 178, 133))
					return DivZero;
				else if (TextHelper2.Matches<string, string>(NotAvailable.GetText(), s, 971, 1020))
					return NotAvailable;
				else if (TextHelper2.Matches<string, string>(Name.GetText(), s, 418, 405))
					return Name;
				else if (TextHelper2.Matches<string, string>(Null.GetText(), s, 170, 157))
					return Null;
				else if (TextHelper2.Matches<string, string>(Number.GetText(), s, 14, 57))
					return Number;
				else if (TextHelper2.Matches<string, string>(Reference.GetText(), s, 5, 50))
					return Reference;
				else if (Value.GetText().Equals(s))
					return Value;
				else if (Circular.GetText().Equals(s))
					return Circular;
				else
					return null;
			}
			else
				return null;
		}
	}
}
