using System.Text.RegularExpressions;

namespace FormulaEngine
{
	/// <summary>This class implements regex matchers.
	/// <p>
	/// This class has been build as a wrapper to the .NET regular expressions.
	/// 
	/// </summary>
	sealed class PatternMatcher2
	{
		
		/// <summary> Constructs a matcher.
		/// 
		/// </summary>
		/// <param name="pattern">the pattern to compile.
		/// </param>
		public PatternMatcher2(string pattern):this(pattern, 0)
		{
		}
		
		// Holds the regext options
		// b0  -> DOTALL
		// b1  -> MULTILINE
		// b2  -> CASE INSENSITIVE
		// b3..b31 -> reserved for future use
		private System.Text.RegularExpressions.RegexOptions options = System.Text.RegularExpressions.RegexOptions.None;
        
		/// <summary> Holds the regexp to use.
		/// 
		/// </summary>
		private string pattern = "";
		
		/// <summary> Constructs a matcher.
		/// 
		/// </summary>
		/// <param name="pattern">
		/// </param>
		/// <param name="flags">compilation flags.
		/// 
		/// </param>
		public PatternMatcher2(string pattern , int flags)
		{
			// RegexOptions.None
			this.options = System.Text.RegularExpressions.RegexOptions.None;
			
			// b0 = CP_DOTALL
			if ((flags & 1) == 1)
			{
				this.options |= System.Text.RegularExpressions.RegexOptions.Singleline;
			}
			
			// b1 = MULTILINE
			if ((flags & 2) == 2)
			{
				this.options |= System.Text.RegularExpressions.RegexOptions.Multiline;
			}
			
			// b2 = INSENSITIVE
			if ((flags & 4) == 4)
			{
				this.options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
			}
			
			// Culture-invariant matching keeps IgnoreCase results the same on every machine
			// locale.
			this.options |= System.Text.RegularExpressions.RegexOptions.CultureInvariant;
			
			// Only the pattern string is kept. It is compiled again on every MatchAll call, so a
			// bad pattern throws there, not here.
			this.pattern = pattern;
		}


		/// <summary> Matches an input string to the pattern to create a matcher.
		/// 
		/// </summary>
		/// <param name="input">the sequence to match according to the pattern. 
		/// 
		/// </param>
		public MatchEnumerator MatchAll(string input)
		{
			// MatchCollection is filled lazily, so matching work is done as the enumerator
			// advances.
			MatchEnumerator matcher = new MatchEnumerator(input, Regex.Matches(input, this.pattern, this.options));
			return matcher;
		}
	}
}
