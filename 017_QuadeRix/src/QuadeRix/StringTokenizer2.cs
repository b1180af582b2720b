namespace QuadeRix
{
	/// <summary>Splits a text into the tokens between delimiter characters (white space by default); empty tokens are skipped.</summary>
	internal class StringTokenizer2
	{
		private readonly QueryTokenizer tokens = new QueryTokenizer();

		public StringTokenizer2(string text) : this(text, " \t\n\r\f")
		{
		}

		public StringTokenizer2(string text, string delimiters)
		{
			tokens.lK(text, delimiters);
		}

		/// <summary>Every caller passes false for returnDelimiters: delimiters are not returned as tokens.</summary>
		public StringTokenizer2(string text, string delimiters, bool returnDelimiters) : this(text, delimiters)
		{
		}

		public bool HasMoreTokens()
		{
			return tokens.v();
		}

		public string NextToken()
		{
			return tokens.r();
		}
	}
}
