/*
 * Evaluates SIGN, returning the int -1, 0 or 1 for a readable number and ErrorValue.InvalidValue
 * otherwise.
 */
namespace FormulaEngine
{
	internal sealed class SignFunction : SpreadsheetFunction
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
				// Zero is tested first, so both 0.0 and -0.0 give 0 rather than taking the
				// negative branch.
				result = ((value == 0.0) ? 0 : ((value < 0.0) ? -1 : 1));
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
			string name = "SIGN";
			return name;
		}
	}
}
