/*
 * Matches text (s1) against a glob-style pattern (s2). In the pattern, '*' matches any run of
 * characters, '?' matches one character, '[...]' matches a set of characters or ranges, and '\'
 * makes the next character literal. Every public matcher ends in MatchCharsCore, and only
 * MatchPatternCase can turn on case-insensitive comparison.
 */
using System;

namespace FenreNix
{
	/// <summary>
	/// For internal use only.
	/// </summary>
	sealed class StringMatcher
	{
		/// <summary>
		/// For internal use only.
		/// </summary>
		public static bool MatchPattern(string s1, string s2)
		{
			bool result = MatchCharsAt(s1.ToCharArray(),0,s2.ToCharArray(),0);
			return result;
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public static bool MatchPatternCase(string s1, string s2, bool ignoreCase)
		{
			bool result = MatchCharsCore(s1.ToCharArray(),0,s2.ToCharArray(),0,
				ignoreCase);
			return result;
		}

		public static bool MatchChars(char[] s1, char[] s2)
		{
			bool result = MatchCharsAt(s1,0,s2,0);
			return result;
		}

		public static bool MatchCharsAt(char[] s1, int s1StartIdx, char[] s2, 
			int s2StartIdx)
		{
			bool result = MatchCharsCore(s1,s1StartIdx,s2,s2StartIdx,false);
			return result;
		}

		/// <summary>
		/// Each pass of the loop consumes one pattern token. A '*' recurses once for each start
		/// position it could take. For example, matching "abc" against "*c" tries the rest "c" at
		/// text index 0, then 1, and succeeds at 2.
		/// </summary>
		public static bool MatchCharsCore(char[] s1, int s1StartIndex, char[] s2, 
			int s2StartIndex, bool ignoreCase)
		{
			bool result;
			while (true)
			{
				if (s2.Length == s2StartIndex)
				{
					result = (s1.Length == s1StartIndex) ? true : false;
					break;
				}
				else if (s1.Length == s1StartIndex && s2[s2StartIndex] != '*') 
				{
					result = false;
					break;
				}
				else if (s2[s2StartIndex] == '*')
				{
					// A '*' at the end of the pattern matches whatever text is left, including
					// none.
					s2StartIndex++;
					if (s2.Length == s2StartIndex)
					{
						result = true;
						break;
					}
					else
					{
						while (true)
						{
							if (MatchCharsCore(s1,s1StartIndex,s2,s2StartIndex,
								ignoreCase))
							{
								result = true;
								break;
							}
							else if (s1.Length == s1StartIndex)
							{
								result = false;
								break;
							}
							else
							{
								s1StartIndex++;
							}
						}
						break;
					}
				}
				else if (s2[s2StartIndex] == '?')
				{
					// '?' consumes exactly one text character. The earlier branch has already
					// failed the match if the text was used up.
					s2StartIndex++;
					s1StartIndex++;
				}
				else if (s2[s2StartIndex] == '[')
				{
					s2StartIndex++;

					while (true)
					{
						if (s2.Length == s2StartIndex || s2[s2StartIndex] == ']')
						{
							return false;
						}
						if (s2[s2StartIndex] == s1[s1StartIndex])
						{
							break;
						}
						// Inside brackets, an 'a-z' style range accepts the text character between
						// its two ends in either order, so [z-a] also matches 'm'.
						if (s2StartIndex + 1 < s2.Length && s2[s2StartIndex+1] == '-')
						{
							if (s2.Length <= (s2StartIndex+2))
							{
								return false;
							}
							char s2SE = s2[s2StartIndex+2];
							if ((s2[s2StartIndex] <= s1[s1StartIndex] && 
								s2SE >= s1[s1StartIndex])
								|| (s2[s2StartIndex] >= s1[s1StartIndex] && 
								s2SE <= s1[s1StartIndex]))
							{
								break;
							}
							s2StartIndex+=2;
						}
						s2StartIndex++;
					}

					// After a member matches, skip to the closing ']'. If the pattern ends first,
					// step back so the increment below lands on the end.
					while (s2.Length == s2StartIndex || s2[s2StartIndex] != ']')
					{
						if (s2.Length == s2StartIndex)
						{
							s2StartIndex--;
							break;
						}
						s2StartIndex++;
					}
					s2StartIndex++;
					s1StartIndex++;
				} 
				else 
				{
					// A backslash makes the next pattern character literal. A backslash at the
					// very end of the pattern fails the match.
					if (s2[s2StartIndex] == '\\')
					{
						s2StartIndex++;
						if (s2.Length == s2StartIndex)
						{
							result = false;
							break;
						}
					}
					char cS2 = s2[s2StartIndex];
					char cS1 = s1[s1StartIndex];
					if (ignoreCase)
					{
						cS2 = char.ToUpper(cS2);
						cS1 = char.ToUpper(cS1);
					}
					if (cS2 != cS1)
					{
						result = false;
						break;
					}

					s2StartIndex++;
					s1StartIndex++;
				}
			}
			return result;
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public StringMatcher()
		{
		}

		/// <summary>
		/// Casts both arguments to string and compares them with string.Equals, which is ordinal
		/// and case-sensitive.
		/// </summary>
		internal static bool StringEquals<T0, T1>(T0 s1, T1 s2, char key1, char key2) where T0 : class where T1 : class
		{
			return ((string)(object)s1).Equals((string)(object)s2);
		}

		internal static bool ExportCertificateStore<T0>(nint store, nsoftware.Sys.Internal.Public.CRYPT_BLOB pfxBlob, T0 password, uint flags, char key1, int key2) where T0 : class
		{
			return nsoftware.Sys.Internal.Public.WinSSL.PFXExportCertStore(store, pfxBlob, (string)(object)password, flags);
		}
	}
}
