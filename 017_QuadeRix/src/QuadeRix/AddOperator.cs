namespace QuadeRix
{
	/// <summary>
	/// The "+" operator: numeric addition, #VALUE! when an operand is not a number.
	/// </summary>
	internal sealed class AddOperator : BinaryOperator
	{
		public override object Evaluate(object[] args, bool strict)
		{
			double[] left = new double[1], right = new double[1];
			if (!CellValueConverter.TryGetDouble(args[0], left, strict)) return ExcelError.Value;
			if (!CellValueConverter.TryGetDouble(args[1], right, strict)) return ExcelError.Value;
			return CellValueConverter.ToCellValue(left[0] + right[0]);
		}

		public override string GetName() { return "+"; }
		public override int GetFlags() { return 2; }
	}
}
