using System;
using System.Collections.Generic;
using System.Globalization;

namespace App.Archiving {
	/// <summary>
	/// Small text helpers that the formatters and the provider call by this name.
	/// </summary>
	internal static class ExpressionUtil {

		/// <summary>
		/// Null and "" both count as empty.
		/// </summary>
		public static bool IsEmpty(string s)
		{
			return s == null || s.Length == 0;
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
