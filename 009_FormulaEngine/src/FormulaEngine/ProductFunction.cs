/*
 * Evaluates PRODUCT over plain values and ValueBlock arguments, multiplying each readable number
 * into one running double. Values are checked in argument order and then block order. The first
 * ErrorValue met is returned unchanged, and any value TryGetDouble rejects ends the call with
 * ErrorValue.InvalidValue.
 */
namespace FormulaEngine
{
	internal sealed class ProductFunction : SpreadsheetFunction
	{
		public override bool AcceptsArgCount(int count)
		{
			bool accepted = count > 0;
			return accepted;
		}

		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			double product = 1.0;
			// Counts how many numbers were multiplied in, so that input with no numbers at all,
			// such as only empty blocks, gives 0 rather than the starting 1.
			int count = 0;
			double[] number = new double[1];
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] is ValueBlock)
				{
					object[] items = ((ValueBlock)args[i]).Flatten(true);
					for (int j = 0; j < items.Length; j++)
					{
						object item = items[j];
						if (item is ErrorValue)
						{
							return item;
						}
						if (!FormulaUtil.TryGetDouble(item, number, flags.IsEnabled()))
						{
							return ErrorValue.InvalidValue;
						}
						product *= number[0];
						count++;
					}
				}
				else
				{
					if (args[i] is ErrorValue)
					{
						return args[i];
					}
					if (!FormulaUtil.TryGetDouble(args[i], number, flags.IsEnabled()))
					{
						return ErrorValue.InvalidValue;
					}
					product *= number[0];
					count++;
				}
			}
			// Example: 2, then a block holding 3 and 4, give 2 * 3 * 4 = 24 with a count of 3, and
			// that product is passed on.
			return FormulaUtil.ToValueOrError(count > 0 ? product : 0.0);
		}

		public override int MaxArgs()
		{
			int count = 255;
			return count;
		}

		public override int MinArgs()
		{
			int count = 1;
			return count;
		}

		public override string FunctionName()
		{
			string name = "PRODUCT";
			return name;
		}
	}
}
