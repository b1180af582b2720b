/*
 * SIGN function: converts its single argument to a double, returning ExcelError.Value when that
 * fails, and otherwise reports the number's sign.
 */
namespace QuadeRix
{
	internal sealed class SignImplementation : ScalarFunction
	{
		public override object Evaluate(object[] args, bool coerce)
		{
			double[] number = new double[1];
			bool flag = CellValueConverter.TryGetDouble(args[0], number, coerce);
			object result;
			if (!flag)
			{
				result = ExcelError.Value;
			}
			else
			{
				double value = number[0];
				// Returns boxed ints: 0 for zero, including -0.0 which compares equal, -1 below
				// zero and 1 above; NaN fails both tests and gives 1.
				result = value == 0 ? 0 : value < 0 ? -1 : 1;
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int count = 1;
			return count;
		}

		public override int GetMaxArgs()
		{
			int count = 1;
			return count;
		}

		public override string GetName()
		{
			string name = "SIGN";
			return name;
		}
	}
}
