/*
 * Implements LTRIM by checking that there is exactly one argument and passing it to a shared
 * static trimstart instance, which produces the result.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class ltrim : function, RSBFormatter {
		/// <summary>
		/// Created once and shared by every ltrim call.
		/// </summary>
		private static trimstart trimstartOP = new trimstart();

		public string Info()
		{
			string sXML = @"<mirorel:info title='LTRIM(character_expression)' desc='Returns a character expression after it removes leading blanks.'>"+Core.FSTRINGNS+@"<input name='character_expression' desc='A character expression.' req='true'/><output desc='A character expression with no leading blanks.'/></mirorel:info>";
            return sXML;
		}
		public override String Format(String[] param)
		{
			if (param.Length != 1)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts 1 valued parameter.");


			// Null handling and which characters count as blanks are left to trimstart.
			return trimstartOP.Format(param[0]);
		}
	}
}
