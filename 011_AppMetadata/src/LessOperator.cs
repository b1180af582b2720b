/*
 * Less-than test returning a boolean, comparing as text when either side is a string and as
 * numbers otherwise.
 */
using System;

namespace App.Metadata
{
	internal sealed class LessOperator : BinaryOperator
	{
        public override object Evaluate(object[] args, ScanOptions options)
		{
			// Case is ignored, so "apple" is less than "Banana"; a number paired with a string is
			// turned to text too.
			if (args[0] is string || args[1] is string)
			{
				string left = StringUtil.ToText(args[0]);
                string right = StringUtil.ToText(args[1]);
				return (string.Compare(left, right, true) < 0);
			}
			double[] dbl1 = new double[1];
            double[] dbl2 = new double[1];
			// An operand that cannot be read as a number yields ErrorValue.Value.
			if (!StringUtil.TryToNumber(args[0], dbl1, options.GetSkipHeader())
                || !StringUtil.TryToNumber(args[1], dbl2, options.GetSkipHeader()))
				return ErrorValue.Value;
            return dbl1[0] < dbl2[0];
		}

		public override string Symbol()
		{
			return "<";
		}

		public override int Precedence()
		{
			return (int) 0;
		}
	}
}
