/*
 * Walks a ready-made collection of regular expression matches over one input string and rebuilds
 * that string with every match replaced. MoveNext advances an index into the collection and
 * records a segment that runs from the previous resume position to a value taken from the current
 * match, plus a new resume position. ReadSegment, WriteMatch and CurrentText read that state, and
 * WriteAll strings them together between calls to Reset.
 */
using System;

namespace AS2Connector34y
{
	internal sealed class MatchReader
	{
		private System.Text.RegularExpressions.MatchCollection matches;

		private System.Text.RegularExpressions.Match currentMatch;

		private int position;

		private int nextIndex;

		private int segmentEnd;

		private int segmentStart;

		private bool hasMatch;

		private string text;

		public MatchReader(string input, System.Text.RegularExpressions.MatchCollection matchCollection)
		{
			matches = null;
			int num = 0;
			nextIndex = num;
			currentMatch = null;
			int num2 = 0;
			segmentEnd = num2;
			position = 0;
			int num3 = 0;
			segmentStart = num3;
			bool flag = false;
			hasMatch = flag;
			object o = "";
			text = (string)o;
			IConvertible convertible = input;
			text = convertible as string;
			matches = matchCollection;
			// Reset must come after matches is set, because its MoveNext reads matches; with a
			// null collection every position stays 0 and hasMatch stays false.
			Reset();
		}

		/// <summary>
		/// Returns the flag Reset stores from its first MoveNext; MoveNext never updates it.
		/// </summary>
		public bool AtEnd()
		{
			bool result = hasMatch;
			return result;
		}

		public bool MoveNext()
		{
			bool result = false;
			bool flag = matches == null;
			if (!flag)
			{
				result = nextIndex < As2Session.CountMatches<System.Text.RegularExpressions.MatchCollection>(matches, 'ç', 158);
				flag = !result;
				if (!flag)
				{
					// The post-increment reads the match at the current index before advancing, so
					// nextIndex counts the matches already consumed.
					currentMatch = MiscHelpers.GetMatchAt<System.Text.RegularExpressions.MatchCollection>(matches, nextIndex++, 'Ǵ', 'Ƅ');
					// segmentStart takes the resume position before it is overwritten, so segments
					// chain one after another, starting from 0 after Reset.
					segmentStart = position;
					segmentEnd = Verifier.X<System.Text.RegularExpressions.Capture>(currentMatch, 420, 396);
					position = segmentEnd + StringLocator.D<System.Text.RegularExpressions.Capture>(currentMatch, 269, 302);
				}
				else
				{
					// Only currentMatch is cleared; position keeps the value from the last
					// successful call, which CurrentText then reads.
					currentMatch = null;
				}
			}
			return result;
		}

		public string GetGroupValue(int index)
		{
			object result = PartnerConfigOperation2.GetGroup<System.Text.RegularExpressions.GroupCollection>(HmacSha256.N<System.Text.RegularExpressions.Match>(currentMatch, 714, '˘'), index, 313, 291).Value;
			return result as string;
		}

		public void Reset()
		{
			nextIndex = 0;
			currentMatch = null;
			segmentEnd = 0;
			position = 0;
			segmentStart = 0;
			hasMatch = MoveNext();
		}

		public string ReadSegment()
		{
			IComparable comparable = CertificateCodec.SliceString(text, segmentStart, segmentEnd);
			return (string)((object)comparable);
		}

		public void WriteMatch(TextBuffer buffer, string replacement)
		{
			buffer.AppendText(PartnerConfigBase.GetMatchResult<string, System.Text.RegularExpressions.Match>(currentMatch, replacement, 'ɺ', 'Ɋ'));
		}

		public string CurrentText()
		{
			object result = CertificateCodec.SkipChars(text, position);
			return result as string;
		}

		public void WriteAll(TextBuffer buffer, string replacement)
		{
			Reset();
			// hasMatch only decides whether the loop runs at all; the break on a failed MoveNext
			// is what ends it.
			while (hasMatch)
			{
				// Writes the text before the current match, then the match's replacement.
				buffer.AppendText(ReadSegment());
				WriteMatch(buffer, replacement);
				bool flag = MoveNext();
				if (!flag)
				{
					break;
				}
			}
			buffer.AppendText(CurrentText());
			// The closing Reset selects the first match again, so a second WriteAll gives the same
			// output.
			Reset();
		}

		public string Render(string replacement)
		{
			object obj = new TextBuffer();
			WriteAll((TextBuffer)obj, replacement);
			IConvertible convertible = ((TextBuffer)obj).ToText();
			return (string)((object)convertible);
		}
	}
}
