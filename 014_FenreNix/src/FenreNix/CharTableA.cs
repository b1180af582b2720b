namespace FenreNix
{
	/// <summary>
	/// Splits a text into the tokens between any of the delimiter characters, skipping empty
	/// ones: P and HasTokens tell whether a token remains, N takes the next.
	/// </summary>
	internal sealed class CharTableA
	{
		private string[] tokens;
		private int next;

		public CharTableA(string text, string delimiters) {
			tokens = text.Split(delimiters.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
		}

		public bool P() {
			return next < tokens.Length;
		}

		public bool HasTokens() {
			return P();
		}

		public string N() {
			return tokens[next++];
		}
	}
}
