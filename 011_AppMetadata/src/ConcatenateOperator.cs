/*
 * Text join operator: both operands are turned to text and appended, left operand first.
 */
namespace App.Metadata
{
	internal sealed class ConcatenateOperator : BinaryOperator
	{
		public override object Evaluate(object[] args, ScanOptions options)
		{
            string left = StringUtil.ToText(args[0]);
            string right = StringUtil.ToText(args[1]);
            return left + right;
		}
		public override string Symbol()
		{
			return "&";
		}
		public override int Precedence()
		{
			// Rank 1 sits above the comparisons at 0 and below subtraction at 2.
			return 1;
		}
	}
}
