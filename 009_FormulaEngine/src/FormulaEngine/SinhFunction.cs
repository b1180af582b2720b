/*
 * Evaluates SINH on one argument through Math.Sinh, with ErrorValue.InvalidValue for an unreadable
 * argument.
 */
using System;

namespace FormulaEngine
{
	internal sealed class SinhFunction : SpreadsheetFunction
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
				// Math.Sinh overflows to positive or negative infinity for large inputs such as
				// 1000 or -1000, and that result still goes through ToValueOrError.
				result = FormulaUtil.ToValueOrError(Math.Sinh(value));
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
			string name = "SINH";
			return name;
		}
	}
}
