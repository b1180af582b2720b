using MelmeTro;
using System;

namespace FormulaEngine
{
	/// <summary>
	/// Parse utility.
	/// </summary>
	internal class ValueHelper
	{
		public static bool IsNullOrEmpty(string value)
		{
			return value == null || value.Length <= 0;
		}

		/// <summary>
		/// Null or empty text returns the default. Any other text that double.TryParse rejects
		/// under the current culture throws.
		/// </summary>
		public static double ParseDouble(string value, double defaultValue)
		{
			if (ValueHelper.IsNullOrEmpty(value))
			{
				return defaultValue;
			}
			double result;
			if (!double.TryParse(value, out result))
			{
				throw new Exception("Error parsing double value [" + value + "].");
			}
			return result;
		}

		/// <summary>
		/// Converts a string interpretation of the object.
		/// </summary>
		/// <param name="value">Object to be converted.</param>
		/// <returns>String representation of the object.</returns>
		public static string ToSafeString(object value)
		{
			// Null becomes the empty string rather than throwing.
			if (value == null)
			{
				return "";
			}
			return value.ToString();
		}
	}
}
