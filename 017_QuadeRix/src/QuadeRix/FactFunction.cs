/*
 * Implements FACT for one integer argument. It returns Value when the argument cannot be read as
 * an integer and Number outside 0 to 170.
 */
namespace QuadeRix
{
	using System;

	internal sealed class FactFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			int[] value = new int[1];
			double factorial = 1.0;

			if (!CellValueConverter.TryGetInt(args[0], value, coerce))
			{
				result = ExcelError.Value;
			}
			else if (value[0] < 0 || value[0] > 170)
			{
				result = ExcelError.Number;
			}
			else
			{
				// 0 skips the loop, so the result is 1; 5 gives 1 * 2 * 3 * 4 * 5 = 120.
				for (int i = 1; i <= value[0]; i++)
				{
					factorial *= (double)i;
				}
				result = CellValueConverter.ToCellValue(factorial);
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int result = 1;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result = 1;
			return result;
		}

		public override String GetName()
		{
			Object result = "FACT";
			return result as String;
		}
	}
}
