/*
 * Splits a string into tokens separated by any of a set of delimiter characters, and can also
 * return each delimiter as a one-character token of its own. The shared state object holds the
 * scan position (tokenCode), the text length (count), the highest delimiter character (symbol) and
 * a start position cached by HasMoreTokens (tokenLength, -1 when none is cached). HasMoreTokens
 * skips delimiters and stores where the next token starts. NextToken reuses that position, and
 * ScanToken then finds where the token ends. The enumerator overrides send HasMoreElements and
 * NextElement through the same pair.
 */
using System;

namespace SFTPConnector10U
{
	/// <summary>
	/// Used for tokenization of strings (parsing either into words or lines).
	/// </summary>
	internal sealed class StringTokenizer : ArrayListEnumerator
	{
		private string text;

		private GrowableBufferStream.DecodeState state = new GrowableBufferStream.DecodeState();

		internal StringTokenizer(string str, string delim, bool returnDelims)
		{
			state.tokenCode = 0;
			state.tokenLength = -1;
			this.hasLookahead=false;

			// With non-null delimiters, a null input acts as an empty one, so the first
			// HasMoreTokens returns false instead of failing.
			if (str == null) str = "";

			this.text = str;
			
			state.count = str.Length;

			this.delimiters = delim;
			this.returnDelimiters = returnDelims;

			// Both scan methods use symbol as a quick reject, so it must be set before any
			// scanning starts.
			FindMaxDelimiter();
		}

		internal StringTokenizer(string str, string delim) : this(str, delim, false)
		{
		}

		internal StringTokenizer(string str) : this(str, " \t\n\r\f", false)
		{
		}

		private void FindMaxDelimiter()
		{
			if (this.delimiters == null)
			{
				this.state.symbol = '\0';
				return;
			}

			// With the default delimiters the largest is the space (32), so a letter such as 'a'
			// (97) is rejected without calling CharFinder.j.
			char max = '\0';
			for (int i = 0; i < this.delimiters.Length; i++)
			{
				char c = this.delimiters[i];
				if (max < c)
				{
					max = c;
				}
			}
			this.state.symbol = max;
		}

		private int SkipDelimiters(int i)
		{
			if(this.delimiters == null)
			{
				throw new NullReferenceException();
			} 

			int start;

			// When delimiters are returned as tokens nothing is skipped, and the start index comes
			// back unchanged.
			for(start = i; !this.returnDelimiters && start < this.state.count; ++start) 
			{
				// The Substring length works out to 1 here, so this reads the single character at
				// start.
				char c = this.text.Substring(start, start+1-(start)).ToCharArray()[0];
				if (c > this.state.symbol || CharFinder.j(this.delimiters, c, 890, 803) < 0)
				{
					break;
				}
			} 

			return start;
		}

		private int ScanToken(int start)
		{
			int end;
			for (end = start ; end < this.state.count ; ++end) 
			{
				char c = this.text.Substring(end, end+1-(end)).ToCharArray()[0];
				
				if (c <= this.state.symbol && CharFinder.j(this.delimiters, c, 332, 277) >= 0)
				{
					break;
				}
			} 
	
			// With returnDelimiters, a scan that stopped at once is sitting on a delimiter, and
			// that delimiter becomes a one-character token. NextToken has already checked that
			// start < count, so the Substring below stays in range.
			if (this.returnDelimiters && start == end)
			{
				char c = this.text.Substring(end, end+1-(end)).ToCharArray()[0];
				if (c <= this.state.symbol && CharFinder.j(this.delimiters, c, 129, 216) >= 0)
				{
					++end;
				}
			}
			return end;
		}


		/// <summary>
		/// returns true if there are any more matches for this tokenizer
		/// </summary>
		internal bool HasMoreTokens()
		{
			this.state.tokenLength = this.SkipDelimiters(this.state.tokenCode);
			return this.state.tokenLength < this.state.count;
		}

		/// <summary>
		/// returns the next match; throws if there is no next one.
		/// </summary>
		internal string NextToken()
		{
			// The position cached by HasMoreTokens is reused unless it is -1 or hasLookahead is
			// set. Resetting tokenLength to -1 afterward makes the next call skip delimiters
			// again.
			this.state.tokenCode = (this.state.tokenLength >= 0 && !this.hasLookahead) ? this.state.tokenLength : SkipDelimiters(this.state.tokenCode);
			this.hasLookahead = false;
			this.state.tokenLength = -1;

			if (!(this.state.tokenCode < this.state.count))
			{
				// Asking for a token past the last one throws a plain Exception, not
				// EndOfElementsException.
				throw new Exception();
			}

			int start = this.state.tokenCode;

			this.state.tokenCode = ScanToken(this.state.tokenCode);

			return this.text.Substring(start, this.state.tokenCode - start);
		}

		/// <summary>
		/// Routing the base enumerator methods through the tokenizer means the base items list
		/// plays no part here.
		/// </summary>
		public override bool HasMoreElements()
		{
			bool result = this.HasMoreTokens();
			return result;
		}

		public override object NextElement()
		{
			object result = this.NextToken();
			return result;
		} 

		internal static void WriteRepeated<T0>(T0 stream, byte value, int code, short mark) where T0 : System.IO.Stream
		{
			stream.WriteByte(value);
		}
	}
}
