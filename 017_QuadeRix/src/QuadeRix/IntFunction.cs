/*
 * Implements INT, which returns the floor of its one numeric argument, or the Value error when the
 * argument cannot be read as a number.
 */
using System;

namespace QuadeRix
{
	internal sealed class IntFunction : ScalarFunction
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
				// Math.Floor rounds toward negative infinity, so 3.7 gives 3 but -3.2 gives -4,
				// not -3.
				result = CellValueConverter.ToCellValue(Math.Floor(value[0]));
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
			result = "INT";
			return result as String;
		}
	}
}
