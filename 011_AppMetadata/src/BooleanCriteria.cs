/*
 * Matches only boolean values against a true/false target, storing both as 1 or 0 so the operator
 * judges their difference; e.g. value true against expected false gives 1, accepted by Greater,
 * GreaterOrEqual and NotEqual.
 */
namespace App.Metadata
{
	internal sealed class BooleanCriteria : Criteria
	{
		private CriteriaOperator op;
		private int expected;

		public BooleanCriteria(CriteriaOperator op, bool expected)
		{
			this.op = op;
			this.expected = (expected ? 1 : 0);
		}

		public bool Matches(object value)
		{
			bool flag;
			bool flag2;
			if ((value is bool))
			{
				flag2 = (bool)value;
				int num = (flag2 ? 1 : 0);
				return this.op.MatchesNumber((num - expected));
			}
			else {
				flag = false;
			}
			return flag;
		}
	}
}
