namespace QuadeRix
{
	/// <summary>
	/// Base of the one-operand formula operators (negation, unary plus and the percent sign):
	/// Apply takes the operand value and the workbook's 1904 date flag. The parser builds a
	/// CallExpression for each one it reduces.
	/// </summary>
	internal abstract class ComparisonOperator : BuiltinFunction
	{
		public abstract object Apply(object[] args, bool strict);

		public static ComparisonOperator Equal = new NegateOperator();
		public static ComparisonOperator Less = new UnaryPlusOperator();
		public static ComparisonOperator Greater = new PercentOperator();
	}
}
