namespace QuadeRix
{
	/// <summary>
	/// A number constant of a formula.
	/// </summary>
	internal sealed class DoubleLiteral : Expression2
	{
		public double Value;

		public DoubleLiteral(double value, SheetEngine context) : base(context)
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
			return new DoubleLiteral(this.Value, this.Context);
		}
	}
}
