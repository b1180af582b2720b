/*
 * PRODUCT function: multiplies every argument, flattening each DataGrid argument into its cells,
 * and counts how many numbers it multiplied. An ExcelError met as an argument or grid cell is
 * returned at once, and any value that can't be converted to a double returns ExcelError.Value, so
 * the first problem in left-to-right order decides the result.
 */
namespace QuadeRix
{
	internal sealed class ProductImplementation : ScalarFunction
	{
		/// <summary>
		/// Every argument after the first counts as a reference argument; index 0 does not.
		/// </summary>
		public override bool IsArgumentRef(int index)
		{
			bool isRef = index > 0;
			return isRef;
		}

		public override object Evaluate(object[] args, bool coerce)
		{
			double product = 1.0;
			int count = 0;
			double[] value = new double[1];
			for (int i = 0; i < args.Length; i++)
			{
				bool flag = args[i] is DataGrid;
				if (!flag)
				{
					flag = args[i] is ExcelError;
					if (!flag)
					{
						flag = CellValueConverter.TryGetDouble(args[i], value, coerce);
						if (!flag)
						{
							return ExcelError.Value;
						}
						product *= value[0];
						count++;
					}
					else
					{
						return args[i];
					}
				}
				else
				{
					// Unlike SUM, a grid cell that fails conversion is not skipped but ends the
					// call with ExcelError.Value.
					object[] items = (object[])((DataGrid)args[i]).ToArray(true);
					for (int j = 0; j < items.Length; j++)
					{
						object item = items[j];
						flag = item is ExcelError;
						if (!flag)
						{
							flag = CellValueConverter.TryGetDouble(item, value, coerce);
							if (!flag)
							{
								return ExcelError.Value;
							}
							product *= value[0];
							count++;
						}
						else
						{
							return item;
						}
					}
				}
			}
			// With nothing multiplied, for example a single empty grid, the answer is 0 rather
			// than the starting 1; 2 and a grid holding 3 and 4 give 24.
			object result = CellValueConverter.ToCellValue(count > 0 ? product : 0.0);
			return result;
		}

		public override int GetMinArgs()
		{
			int count = 255;
			return count;
		}

		public override int GetMaxArgs()
		{
			int count = 1;
			return count;
		}

		public override string GetName()
		{
			string name = "PRODUCT";
			return name;
		}
		// j: the two-byte (UTF-16) encoding that EndianConverter's wide mode reads and writes chars in.
		internal static System.Text.Encoding j(int key1, int key2) { return System.Text.Encoding.Unicode; }
	}
}
