/*
 * TANH function: converts its single argument to a double, returning ExcelError.Value when that
 * fails, and otherwise returns Statistics.Tanh of it.
 */
namespace QuadeRix
{
	internal sealed class TanhImplementation : ScalarFunction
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
				// Any double that converts is passed on unchecked; the result goes through
				// ToCellValue.
				result = CellValueConverter.ToCellValue(Statistics.Tanh(value));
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
			string name = "TANH";
			return name;
		}
	}
}
