namespace QuadeRix
{
	/// <summary>
	/// A defined name of a workbook (or a chart's formula): it prints its name and evaluates to
	/// the expression it stands for, or to null when it has none. The name is shared, never
	/// cloned or moved.
	/// </summary>
	internal sealed class StringLiteral : Expression2
	{
		private string name;

		private Expression2 operand;

		public StringLiteral(string name, Expression2 operand, SheetEngine context) : base(context)
		{
			this.name = name;
			this.operand = operand;
		}

		protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
		{
			if (this.operand == null)
			{
				return null;
			}
			return this.operand.EvaluateCore(domainIndex, rowIndex, outputDomainIndex, evalContext);
		}

		public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			return this.name;
		}

		public string GetName()
		{
			return this.name;
		}

		public Expression2 GetOperand()
		{
			return this.operand;
		}

		public void SetOperand(Expression2 operand)
		{
			this.operand = operand;
		}

		public override void VisitFirst(SheetEngine.Cell2 cell)
		{
			if (this.operand != null) this.operand.VisitFirst(cell);
		}

		public override void VisitLast(SheetEngine.Cell2 cell)
		{
			if (this.operand != null) this.operand.VisitLast(cell);
		}

		public override object Clone()
		{
			return this;
		}

		public override void Reset()
		{
			if (this.operand != null) this.operand.Reset();
		}

		internal static System.Text.Encoding GetEncoding(int key1, int key2)
		{
			return System.Text.Encoding.UTF8;
		}

		internal static int ReadErrorCode(int key1, int key2)
		{
			return System.Runtime.InteropServices.Marshal.GetLastWin32Error();
		}
	}
}
