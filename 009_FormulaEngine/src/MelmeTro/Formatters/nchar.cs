/*
 * Turns an integer code into a one-character string. For example, "65" gives "A".
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class nchar : function, RSBFormatter {
		public string Info()
		{
			string sXML = @"<mirorel:info title='NCHAR(integer_expression)' desc='Returns the Unicode character with the specified integer code, as defined by the Unicode standard.'>"+FSQLSTRING+@"<input name='integer_expression' desc='An integer from 0 through 255. ' req=true/><output desc='The Unicode character specified by the parameter.'/></mirorel:info>";
            return sXML;
		}
		public override string Format(String[] param)
		{
			if (param.Length != 1)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts 1 valued parameter.");


			// A null argument returns a string holding the single character U+0000, not null.
			if (param[0] == null) return '\0' + "";

			// Getting the ascii code
			int code = -1;
			try
			{
				// A parse failure is swallowed and leaves code at -1, so the range check below
				// returns null.
				code = Int32.Parse(param[0]);
			}
			catch (Exception) { }

			// Accepts the full UTF-16 code unit range, 0 to 65535. Values outside it give null.
			if (code < 0 || code > 65535) return null;

			return ((char)code) + "";
		}
	}
}
