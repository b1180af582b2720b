/*
 * Implements CEILING, which rounds a number up to a multiple of a significance. It returns Value
 * for non-numeric arguments and Number when the two have opposite signs.
 */
namespace QuadeRix
{
	using System;

	internal sealed class CeilingFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] number = new double[1];
			double[] significance = new double[1];

			if (!CellValueConverter.TryGetDouble(args[0], number, coerce))
			{
				result = ExcelError.Value;
			}
			else if (!CellValueConverter.TryGetDouble(args[1], significance, coerce))
			{
				result = ExcelError.Value;
			}
			else if ((number[0] < 0.0 && significance[0] > 0.0) || (significance[0] < 0.0 && number[0] > 0.0))
			{
				result = ExcelError.Number;
			}
			else
			{
				// Divides by the significance, rounds the quotient up and scales back: 2.5 with 1
				// gives 3, and -2.5 with -1 gives ceil(2.5) * -1 = -3.
				result = CellValueConverter.ToCellValue(Math.Ceiling(number[0] / significance[0]) * significance[0]);
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int result;
			result = 2;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result;
			result = 2;
			return result;
		}

		public override String GetName()
		{
			Object result;
			result = "CEILING";
			return result as String;
		}
	}
}
