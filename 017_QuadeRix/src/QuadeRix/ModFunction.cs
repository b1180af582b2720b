/*
 * Implements MOD with floored division, returning Value for non-numeric arguments and DivZero for
 * a zero divisor. A nested class holds one As2Receiver field.
 */
namespace QuadeRix
{
	using System;

	internal sealed class ModFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] dividend = new double[1];
			double[] divisor = new double[1];

			if (!CellValueConverter.TryGetDouble(args[0], dividend, coerce))
			{
				result = ExcelError.Value;
			}
			else if (!CellValueConverter.TryGetDouble(args[1], divisor, coerce))
			{
				result = ExcelError.Value;
			}
			else if (divisor[0] == 0.0)
			{
				result = ExcelError.DivZero;
			}
			else
			{
				// Floored division gives the result the divisor's sign: MOD(-7, 3) is -7 - 3 *
				// floor(-2.33) = -7 + 9 = 2, and MOD(7, -3) is 7 - (-3) * (-3) = -2.
				result = dividend[0] - divisor[0] * Math.Floor(dividend[0] / divisor[0]);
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
			Object result = "MOD";
			return result as String;
		}

		internal sealed class Holder
		{
			internal As2Receiver Target;
		}
	}
}
