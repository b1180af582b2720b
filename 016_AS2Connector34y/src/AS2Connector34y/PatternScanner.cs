/*
 * Splits a string into tokens separated by any character of the Source delimiter set and serves
 * them through HasNext and ReadNext. The text lives in scanState.Name, Limit is its length, and
 * scanState.Marker holds the highest delimiter character. HasNext caches the skipped-to start in
 * nextPosition for the next ReadToken. With IsGreedy set, delimiters are not skipped and each one
 * is returned as a one-character token.
 */
using System;

namespace AS2Connector34y
{
	internal sealed class PatternScanner : ItemReader
	{
		int position;

		private void ComputeMaxDelimiter()
		{
			Boolean hasDelimiters = !(this.Source == null);

			if (!hasDelimiters)
			{
				scanState.Marker = '\0';
			}
			else
			{
				Char maxChar = '\0';

				for (Int32 i = 0; i < this.Source.Length; i++)
				{
					Char current = this.Source[i];

					if (maxChar < current)
					{
						maxChar = current;
					}
				}

				scanState.Marker = maxChar;
			}
		}

		int nextPosition;
		bool delimitersChanged;
		private SortedStore.EntryInfo scanState = new SortedStore.EntryInfo();

		internal PatternScanner(String text, String delimiters, Boolean greedy) : base()
		{
			position = 0;
			nextPosition = -1;
			delimitersChanged = false;
			Boolean hasText = !(text == null);

			if (!hasText)
			{
				text = "";
			}

			scanState.Name = text;
			Limit = text.Length;
			this.Source = delimiters;
			IsGreedy = greedy;
			// Must run after Source is assigned, since it reads Source to fill Marker.
			ComputeMaxDelimiter();
		}

		internal PatternScanner(String text, String delimiters) : this(text, delimiters, false)
		{
		}

		private Int32 SkipDelimiters(Int32 start)
		{
			Int32 index;

			if (this.Source == null)
			{
				throw new NullReferenceException();
			}

			index = start;

			while (!IsGreedy && index < Limit)
			{
				Char current = scanState.Name[index];

				// The Marker test is a cheap pre-check: a character above the highest delimiter
				// cannot be in Source, so IndexOf is skipped for it.
				if (!(current <= scanState.Marker && Source.IndexOf(current) >= 0))
				{
					break;
				}

				index++;
			}

			Int32 result;
			result = index;

			return result;
		}

		private Int32 FindTokenEnd(Int32 start)
		{
			Int32 index = start;

			while (index < Limit)
			{
				Char current = scanState.Name[index];

				if (!(current > scanState.Marker || Source.IndexOf(current) < 0))
				{
					break;
				}

				index++;
			}

			// In greedy mode an empty token means the character at start is a delimiter; it is
			// consumed so it becomes its own token. Example: "a,b" with "," yields "a", ",", "b"
			// greedy and "a", "b" otherwise.
			Boolean skipCheck = !IsGreedy || !(start == index);

			if (!skipCheck)
			{
				Char current = scanState.Name[index];
				Boolean notDelimiter;

				notDelimiter = current > scanState.Marker || Source.IndexOf(current) < 0;

				if (!notDelimiter)
				{
					index++;
				}
			}

			Int32 result;
			result = index;

			return result;
		}

		internal Boolean TryAdvance()
		{
			nextPosition = SkipDelimiters(position);
			Boolean available = nextPosition < Limit;

			return available;
		}

		internal String ReadToken()
		{
			// Reuses the start cached by TryAdvance when there is one; otherwise skips delimiters
			// again from the current position.
			position = nextPosition >= 0 && !delimitersChanged ? nextPosition : SkipDelimiters(position);
			delimitersChanged = false;
			nextPosition = -1;
			Int32 start;
			String token;
			Boolean hasMore = position < Limit;

			if (!hasMore)
			{
				// No token remains; this throws a plain Exception, not EndOfSequenceException.
				throw new Exception();
			}

			start = position;
			position = FindTokenEnd(position);
			token = scanState.Name.Substring(start, position - start);
			return token as String;
		}

		public override Boolean HasNext()
		{
			Boolean result;
			result = TryAdvance();
			return result;
		}

		public override object ReadNext()
		{
			Object result;
			result = this.ReadToken();
			return result;
		}

		/// <summary>
		/// Returns Substring(start, length) only when key1 XOR key2 equals 66, and null otherwise.
		/// </summary>
		internal static String ExtractSubstring<TText>(TText text, Int32 start, Int32 length, int key1, short key2) where TText : class
		{
			System.String result = null;

			for (Int32 pass = 0; pass < 1; pass++)
			{
				switch ((key1 ^ key2) - 66 ^ pass)
				{
					case 0:
						result = ((System.String)(object) text).Substring(start, length);
						break;
					default:
						result = null;
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns end minus start only when key1 XOR key2 equals 9; end is passed by reference but
		/// not changed.
		/// </summary>
		internal static TimeSpan GetElapsedSince(ref DateTime end, DateTime start, int key1, char key2)
		{
			TimeSpan elapsed = new TimeSpan();

			for (Int32 pass = 0; pass < 1; pass++)
			{
				switch ((key1 ^ key2) - 9 ^ pass)
				{
					case 0:
						elapsed = end.Subtract(start);
						break;
					default:
						elapsed = new TimeSpan();
						break;
				}
			}

			return elapsed;
		}
	}
}
