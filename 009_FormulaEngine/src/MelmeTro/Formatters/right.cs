/*
 * Returns the last N characters of a string, using TextHelper.Slice from Length-N to Length.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class right : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='RIGHT ( character_expression , integer_expression )' desc='Returns the right part of a character string with the specified number of characters.'>"+FSQLSTRING+@"<input name='character_expression' desc='A character expression.' required='true' /><input name='integer_expression' desc='A positive integer that specifies how many characters of the character_expression will be returned.' required='true' /><output desc='The substring.'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			if (param.Length != 2)
				throw new RSBException("left", "Formatter accepts 2 valued parameter.");

			// A null string returns null before the count is parsed.
			if (param[0] == null) return null;
			string str = param[0];
			

			// Stting the integer
			int position = -1;
			try
			{
				// If the parse fails, position stays -1, so the check below throws.
				position = Int32.Parse(param[1]);
			}
			catch (Exception) { }

			if (position < 0) throw new RSBException("right", "You must provide a positive number for count.");


			// Calculating the length
			return TextHelper.Slice(str, Math.Max(0, str.Length - position), str.Length);
		}
	}
}
