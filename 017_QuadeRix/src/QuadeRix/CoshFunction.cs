/*
 * Implements COSH for one argument. A convertible number is passed to an external helper whose
 * result becomes the cell value, and anything else yields the Value error.
 */
namespace QuadeRix
{
	using System;

	internal sealed class CoshFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] value = new double[1];

			if (!CellValueConverter.TryGetDouble(args[0], value, coerce))
			{
				result = ExcelError.Value;
			}
			else
			{
				// The work is delegated to ComputeHyperbolicValue along with two fixed extra
				// arguments, and no range check is made here before the call.
				result = CellValueConverter.ToCellValue(MelmeTro.pub.api_swagger_rst.ComputeHyperbolicValue(value[0], 816, '̭'));
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int result;
			result = 1;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result;
			result = 1;
			return result;
		}

		public override String GetName()
		{
			Object result;
			result = "COSH";
			return result as String;
		}
	}
}
