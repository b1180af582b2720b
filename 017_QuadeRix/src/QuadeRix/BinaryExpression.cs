namespace QuadeRix
{
	/// <summary>
	/// A two-operand formula node: both operands are evaluated and, unless one is an error (the
	/// left error first), the operator is applied to them.
	/// </summary>
	internal class BinaryExpression : Expression2
	{
		private Expression2 left;

		private Expression2 right;

		private BinaryOperator op;

		public BinaryExpression(BinaryOperator op, Expression2 left, Expression2 right, SheetEngine context) : base(context)
		{
			this.op = op;
			this.left = left;
			this.right = right;
		}

		public Expression2 GetLeft()
		{
			return this.left;
		}

		public Expression2 GetRight()
		{
			return this.right;
		}

		protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
		{
			if (this.left == null || this.right == null)
			{
				// A missing operand is reported to the engine and evaluates to the empty error.
				this.Context.SetPendingError(new CodedException(ReportState.CancelledCode, "Argument null."));
				return ExcelError.Empty;
			}
			evalContext.SetEnabled(this.op.IsDeterministic());
			evalContext.SetStrict(this.op.IsVariadic());
			object leftValue = this.left.EvaluateCore(domainIndex, rowIndex, outputDomainIndex, evalContext);
			object rightValue = this.right.EvaluateCore(domainIndex, rowIndex, outputDomainIndex, evalContext);
			if (leftValue is ExcelError)
			{
				return leftValue;
			}
			if (rightValue is ExcelError)
			{
				return rightValue;
			}
			return this.op.Evaluate(new object[] { leftValue, rightValue }, this.Context.SuppressEvents);
		}

		public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			return this.left.ToText(domainIndex, rowIndex, outputDomainIndex) + this.op.GetName() + this.right.ToText(domainIndex, rowIndex, outputDomainIndex);
		}

		public override Expression2 Bind(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			if (this.left != null)
			{
				this.left = this.left.Bind(domainIndex, rowIndex, outputDomainIndex);
			}
			if (this.right != null)
			{
				this.right = this.right.Bind(domainIndex, rowIndex, outputDomainIndex);
			}
			return new BinaryExpression(this.op, this.left, this.right, this.Context);
		}

		public override void VisitFirst(SheetEngine.Cell2 cell)
		{
			if (this.left != null) this.left.VisitFirst(cell);
			if (this.right != null) this.right.VisitFirst(cell);
		}

		public override void VisitLast(SheetEngine.Cell2 cell)
		{
			if (this.left != null) this.left.VisitLast(cell);
			if (this.right != null) this.right.VisitLast(cell);
		}

		public override object Clone()
		{
			return new BinaryExpression(this.op, (Expression2)this.left.Clone(), (Expression2)this.right.Clone(), this.Context);
		}

		public override void Reset()
		{
			if (this.left != null) this.left.Reset();
			if (this.right != null) this.right.Reset();
		}
	}
}
