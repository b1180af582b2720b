/*
 * Implements LEN for the formula engine by checking that there is exactly one argument and passing
 * it to a shared static getlength instance.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class LengthFormatter : function, RSBFormatter {
		/// <summary>
		/// Created once and shared by every LengthFormatter call.
		/// </summary>
		private static getlength getlengthOP = new getlength();

		public string Info()
		{
			string sXML = @"<mirorel:info title='LEN(string_expression)' desc='Returns the number of characters of the specified string expression.'>" + FSQLSTRING + @"<input name='string_expression' desc='The string expression to be evaluated.' req='true'/><output desc='The number of characters of the specified string expression.' xs:type='int'/></mirorel:info>";
            return sXML;
		}

		public override string Format(String[] param)
		{
			if (param.Length != 1)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts 1 valued parameter.");

			// The result, including what happens for null, is whatever getlength returns.
			return getlengthOP.Format(param[0]);
		}
	}
}
