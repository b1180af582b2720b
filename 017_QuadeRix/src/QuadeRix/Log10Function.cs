/*
 * Implements LOG10 for one argument. It returns Value for non-numeric input, Number for zero or
 * negatives, and otherwise the base-10 logarithm.
 */
using System;

namespace QuadeRix
{
	internal sealed class Log10Function : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] value = new double[1];

			if (!CellValueConverter.TryGetDouble(args[0], value, coerce))
			{
				result = ExcelError.Value;
			}
			else if (value[0] <= 0)
			{
				result = ExcelError.Number;
			}
			else
			{
				// For example, 1000 gives 3 and 0.01 gives -2.
				result = CellValueConverter.ToCellValue(Math.Log10(value[0]));
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int result = 1;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result = 1;
			return result;
		}

		public override String GetName()
		{
			Object result = "LOG10";
			return result as String;
		}
	}
}
