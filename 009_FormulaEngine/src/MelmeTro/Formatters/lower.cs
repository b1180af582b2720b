/*
 * Converts a string to lowercase. A null argument gives back null.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class lower : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='LOWER ( character_expression )' desc='Returns a character expression with uppercase character data converted to lowercase.'>"+FSQLSTRING+@"<input name='character_expression' desc='A character expression.' required='true' /><output desc='The string in all lowercase.'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			if (param.Length != 1)
				throw new RSBException("lower", "Formatter accepts 1 valued parameter.");


			// Returns null before the call, because calling ToLower on null would throw.
			if (param[0] == null) return null;
			// ToLower uses the current culture's casing rules.
			return param[0].ToLower();
		}
	}
}
