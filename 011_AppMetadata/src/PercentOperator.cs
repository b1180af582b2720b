/*
 * Unary percent operator, ranked 5, that scales a numeric operand by one hundredth.
 */
namespace App.Metadata
{
	internal sealed class PercentOperator : NegationOperator
	{
        public override object EvaluateUnary(object[] args, ScanOptions options)
		{
            double[] value = new double[1];
            if (!StringUtil.TryToNumber(args[0], value, options.GetSkipHeader()))
				return ErrorValue.Value;
            // For example 50 becomes 0.5; a non-numeric operand gives ErrorValue.Value.
            return StringUtil.ToResult((value[0] * 0.01));
		}

		public override string Symbol()
		{
			return "%";
		}

		public override int Precedence()
		{
			return (int) 5;
		}
	}
}
