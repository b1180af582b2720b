/*
 * Implements ATANH for one argument. It returns Value for non-numeric input, Number outside the
 * open interval (-1, 1), and otherwise the inverse hyperbolic tangent from a logarithm formula.
 */
namespace QuadeRix
{
	using System;

	internal sealed class AtanhFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] value = new double[1];

			if (!CellValueConverter.TryGetDouble(args[0], value, coerce))
			{
				result = ExcelError.Value;
			}
			else if (value[0] <= -1.0 || value[0] >= 1.0)
			{
				result = ExcelError.Number;
			}
			else
			{
				// Uses atanh(x) = ln((1 + x) / (1 - x)) / 2; for 0.5 the ratio is 3, giving ln 3 /
				// 2 ≈ 0.549.
				double ratio = (1.0 + value[0]) / (1.0 - value[0]);
				result = CellValueConverter.ToCellValue(Math.Log(ratio) / 2.0);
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
			result = "ATANH";
			return result as String;
		}
	}
}
