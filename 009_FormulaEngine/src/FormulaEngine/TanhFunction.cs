/*
 * Evaluates TANH on one argument through StatsMath.HyperbolicTangent, with ErrorValue.InvalidValue
 * for an unreadable argument.
 */
namespace FormulaEngine
{
	internal sealed class TanhFunction : SpreadsheetFunction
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
				// The result of HyperbolicTangent goes through FormulaUtil.ToValueOrError like the
				// other single-argument math functions.
				result = FormulaUtil.ToValueOrError(StatsMath.HyperbolicTangent(value));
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
			string name = "TANH";
			return name;
		}
	}
}
