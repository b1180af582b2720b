/*
 * Returns the base-10 logarithm of a number string, formatted as a string. Only the first argument
 * is read, and any others are ignored.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class Log10Formatter : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='LOG10 ( float_expression )' desc='Returns the base-10 logarithm of the specified float expression.'>"+FSQLMATH+@"<input name='float_expression' desc='An expression of type float.' required='true' /><output desc='The base-10 logarithm of the specified float expression.' xs:type='double'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			if (param.Length < 1)
				throw new RSBException("LOG10", "Formatter accepts at least 1 valued parameter.");

			// Getting the first argument
			double[] pDouble = new double[1];
			// ThrowCastToNumber always throws, so pDouble[0] is read only after a successful
			// parse.
			if (!NumericHelper.TryParseDouble(param[0], pDouble))
			{
				NumericHelper.ThrowCastToNumber("LOG10", param[0]);
			}


			// Concatenating with "" uses double.ToString, so 1000 gives "3", and 0 gives negative
			// infinity in its string form.
			return Math.Log10(pDouble[0]) + "";
		}
	}
}
