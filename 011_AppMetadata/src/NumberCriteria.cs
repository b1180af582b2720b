/*
 * Compares a value numerically with a target after StringUtil.q converts it. Strings are checked
 * first: NotEqual accepts any string, ordering operators reject every string, and Empty or Equal
 * go on to conversion; a value that fails conversion never matches.
 */
namespace App.Metadata
{
	internal sealed class NumberCriteria : Criteria
	{
		private ScanOptions options;

		private CriteriaOperator op;
		private double target;

		public NumberCriteria(CriteriaOperator op, double target, ScanOptions options)
		{
			this.op = op;
			this.target = target;
			this.options = options;
		}

		public bool Matches(object value)
		{
			double[] number = new double[1];
			if ((value is string))
			{
				int num = op.GetCode();
				switch (num)
				{
					case 0:
					case 1:
						break;

					case 2:
						return true;

					default:
						return false;
				}
			}
			if (!StringUtil.q(value, number, this.options.GetSkipHeader(), false, true, false, true, false))
			{
				return false;
			}
			return op.MatchesNumber((number[0] - target));
		}
	}
}
