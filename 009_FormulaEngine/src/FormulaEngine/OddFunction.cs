/*
 * Evaluates ODD: the argument is rounded away from zero to a whole number, then moved one further
 * from zero if that whole number is even.
 */
namespace FormulaEngine
{
	internal sealed class OddFunction : SpreadsheetFunction
	{
		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			double[] number = new double[1];
			if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
			{
				return ErrorValue.InvalidValue;
			}
			if (number[0] < 0.0)
			{
				number[0] = StatsMath.FloorSafe(number[0]);
				// A negative even value such as -4.0 has remainder -0.0, which still equals 0.0.
				// So when FloorSafe floors, -3.2 becomes -4 and then -5.
				if (number[0] % 2.0 == 0.0)
				{
					number[0] -= 1.0;
				}
			}
			else
			{
				// Zero takes this path, and a ceiling of 0 is even, so it ends as 1.
				number[0] = StatsMath.CeilingSafe(number[0]);
				if (number[0] % 2.0 == 0.0)
				{
					number[0] += 1.0;
				}
			}
			return number[0];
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
			string name = "ODD";
			return name;
		}
	}
}
