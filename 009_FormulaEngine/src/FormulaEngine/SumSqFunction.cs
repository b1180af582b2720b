/*
 * Evaluates SUMSQ, adding the square of every readable number from plain arguments and from the
 * flattened items of ValueBlock arguments. The first ErrorValue met is returned unchanged.
 */
namespace FormulaEngine
{
	internal sealed class SumSqFunction : SpreadsheetFunction
	{
		public override bool AcceptsArgCount(int count)
		{
			bool accepted = count > 0;
			return accepted;
		}

		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			double[] number = new double[1];
			double sum = 0.0;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] is ValueBlock)
				{
					object[] items = ((ValueBlock)args[i]).Flatten(false);
					for (int j = 0; j < items.Length; j++)
					{
						object item = items[j];
						if (item is ErrorValue)
						{
							return item;
						}
						// Unlike SUM, a value TryGetDouble rejects is skipped instead of ending
						// the call. If 3, a rejected value and 4 are given, the result is 9 + 16 =
						// 25.
						if (FormulaUtil.TryGetDouble(item, number, flags.IsEnabled()))
						{
							sum += number[0] * number[0];
						}
					}
				}
				else
				{
					if (args[i] is ErrorValue)
					{
						return args[i];
					}
					// A plain argument that cannot be read is skipped the same way as a block
					// item.
					if (FormulaUtil.TryGetDouble(args[i], number, flags.IsEnabled()))
					{
						sum += number[0] * number[0];
					}
				}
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
			string name = "SUMSQ";
			return name;
		}
	}
}
