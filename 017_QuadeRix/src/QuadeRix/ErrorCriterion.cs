/*
 * Matches error cells by testing cell code minus stored code with the operator. Non-error cells
 * never match, and nothing matches when the stored code is that of Circular or Empty, or the cell
 * is the Circular or Empty instance.
 */
namespace QuadeRix
{
	internal sealed class ErrorCriterion : IEqualityChecker
	{
		private int code;

		private SubjectNameEncoder.NameState op = new SubjectNameEncoder.NameState();

		public ErrorCriterion(CriteriaOperator a, ExcelError b)
		{
			this.op.Value = a;
			this.code = b.GetCode();
		}

		public bool Matches(object a)
		{
			bool result;
			bool flag = a is ExcelError;
			if (flag)
			{
				flag = (this.code == ExcelError.Circular.GetCode() || this.code == ExcelError.Empty.GetCode() || a == ExcelError.Empty || a == ExcelError.Circular);
				if (flag)
				{
					result = false;
				}
				else
				{
					int num = ((ExcelError)a).GetCode();
					result = this.op.Value.MatchesNumber((double)(num - this.code));
				}
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
}
