/*
 * Subtracts the right operand from the left after numeric conversion, so 5 and 2 give 3 before
 * ToResult.
 */
namespace App.Metadata
{
	internal sealed class SubtractOperator : BinaryOperator
	{
        public override object Evaluate(object[] args, ScanOptions options)
		{
            double[] left = new double[1];
			double[] right = new double[1];
			// A failed left conversion returns ErrorValue.Value without reading the right operand.
			if (!StringUtil.TryToNumber(args[0], left, options.GetSkipHeader()))
				return ErrorValue.Value;
			if (!StringUtil.TryToNumber(args[1], right, options.GetSkipHeader()))
				return ErrorValue.Value;
			return StringUtil.ToResult(left[0] - right[0]);
		}

		public override string Symbol()
		{
			return "-";
		}

		public override int Precedence()
		{
			return (int) 2;
		}
	}
}
