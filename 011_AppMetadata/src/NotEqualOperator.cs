/*
 * Inequality test built like the equality operator: text when either operand is a string, numeric
 * otherwise, with the match negated.
 */
using System;

namespace App.Metadata
{
	internal sealed class NotEqualOperator : BinaryOperator
	{
        public override object Evaluate(object[] args, ScanOptions options)
		{
			// A string operand means a text comparison, so equality follows culture-sensitive
			// Compare that ignores case.
			if (args[0] is string || args[1] is string)
			{
                string left = StringUtil.ToText(args[0]);
                string right = StringUtil.ToText(args[1]);
				// So "Yes" and "yes" count as equal here, giving false.
				return (!(string.Compare(left, right, true) == 0));
			}
			double[] leftNumber = new double[1];
			double[] rightNumber = new double[2];
			// A non-numeric operand yields ErrorValue.Value rather than true or false.
			if (!StringUtil.TryToNumber(args[0], leftNumber, options.GetSkipHeader())
				|| !StringUtil.TryToNumber(args[1], rightNumber, options.GetSkipHeader()))
				return ErrorValue.Value;
            return !(leftNumber[0] == rightNumber[0]);
		}

		public override string Symbol()
		{
			return "<>";
		}

		public override int Precedence()
		{
			return (int) 0;
		}
	}
}
