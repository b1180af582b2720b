/*
 * Raises one number string to the power of another, using Math.Pow and formatting the result as a
 * string.
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class power : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='POWER ( float_expression , y )' desc='Returns the value of the specified expression to the specified power.'>"+FSQLMATH+@"<input name='float_expression' desc='An expression of type float.' required='true' /><input name='y' desc='The power to which to raise float_expression.' required='true' /><output desc='The value of the specified expression to the specified power.' xs:type='double'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			if (param.Length != 2)
				throw new RSBException("POWER", "Formatter accepts 2 valued parameter.");

			
			// Getting the first argument
			double[] pDouble = new double[1];
			if (!NumericHelper.TryParseDouble(param[0], pDouble))
			{
				NumericHelper.ThrowCastToNumber("POWER", param[0]);
			}

			// Saved before pDouble is reused for the exponent.
			double arg1 = pDouble[0];
			if (!NumericHelper.TryParseDouble(param[1], pDouble))
			{
				NumericHelper.ThrowCastToNumber("POWER", param[1]);
			}
			// A parse failure on either argument throws before Math.Pow is reached.
			double arg2 = pDouble[0];


			// Calculating power
			return Math.Pow(arg1, arg2) + "";
		}
	}
}
