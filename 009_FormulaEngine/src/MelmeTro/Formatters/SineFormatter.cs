/*
 * Returns the sine of a number string, treating the number as radians and formatting the result as
 * a string.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class SineFormatter : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='SIN ( float_expression )' desc='Returns the trigonometric sine of the specified angle, in radians.'>"+FSQLMATH+@"<input name='float_expression' desc='An expression of type float.' required='true' /><output desc='The trigonometric sine.' xs:type='double'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			if (param.Length != 1)
				throw new RSBException("SIN", "Formatter accepts 1 valued parameter.");

			// Getting the float
			double[] pDouble = new double[1];
			// If the parse fails, ThrowCastToNumber throws, and the exception names SIN as its
			// source.
			if (!NumericHelper.TryParseDouble(param[0], pDouble))
			{
				NumericHelper.ThrowCastToNumber("SIN", param[0]);
			}

			// No conversion is applied, so a degree value must go through RADIANS first. For
			// example, "0" gives "0".
			return Math.Sin(pDouble[0]) + "";
		}
	}
}
