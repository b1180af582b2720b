/*
 * Matches boolean cells against a stored boolean: both become 0 or 1, and the operator tests the
 * sign of cell minus stored; any other value never matches.
 */
namespace QuadeRix
{
	internal sealed class BooleanCriterion : IEqualityChecker
	{
		private CriteriaOperator op;

		private int value;

		public BooleanCriterion(CriteriaOperator b, bool c)
		{
			this.op = b;
			this.value = (c ? 1 : 0);
		}

		public bool Matches(object b)
		{
			bool result;
			bool flag = b is bool;
			if (flag)
			{
				bool flag2 = (bool)b;
				int d = flag2 ? 1 : 0;
				result = this.op.MatchesNumber((double)(d - this.value));
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
}
