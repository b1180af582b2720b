/*
 * Evaluates ROUNDDOWN in three steps. It scales the number so the kept digits sit left of the
 * point, cuts toward zero, then scales back. A negative digit count divides first, so it works on
 * tens, hundreds and so on.
 */
using System;

namespace FormulaEngine
{
	internal sealed class RoundDownFunction : SpreadsheetFunction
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
			// Only the size of digits picks the power of ten, and its sign picks whether to
			// multiply or divide.
			double scale = StatsMath.PowerOfTen(Math.Abs(digits));
			if (digits >= 0)
			{
				value *= scale;
			}
			else
			{
				value /= scale;
			}
			// Negatives take the ceiling and positives the floor, so both move toward zero. With 2
			// digits, -1.239 scales to -123.9, cuts to -123 and returns -1.23.
			if (value < 0.0)
			{
				value = StatsMath.CeilingSafe(value);
			}
			else
			{
				value = StatsMath.FloorSafe(value);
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
			string name = "ROUNDDOWN";
			return name;
		}
	}
}
