namespace QuadeRix
{
	/// <summary>
	/// A TRUE or FALSE constant of a formula.
	/// </summary>
	internal sealed class BooleanLiteral : Expression2
	{
		public bool Value;

		public BooleanLiteral(bool value, SheetEngine context) : base(context)
		{
			this.Value = value;
		}

		protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
		{
			return this.Value;
		}

		public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			return this.Value.ToString();
		}

		public override object Clone()
		{
			return new BooleanLiteral(this.Value, this.Context);
		}
	}
}
