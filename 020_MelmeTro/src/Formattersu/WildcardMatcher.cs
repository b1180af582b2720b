namespace Formattersu
{
	public class WildcardMatcher
	{
	    internal static char CaretChar = '^';
	    internal static char LessThanChar = '<';
	    internal static char GreaterThanChar = '>';
	    /// <summary>
	    /// Supports '*' (any run, including empty), '?' (exactly one char) and &lt;...&gt; sets of
	    /// single chars or ranges like &lt;1-5&gt;.
	    /// </summary>
	    public static bool IsWildcardMatch(string input, string pattern) 
	    {
			int patternPos = 0;
			int inputPos = 0; // pattern and input positions
			while (true)
			{
			    if ( MelmeTro.Formatters.highlight.GetStringLength<string>(pattern, 536, 515) == patternPos )
			    {
		            return MelmeTro.Formatters.highlight.GetStringLength<string>(input, 876, 887) == inputPos; // match only if we as well finished
			    }
				// Input is used up but pattern is not; only a '*' can still match nothing.
				if( MelmeTro.Formatters.highlight.GetStringLength<string>(input, 364, 375) == inputPos && MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos, 'Ĉ', 263) != '*')
				{
					// input is way too short
					return false;
				}
				if( MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos, '̳', 828) == '*' )
				{
					// wild card
					patternPos++;
					if( MelmeTro.Formatters.highlight.GetStringLength<string>(pattern, 965, 990) == patternPos )
					{
						// * at end always matches
						return true;
					}
					// Tries the rest of the pattern at every remaining input position, including
					// the empty tail, before giving up.
					while (true)
					{
						if( IsWildcardMatch(MelmeTro.ItemFormatters.tojsonlist.SliceFromIndex<string>(input, inputPos, 710, 749), MelmeTro.ItemFormatters.tojsonlist.SliceFromIndex<string>(pattern, patternPos, 631, 604)) )
						{
							return true;
						}
                        if( MelmeTro.Formatters.highlight.GetStringLength<string>(input, 428, 439) == inputPos)
                        {
                            return false;
                        }
						inputPos++;
					}
				}
				else if ( MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos, 'ʪ', 677) == '?' )  // any char matches, so skip
				{
					patternPos++;
					inputPos++;
					continue;
				}
				else if ( MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos, 'Ƈ', 392) == LessThanChar ) 
				{
					patternPos++; // skip '<'
					while (true)
					{
						// Reaching '>' or the pattern end without a hit means the input char is in
						// none of the set's entries.
						if( MelmeTro.Formatters.highlight.GetStringLength<string>(pattern, 664, 643) == patternPos || MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos, '̌', 771) == GreaterThanChar )
						{
							return false;
						}
						if( MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos, 'ɜ', 595) == MelmeTro.Formatters.CharAccessor.r<string>(input, inputPos, 'ȣ', 556) ) // found a char like the current one in input
						{
							break;
						}
						if( patternPos + 1 < pattern.Length && MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos + 1, 'Ő', 351) == '-' ) // we have a '-' the start the range <1-5>
						{
							if(MelmeTro.Formatters.highlight.GetStringLength<string>(pattern, 448, 475) <= patternPos + 2)
							{
								return false;
							}
							char rangeEnd = MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos + 2, 'Ɋ', 581); // range end
							// The range is accepted in either order, so <5-1> matches the same
							// chars as <1-5>.
							if( MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos, 'Œ', 349) <= MelmeTro.Formatters.CharAccessor.r<string>(input, inputPos, 'Ɩ', 409) && rangeEnd >= MelmeTro.Formatters.CharAccessor.r<string>(input, inputPos, 'ƻ', 436)) // input is within range, break out
							{
								break;
							}
							if( MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos, 'ͽ', 882) >= MelmeTro.Formatters.CharAccessor.r<string>(input, inputPos, 'Ů', 353) && rangeEnd <= MelmeTro.Formatters.CharAccessor.r<string>(input, inputPos, 'Υ', 938)) 
							{
								break;
							}
							// Range entries use three pattern chars, so this plus the increment
							// below moves to the next entry.
							patternPos += 2; // skip '-' and range end, next
						}
						patternPos++; // try next one.
					}

					// After a hit, skips the rest of the set up to its closing '>', which is then
					// passed by the increment below.
					while (pattern.Length == patternPos || pattern[patternPos] != GreaterThanChar) /* go forward, look for '>' */
					{
						if ( pattern.Length == patternPos )
						{
							patternPos--;
							break;
						}
						patternPos++;
					}
					patternPos++;
					inputPos++;
				}
				else // only plain chars left
				{
					if( MelmeTro.Formatters.CharAccessor.r<string>(pattern, patternPos, 'ˆ', 909) != MelmeTro.Formatters.CharAccessor.r<string>(input, inputPos, 'ˇ', 560))
					{
						return false;
					}
					patternPos++;
					inputPos++;
				} // end of while loop goes back to the top, giving control to the any char or wildcard checks
			}
		}
	}
}
