/*
 * Implements REPLACE by checking for exactly three arguments and that none is null, then passing
 * them to a shared static replace instance.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class replace2 : function, RSBFormatter
	{
		/// <summary>
		/// Created once and shared by every replace2 call.
		/// </summary>
		private static replace replaceOP = new replace();

		public string Info()
		{
			string sXML = @"<mirorel:info title='REPLACE(string_expression, string_pattern, string_replacement)' desc='Replaces all occurrences of a specified string value with another string value.'>"+FSQLSTRING+@"<input name='string_expression' desc='The string expression to be searched. Can be of a character or binary data type.' req='true' /><input name='string_pattern' desc='The substring to be found. Cannot be an empty string.' req='true'/><input name='string_replacement' desc='The replacement string.' req='true'/><output desc='The new string.'/></mirorel:info>";
            return sXML;
		}
		public override string Format(String[] param)
		{
			// A null array is rejected here, before the Length check could throw a null reference
			// error.
			if (param == null || param.Length != 3)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts 3 valued parameter.");
		    // A null in any position returns null instead of calling replace.
		    if (param[0] == null || param[1] == null || param[2] == null)
			{
				return null;
			}


			// How an empty pattern is handled is left to replace.
			return replaceOP.Format(param[0], param[1], param[2]);
		}
	}
}
