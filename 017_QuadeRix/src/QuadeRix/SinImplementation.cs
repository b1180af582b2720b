/*
 * SIN function: converts its single argument to a double, returning ExcelError.Value when that
 * fails, and returns the sine of the number taken as radians.
 */
namespace QuadeRix
{
	internal sealed class SinImplementation : ScalarFunction
	{
		internal static byte[] A<T0>(T0 request, int key1, int key2) where T0 : System.Web.HttpWorkerRequest { return request.GetPreloadedEntityBody(); }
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
				// Math.Sin works in radians, so SIN of RADIANS(90) gives 1 while SIN(90) does not;
				// the double goes through ToCellValue.
				result = CellValueConverter.ToCellValue(System.Math.Sin(number[0]));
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
			string name = "SIN";
			return name;
		}
	}
}
