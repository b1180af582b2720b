/*
 * Breaks a string into lines no wider than a given width and joins them with a break string.
 * Format reads the width, break, cut flag and break pattern from the parameters by position. With
 * an empty pattern it slices fixed-width chunks; otherwise it splits at the last pattern match
 * inside each width-sized window. Text that cannot be split stays in aval and is appended after
 * the loop.
 */
using System;
using System.Text.RegularExpressions;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class wordwrap : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string info = "<rsb:info " +
				"title='[rss:attr | wordwrap([integer_width][, break][, cut][, wrapexp])]' " +
				"desc='Wraps a string to a given number of characters.'>" +
				"<ns prefix=String         name=http://www.vendor.example/formatters/string />" + 
				"<input name='width' desc='The optional number of characters at which the string will be wrapped.' default='75'/>" +
				"<input name='break' desc='The optional break parameter to be used to break the line.' default='\\n' />" +
				"<input name='cut' desc='The optional boolean value that specifies whether to wrap the string at or before the specified width. Default is false.' default='false' values='true,false' />" +
				"<input name='wrapexp' desc='The optional regex expression to be used as a breakable characters.  Default is space.' default=' '/>" +
				"<output desc='Wraps a string to a given number of characters using a string break character.'/>" +
				"</rsb:info>";

			return info;
		}

		public override string Format(string aval, string[] param)
		{
			int width = 75;
			string strbreak = "\n";
			bool cut = false;
			string regexp = " "; // space used

			if(param != null)
			{
				if(param.Length > 0)
					width = Int32Val(param[0], width);

				if(param.Length > 1)
					strbreak = param[1];

				if(param.Length > 2)
					cut = BooleanVal(param[2], cut);

				if(param.Length > 3)
					regexp = param[3];
			}

			// Widths below 1 are raised to 1, so each fixed-width chunk takes at least one
			// character and that loop always shrinks aval.
			if(width < 1)
				width = 1;

			if(width >= aval.Length)
				return aval;
			
			// An empty break string leaves nothing to join lines with, so the input comes back as
			// it is.
			if(String.IsNullOrEmpty(strbreak))
				return aval;

			System.Text.StringBuilder sbuf = new System.Text.StringBuilder();

			if(String.IsNullOrEmpty(regexp))
			{
				// Example: 'abcdefg' with width 3 emits 'abc' and 'def' here, and the remaining
				// 'g' is added after the loop, giving three pieces joined by the break.
				while(aval.Length > width) 
				{
					// The break goes before every piece except the first, so the output never
					// starts with a break.
					if(sbuf.Length > 0) 
					{
						sbuf.Append(strbreak);
					}
					sbuf.Append(aval.Substring(0, width));
					aval = aval.Substring(width);
				}
			}
			else // has sub expression
			{
				Regex regex = new Regex(regexp, RegexOptions.Compiled);

				while(aval.Length > width) 
				{
					// test if we have a break already
					int foundAt = -1;
					// Only the first width characters are searched, and walking NextMatch leaves
					// foundAt at the last match, the latest point where the line can end. For 'the
					// quick brown' with width 10, matches at 3 and 9 give foundAt 9, so 'the
					// quick' is emitted.
					Match m = regex.Match(aval.Substring(0, width));
					while(m.Success)
					{
						foundAt = m.Index;
						m = m.NextMatch();
					}

					if(foundAt == 0)
					{
						// A match at index 0 means the window starts with a break character, which
						// is dropped without emitting an empty line.
						aval = EncodingHelper.GetToken(aval, 1);
					}
					else if(foundAt > 0)
					{
						if(sbuf.Length > 0) 
						{
							sbuf.Append(strbreak);
						}
					
						sbuf.Append(aval.Substring(0, foundAt));
						aval = EncodingHelper.GetToken(aval, foundAt + 1);
					}
					else if(cut)
					{
						if(sbuf.Length > 0) 
						{
							sbuf.Append(strbreak);
						}

						sbuf.Append(aval.Substring(0, width));
						aval = EncodingHelper.GetToken(aval, width);
					}
					else
					{
						// Without cut, the first match anywhere in the rest lets an overlong word
						// be emitted whole on its own line.
						m = regex.Match(aval);
						foundAt = m.Success ? m.Index : -1;

						if(foundAt > 0)
						{
							if(sbuf.Length > 0) 
							{
								sbuf.Append(strbreak);
							}
					
							sbuf.Append(aval.Substring(0, foundAt));
							aval = EncodingHelper.GetToken(aval, foundAt + 1);
						}
						else
						{
							// No usable break remains, so the loop stops and the rest is appended
							// unbroken below.
							break;
						}
					}
				}
			}

			// Whatever is left
			if(aval.Length > 0) 
			{
				if(sbuf.Length > 0) 
				{
					sbuf.Append(strbreak);
				}
					
				sbuf.Append(aval);
			}

			return sbuf.ToString();
		}
	}
}
