namespace QuadeRix
{
	/// <summary>
	/// A function call of a formula: the arguments are evaluated in order, the first error stops
	/// the call (unless the function takes references), and the function gets the values, with
	/// the calling cell's position when it asks for it (IsValueFunction).
	/// </summary>
	internal sealed class ListExpression : Expression2
	{
		private ScalarFunction function;

		private Expression2[] arguments = new Expression2[0];

		public ListExpression(ScalarFunction function, Expression2[] arguments, SheetEngine context) : base(context)
		{
			this.function = function;
			this.arguments = arguments;
		}

		protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
		{
			evalContext.SetEnabled(this.function.IsDeterministic());
			evalContext.SetStrict(this.function.IsVariadic());
			object[] values = new object[this.arguments.Length];
			for (int i = 0; i < this.arguments.Length; i++)
			{
				evalContext.SetEnabled(this.function.IsDeterministic());
				evalContext.SetStrict(this.function.IsVariadic());
				if (values[i] == Expression2.EvalLock && !this.function.IsArgumentRef(i))
				{
					return ExcelError.NotAvailable;
				}
				values[i] = this.arguments[i].EvaluateCore(domainIndex, rowIndex, outputDomainIndex, evalContext);
				if (values[i] is ExcelError && !this.function.RequiresReference())
				{
					return values[i];
				}
			}
			if (this.function.IsValueFunction())
			{
				return this.function.EvaluateWithContext(values, domainIndex, rowIndex);
			}
			return this.function.Evaluate(values, this.Context.SuppressEvents);
		}

		public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			TextBuffer3 text = new TextBuffer3();
			text.AppendString(this.function.GetName());
			text.AppendString("(");
			for (int i = 0; i < this.arguments.Length; i++)
			{
				if (i > 0)
				{
					text.AppendString(",");
				}
				text.AppendString(this.arguments[i].ToText(domainIndex, rowIndex, outputDomainIndex));
			}
			text.AppendString(")");
			return text.ToText();
		}

		public override Expression2 Bind(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			if (this.arguments == null || this.arguments.Length == 0)
			{
				return this;
			}
			for (int i = 0; i < this.arguments.Length; i++)
			{
				if (this.arguments[i] != null)
				{
					this.arguments[i] = this.arguments[i].Bind(domainIndex, rowIndex, outputDomainIndex);
				}
			}
			return new ListExpression(this.function, this.arguments, this.Context);
		}

		public override void VisitFirst(SheetEngine.Cell2 cell)
		{
			for (int i = 0; this.arguments != null && i < this.arguments.Length; i++)
			{
				if (this.arguments[i] != null) this.arguments[i].VisitFirst(cell);
			}
		}

		public override void VisitLast(SheetEngine.Cell2 cell)
		{
			for (int i = 0; this.arguments != null && i < this.arguments.Length; i++)
			{
				if (this.arguments[i] != null) this.arguments[i].VisitLast(cell);
			}
		}

		/// <summary>
		/// A call of a volatile function (NOW, RAND ...) is recalculated on every pass.
		/// </summary>
		public bool CanEvaluate()
		{
			return this.function != null && this.function.IsVolatile();
		}

		public override object Clone()
		{
			Expression2[] copies = new Expression2[this.arguments.Length];
			for (int i = 0; i < this.arguments.Length; i++)
			{
				copies[i] = (Expression2)this.arguments[i].Clone();
			}
			return new ListExpression(this.function, copies, this.Context);
		}

		public override void Reset()
		{
			for (int i = 0; this.arguments != null && i < this.arguments.Length; i++)
			{
				if (this.arguments[i] != null) this.arguments[i].Reset();
			}
		}
	}
}
