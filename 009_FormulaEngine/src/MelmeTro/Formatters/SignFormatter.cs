/*
 * Maps a number string to "-1", "0" or "1" by comparing it with zero after parsing it as a double.
 */
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class SignFormatter : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='SIGN ( numeric_expression )' desc='Returns the positive (+1), zero (0), or negative (-1) sign of the specified expression.'>"+FSQLMATH+@"<input name='numeric_expression' desc='An expression of the exact numeric or approximate numeric data type category, except for the bit data type.' required='true' /><output desc='The positive (1), zero (0), or negative (-1).' xs:type='int'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			// Exactly one argument is required.
			if (param.Length != 1)
				throw new RSBException("SIGN", "Formatter accepts 1 valued parameter.");

			// Getting the first argument
			double[] pDouble = new double[1];
			if (!NumericHelper.TryParseDouble(param[0], pDouble))
			{
				NumericHelper.ThrowCastToNumber("SIGN", param[0]);
			}

			// The comparison is exact, so any nonzero value, however small, gives "1" or "-1".
			// Negative zero compares equal to 0 and gives "0".
			if (pDouble[0] == 0) return "0";
			if (pDouble[0] < 0) return "-1";
			return "1";
		}
	}
}
