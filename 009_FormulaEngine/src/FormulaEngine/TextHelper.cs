/*
 * Provides static string helpers: splitting on a set of separator characters, taking a substring
 * by start and end, comparing without regard to case, and encoding text to bytes by encoding name.
 * Derives from Constants for its shared fields. Its static fields are set in declaration order,
 * and the certificate marker bytes at the end depend on the encoding names above them.
 */
using System;
using System.Text;

namespace FormulaEngine
{
	internal sealed class TextHelper : Constants
	{
		public static string NullToEmpty(string value)
		{
			string result = (value == null) ? Constants.EmptyString : value;
			return result;
		}

		/// <summary>
		/// Scans each character against the separators. At a match, the piece since the previous
		/// separator is trimmed of whitespace if trim is set, then kept if it is non-empty or
		/// keepEmpty is set. Example: "a, ,b" with "," and trim gives "a" and "b", because the
		/// middle piece trims to empty. Null or empty text gives an empty array.
		/// </summary>
		public static string[] SplitCore(string text, string separators, bool trim, bool keepEmpty)
		{
			if (text == null || text.Length == 0)
			{
				return new string[0];
			}
			char[] array = text.ToCharArray();
			char[] array2 = separators.ToCharArray();
			ObjectList3 parts = new ObjectList3();
			int num = 0;
			for (int i = 0; i < array.Length; i++)
			{
				for (int j = 0; j < array2.Length; j++)
				{
					if (array[i] == array2[j])
					{
						int num2 = num;
						int num3 = i;
						if (trim)
						{
							while (num2 < num3 && char.IsWhiteSpace(array[num2]))
							{
								num2++;
							}
							while (num2 < num3 && char.IsWhiteSpace(array[num3 - 1]))
							{
								num3--;
							}
						}
						if (num2 != num3 || keepEmpty)
						{
							parts.Add(TextHelper.Slice(text, num2, num3));
						}
						num = i + 1;
						break;
					}
				}
			}
			// Text after the last separator is added without trimming, and only if some remains,
			// so a trailing separator never produces an empty last piece.
			if (num < text.Length)
			{
				parts.Add(TextHelper.Tail(text, num));
			}
			string[] result = (string[]) parts.ToArray(typeof(string));
			return result;
		}

		public static string[] SplitOptions(string text, string separators, bool trim)
		{
			string[] result = TextHelper.SplitCore(text, separators, trim, false);
			return result;
		}

		public static string[] Split(string text, string separators)
		{
			string[] result = TextHelper.SplitOptions(text, separators, false);
			return result;
		}

		/// <summary>
		/// Unlike TextBuilder.Substring, takes an exclusive end: start 2 and end 5 give three
		/// characters.
		/// </summary>
		public static string SubstringOf(TextBuilder builder, int start, int end)
		{
			string result = builder.Substring(start, end - start);
			return result;
		}

		public static string Tail(string text, int start)
		{
			string result = text.Substring(start);
			return result;
		}

		public static string Slice(string text, int start, int end)
		{
			string result = text.Substring(start, end - start);
			return result;
		}

		public static bool EqualsIgnoreCase(string first, string second)
		{
			bool result = TextHelper.CompareIgnoreCase(first, second) == 0;
			return result;
		}

		public static int CompareIgnoreCase(string first, string second)
		{
			// Compares without regard to case under the current culture; a null string sorts
			// before any non-null one.
			int result = string.Compare(first, second, true);
			return result;
		}

		/// <summary>
		/// Hides Constants.GetNewLine: called through TextHelper, this name returns
		/// Encoding.Default rather than a newline string, and the byte helpers use it.
		/// </summary>
		internal static new Encoding GetNewLine()
		{
			Encoding result = Encoding.Default;
			return result;
		}

		internal static byte[] GetBytesWithEncoding(string text, string encodingName)
		{
			byte[] result;
			// A null or empty name selects the default encoding; an unknown name makes
			// Encoding.GetEncoding throw ArgumentException.
			if (encodingName == null || encodingName.Length == 0)
			{
				result = TextHelper.GetDefaultBytes(text);
			}
			else
			{
				result = Encoding.GetEncoding(encodingName).GetBytes(text);
			}
			return result;
		}

		internal static byte[] GetDefaultBytes(string text)
		{
			byte[] result = TextHelper.GetNewLine().GetBytes(text);
			return result;
		}

		internal static byte[] GetBytesPlatform(string text)
		{
			byte[] result;
			// Windows CE gets US-ASCII; every other platform gets ISO-8859-1.
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				result = TextHelper.GetBytesWithEncoding(text, TextHelper.AsciiName);
			}
			else
			{
				result = TextHelper.GetBytesWithEncoding(text, TextHelper.Latin1Name);
			}
			return result;
		}

		internal static string Utf8Name = "UTF-8";

		internal static string Empty = Constants.EmptyString;

		internal static string AsciiName = "US-ASCII";

		internal static string Latin1Name = "ISO-8859-1";

		internal static string JisName = "ISO-2022-JP";

		internal static string ShiftJisName = "SJIS";

		internal static string EmptyName = TextHelper.Empty;

		internal static string AsciiEncodingName = TextHelper.AsciiName;

		internal static byte[] BeginCertBytes = TextHelper.GetBytesPlatform("-----BEGIN CERTIFICATE-----");

		internal static byte[] EndCertBytes = TextHelper.GetBytesPlatform("-----END CERTIFICATE-----");
	}
}
