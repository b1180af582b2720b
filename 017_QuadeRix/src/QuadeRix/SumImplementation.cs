/*
 * SUM function: adds every argument, flattening each DataGrid argument into its cells. An
 * ExcelError met as an argument or grid cell is returned at once.
 */
namespace QuadeRix
{
	internal sealed class SumImplementation : ScalarFunction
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
			double total = 0;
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
						total += value[0];
					}
					else
					{
						return args[i];
					}
				}
				else
				{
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
								// A grid cell that can't be converted counts as 0, while a direct
								// argument that fails returns ExcelError.Value: SUM(1, a grid
								// holding 2 and a failing cell) gives 3.
								value[0] = 0;
							}
							total += value[0];
						}
						else
						{
							return item;
						}
					}
				}
			}
			// The total is returned as a plain boxed double without ToCellValue; with no numbers
			// it is 0.
			object result = total;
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
			string name = "SUM";
			return name;
		}
	}
}
