/*
 * Evaluates SIN on one argument in radians through Math.Sin, with ErrorValue.InvalidValue for an
 * unreadable argument.
 */
using System;

namespace FormulaEngine
{
	internal sealed class SinFunction : SpreadsheetFunction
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
				// Math.Sin returns NaN for an infinite input, and that value still goes through
				// FormulaUtil.ToValueOrError.
				result = FormulaUtil.ToValueOrError(Math.Sin(number[0]));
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
			string name = "SIN";
			return name;
		}
	}
}
