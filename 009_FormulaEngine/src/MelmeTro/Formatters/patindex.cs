/*
 * Finds where a LIKE-style pattern first matches in a string and returns a 1-based position, or
 * "0" when there is no match. The pattern must start or end with %, and that % decides the
 * anchoring: a leading % alone anchors the match to the end of the text, a trailing % alone
 * anchors it to the start, and both leave it unanchored. Each underscore becomes a regex dot, then
 * the pattern is run as a .NET Regex with Singleline, so the dot also matches newlines.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;

using System.Text.RegularExpressions;


namespace MelmeTro.Formatters
{
	public class patindex : function, RSBFormatter {
		public string Info()
		{
			string sXML = @"<mirorel:info title='PATINDEX(pattern, expression)' desc='Returns the starting position of the first occurrence of a pattern in a specified expression. Returns zero if the pattern is not found.'>"+FSQLSTRING+@"<input name='pattern' desc='A character expression that contains the sequence to be found. The Wildcard character % can be used only at the start or end of the expression.' req='true'/><input name='expression' desc='Is an expression, typically a column that is searched for the specified pattern.' req='true'/><output desc='The starting position of the first occurrence of a pattern in a specified expression.' xs:type='int'/></mirorel:info>";
            return sXML;
		}
		public override string Format(String[] param)
		{
			// A null or empty pattern returns null.
			if (param[0] == null || param[0].Length <= 0) return null;
			string pattern = param[0];
			


			// Preprosssing the pattern based on rules
			bool bStartsWith = false, bEndsWith = false;

			// STARTS WITH
			if (pattern.StartsWith("%"))
				bStartsWith = true;


			// ENDS WITH
			if (pattern.EndsWith("%"))
				bEndsWith = true;

			// BOTH, STARTS WITH AND ENDS WITH
			if (bStartsWith && bEndsWith)
			{
				// Passes indices 1 and Length-1 to TextHelper.Slice to drop both % signs, and adds
				// no anchor.
				pattern = TextHelper.Slice(pattern, 1, pattern.Length - 1);
			}
			else if (bStartsWith && !bEndsWith)
			{
				// For example, "%lo" becomes "lo$". Matched against "hello" it finds index 3, and
				// the method returns "4".
				pattern = pattern.Substring(1) + "$";
			}
			else if (!bStartsWith && bEndsWith)
			{
				// For example, "he%" becomes "^he".
				pattern = "^" + pattern.Substring(0, pattern.Length - 1);
			}
			else
			{
				// A pattern with no % at either end returns "0" without searching.
				return "0";
			}

			TextBuilder b = new TextBuilder();
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				// Each underscore becomes ".", exactly one character.
				if (c == '_') { b.Append("."); } else { b.Append(c); }
			}
			// Characters other than underscore go into the Regex unchanged.
			pattern = b.Text();

			
			Regex re = new Regex(pattern, RegexOptions.Singleline);
			Match m = re.Match(param[1]);
			if (m.Success)
			{
				// Regex indexes are 0-based, so 1 is added for a 1-based position.
				return (m.Index + 1) + "";
			}
			else
			{
				return "0";
			}	
		}
	}
}
