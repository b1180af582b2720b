namespace FormulaEngine
{
	internal sealed class WildcardMatcher
	{		
      // These characters are reserved for wildcard matches.
      internal static char       NegateChar = '^';
      internal static char       OpenChar   = '<';    // Start of a character set
      internal static char       CloseChar  = '>';    // End of a character set

      // Performs a wildcard character match on the string 'MExpProduction' against the pattern
      // 'MExpInput'. ? represents a single character match, * represents a zero or more
      // character match, and a set between OpenChar and CloseChar matches one of its characters
      // or ranges (a-z).
      internal static bool IsMatch( string MExpProduction, string MExpInput )
      {
         char      X2;
         int       I, J;

         I = J = 0;
         while (true)
         {
            // Once the pattern is used up, the match holds only if the input name is used up as
            // well.
            if (MExpInput.Length == J) return (MExpProduction.Length == I); 
            // An exhausted name can still match when the pattern ends in stars, since each star
            // may match nothing.
            if (MExpProduction.Length == I && MExpInput [J] != '*') return false;

            if (MExpInput [J] == '*')
            {
               J++;
               // A trailing star matches any remainder, including an empty one.
               if (MExpInput.Length == J) return true;
               while (true )
               {
                  // Tries every split point, retrying the rest of the pattern on each suffix,
                  // first matching nothing and then one more character each time.
                  if ( IsMatch (EncodingHelpers.SubstringFrom (MExpProduction, I), EncodingHelpers.SubstringFrom (MExpInput, J)) ) return true;
                  if ( MExpProduction.Length == I ) return false;
                  I++;
               }
            }
            else if ( MExpInput [J] == '?' )
            {
               J++;
               I++;
            }
            else if ( MExpInput [J] == WildcardMatcher.OpenChar )
            {
               J++;

               while (true)
               {
                  // The end-of-pattern test comes before the indexing, so an unclosed set returns
                  // false instead of running off the pattern.
                  if (MExpInput.Length == J || MExpInput [J] == WildcardMatcher.CloseChar)
                  {
                     return false;
                  }
                  else if (MExpInput [J] == MExpProduction [I])
                  {
                     break;
                  }
                  else if (J + 1 < MExpInput.Length && MExpInput [J + 1] == '-')
                  {
                     if (MExpInput.Length <= J + 2)
                     {
                        return false;
                     }

                     X2 = MExpInput [J + 2];
                     if (MExpInput [J] <= MExpProduction [I] && X2 >= MExpProduction [I])
                     {
                       break;
                     }
                     else if (MExpInput [J] >= MExpProduction [I] && X2 <= MExpProduction [I])
                     {
                        break;
                     }
                     // Skips the hyphen and the upper bound, so the next test starts at the
                     // following set item.
                     J += 2;
                  }
                  J++;
               }

               // Get to the end of the sequence
               while ( MExpInput.Length == J || MExpInput [J] != WildcardMatcher.CloseChar )
               {
                  if ( MExpInput.Length == J )
                  {
                     J--;
                     break;
                  }
                  J++;
               }
               J++;
               I++;
            }
            else if ( MExpInput [J] == MExpProduction [I] )
            {
               J++;
               I++;
            }
            else
            {
               return false;
            }
         }
      }   
	}
}
