/*
 * Matches normalizes text and pattern through NormalizeText. MatchWildcard then walks both strings
 * with two indexes, branching on the pattern character: '*', '?', a group opened by LessThanChar,
 * or a literal. A star retries the rest of the pattern recursively against each later text
 * position, so nested stars can cost many calls.
 */
namespace FenreNix
{
	internal sealed class WildcardMatcher
	{
		internal static char CaretChar = '^';
		/// <summary>
		/// LessThanChar opens and GreaterThanChar closes a group of alternative characters in the
		/// pattern.
		/// </summary>
		internal static char LessThanChar = '<';
		internal static char GreaterThanChar = '>';

		public WildcardMatcher()
		{
		}

		public static bool Matches(string text, string pattern)
		{
			bool result = MatchWildcard(SignerInfoHandler.NormalizeText<string>(text, 125, 39), SignerInfoHandler.NormalizeText<string>(pattern, 41, 115));
			return result;
		}

		internal static bool MatchWildcard(string text, string pattern)
		{
			int patternIndex = 0;
			int textIndex = 0;
			while (true)
			{
				if (ConfigurationRecord.GetHeaderIndex<string>(pattern, 601, 595) == patternIndex)
				{
					return ConfigurationRecord.GetHeaderIndex<string>(text, 369, 379) == textIndex;
				}

				if (ConfigurationRecord.GetHeaderIndex<string>(text, 514, 520) == textIndex && ByteSink.D<string>(pattern, patternIndex, 145, '\u009A') != '*')
				{
					return false;
				}

				if (ByteSink.D<string>(pattern, patternIndex, 535, '\u021C') == '*')
				{
					// For a star, the rest of the pattern is tried against text suffixes with the
					// fewest skipped characters first; a trailing star returns true at once.
					patternIndex++;
					if (ConfigurationRecord.GetHeaderIndex<string>(pattern, 136, 130) == patternIndex)
					{
						return true;
					}

					while (true)
					{
						if (MatchWildcard(TextConverter.TailOf(text, textIndex), TextConverter.TailOf(pattern, patternIndex)))
						{
							return true;
						}

						if (ConfigurationRecord.GetHeaderIndex<string>(text, 476, 470) == textIndex)
						{
							return false;
						}

						textIndex++;
					}
				}

				if (ByteSink.D<string>(pattern, patternIndex, 491, '\u01E0') == '?')
				{
					patternIndex++;
					textIndex++;
					continue;
				}

				if (ByteSink.D<string>(pattern, patternIndex, 579, '\u0248') == LessThanChar)
				{
					patternIndex++;
					while (true)
					{
						if (ConfigurationRecord.GetHeaderIndex<string>(pattern, 734, 724) == patternIndex || ByteSink.D<string>(pattern, patternIndex, 895, '\u0374') == GreaterThanChar)
						{
							return false;
						}

						if (ByteSink.D<string>(pattern, patternIndex, 336, '\u015B') == ByteSink.D<string>(text, textIndex, 194, '\u00C9'))
						{
							break;
						}

						// A '-' after a group member marks a range, and the text character passes
						// if it lies between the two ends in either order, so "z-a" still accepts
						// 'm'.
						if (patternIndex + 1 < pattern.Length && ByteSink.D<string>(pattern, patternIndex + 1, 446, '\u01B5') == '-')
						{
							if (ConfigurationRecord.GetHeaderIndex<string>(pattern, 887, 893) <= patternIndex + 2)
							{
								return false;
							}

							char rangeEnd = ByteSink.D<string>(pattern, patternIndex + 2, 206, '\u00C5');
							if (ByteSink.D<string>(pattern, patternIndex, 486, '\u01ED') <= ByteSink.D<string>(text, textIndex, 704, '\u02CB') && rangeEnd >= ByteSink.D<string>(text, textIndex, 778, '\u0301'))
							{
								break;
							}

							if (ByteSink.D<string>(pattern, patternIndex, 184, '\u00B3') >= ByteSink.D<string>(text, textIndex, 850, '\u0359') && rangeEnd <= ByteSink.D<string>(text, textIndex, 693, '\u02BE'))
							{
								break;
							}

							// Adding two here, plus the increment below, moves past the whole
							// three-character range.
							patternIndex += 2;
						}

						patternIndex++;
					}

					// Once a group member has matched, the rest of the group up to GreaterThanChar
					// is skipped. If the group has no closing character, patternIndex is stepped
					// back so the increment below leaves it at pattern.Length.
					while (patternIndex < pattern.Length && pattern[patternIndex] != GreaterThanChar)
					{
						patternIndex++;
					}

					if (patternIndex == pattern.Length)
					{
						patternIndex--;
					}

					patternIndex++;
					textIndex++;
					continue;
				}

				// Any other pattern character must equal the text character by plain char
				// comparison.
				if (pattern[patternIndex] != text[textIndex])
				{
					return false;
				}

				patternIndex++;
				textIndex++;
			}
		}
	}
}
