/*
 * Raises the left operand to the power of the right after numeric conversion, reporting failures
 * as ErrorValue values.
 */
using System;

namespace App.Metadata
{
	internal sealed class PowerOperator : BinaryOperator
	{
        public override object Evaluate(object[] args, ScanOptions options)
		{
            double[] left = new double[1];
            double[] right = new double[1];
			if (!StringUtil.TryToNumber(args[0], left, options.GetSkipHeader())
                || !StringUtil.TryToNumber(args[1], right, options.GetSkipHeader()))
				return ErrorValue.Value;
            // Math.Pow would return 1 for zero to the power zero; here that case gives
            // ErrorValue.Number.
            if (left[0] == 0 && right[0] == 0)
				return ErrorValue.Number;
            return StringUtil.ToResult(Math.Pow(left[0], right[0]));
		}

		public override string Symbol()
		{
			return "^";
		}

		public override int Precedence()
		{
			return 4;
		}
	}
}
