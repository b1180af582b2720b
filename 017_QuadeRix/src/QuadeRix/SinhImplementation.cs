/*
 * SINH function: converts its single argument to a double, returning ExcelError.Value when that
 * fails, and returns Math.Sinh of the number through CellValueConverter.ToCellValue.
 */
namespace QuadeRix
{
	internal sealed class SinhImplementation : ScalarFunction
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
				// No range check: Math.Sinh overflows to infinity above about 710, and that
				// infinity is handed to ToCellValue.
				result = CellValueConverter.ToCellValue(System.Math.Sinh(value));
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
			string name = "SINH";
			return name;
		}

		internal sealed class ElementListPair
		{
			internal ElementList first;
			internal ElementList second;
		}
	}
}
