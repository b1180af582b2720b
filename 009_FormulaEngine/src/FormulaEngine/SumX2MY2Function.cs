/*
 * Evaluates SUMX2MY2 over two ValueBlock arguments. Their flattened items are paired by position,
 * and x squared minus y squared is added for each pair. A non-block argument, or blocks with
 * different item counts, give ErrorValue.NotAvailable.
 */
namespace FormulaEngine
{
	internal sealed class SumX2MY2Function : SpreadsheetFunction
	{
		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			object result;
			if (!(args[0] is ValueBlock) || !(args[1] is ValueBlock))
			{
				result = ErrorValue.NotAvailable;
			}
			else
			{
				double sum = 0.0;
				object[] first = ((ValueBlock)args[0]).Flatten(false);
				object[] second = ((ValueBlock)args[1]).Flatten(false);
				int length = first.Length;
				// Only the flattened counts are compared, so a 2 by 3 block pairs with a 3 by 2
				// block.
				if (length != second.Length)
				{
					result = ErrorValue.NotAvailable;
				}
				else
				{
					double[] x = new double[1];
					double[] y = new double[1];
					for (int i = 0; i < length; i++)
					{
						// A pair counts only when both items convert; otherwise the pair is
						// skipped. Example: pairs (3, 1) and (2, 2) give 9 - 1 + 4 - 4 = 8.
						if (FormulaUtil.TryConvertToDouble(first[i], x, flags.IsEnabled(), false, false, false, true, false) && FormulaUtil.TryConvertToDouble(second[i], y, flags.IsEnabled(), false, false, false, true, false))
						{
							sum += x[0] * x[0] - y[0] * y[0];
						}
					}
					result = FormulaUtil.ToValueOrError(sum);
				}
			}
			return result;
		}

		public override int MaxArgs()
		{
			int count = 2;
			return count;
		}

		public override int MinArgs()
		{
			int count = 2;
			return count;
		}

		public override string FunctionName()
		{
			string name = "SUMX2MY2";
			return name;
		}

		public override bool ReturnsScalar()
		{
			bool scalar = false;
			return scalar;
		}
	}
}
