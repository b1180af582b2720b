namespace QuadeRix
{
	/// <summary>Holds the state MatchElement keeps in its state field.</summary>
	internal sealed class PasswordDeriver
	{
		/// <summary>The match type (H), the pattern (q), the compiled regex (aul) and the body to run (D).</summary>
		internal sealed class MatchState
		{
			internal int H;
			internal FormatParser q;
			internal System.Text.RegularExpressions.Regex aul;
			internal ISyntaxVisitor D;
		}
	}
}
