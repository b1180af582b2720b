/*
 * Small string helpers for the cron parser: splitting a line into trimmed pieces, and turning text
 * into an int either with a readable error or as a yes/no test.
 */
using System;

namespace QuadeRix
{
	internal sealed class CronHelpers
	{
		/// <summary>Makes a new random key (GenerateKey); the last two arguments are not used.</summary>
		internal static void FillSymmetricKey<T0>(T0 algorithm, int check1, int check2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			algorithm.GenerateKey();
		}

		public static bool IsEmpty(string value)
		{
			bool result = value == null || value.Length <= 0;
			return result;
		}

		/// <summary>
		/// Null text gives null; with removeEmpty, doubled spaces between fields still give one
		/// part per field.
		/// </summary>
		public static string[] SplitAndTrim(string text, bool removeEmpty, string separator)
		{
			string[] parts;
			if (text == null)
			{
				parts = null;
			}
			else
			{
				text = text.Trim();
				parts = text.Split(new string[]
				{
					separator
				}, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
				for (int i = 0; i < parts.Length; i++)
				{
					parts[i] = parts[i].Trim();
				}
			}
			return parts;
		}
		
		/// <summary>
		/// Convert.ToInt32 returns 0 for a null string and throws for non-numeric or out-of-range
		/// text, which is rethrown with the value in the message.
		/// </summary>
		public static int ParseInt(string value)
		{
			int result;
			try
			{
				result = Convert.ToInt32(value);
			}
			catch (Exception)
			{
				throw new Exception(string.Concat(new string[]
				{
					"The value ",
					value,
					" is not a valid integer."
				}));
			}
			return result;
		}
		
		public static bool IsInteger(string value)
		{
			bool result;
			try
			{
				Convert.ToInt32(value);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// DateTime.Parse uses the current culture and throws FormatException on unreadable text.
		/// </summary>
		internal static DateTime ParseDate(string text, int key1, int key2) { return DateTime.Parse(text); }
	}
}
