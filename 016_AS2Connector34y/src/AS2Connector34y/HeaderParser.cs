/*
 * Splits an address-list header value into entries and keeps them in a SegmentArrayList of
 * NamedToken items tagged by an integer position. CollectHeaders drops each token already carrying
 * position h. It then pulls entries one MoveNext call at a time and appends each as a token built
 * from its display name and address. JoinValues joins the Describe text of the tokens with a given
 * position. The cursor lives in the position struct, so a parser walks its string only once.
 */
using System;
using System.Collections;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
	// Email Headers Parser
	internal sealed class HeaderParser
	{
		private char[] chars = null;
		private string name = "";
		private string value = "";
		/// <summary>
		/// Start is the scanner state (0 between entries, 1 reading a display name or bare address,
		/// 2 after '&lt;'); End is the read cursor and Index the character count.
		/// </summary>
		private GetTaskCommand.PositionState position;
		
		#region Public methods
		public static void CollectHeaders(SegmentArrayList a, string d, int h) {
			// Remove the given headers
			for (int i = a.CountItems() - 1; i >= 0; i--) {
				// Walking backwards keeps the remaining indices valid after each DeleteAt.
				if (((NamedToken)a.Get(i)).GetPosition() == h) {
					a.DeleteAt(i);
				}
			}
			
			HeaderParser t = new HeaderParser(d);
			
			while (t.MoveNext()) {
				AdapterInfo.w<object, ArrayList>(a, new NamedToken(t.GetValue(), t.GetName(), "", h), 7, 116);
			}
		}
		
		public static String JoinValues(SegmentArrayList a, int d)
		{
		    // Get all header values for the given header
		    TextBuffer e = new TextBuffer();
		    for (int i = 0; i < a.CountItems(); i++)
		    {
		        object header = a.GetAt(i);
		        if ((header as NamedToken).GetPosition() == d)
		        {
		            if (e.Capacity() > 0)
		            {
		                e.AppendText(", ");
		            }
		            e.AppendText(((NamedToken)header).Describe());
		        }
		    }

		    return e.ToText() as string;
		}
		#endregion
		
		#region Public constructors
		internal HeaderParser (string a) {
			this.position.Start = 0;
			this.position.End = 0;
			this.position.Index = 0;
			this.chars = FlaggedEnvelope.ToCharBuffer<string>(a, 291, '\u0175');
			this.position.Index = this.chars.Length;
		}
		#endregion
			
		#region Member privates
		/// <summary>
		/// Returns one entry per call, with the display name in value and the address in name.
		/// Trace for "Bob"&lt;b@x&gt;,c@y, assuming CharClassifier.d returns false for each
		/// character. The first call takes "Bob" as value, with quotes trimmed, when '&lt;'
		/// arrives, and the ',' ends it with name b@x. The second reaches the end and takes c@y
		/// with an empty value. The third returns false.
		/// </summary>
		public bool MoveNext()
		{
		    if (position.End == position.Index)
		        return false;

		    value = name = "";
		    int num = position.End, num2 = position.End;
		    bool flag = false;
		    while (position.End < position.Index) {
		        char c = chars[position.End++];

		        if (CharClassifier.d(c, 471, 420))
		            continue;

		        if (position.Start == 0) { // Start of an entry
		            if (c == ',' || c == ';')
		                continue;
		            num = position.End - 1;
		            position.Start = 1;
		        }

		        if (position.Start == 1) { // Read the display name or the address
		            if (c == '<' && num2 > num && !flag) {
		                if (chars[num] == '"')
		                    ++num;
		                if (chars[num2-1] == '"')
		                    --num2;
		                value = new string(chars, num, num2-num);
		                num = position.End - 1;
		                position.Start = 2;
		            } else if (!CharClassifier.d(c, 592, 547)) {
		                if (c == '"') 
		                    flag=!flag;

		                // A comma inside double quotes does not end the entry, but a semicolon
		                // does; a backslash inside quotes skips the next character.
		                if ((!flag && c == ',') || c == ';') {
		                    if (chars[num] == '<') 
		                        ++num;
		                    if (chars[num2-1] == '>')
		                        --num2;
		                    name = new string(chars, num, num2-num);
		                    position.Start = 0;
		                    return true;
		                }
		                if (c == '\\' && flag && position.End < position.Index)
		                    ++position.End;
		            }
		            num2 = position.End;
		        } else if (position.Start == 2) { // Read the address after '<'
		            if (!CharClassifier.d(c, 945, 962) && (c == ',' || c == ';')) {
		                if (chars[num] == '<') 
		                    ++num;
		                if (chars[num2-1] == '>')
		                    --num2;
		                name = new string(chars, num, num2-num);
		                position.Start = 0;
		                return true;
		            }
		            num2 = position.End;
		        }
		    }

            // Input ending without a separator still yields its last entry here, with the angle
            // brackets trimmed the same way.
            if (num != num2) {
	            if (chars[num] == '<') 
		            ++num;
	            if (chars[num2-1] == '>')
		            --num2;
	            name = new string(chars, num, num2-num);
            }

            return num!=num2;
        }

	    public string GetName() {
	        return name;
	    }

	    public string GetValue() {
	        return value;
	    }
		#endregion
	}
}
