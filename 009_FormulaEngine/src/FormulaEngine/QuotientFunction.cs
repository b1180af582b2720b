/*
 * Evaluates QUOTIENT. The numerator and denominator are read in turn into one shared array, and a
 * zero denominator gives ErrorValue.DivideByZero. The truncated quotient comes back as an int when
 * it fits.
 */
namespace FormulaEngine
{
	internal sealed class QuotientFunction : SpreadsheetFunction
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
				// The numerator is copied out before the same array is reused for the denominator,
				// which would otherwise overwrite it.
				double numerator = number[0];
				if (!FormulaUtil.TryGetDouble(args[1], number, flags.IsEnabled()))
				{
					result = ErrorValue.InvalidValue;
				}
				else
				{
					double denominator = number[0];
					if (denominator == 0.0)
					{
						result = ErrorValue.DivideByZero;
					}
					else
					{
						// The int cast truncates, so -7 / 2 gives -3; a quotient outside the int
						// range is returned as a truncated double.
						double quotient = System.Math.Truncate(numerator / denominator);
						// Example: 1e10 divided by 1 lies outside the int range, so it is returned
						// as the double 10000000000.
						if (quotient >= int.MinValue && quotient <= int.MaxValue)
						{
							result = (int)quotient;
						}
						else
						{
							result = quotient;
						}
					}
				}
			}
			return result;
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
			string name = "QUOTIENT";
			return name;
		}
	}
}
