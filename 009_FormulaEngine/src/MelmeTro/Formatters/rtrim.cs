/*
 * Implements RTRIM by checking that there is exactly one argument and passing it to a shared
 * static trimend instance, which produces the result.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class rtrim : function, RSBFormatter
	{
		/// <summary>
		/// Created once and shared by every rtrim call.
		/// </summary>
		private static trimend trimendOP = new trimend();

		public string Info()
		{
			string sXML = @"<mirorel:info title='RTRIM(character_expression)' desc='Returns a character expression after it removes trailing blanks.'>"+FSQLSTRING+@"<input name='character_expression' desc='A character expression.' req='true'/><output desc='A character expression with no trailing blanks.'/></mirorel:info>";
            return sXML;
		}

		public override String Format(String[] param)
		{
			if (param.Length != 1)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts 1 valued parameter.");


			// Null handling and which characters count as blanks are left to trimend.
			return trimendOP.Format(param[0]);
		}
	}
}
