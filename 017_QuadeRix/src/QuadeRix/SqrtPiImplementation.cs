/*
 * SQRTPI function: converts its argument to a double, returning ExcelError.Value when that fails
 * and ExcelError.Number for a negative number, otherwise passing the number times pi to
 * ComputeScale.
 */
namespace QuadeRix
{
	internal sealed class SqrtPiImplementation : ScalarFunction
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
				flag = !(value < 0);
				if (!flag)
				{
					result = ExcelError.Number;
				}
				else
				{
					// The sign check is on the input before multiplying, so 2 is sent on as
					// 6.283185307179586.
					result = CellValueConverter.ToCellValue(MelmeTro.Formatters.toabsolutepath.ComputeScale(value * 3.141592653589793, 819, 844));
				}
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
			string name = "SQRTPI";
			return name;
		}
	}
}
