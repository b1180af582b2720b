/*
 * Matches text against a wildcard pattern. '*' matches any run of characters, including none, and
 * '?' matches exactly one. A set between RangeStart and RangeEnd matches one listed character or
 * range, and any other character matches only itself. IsMatch passes both strings through
 * EncodeValue, then MatchPattern walks them with two indexes and recurses at each '*'.
 */
namespace QuadeRix
{
	internal sealed class WildcardMatcher2
	{
		public static bool IsMatch(string text, string pattern)
		{
			return WildcardMatcher2.MatchPattern(TransferEventsBase.EncodeValue<string>(text, '\u021E', 517), TransferEventsBase.EncodeValue<string>(pattern, '\u03E7', 1020));
		}

		internal static bool MatchPattern(string text, string pattern)
		{
			int patternIndex = 0;
			int textIndex = 0;
			for (;;)
			{
				if (EncodeStream.GetStringLength<string>(pattern, 568, 527) == patternIndex)
				{
					return EncodeStream.GetStringLength<string>(text, 608, 599) == textIndex;
				}
				// Once the text is used up, only a '*' can still match. This also stops '?', sets
				// and literals from reading past the end of the text.
				if (EncodeStream.GetStringLength<string>(text, 478, 489) == textIndex && DotStuffedReader.CharAt<string>(pattern, patternIndex, '\u036E', 894) != '*')
				{
					return false;
				}
				if (DotStuffedReader.CharAt<string>(pattern, patternIndex, '\u027A', 618) == '*')
				{
					patternIndex++;
					// A trailing '*' matches whatever text remains.
					if (EncodeStream.GetStringLength<string>(pattern, 856, 879) == patternIndex)
					{
						return true;
					}
					for (;;)
					{
						// Tries the rest of the pattern against each tail of the text, shortest
						// skip first. For example, "a*c" on "abbc" fails on "bbc" and "bc" and
						// succeeds on "c".
						if (WildcardMatcher2.MatchPattern(TextCodec.TailOfString(text, textIndex), TextCodec.TailOfString(pattern, patternIndex)))
						{
							return true;
						}
						if (EncodeStream.GetStringLength<string>(text, 718, 761) == textIndex)
						{
							return false;
						}
						textIndex++;
					}
				}
				if (DotStuffedReader.CharAt<string>(pattern, patternIndex, '\u02F8', 744) == '?')
				{
					patternIndex++;
					textIndex++;
				}
				else if (DotStuffedReader.CharAt<string>(pattern, patternIndex, '\u02EA', 762) == WildcardMatcher2.RangeStart)
				{
					patternIndex++;
					for (;;)
					{
						if (EncodeStream.GetStringLength<string>(pattern, 125, 74) == patternIndex || DotStuffedReader.CharAt<string>(pattern, patternIndex, '\u00D9', 201) == WildcardMatcher2.RangeEnd)
						{
							// Reaching the closing character or the end of the pattern without a
							// hit means no listed item matched.
							return false;
						}
						if (DotStuffedReader.CharAt<string>(pattern, patternIndex, '%', 53) == DotStuffedReader.CharAt<string>(text, textIndex, '\u031F', 783))
						{
							break;
						}
						if (patternIndex + 1 < pattern.Length && DotStuffedReader.CharAt<string>(pattern, patternIndex + 1, '\u01B5', 421) == '-')
						{
							if (EncodeStream.GetStringLength<string>(pattern, 397, 442) <= patternIndex + 2)
							{
								return false;
							}
							char rangeUpper = DotStuffedReader.CharAt<string>(pattern, patternIndex + 2, '\u016A', 378);
							// An item followed by '-' is a range. The text character matches if it
							// lies between the two bounds in either order, so "<a-c>" and "<c-a>"
							// both accept 'b'.
							if (DotStuffedReader.CharAt<string>(pattern, patternIndex, '\u02EB', 763) <= DotStuffedReader.CharAt<string>(text, textIndex, '\u0115', 261) && rangeUpper >= DotStuffedReader.CharAt<string>(text, textIndex, '\u019E', 398))
							{
								break;
							}
							if (DotStuffedReader.CharAt<string>(pattern, patternIndex, '\u0192', 386) >= DotStuffedReader.CharAt<string>(text, textIndex, '\u0246', 598) && rangeUpper <= DotStuffedReader.CharAt<string>(text, textIndex, '\u0205', 533))
							{
								break;
							}
							patternIndex += 2;
						}
						patternIndex++;
					}
					// After a hit, skips to the closing character and past it. An unclosed set
					// leaves patternIndex at the pattern's length.
					while (pattern.Length == patternIndex || pattern[patternIndex] != WildcardMatcher2.RangeEnd)
					{
						if (pattern.Length == patternIndex)
						{
							patternIndex--;
							break;
						}
						patternIndex++;
					}
					patternIndex++;
					textIndex++;
				}
				else
				{
					if (pattern[patternIndex] != text[textIndex])
					{
						return false;
					}
					patternIndex++;
					textIndex++;
				}
			}
		}

		internal static char EscapeChar = '^';

		/// <summary>
		/// These are mutable statics, so changing them changes the set syntax for every caller.
		/// </summary>
		internal static char RangeStart = '<';

		internal static char RangeEnd = '>';
	}
}
