/*
 * Multiplies two operands after reading each as a number, passing the product through
 * StringUtil.ToResult.
 */
namespace App.Metadata
{
	internal sealed class MultiplyOperator : BinaryOperator
	{
        public override object Evaluate(object[] args, ScanOptions options)
		{
            double[] left = new double[1];
			double[] right = new double[1];
			// The left operand is checked first; if it fails, the right one is not converted.
			if (!StringUtil.TryToNumber(args[0], left, options.GetSkipHeader()))
				return ErrorValue.Value;
			if (!StringUtil.TryToNumber(args[1], right, options.GetSkipHeader()))
				return ErrorValue.Value;
			return StringUtil.ToResult(left[0] * right[0]);
		}

		public override string Symbol()
		{
			return "*";
		}

		public override int Precedence()
		{
			return 3;
		}
	}
}
