/*
 * Evaluates SERIESSUM. The value x, the first power and the step are read in that order as
 * doubles. The fourth argument supplies the coefficients: each item of a flattened ValueBlock, or
 * a single value. Coefficient i multiplies x raised to firstPower + i * step, and the terms are
 * added up. An ErrorValue inside the block is returned as is, and any unreadable input gives
 * ErrorValue.InvalidValue.
 */
using System;

namespace FormulaEngine
{
	internal sealed class SeriesSumFunction : SpreadsheetFunction
	{
		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			double[] number = new double[1];
			if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
			{
				return ErrorValue.InvalidValue;
			}
			// x is copied out because the same array is reused for each later argument.
			double x = number[0];
			if (!FormulaUtil.TryGetDouble(args[1], number, flags.IsEnabled()))
			{
				return ErrorValue.InvalidValue;
			}
			double firstPower = number[0];
			if (!FormulaUtil.TryGetDouble(args[2], number, flags.IsEnabled()))
			{
				return ErrorValue.InvalidValue;
			}
			double step = number[0];
			// All coefficients are converted before any term is computed, so a bad item returns an
			// error without a partial sum.
			ObjectList coefficients = new ObjectList();
			if (args[3] is ValueBlock)
			{
				object[] items = ((ValueBlock)args[3]).Flatten(true);
				for (int i = 0; i < items.Length; i++)
				{
					object item = items[i];
					if (item is ErrorValue)
					{
						return item;
					}
					if (!FormulaUtil.TryGetDouble(item, number, flags.IsEnabled()))
					{
						return ErrorValue.InvalidValue;
					}
					coefficients.Add(number[0]);
				}
			}
			else
			{
				if (!FormulaUtil.TryGetDouble(args[3], number, flags.IsEnabled()))
				{
					return ErrorValue.InvalidValue;
				}
				coefficients.Add(number[0]);
			}
			double sum = 0.0;
			for (int i = 0; i < coefficients.CountItems(); i++)
			{
				double coefficient = (double)coefficients.GetAt(i);
				// Example: x = 2, first power 1, step 2 and coefficients 3 and 4 give 3 * 2^1 + 4
				// * 2^3 = 6 + 32 = 38.
				sum += coefficient * Math.Pow(x, firstPower + (double)i * step);
			}
			return FormulaUtil.ToValueOrError(sum);
		}

		public override int MaxArgs()
		{
			int count = 4;
			return count;
		}

		public override int MinArgs()
		{
			int count = 4;
			return count;
		}

		public override string FunctionName()
		{
			string name = "SERIESSUM";
			return name;
		}
	}
}
