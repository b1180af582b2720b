using System;
using System.Collections.Generic;
using System.Globalization;

namespace App.Archiving {
	/// <summary>
	/// Small text helpers that the formatters and the provider call by this name.
	/// </summary>
	internal static class ExpressionUtil {

		public static readonly string NewLine = Environment.NewLine;

		/// <summary>
		/// Null and "" both count as empty.
		/// </summary>
		public static bool IsEmpty(string s)
		{
			return s == null || s.Length == 0;
		}

		/// <summary>
		/// Reads true or false, ignoring case; other text gives the default.
		/// </summary>
		public static bool ParseBool(string s, bool defaultValue)
		{
			bool value;
			return bool.TryParse(s, out value) ? value : defaultValue;
		}

		public static bool FileExists(string path)
		{
			return System.IO.File.Exists(path);
		}

		/// <summary>
		/// Reads an integer in invariant culture; text that does not parse gives the default.
		/// </summary>
		public static int ToInt(string s, int defaultValue)
		{
			int value;
			return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Reads a number in invariant culture; text that does not parse gives the default.
		/// </summary>
		public static double ParseDouble(string s, double defaultValue)
		{
			double value;
			return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Whole numbers print without a decimal point; others with the fewest digits that read
		/// back to the same double.
		/// </summary>
		public static string FormatNumber(double value)
		{
			if (value == Math.Floor(value) && Math.Abs(value) < 1e15)
				return ((long)value).ToString(CultureInfo.InvariantCulture);
			string text = value.ToString("G15", CultureInfo.InvariantCulture);
			for (int digits = 16; digits <= 17 && double.Parse(text, CultureInfo.InvariantCulture) != value; digits++)
				text = value.ToString("G" + digits, CultureInfo.InvariantCulture);
			return text;
		}

		public static string GetMessage(Exception e)
		{
			return e.Message;
		}

		/// <summary>
		/// Splits on the separator and trims each part; removeEmpty drops the parts left empty.
		/// </summary>
		public static string[] Split(string s, bool removeEmpty, string separator)
		{
			List<string> parts = new List<string>();
			foreach (string part in s.Split(new string[] { separator }, StringSplitOptions.None))
			{
				string item = part.Trim();
				if (!removeEmpty || item.Length > 0)
					parts.Add(item);
			}
			return parts.ToArray();
		}
	}
}
