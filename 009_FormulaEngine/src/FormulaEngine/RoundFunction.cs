/*
 * Evaluates ROUND with the same steps as ROUNDDOWN: scale, round at the scaled position, scale
 * back. A half at that position moves away from zero.
 */
using System;

namespace FormulaEngine
{
	internal sealed class RoundFunction : SpreadsheetFunction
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
			// Adding or subtracting 0.5 before the floor or ceiling sends halves away from zero.
			// For 25 with -1 digits, the value is divided to 2.5, 3.0 floors to 3, and multiplying
			// back gives 30; -25 gives -30.
			if (value < 0.0)
			{
				value = StatsMath.CeilingSafe(value - 0.5);
			}
			else
			{
				value = StatsMath.FloorSafe(value + 0.5);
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
			string name = "ROUND";
			return name;
		}
	}
}
