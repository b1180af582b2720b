/*
 * Implements FLOOR, which rounds a number down to a multiple of a significance. It returns Value
 * for non-numeric arguments, 0 when either argument is zero, and Number when the two have opposite
 * signs.
 */
namespace QuadeRix
{
	using System;

	internal sealed class FloorFunction : ScalarFunction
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
			else if (number[0] == 0.0 || significance[0] == 0.0)
			{
				result = 0.0;
			}
			else if ((number[0] < 0.0 && significance[0] > 0.0) || (significance[0] < 0.0 && number[0] > 0.0))
			{
				result = ExcelError.Number;
			}
			else
			{
				// Rounds the quotient down and scales back: 7 with 2 gives floor(3.5) * 2 = 6, and
				// -7 with -2 gives floor(3.5) * -2 = -6.
				result = Math.Floor(number[0] / significance[0]) * significance[0];
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int result = 2;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result = 2;
			return result;
		}

		public override String GetName()
		{
			Object result = "FLOOR";
			return (string)result;
		}
	}
}
