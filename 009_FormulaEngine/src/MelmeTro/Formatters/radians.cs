/*
 * Converts a degree value to radians by parsing the first argument as a double and multiplying it
 * by pi/180 through NumericHelper.
 */
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class radians : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='RADIANS ( numeric_expression )' desc='Returns radians when a numeric expression, in degrees, is entered.'>"+FSQLMATH+@"<input name='float_expression' desc='An expression of the exact numeric or approximate numeric data type category, except for the bit data type.' required='true' /><output desc='The value in radians.' xs:type='double'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			// Only a missing argument is rejected. Arguments after the first are ignored.
			if (param.Length < 1)
				throw new RSBException("RADIANS", "Formatter accepts 1 valued parameter.");

			// Getting the first argument
			double[] pDouble = new double[1];
			if (!NumericHelper.TryParseDouble(param[0], pDouble))
			{
				NumericHelper.ThrowCastToNumber("RADIANS", param[0]);
			}
			
			// For example, "180" gives about 3.14159.
			return NumericHelper.RadiansFromDegrees(pDouble[0]) + "";
		}
	}
}
