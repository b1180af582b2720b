/*
 * Evaluates ROUNDUP, which moves any cut digits away from zero. It uses the same scaling steps as
 * ROUNDDOWN with the floor and ceiling swapped.
 */
using System;

namespace FormulaEngine
{
	internal sealed class RoundUpFunction : SpreadsheetFunction
	{
		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			double[] number = new double[1];
			if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
			{
				return ErrorValue.InvalidValue;
			}
			int[] places = new int[1];
			if (!FormulaUtil.TryGetInt(args[1], places, flags.IsEnabled()))
			{
				return ErrorValue.InvalidValue;
			}
			double value = number[0];
			int digits = places[0];
			double scale = StatsMath.PowerOfTen(Math.Abs(digits));
			if (digits >= 0)
			{
				value *= scale;
			}
			else
			{
				value /= scale;
			}
			// Negatives take the floor and positives the ceiling, so both grow in size. With 0
			// digits, 1.2 gives 2 and -1.2 gives -2. With -2 digits, 120 scales to 1.2, rounds to
			// 2 and returns 200.
			if (value < 0.0)
			{
				value = StatsMath.FloorSafe(value);
			}
			else
			{
				value = StatsMath.CeilingSafe(value);
			}
			if (digits >= 0)
			{
				value /= scale;
			}
			else
			{
				value *= scale;
			}
			return FormulaUtil.ToValueOrError(value);
		}

		public override int MaxArgs()
		{
			int count = 2;
			return count;
		}

		public override int MinArgs()
		{
			int count = 2;
			return count;
		}

		public override string FunctionName()
		{
			string name = "ROUNDUP";
			return name;
		}
	}
}
