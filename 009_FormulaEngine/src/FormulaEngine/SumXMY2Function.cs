/*
 * Evaluates SUMXMY2 over two ValueBlock arguments. Their flattened items are paired by position,
 * and the squared difference of each pair is added. A non-block argument, or blocks with different
 * item counts, give ErrorValue.NotAvailable.
 */
namespace FormulaEngine
{
	internal sealed class SumXMY2Function : SpreadsheetFunction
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
				// Only the flattened counts are compared, so blocks of different shapes but equal
				// size still pair item by item.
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
						double difference = 0.0;
						// A pair counts only when both items convert; otherwise the pair is
						// skipped. Example: pairs (3, 1) and (2, 2) give 2 * 2 + 0 * 0 = 4.
						if (FormulaUtil.TryConvertToDouble(first[i], x, flags.IsEnabled(), false, false, false, true, false) && FormulaUtil.TryConvertToDouble(second[i], y, flags.IsEnabled(), false, false, false, true, false))
						{
							difference = x[0] - y[0];
							sum += difference * difference;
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
			string name = "SUMXMY2";
			return name;
		}

		public override bool ReturnsScalar()
		{
			bool scalar = false;
			return scalar;
		}
	}
}
