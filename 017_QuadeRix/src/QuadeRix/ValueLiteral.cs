namespace QuadeRix
{
	/// <summary>
	/// An error constant of a formula (#REF!, #VALUE! ...), also what the parser puts in place of
	/// a reference that cannot be resolved.
	/// </summary>
	internal sealed class ValueLiteral : Expression2
	{
		private ExcelError error;

		public ValueLiteral(ExcelError error, SheetEngine context) : base(context)
		{
			this.error = error;
		}

		protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
		{
			return this.error;
		}

		public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			return this.error.GetText();
		}

		public ExcelError GetValue()
		{
			return this.error;
		}

		public override object Clone()
		{
			return new ValueLiteral(this.error, this.Context);
		}
	}
}
