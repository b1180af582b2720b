/*
 * Evaluates SUMPRODUCT. Every argument must be a ValueBlock; the first one fixes the shape, and
 * each later block must match its row and column counts. A products array keeps one running
 * product for each flattened position. The result is the sum of those products, and any failed
 * check gives ErrorValue.InvalidValue.
 */
namespace FormulaEngine
{
	internal sealed class SumProductFunction : SpreadsheetFunction
	{
		public override bool AcceptsArgCount(int count)
		{
			bool accepted = count > 0;
			return accepted;
		}

		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			double[] products = null;
			double[] number = new double[1];
			ValueBlock first = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (!(args[i] is ValueBlock))
				{
					return ErrorValue.InvalidValue;
				}
				ValueBlock block = (ValueBlock)args[i];
				object[] items = block.Flatten(false);
				if (i == 0)
				{
					// Each position starts at 1, so the multiply below copies the first block's
					// values in.
					products = new double[items.Length];
					for (int j = 0; j < products.Length; j++)
					{
						products[j] = 1.0;
					}
					first = block;
				}
				else if (block.RowCount() != first.RowCount() || block.ColumnCount() != first.ColumnCount())
				{
					return ErrorValue.InvalidValue;
				}
				for (int j = 0; j < items.Length; j++)
				{
					if (FormulaUtil.TryGetDouble(items[j], number, flags.IsEnabled()))
					{
						products[j] *= number[0];
					}
					else
					{
						// A cell that cannot be read as a number zeroes its position for good,
						// since later multiplies keep it at 0.
						products[j] = 0.0;
					}
				}
			}
			double sum = 0.0;
			for (int i = 0; i < products.Length; i++)
			{
				// Example: blocks {1, 2} and {3, 4} leave products 3 and 8, which sum to 11.
				sum += products[i];
			}
			return FormulaUtil.ToValueOrError(sum);
		}

		public override int MaxArgs()
		{
			int count = 30;
			return count;
		}

		public override int MinArgs()
		{
			int count = 1;
			return count;
		}

		public override string FunctionName()
		{
			string name = "SUMPRODUCT";
			return name;
		}

		public override bool ReturnsScalar()
		{
			bool scalar = false;
			return scalar;
		}
	}
}
