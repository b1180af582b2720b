/*
 * Splits a string into tokens separated by any character of Delimiters; when delimiters are
 * returned, it also yields each delimiter as a one-character token. The state object tracks the
 * text (Label), its length (Count), the current position (Length) and a position found by
 * HasMoreTokens (Bits, -1 when none). NextToken reuses that position instead of scanning again.
 * HasNext and NextObject route ListReader's interface to these methods.
 */
using System;

namespace HttpOpsl
{
	internal sealed class StringTokenizer : ListReader
	{
		private bool returnDelimiters;

		private void UpdateLargestDelimiter()
		{
			char largest;
			int index;
			char current;
			if (Delimiters == null)
			{
				LargestDelimiter = '\0';
			}
			else
			{
				largest = '\0';
				index = 0;
				while (index < Delimiters.Length)
				{
					current = Delimiters[index];
					if (largest < current)
					{
						largest = current;
					}
					index++;
				}
				LargestDelimiter = largest;
			}
		}

		private HuffmanNode.CodeInfo state = new HuffmanNode.CodeInfo();

		internal StringTokenizer(string text, string delimiters, bool returnDelims)
		{
			state.Length = 0;
			state.Bits = -1;
			state.IsLeaf = false;
			if (text == null)
			{
				text = "";
			}
			state.Label = text;
			state.Count = text.Length;
			Delimiters = delimiters;
			returnDelimiters = returnDelims;
			UpdateLargestDelimiter();
		}

		internal StringTokenizer(string text, string delimiters):this(text, delimiters, false)
		{
		}

		/// <summary>
		/// Defaults to whitespace delimiters: space, tab, newline, carriage return and form feed.
		/// </summary>
		internal StringTokenizer(string text):this(text, " \t\n\r\f", false)
		{
		}

		private int SkipDelimiters(int start)
		{
			int position;
			char current;
			if (Delimiters == null)
			{
				throw new NullReferenceException();
			}
			position = start;
			// When delimiters are returned nothing is skipped, because each delimiter must come
			// back as its own token.
			while (!returnDelimiters && position < state.Count)
			{
				current = state.Label[position];
				if (current > LargestDelimiter || !(Delimiters.IndexOf(current) >= 0))
				{
					break;
				}
				else
				{
					position++;
				}
			}
			return position;
		}

		private int ScanToken(int start)
		{
			int position = start;
			while (position < state.Count)
			{
				char current = state.Label[position];
				if (current <= LargestDelimiter && Delimiters.IndexOf(current) >= 0)
				{
					break;
				}
				else
				{
					position++;
				}
			}
			// An empty run means start sits on a delimiter, which becomes a token of its own: for
			// "a,b" with "," this yields "a", then ",", then "b".
			if (returnDelimiters && start == position)
			{
				char current = state.Label[position];
				if (current <= LargestDelimiter && Delimiters.IndexOf(current) >= 0)
				{
					position++;
				}
			}
			return position;
		}

		internal bool HasMoreTokens()
		{
			state.Bits = SkipDelimiters(state.Length);
			bool hasMore = state.Bits < state.Count;
			return hasMore;
		}

		internal string NextToken()
		{
			state.Length = state.Bits >= 0 && !state.IsLeaf ? state.Bits : SkipDelimiters(state.Length);
			state.IsLeaf = false;
			state.Bits = -1;
			if (state.Length >= state.Count)
			{
				// A plain Exception, not EndOfSequenceException, signals that no token remains.
				throw new Exception();
			}
			int start = state.Length;
			state.Length = ScanToken(state.Length);
			return state.Label.Substring(start, state.Length - start);
		}

		public override bool HasNext()
		{
			bool hasMore = HasMoreTokens();
			return hasMore;
		}

		public override object NextObject()
		{
			object token = NextToken();
			return token;
		}
	}
}
