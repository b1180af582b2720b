/*
 * Returns the logarithm of a number string, using the natural base by default or an optional
 * second argument as the base. Any arguments after the second are ignored.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class LogFormatter : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='LOG ( float_expression [, base ] )' desc='Returns the natural logarithm of the specified float expression.'>"+FSQLMATH+@"<input name='float_expression' desc='An expression of a float.' required='true' /><input name='base' desc='Optional integer argument that sets the base for the logarithm.'/><output desc='The natural logarithm.' xs:type='double'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			if (param.Length < 1)
				throw new RSBException("LOG", "Formatter accepts at least 1 valued parameter.");


			// Getting the first argument
			double[] pDouble = new double[1];
			if (!NumericHelper.TryParseDouble(param[0], pDouble))
			{
				NumericHelper.ThrowCastToNumber("LOG", param[0]);
			}

			// Copied out before pDouble is reused for the base, which overwrites element 0.
			double arg1 = pDouble[0];

			// Base of the logarithm
			double baseNumber = Math.E;

			// The base is parsed as a double, although the description calls it an integer. So
			// "2.5" is accepted.
			if (param.Length > 1)
			{
				if (!NumericHelper.TryParseDouble(param[1], pDouble))
				{
					NumericHelper.ThrowCastToNumber("LOG", param[1]);
				}
				baseNumber = pDouble[0];
			}

			// Uses the change-of-base rule ln(x)/ln(b). For example, "8" with base "2" gives ln 8
			// / ln 2, about 3.
			return (Math.Log(arg1) / Math.Log(baseNumber)) + "";
		}
	}
}
