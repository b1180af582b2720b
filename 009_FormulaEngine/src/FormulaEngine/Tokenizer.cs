using System;

namespace FormulaEngine
{
	/// <summary> An Enumeration that can parse tokens from a String.
	/// 
	/// </summary>
	internal sealed class Tokenizer:ListEnumerator
	{
		// The start index of the next token to read.
		private int currentPosition; 
		
		// The calculated starting index of the next token.
		private int newPosition; 
		
		// The length of the string to evaluate.
		private int maxPosition;
		
		// The string to evaluate.
		private System.String text;
		
		// The character set by which to parse the tokens.
		private System.String delimiters;
		
		// Whether to return the delimiters as tokens.
		private bool returnDelimiters;
		
		// Whether our last piece of information was a delimeter.
		private bool delimiterReturned;
		
		// The greatest character value among the delimiters.
		private char maxDelimiter;
		/// <summary>
		/// Caches the largest delimiter so a character above it is seen as a non-delimiter without
		/// a search.
		/// </summary>
		private void FindMaxDelimiter()
		{
			// If we don't have any delimiters, max delim is undefined.
			if (delimiters == null)
			{
				// A null delimiter string leaves the maximum at 0; SkipDelimiters throws for null
				// delimiters anyway.
				maxDelimiter = (char) (0);
			}
			else
			{
				char max = (char) (0);
				for (int i = 0; i < delimiters.Length; i++)
				{
					char c = delimiters[i];
					if (max < c)
					{
						max = c;
					}
				}
				maxDelimiter = max;
			}
		}
		
		/// <summary> Constructor. Accepts the String on which to parse, and a String containing the
		/// characters to be used as token delimiters.
		/// 
		/// </summary>
		/// <param name="str">The string to parse.
		/// </param>
		/// <param name="delim">The set of delimiters to use.  Each character in this String will be used as a
		/// delimiter to break the string into tokens.
		/// </param>
		/// <param name="returnDelims">Whether to return the delimiters as tokens.
		/// </param>
		internal Tokenizer(System.String str, System.String delim, bool returnDelims)
		{
			this.currentPosition = 0;
			// -1 means no position is cached from HasMoreTokens; NextToken then skips delimiters
			// itself.
			this.newPosition = -1;
			delimiterReturned = false;
			
			// No tokens exist on a null string.
			if (str == null)
				str = "";
			
			text = str;
			
			maxPosition = str.Length;
			
			delimiters = delim;
			returnDelimiters = returnDelims;
			
			// Precalculate this for faster parsing.
			this.FindMaxDelimiter();
		}
		
		/// <summary> Constructor. Accepts the String on which to parse, and a String containing the
		/// characters to be used as token delimiters.
		/// 
		/// </summary>
		/// <param name="str">The string to parse.
		/// </param>
		/// <param name="delim">The set of delimiters to use.  Each character in this String will be used as a
		/// delimiter to break the string into tokens.
		/// </param>
		internal Tokenizer(System.String str, System.String delim):this(str, delim, false)
		{
		}
		
		/// <summary> Returns the index of the first non-delimiter character starting at startPos.
		/// 
		/// </summary>
		private int SkipDelimiters(int startPos)
		{
			if (delimiters == null)
				throw new System.NullReferenceException();
			int position;
			// When delimiters are returned as tokens nothing is skipped, so the start position
			// comes back unchanged.
			for (position = startPos; (!returnDelimiters && position < this.maxPosition); position++)
			{
				char c = text[position];
				if (c > maxDelimiter || delimiters.IndexOf(c) < 0)
				{
					break;
				}
			}
			return position;
		}
		
		/// <summary> Returns the index of the end of the token starting at startPos
		/// 
		/// </summary>
		/// <returns> The index of the end of the current token
		/// 
		/// </returns>
		private int ScanToken(int startPos)
		{
			int position;
			for (position = startPos; position < this.maxPosition; position++)
			{
				char c = text[position];
				if (c <= maxDelimiter && delimiters.IndexOf(c) >= 0)
				{
					break;
				}
			}
			
			// If we are returning delimiters, return the delimiter as its
			// own token.
			if (returnDelimiters && startPos == position)
			{
				// Reached only when the token would be empty, so position is then below
				// maxPosition and text[position] is a delimiter.
				char c = text[position];
				if (c <= maxDelimiter && delimiters.IndexOf(c) >= 0)
				{
					// A single delimiter becomes its own one-character token.
					position++;
				}
			}
			return position;
		}
		
		/// <summary> Returns <tt>true</tt> if more tokens are available for retrieval.
		/// 
		/// </summary>
		/// <returns> <tt>true</tt> if the string contains more tokens; <tt>false</tt> if all tokens are
		/// exhausted.
		/// 
		/// </returns>
		internal bool HasMoreTokens()
		{
			// Caches the skipped position so the next NextToken call does not scan again.
			this.newPosition = this.SkipDelimiters(this.currentPosition);
			return this.newPosition < maxPosition;
		}
		
		/// <summary> Returns the next token.
		/// 
		/// </summary>
		/// <returns> Returns the next token.
		/// 
		/// </returns>
		internal System.String NextToken()
		{
			// Reuses the position cached by HasMoreTokens unless the last token was a delimiter.
			this.currentPosition = (this.newPosition >= 0 && !delimiterReturned)?this.newPosition:this.SkipDelimiters(this.currentPosition);
			delimiterReturned = false;
			this.newPosition = -1;
			if (this.currentPosition >= maxPosition)
			{
				// Calling NextToken past the last token throws a plain Exception.
				throw new System.Exception();
			}
			else
			{
				int start = this.currentPosition;
				this.currentPosition = this.ScanToken(this.currentPosition);
				return text.Substring(start, (this.currentPosition) - (start));
			}
		}
		
		/// <summary>
		/// Lets the tokenizer be used through the ListEnumerator interface.
		/// </summary>
		public override bool HasNext()
		{
			return this.HasMoreTokens();
		}
		
		public override System.Object Next()
		{
			return this.NextToken();
		}
	}
}
