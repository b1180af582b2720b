namespace QuadeRix
{
	/// <summary>Holds the state MatchElement keeps in its state field.</summary>
	internal sealed class PasswordDeriver
	{
		/// <summary>The match type, the pattern, the compiled regex and the body to run.</summary>
		internal sealed class MatchState
		{
			internal int MatchType;
			internal FormatParser Pattern;
			internal System.Text.RegularExpressions.Regex Regex;
			internal ISyntaxVisitor Body;
		}
	}
}
