/*
 * Implements GCD over any number of arguments and flattens each DataGrid argument into its cells.
 * Each integer is folded into a running divisor with Statistics.Gcd, starting from 0. The first
 * error value in an argument or cell is returned at once. Any value that cannot be read as an
 * integer ends the call with the Value error.
 */
namespace QuadeRix
{
	using System;

	internal sealed class GcdFunction : ScalarFunction
	{
		/// <summary>
		/// Returns true for every index above 0 and false for index 0.
		/// </summary>
		public override bool IsArgumentRef(int index)
		{
			bool result = index > 0;
			return result;
		}

		public override Object Evaluate(Object[] args, bool coerce)
		{
			int[] value = new int[1];
			int divisor = 0;

			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] is DataGrid)
				{
					Object[] cells = (Object[])((DataGrid)args[i]).ToArray(true);
					for (int j = 0; j < cells.Length; j++)
					{
						if (cells[j] is ExcelError)
						{
							return cells[j];
						}
						// Unlike AVERAGE, a cell that cannot be read as an integer ends the whole
						// call instead of being skipped.
						if (!CellValueConverter.TryGetInt(cells[j], value, coerce))
						{
							return ExcelError.Value;
						}
						divisor = Statistics.Gcd(value[0], divisor);
					}
				}
				else
				{
					if (args[i] is ExcelError)
					{
						return args[i];
					}
					if (!CellValueConverter.TryGetInt(args[i], value, coerce))
					{
						return ExcelError.Value;
					}
					divisor = Statistics.Gcd(value[0], divisor);
				}
			}
			// With no arguments the loop never runs and 0 is returned; the result is a plain int
			// that is not passed through the converter.
			return divisor;
		}

		public override int GetMinArgs()
		{
			int result = 255;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result = 1;
			return result;
		}

		public override String GetName()
		{
			Object result = "GCD";
			return result as String;
		}
	}
}
