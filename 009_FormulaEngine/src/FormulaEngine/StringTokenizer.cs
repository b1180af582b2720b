/*
 * Splits a string into tokens separated by any character from a delimiter set, and can optionally
 * return each delimiter as its own one-character token. HasMoreTokens finds where the next token
 * starts and caches it in nextPosition, which NextToken reuses instead of skipping again. position
 * marks the end of the last token returned.
 */
using System;

namespace FormulaEngine
{
	internal sealed class StringTokenizer : ArrayListCursor
	{
		private int position;

		private int nextPosition;

		private int length;

		private string text;

		private string delimiters;

		private bool returnDelimiters;

		private bool delimitersChanged;

		/// <summary>
		/// Holds the largest delimiter character. Any text character above it cannot be a
		/// delimiter, which lets the scans skip the IndexOf search.
		/// </summary>
		private char maxDelimiter;

		internal StringTokenizer(string text, string delimiters, bool returnDelimiters)
		{
			this.position = 0;
			this.nextPosition = -1;
			this.delimitersChanged = false;
			if (text == null)
			{
				text = "";
			}
			this.text = text;
			this.length = text.Length;
			this.delimiters = delimiters;
			this.returnDelimiters = returnDelimiters;
			this.ComputeMaxDelimiter();
		}

		internal StringTokenizer(string text, string delimiters) : this(text, delimiters, false)
		{
		}

		private void ComputeMaxDelimiter()
		{
			if (this.delimiters == null)
			{
				this.maxDelimiter = '\0';
			}
			else
			{
				char c = '\0';
				int num = 0;
				while (num < this.delimiters.Length)
				{
					char c2 = this.delimiters[num];
					if (c < c2)
					{
						c = c2;
					}
					num++;
				}
				this.maxDelimiter = c;
			}
		}

		private int SkipDelimiters(int start)
		{
			if (this.delimiters == null)
			{
				throw new NullReferenceException();
			}
			int i = start;
			// When delimiters are returned as tokens nothing is skipped, so start comes back
			// unchanged.
			while (!this.returnDelimiters && i < this.length)
			{
				char c = this.text[i];
				if (c > this.maxDelimiter || this.delimiters.IndexOf(c) < 0)
				{
					break;
				}
				i++;
			}
			int result = i;
			return result;
		}

		private int ScanToken(int start)
		{
			int num = start;
			while (num < this.length)
			{
				char c = this.text[num];
				if (c <= this.maxDelimiter && (this.delimiters.IndexOf(c) >= 0))
				{
					break;
				}
				num++;
			}
			// A delimiter at the token start becomes a one-character token. Example: "a,,b" with
			// "," gives "a", ",", ",", "b"; without returnDelimiters it gives "a", "b".
			if (this.returnDelimiters && start == num)
			{
				char c = this.text[num];
				if ((c <= this.maxDelimiter) && (this.delimiters.IndexOf(c) >= 0))
				{
					num++;
				}
			}
			int result = num;
			return result;
		}

		internal bool HasMoreTokens()
		{
			this.nextPosition = this.SkipDelimiters(this.position);
			bool result = this.nextPosition < this.length;
			return result;
		}

		internal string NextToken()
		{
			// Reuses the start found by a preceding HasMoreTokens; otherwise skips delimiters from
			// the end of the previous token.
			this.position = ((this.nextPosition >= 0 && !this.delimitersChanged) ? this.nextPosition : this.SkipDelimiters(this.position));
			this.delimitersChanged = false;
			this.nextPosition = -1;
			// Throws a plain Exception when no token remains. Because of this check, ScanToken
			// always starts inside the text.
			if (this.position >= this.length)
			{
				throw new Exception();
			}
			int num = this.position;
			this.position = this.ScanToken(this.position);
			string result = this.text.Substring(num, this.position - num);
			return result;
		}

		public override bool IsAtEnd()
		{
			bool result = this.HasMoreTokens();
			return result;
		}

		public override object NextItem()
		{
			object result = this.NextToken();
			return result;
		}
	}
}
