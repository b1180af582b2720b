/*
 * Evaluates SUM over one to 255 arguments, adding each plain value and every item of each
 * ValueBlock. Values are checked in argument order and then block order. The first ErrorValue met
 * is returned unchanged, and the first value TryGetDouble rejects gives ErrorValue.InvalidValue.
 */
namespace FormulaEngine
{
	internal sealed class SumFunction : SpreadsheetFunction
	{
		public override bool AcceptsArgCount(int count)
		{
			bool accepted = count > 0;
			return accepted;
		}

		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			double sum = 0.0;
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
						sum += number[0];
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
					sum += number[0];
				}
			}
			// The total is returned directly, without the FormulaUtil.ToValueOrError step PRODUCT
			// uses. Input with no numbers, such as only empty blocks, gives 0.0.
			return sum;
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
			string name = "SUM";
			return name;
		}
	}
}
