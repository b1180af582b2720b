/*
 * Implements AVERAGE by walking every argument and flattening each DataGrid argument into its
 * cells. It sums each value the converter accepts as a number and divides by how many were
 * counted. An error value in any argument or cell is returned at once. If nothing numeric is
 * found, the result is DivZero.
 */
namespace QuadeRix
{
	using System;

	internal sealed class AverageFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			double sum = 0.0;
			int count = 0;
			double[] value = new double[1];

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
						// Cells the converter rejects are skipped rather than reported, and they
						// add nothing to the count; cells 2, 4 and one rejected cell average to 6
						// / 2 = 3.
						if (CellValueConverter.TryGetDouble(cells[j], value, coerce))
						{
							sum += value[0];
							count++;
						}
					}
				}
				else
				{
					if (args[i] is ExcelError)
					{
						return args[i];
					}
					if (CellValueConverter.TryGetDouble(args[i], value, coerce))
					{
						sum += value[0];
						count++;
					}
				}
			}

			// Guards the division when every value was rejected or no arguments were given.
			if (count == 0)
			{
				return ExcelError.DivZero;
			}
			return CellValueConverter.ToCellValue(sum / count);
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
			Object result = "AVERAGE";
			return result as String;
		}
	}
}
