/*
 * Space operator ranked 8 whose evaluation yields ErrorValue.Value whatever the operands are.
 */
namespace App.Metadata
{
	internal sealed class JuxtapositionOperator : BinaryOperator
	{
        public override object Evaluate(object[] args, ScanOptions options)
		{
			return ErrorValue.Value;
		}

		public override string Symbol()
		{
			return " ";
		}

		public override int Precedence()
		{
			return (int) 8;
		}
	}
}
