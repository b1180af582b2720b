/*
 * Spreadsheet ODD function: converts its single argument to a double, returning ExcelError.Value
 * when that fails, and otherwise turns the number into an odd whole number, returned as a boxed
 * double.
 */
namespace QuadeRix
{
	internal sealed class OddImplementation : ScalarFunction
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
				// Negatives take the ceiling and the rest the floor, then an even result moves one
				// step away from zero: 2.5 floors to 2 and becomes 3, -2.5 ceils to -2 and becomes
				// -3, 0 becomes 1, and 3.7 stays 3.
				flag = !(number[0] < 0);
				if (!flag)
				{
					number[0] = Statistics.Ceiling(number[0]);
					flag = !(number[0] % 2.0 == 0);
					if (!flag)
					{
						number[0]--;
					}
				}
				else
				{
					number[0] = Statistics.Floor(number[0]);
					flag = !(number[0] % 2.0 == 0);
					if (!flag)
					{
						number[0]++;
					}
				}
				result = number[0];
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
			string name = "ODD";
			return name;
		}
	}
}
