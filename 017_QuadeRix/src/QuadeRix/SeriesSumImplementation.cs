/*
 * SERIESSUM function: reads x, a starting power and a step as doubles, then a coefficient list
 * from its fourth argument, which may be a DataGrid or a single value. Each coefficient i is
 * multiplied by CryptoContext.ComputePower of x and power + i·step and the products are added; any
 * failed conversion gives ExcelError.Value.
 */
using System.Collections.Generic;

namespace QuadeRix
{
	internal sealed class SeriesSumImplementation : ScalarFunction
	{
		public override object Evaluate(object[] args, bool coerce)
		{
			double[] value = new double[1];
			bool flag = CellValueConverter.TryGetDouble(args[0], value, coerce);
			object result;
			if (!flag)
			{
				result = ExcelError.Value;
			}
			else
			{
				// value is one shared out-slot, so each number is copied into a local before the
				// next conversion overwrites it.
				double x = value[0];
				flag = CellValueConverter.TryGetDouble(args[1], value, coerce);
				if (!flag)
				{
					result = ExcelError.Value;
				}
				else
				{
					double power = value[0];
					flag = CellValueConverter.TryGetDouble(args[2], value, coerce);
					if (!flag)
					{
						result = ExcelError.Value;
					}
					else
					{
						double step = value[0];
						List<double> coefficients = new List<double>();
						// A DataGrid is flattened with ToArray(true); its first ExcelError cell is
						// returned as-is and any other unconvertible cell gives ExcelError.Value.
						// A non-grid fourth argument becomes a one-coefficient list.
						flag = !(args[3] is DataGrid);
						if (!flag)
						{
							object[] items = (object[])((DataGrid)args[3]).ToArray(true);
							int i = 0;
							while (i < items.Length)
							{
								object item = items[i];
								flag = !(item is ExcelError);
								if (!flag)
								{
									return item;
								}
								flag = CellValueConverter.TryGetDouble(item, value, coerce);
								if (!flag)
								{
									return ExcelError.Value;
								}
								coefficients.Add(value[0]);
								i++;
							}
						}
						else
						{
							flag = CellValueConverter.TryGetDouble(args[3], value, coerce);
							if (!flag)
							{
								return ExcelError.Value;
							}
							coefficients.Add(value[0]);
						}
						// An empty grid leaves no coefficients, so the sum stays 0. Coefficients
						// 1, 2 and 3 with power 0 and step 1 use the exponents 0, 1 and 2.
						double sum = 0.0;
						for (int i = 0; i < coefficients.Count; i++)
						{
							double coefficient = coefficients[i];
							sum += coefficient * CryptoContext.ComputePower(x, power + i * step, 'ý', 152);
						}
						result = CellValueConverter.ToCellValue(sum);
					}
				}
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int count = 4;
			return count;
		}

		public override int GetMaxArgs()
		{
			int count = 4;
			return count;
		}

		public override string GetName()
		{
			string name = "SERIESSUM";
			return name;
		}
	}
}
