/*
 * Matches a cell against a stored number: the cell goes through TryGetDoubleCore with the lenient
 * flag, unconvertible cells fail, and the operator tests cell minus stored value.
 */
namespace QuadeRix
{
	internal sealed class NumericCriterion : IEqualityChecker
	{
		private bool lenient;

		private CriteriaOperator op;

		private double value;

		public NumericCriterion(CriteriaOperator a, double b, bool c)
		{
			this.op = a;
			this.value = b;
			this.lenient = c;
		}

		public bool Matches(object a)
		{
			object obj = new double[1];
			object obj2 = obj as double[];
			bool flag = a is string;
			bool result;
			// For string cells NotEqual always matches and ordering operators never do; only Blank
			// and Equal go on to conversion.
			if (flag)
			{
				int num = this.op.GetKind();
				if (num == 2)
				{
					return true;
				}
				if (num != 0 && num != 1)
				{
					return false;
				}
			}
			flag = !CellValueConverter.TryGetDoubleCore(a, (double[])obj2, this.lenient, false, true, false, true, false);
			if (flag)
			{
				result = false;
			}
			else
			{
				result = this.op.MatchesNumber(((double[])obj2)[0] - this.value);
			}
			
			return result;
		}

		internal sealed class CriterionBinding
		{
			internal IdocConnection Owner;

			internal MimeMessage3 Entry;

			internal bool IsPresent;

			internal CriterionBinding()
			{
			}
		}
	}
}
