namespace QuadeRix
{
	/// <summary>
	/// A formula node in parentheses: it evaluates to its inner node and prints the parentheses.
	/// </summary>
	internal sealed class ParenthesizedExpression : Expression2
	{
		private Expression2 inner;

		public ParenthesizedExpression(Expression2 inner, SheetEngine context) : base(context)
		{
			this.inner = inner;
		}

		protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
		{
			return this.inner.EvaluateCore(domainIndex, rowIndex, outputDomainIndex, evalContext);
		}

		public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			return "(" + this.inner.ToText(domainIndex, rowIndex, outputDomainIndex) + ")";
		}

		public override Expression2 Bind(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			if (this.inner != null)
			{
				this.inner = this.inner.Bind(domainIndex, rowIndex, outputDomainIndex);
			}
			return new ParenthesizedExpression(this.inner, this.Context);
		}

		public override void VisitFirst(SheetEngine.Cell2 cell)
		{
			if (this.inner != null) this.inner.VisitFirst(cell);
		}

		public override void VisitLast(SheetEngine.Cell2 cell)
		{
			if (this.inner != null) this.inner.VisitLast(cell);
		}

		public override object Clone()
		{
			return new ParenthesizedExpression((Expression2)this.inner.Clone(), this.Context);
		}

		public override void Reset()
		{
			if (this.inner != null) this.inner.Reset();
		}
	}
}
