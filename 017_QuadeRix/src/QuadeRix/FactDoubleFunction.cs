/*
 * Implements FACTDOUBLE, the double factorial of an integer argument. It returns Value when the
 * argument cannot be read as an integer and Number outside 0 to 300.
 */
namespace QuadeRix
{
	using System;

	internal sealed class FactDoubleFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			int[] value = new int[1];
			int number;
			double product;

			if (!CellValueConverter.TryGetInt(args[0], value, coerce))
			{
				result = ExcelError.Value;
			}
			else
			{
				number = value[0];
				product = 1.0;
				if (number < 0 || number > 300)
				{
					result = ExcelError.Number;
				}
				else
				{
					// Multiplies number, number - 2, and so on down to 2 or 3: 7 gives 7 * 5 * 3 =
					// 105, while 0 and 1 skip the loop and give 1.
					for (int i = number; i > 1; i -= 2)
					{
						product *= (double)i;
					}
					result = CellValueConverter.ToCellValue(product);
				}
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
			Object result = "FACTDOUBLE";
			return result as String;
		}
	}
}
