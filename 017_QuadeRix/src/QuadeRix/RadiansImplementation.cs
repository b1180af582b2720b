/*
 * RADIANS function: converts its single argument to a double, returning ExcelError.Value on
 * failure, and otherwise converts degrees to radians.
 */
namespace QuadeRix
{
	internal sealed class RadiansImplementation : ScalarFunction
	{
		public override object Evaluate(object[] args, bool coerce)
		{
			double[] degrees = new double[1];
			bool flag = CellValueConverter.TryGetDouble(args[0], degrees, coerce);
			object result;
			if (!flag)
			{
				result = ExcelError.Value;
			}
			else
			{
				// Multiplies before dividing: 180 gives 3.141592653589793 and 90 gives half of
				// that.
				result = CellValueConverter.ToCellValue(3.141592653589793 * degrees[0] / 180);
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
			string name = "RADIANS";
			return name;
		}
	}
}
