using System;

namespace QuadeRix
{
	/// <summary>
	/// Splits a text (a path, a query, an address) into the tokens between delimiter characters.
	/// Empty tokens are skipped unless H(false) asks for them.
	/// </summary>
	internal class QueryTokenizer
	{
		private string text = "";

		private string delimiters = "";

		private int position;

		private bool skipEmpty = true;

		public QueryTokenizer()
		{
		}

		public QueryTokenizer(string text, string delimiters)
		{
			lK(text, delimiters);
		}

		/// <summary>Every caller passes false for returnDelimiters: delimiters are not returned as tokens.</summary>
		public QueryTokenizer(string text, string delimiters, bool returnDelimiters) : this(text, delimiters)
		{
		}

		/// <summary>Starts over on the text, split at any of the delimiters.</summary>
		public void lK(string text, string delimiters)
		{
			this.text = text ?? "";
			this.delimiters = delimiters;
			position = 0;
			if (skipEmpty)
			{
				SkipDelimiters();
			}
		}

		/// <summary>Starts over on the first length characters of the text.</summary>
		public void P(string text, int length, string delimiters)
		{
			lK(text.Substring(0, length), delimiters);
		}

		public void H(bool skipEmpty)
		{
			this.skipEmpty = skipEmpty;
		}

		/// <summary>Starts over on an empty text.</summary>
		public void q()
		{
			lK("", delimiters);
		}

		private void SkipDelimiters()
		{
			while (position < text.Length && delimiters.IndexOf(text[position]) >= 0)
			{
				position++;
			}
		}

		public bool v()
		{
			return skipEmpty ? position < text.Length : position <= text.Length;
		}

		public bool HasMoreTokens()
		{
			return v();
		}

		public string r()
		{
			if (!v())
			{
				throw new InvalidOperationException("No more tokens.");
			}
			int start = position;
			while (position < text.Length && delimiters.IndexOf(text[position]) < 0)
			{
				position++;
			}
			string token = text.Substring(start, position - start);
			position++;
			if (skipEmpty)
			{
				SkipDelimiters();
			}
			return token;
		}

		/// <summary>The next token, or null when there is none.</summary>
		public string D()
		{
			return v() ? r() : null;
		}
	}
}
