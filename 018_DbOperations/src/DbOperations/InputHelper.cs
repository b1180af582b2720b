using System;
using System.Globalization;

namespace DbOperations
{
	/// <summary>
	/// Small conversions of input values.
	/// </summary>
	internal static class InputHelper
	{
		internal static bool IsEmpty(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		internal static bool IsNull(string value)
		{
			return value == null;
		}

		internal static string ToText(string value)
		{
			return value == null ? "" : value;
		}

		internal static string IntToText(int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		internal static int ToInt32(string value)
		{
			return int.Parse(value, CultureInfo.InvariantCulture);
		}

		internal static int GetIntValue(string value, int defaultValue)
		{
			int result;
			return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		internal static string FormatArgs(string format, string[] args)
		{
			return string.Format(format, args);
		}

		internal static long ParseHex(string hexDigits)
		{
			return Convert.ToInt64(hexDigits, 16);
		}

		internal static double ParseDouble(string text, double value, IFormatProvider provider)
		{
			return double.Parse(text, provider);
		}
	}
}
