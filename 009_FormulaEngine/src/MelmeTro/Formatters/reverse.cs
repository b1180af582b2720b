/*
 * Reverses a string using TextBuilder. A null argument returns null.
 */
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class reverse : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='REVERSE ( string_expression )' desc='Returns the reverse order of a string value.'>"+FSQLSTRING+@"<input name='string_expression' desc='A character expression.' required='true' /><output desc='The reversed string.'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			if (param.Length != 1)
				throw new RSBException("reverse", "Formatter accepts 1 valued parameter.");

			// The null check comes before the TextBuilder is built from the string.
			if (param[0] == null) return null;
			TextBuilder sb = new TextBuilder(param[0]);


			// The exact reversal is done by TextBuilder.Reversed.
			return sb.Reversed().Text();
		}
	}
}
