/*
 * Evaluates TAN on one argument in radians through Math.Tan, with ErrorValue.InvalidValue for an
 * unreadable argument.
 */
using System;

namespace FormulaEngine
{
	internal sealed class TanFunction : SpreadsheetFunction
	{
		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			double[] number = new double[1];
			object result;
			if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
			{
				result = ErrorValue.InvalidValue;
			}
			else
			{
				double value = number[0];
				// π / 2 has no exact double, so inputs near odd multiples of it give very large
				// finite values from Math.Tan rather than infinity.
				result = FormulaUtil.ToValueOrError(Math.Tan(value));
			}
			return result;
		}

		public override int MaxArgs()
		{
			int count = 1;
			return count;
		}

		public override int MinArgs()
		{
			int count = 1;
			return count;
		}

		public override string FunctionName()
		{
			string name = "TAN";
			return name;
		}
	}
}
