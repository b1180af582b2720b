/*
 * Stores a regex pattern with RegexOptions built from integer flag bits, and runs matching through
 * external helpers: IsMatch answers yes or no, while Match wraps every match in a MatchCursor that
 * can drive replacement. The static Replace helper chains construction, Match and ReplaceAll. The
 * remaining static members pass straight through to an algorithm property, a runtime time
 * conversion and Console output.
 */
using System;
using System.Text.RegularExpressions;

namespace shared30l
{
	internal sealed class PatternMatcher2
	{
		public PatternMatcher2(string pattern) : this(pattern, 0)
		{
		}

		private RegexOptions options = RegexOptions.None;

		private string pattern = "";

		public const int NoOptions = 0;

		public PatternMatcher2(string pattern, int flags)
		{
			this.options = RegexOptions.None;
			// SingleLine wins over MultiLine: flags 3 yields Singleline only, while flags 6 yields
			// Multiline plus IgnoreCase.
			bool isSingleLine = (flags & 1) == 1;
			if (isSingleLine)
			{
				this.options |= RegexOptions.Singleline;
			}
			else
			{
				bool isMultiLine = (flags & 2) == 2;
				if (isMultiLine)
				{
					this.options |= RegexOptions.Multiline;
				}
			}
			bool isIgnoreCase = (flags & 4) == 4;
			if (isIgnoreCase)
			{
				this.options |= RegexOptions.IgnoreCase;
			}
			// Added for every flag value, so even flags 0 compares culture-invariantly.
			this.options |= RegexOptions.CultureInvariant;
			this.pattern = pattern;
		}

		public string GetPattern()
		{
			string result = this.pattern;
			return result;
		}

		public bool IsMatch(string input)
		{
			bool result = ItemCallbackHandler.IsRegexMatch(input, this.pattern, this.options, 221, 244);
			return result;
		}

		public MatchCursor Match(string input)
		{
			MatchCursor result = new MatchCursor(input, HttpContextProvider.MatchAll(input, this.pattern, this.options, 621, 620));
			return result;
		}

		public static string Replace(string input, string pattern, string replacement)
		{
			// Flags 0 means only CultureInvariant applies; with no match the original input string
			// is returned.
			PatternMatcher2 matcher = new PatternMatcher2(pattern, 0);
			MatchCursor cursor = matcher.Match(input);
			string result;
			bool noMatch = !cursor.IsMatching();
			if (noMatch)
			{
				result = input;
			}
			else
			{
				result = cursor.ReplaceAll(replacement);
			}
			return result;
		}

		public const int SingleLine = 1;

		public const int MultiLine = 2;

		public const int IgnoreCase = 4;

		internal static void SetIV(System.Security.Cryptography.SymmetricAlgorithm algorithm, byte[] iv, int key1, int key2)
		{
			// Assigns the supplied bytes as the algorithm's initialization vector.
			algorithm.IV = iv;
		}

		internal static bool ConvertSystemTimeToFileTime(ref nsoftware.Sys.Internal.Public.SYSTEMTIME systemTime, ref nsoftware.Sys.Internal.Public.MYFILETIME fileTime, int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.RtlLib.SystemTimeToFileTime(ref systemTime, ref fileTime);
		}

		internal static void WriteLine(string text, int key1, int key2)
		{
			Console.WriteLine(text);
		}
	}
}
