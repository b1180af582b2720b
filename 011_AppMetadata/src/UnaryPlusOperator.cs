/*
 * Unary plus that returns its operand unchanged, without numeric conversion, so text stays text.
 */
namespace App.Metadata
{
	internal sealed class UnaryPlusOperator : NegationOperator
	{
        public override object EvaluateUnary(object[] args, ScanOptions options)
		{
            return args[0];
		}

		public override string Symbol()
		{
			return "+";
		}

		public override int Precedence()
		{
			return 6;
		}
	}
}
