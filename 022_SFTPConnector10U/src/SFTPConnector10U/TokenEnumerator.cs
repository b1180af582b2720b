/*
 * Splits a string into tokens separated by any character in delimiters. Tokens are exposed through
 * HasMoreTokens and ReadToken, and through the inherited HasNext and NextItem pair. offset marks
 * where scanning resumes. HasMoreTokens stores the start of the next token in nextPosition, and
 * the following ReadToken reuses it. When ignoreCase is true, delimiters are not skipped, and each
 * one comes back as a one-character token.
 */
using System;

namespace SFTPConnector10U
{
	internal sealed class TokenEnumerator : ItemEnumerator
	{
		/// <summary>
		/// -1 means no token start is cached. ReadToken resets it to -1 after each read.
		/// </summary>
		private int nextPosition;
		private int length;
		private string text;
		private bool delimitersChanged;
		/// <summary>
		/// No character above this value can be a delimiter, so the scans skip the search in
		/// delimiters for such characters. For " ,;" it is ';'.
		/// </summary>
		private char maxDelimiter;
		private void ComputeMaxDelimiter()
		{
			if (delimiters == null)
			{
				maxDelimiter = '\0';
				return;
			}
			
			char max = '\0';
			
			for (int index = 0; index < HttpFileReceiver.GetStringLength<string>(delimiters, 237, '\u00B8'); index++)
			{
				char delimiter = SocketChannelBase.ReadCharAt<string>(delimiters, index, '\u0290', 710);
				
				if (max < delimiter)
				{
					max = delimiter;
				}
			}
			
			maxDelimiter = max;
		}
		internal TokenEnumerator(string text, string delimiters, bool ignoreCase)
		{
			offset = 0;
			nextPosition = -1;
			delimitersChanged = false;
			
			// A null text is treated as an empty string, so HasMoreTokens is simply false.
			if (text == null)
			{
				text = "";
			}
			
			this.text = text;
			
			length = HttpFileReceiver.GetStringLength<string>(text, 345, '\u010C');
			
			this.delimiters = delimiters;
			
			this.ignoreCase = ignoreCase;
			
			this.ComputeMaxDelimiter();
		}
		internal TokenEnumerator(string text, string delimiters)
		: this(text, delimiters, false)
		{
		}
		private int SkipDelimiters(int start)
		{
			if (delimiters == null)
			{
				// Delimiters must be set before tokens are requested; a null set throws here.
				throw new System.NullReferenceException();
			}
			
			int position = start;
			
			// With ignoreCase true, the loop never runs and start is returned unchanged, so a
			// delimiter at start is left for ScanToken to return as a token.
			while (!ignoreCase && position < length)
			{
				char current = SocketChannelBase.ReadCharAt<string>(text, position, '\u027F', 553);
				
				if (!(current <= maxDelimiter && CharFinder.j<string>(delimiters, current, 912, 969) >= 0))
				{
					break;
				}
				
				position++;
			}
			
			return position;
		}
		private int ScanToken(int start)
		{
			int position = start;
			
			while (position < length)
			{
				char current = SocketChannelBase.ReadCharAt<string>(text, position, '\u0174', 290);
				
				if (current <= maxDelimiter && CharFinder.j<string>(delimiters, current, 345, 256) >= 0)
				{
					break;
				}
				
				position++;
			}
			
			// Reached only with start < length, because ReadToken checks offset first. Example:
			// "a,b" with "," and ignoreCase true yields "a", "," and "b"; with ignoreCase false it
			// yields "a" and "b".
			if (ignoreCase && start == position)
			{
				char current = SocketChannelBase.ReadCharAt<string>(text, position, '\u0357', 769);
				
				if (current <= maxDelimiter && CharFinder.j<string>(delimiters, current, 148, 205) >= 0)
				{
					position++;
				}
			}
			
			return position;
		}
		internal bool HasMoreTokens()
		{
			// Moves nextPosition but not offset, so repeated calls read no token.
			nextPosition = this.SkipDelimiters(offset);
			
			bool hasMore = nextPosition < length;
			
			return hasMore;
		}
		internal string ReadToken()
		{
			// Uses the start cached by HasMoreTokens when there is one, and skips delimiters
			// itself otherwise. Example: "  ab  cd" with " " gives offset 2 and token "ab" ending
			// at 4, then offset 6 and "cd" ending at 8.
			offset = nextPosition >= 0 && !delimitersChanged ? nextPosition : this.SkipDelimiters(offset);
			
			delimitersChanged = false;
			
			nextPosition = -1;
			
			if (offset >= length)
			{
				// Reading past the last token throws a plain Exception, unlike the base class's
				// NoMoreElementsException.
				throw new System.Exception();
			}
			
			int start = offset;
			
			offset = this.ScanToken(offset);
			
			System.IComparable token = ContentInfosSerializer.ExtractSubstring<string>(text, start, offset - start, 815, '\u0358');
			
			return (string)(object)token;
		}
		public override bool HasNext()
		{
			bool hasNext = this.HasMoreTokens();
			
			return hasNext;
		}
		public override object NextItem()
		{
			object item = this.ReadToken();
			
			return item;
		}
		/// <summary>
		/// Plain holder with no behavior; its fields start as 0 and null.
		/// </summary>
		internal sealed class ParsedFields
		{
			internal int id;
			internal string name;
			internal string value;
			internal string label;
			internal string prefix;
			internal string suffix;
			internal string comment;
			internal ParsedFields()
			{
			}
		}
	}
}
