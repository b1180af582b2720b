/*
 * Evaluates RADIANS, turning one degree value into radians, with ErrorValue.InvalidValue for an
 * unreadable argument.
 */
namespace FormulaEngine
{
	internal sealed class RadiansFunction : SpreadsheetFunction
	{
		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			double[] degrees = new double[1];
			object result;
			if (!FormulaUtil.TryGetDouble(args[0], degrees, flags.IsEnabled()))
			{
				result = ErrorValue.InvalidValue;
			}
			else
			{
				// The literal is π: 180 degrees gives π and 90 gives π / 2. The multiply happens
				// before the divide by 180.
				result = FormulaUtil.ToValueOrError(3.141592653589793 * degrees[0] / 180.0);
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
			string name = "RADIANS";
			return name;
		}
	}
}
