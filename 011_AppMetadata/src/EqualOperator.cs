/*
 * Equality test that compares as text when either operand is a string and otherwise as numbers,
 * returning a boolean or ErrorValue.Value.
 */
using System;

namespace App.Metadata
{
	internal sealed class EqualOperator : BinaryOperator
	{
        public override object Evaluate(object[] args, ScanOptions options)
		{
			// A string operand means a text comparison through culture-sensitive Compare that ignores case.
			if (args[0] is string || args[1] is string)
			{
				string left = StringUtil.ToText(args[0]);
                string right = StringUtil.ToText(args[1]);
				return (string.Compare(left, right, true) == 0);
			}
			double[] dbl1 = new double[1];
            double[] dbl2 = new double[2];
			// Each conversion writes its number into element 0; if either operand cannot be read
			// as a number, the result is ErrorValue.Value rather than false.
			if (!StringUtil.TryToNumber(args[0], dbl1, options.GetSkipHeader()) || !StringUtil.TryToNumber(args[1], dbl2, options.GetSkipHeader()))
				return ErrorValue.Value;
			return dbl1[0] == dbl2[0];
		}

		public override string Symbol()
		{
			return "=";
		}

		public override int Precedence()
		{
			return (int) 0;
		}
	}
}
