/*
 * Implements LN, which returns the natural logarithm of its one argument, or the Value error when
 * the argument cannot be read as a number.
 */
using System;

namespace QuadeRix
{
	internal sealed class LnFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] value = new double[1];

			if (!CellValueConverter.TryGetDouble(args[0], value, coerce))
			{
				result = ExcelError.Value;
			}
			else
			{
				// No domain check precedes the call: Math.Log returns negative infinity for 0 and
				// NaN for negatives, and these go to ToCellValue as they are.
				result = CellValueConverter.ToCellValue(Math.Log(value[0]));
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int result;
			result = 1;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result;
			result = 1;
			return result;
		}

		public override String GetName()
		{
			Object result;
			result = "LN";
			return result as String;
		}
	}
}
