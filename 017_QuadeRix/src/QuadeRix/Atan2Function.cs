/*
 * Implements the spreadsheet ATAN2 function. It converts two arguments to numbers and returns the
 * angle of the point (first, second). It gives the Value error when either argument cannot be
 * converted and DivZero when both are zero. A generic helper that reads a file's last write time
 * also lives here.
 */
namespace QuadeRix
{
	using System;

	internal sealed class Atan2Function : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] first = new double[1];
			double[] second = new double[1];

			if (CellValueConverter.TryGetDouble(args[0], first, coerce) == false)
			{
				result = ExcelError.Value;
			}
			else if (CellValueConverter.TryGetDouble(args[1], second, coerce) == false)
			{
				result = ExcelError.Value;
			}
			else if (first[0] == 0.0 && second[0] == 0.0)
			{
				result = ExcelError.DivZero;
			}
			else
			{
				// Math.Atan2 takes y first, so the second argument is y and the first is x: (1, 1)
				// gives π/4 ≈ 0.785, and (-1, 0) gives π.
				result = CellValueConverter.ToCellValue(Math.Atan2(second[0], first[0]));
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int result;
			result = 2;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result;
			result = 2;
			return result;
		}

		public override String GetName()
		{
			Object result;
			result = "ATAN2";
			return result as String;
		}

		internal static System.DateTime FileTimestamp<T0>(T0 info, int key1, int key2) where T0 : System.IO.FileSystemInfo
		{
			return info.LastWriteTime;
		}
	}
}
