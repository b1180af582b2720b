namespace QuadeRix
{
	/// <summary>
	/// A one-operand formula node (negation, unary plus, percent): an error operand is passed on,
	/// any other value goes through the operator.
	/// </summary>
	internal sealed class CallExpression : Expression2
	{
		private Expression2 operand;

		private ComparisonOperator function;

		public CallExpression(ComparisonOperator function, Expression2 operand, SheetEngine context) : base(context)
		{
			this.function = function;
			this.operand = operand;
		}

		protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
		{
			evalContext.SetEnabled(this.function.IsDeterministic());
			evalContext.SetStrict(this.function.IsVariadic());
			object value = this.operand.EvaluateCore(domainIndex, rowIndex, outputDomainIndex, evalContext);
			if (value is ExcelError)
			{
				return value;
			}
			return this.function.Apply(new object[] { value }, this.Context.SuppressEvents);
		}

		/// <summary>
		/// The percent sign follows its operand; the signs come before it.
		/// </summary>
		public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			string text = this.operand.ToText(domainIndex, rowIndex, outputDomainIndex);
			if (this.function is PercentOperator)
			{
				return text + this.function.GetName();
			}
			if (this.function is UnaryPlusOperator || this.function is NegateOperator)
			{
				return this.function.GetName() + text;
			}
			return "";
		}

		public override Expression2 Bind(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			if (this.operand != null)
			{
				this.operand = this.operand.Bind(domainIndex, rowIndex, outputDomainIndex);
			}
			return new CallExpression(this.function, this.operand, this.Context);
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
			return new CallExpression(this.function, (Expression2)this.operand.Clone(), this.Context);
		}

		public override void Reset()
		{
			if (this.operand != null) this.operand.Reset();
		}
	}
}
