/*
 * Returns the first N characters of a string, where N is given as an integer string. A count
 * larger than the string returns the whole string.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class LeftFormatter : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='LEFT ( character_expression , integer_expression )' desc='Returns the left part of a character string with the specified number of characters.'>"+FSQLSTRING+@"<input name='character_expression' desc='A character expression.' required='true' /><input name='integer_expression' desc='A positive integer that specifies how many characters of the character_expression will be returned.' required='true' /><output desc='The substring.'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			if (param.Length != 2)
				throw new RSBException("left", "Formatter accepts 2 valued parameter.");

			// A null string returns null before the count is checked.
			if (param[0] == null) return null;
			string str = param[0];
			

			// Stting the integer
			int position = -1;
			try
			{
				// If the count is not an integer, the parse error is swallowed and position stays
				// -1, so the check below throws the "positive number" error.
				position = Int32.Parse(param[1]);
			}
			catch (Exception) { }

			if (position < 0) throw new RSBException("left", "You must provide a positive number for count.");


			// Calculating the length
			return str.Substring(0, System.Math.Min(str.Length, position));
		}
	}
}
