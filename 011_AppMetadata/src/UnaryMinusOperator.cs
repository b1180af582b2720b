/*
 * Unary minus that negates a numeric operand, so 3 becomes -3; it shares the "-" symbol with
 * subtraction but ranks 6, not 2.
 */
namespace App.Metadata
{
	internal sealed class UnaryMinusOperator : NegationOperator
	{
        public override object EvaluateUnary(object[] args, ScanOptions options)
		{
            double[] value = new double[1];
            if (!StringUtil.TryToNumber(args[0], value, options.GetSkipHeader()))
				return ErrorValue.Value;
            return StringUtil.ToResult((value[0] * -1.0));
		}

		public override string Symbol()
		{
			return "-";
		}

		public override int Precedence()
		{
			return 6;
		}
	}
}
