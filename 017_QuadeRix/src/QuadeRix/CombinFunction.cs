/*
 * Implements COMBIN, the number of ways to pick chosen items out of total. It rejects
 * unconvertible arguments with Value, and negative counts or chosen above total with Number. The
 * count is built as a running product and quotient in double arithmetic. The class also holds a
 * generic helper that finds a key's index in a SortedList.
 */
namespace QuadeRix
{
	using System;

	internal sealed class CombinFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] total = new double[1];
			double[] chosen = new double[1];
			double combinations = 1.0;

			if (!CellValueConverter.TryGetDouble(args[0], total, coerce))
			{
				result = ExcelError.Value;
			}
			else if (!CellValueConverter.TryGetDouble(args[1], chosen, coerce))
			{
				result = ExcelError.Value;
			}
			else if (total[0] < 0.0 || chosen[0] < 0.0 || total[0] < chosen[0])
			{
				result = ExcelError.Number;
			}
			else
			{
				// The value from ComputeWeight, given total minus chosen and chosen, replaces
				// chosen and sets how many loop steps run.
				chosen[0] = CryptoSettings.ComputeWeight(total[0] - chosen[0], chosen[0], 'ò', 219);
				// After step i the running value equals C(total, i); for total 5 and two steps: 1
				// * 5 / 1 = 5, then 5 * 4 / 2 = 10.
				for (double i = 1.0; i <= chosen[0]; i++)
				{
					combinations *= total[0] - i + 1.0;
					combinations /= i;
				}
				result = CellValueConverter.ToCellValue(combinations);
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
			result = "COMBIN";
			return result as String;
		}
		internal static int FindKeyIndex<T0, T1>(T1 list, T0 key, int key1, int key2) where T1 : System.Collections.SortedList { return list.IndexOfKey(key); }
	}
}
