/*
 * Matches ErrorValue objects by comparing their Nu() codes through the operator; non-error values
 * never match, and nothing matches when either the criterion or the value is ErrorValue.W or
 * ErrorValue.a.
 */
namespace App.Metadata
{
	internal sealed class ErrorCriteria : Criteria
	{
		private CriteriaOperator op;
		private int errorCode;

		public ErrorCriteria(CriteriaOperator op, ErrorValue error)
		{
			this.op = op;
			errorCode = error.Nu();
		}

		public bool Matches(object value)
		{
			int num;
			bool flag;
			if ((value is ErrorValue))
			{
				if ((((errorCode != ErrorValue.a.Nu()) && (errorCode != ErrorValue.W.Nu())) && ((value != (object)ErrorValue.W) && (value != (object)ErrorValue.a))))
				{
					num = ((ErrorValue)value).Nu();
					return this.op.MatchesNumber((num - errorCode));
				}
				else {
					flag = false;
				}
			}
			else {
				flag = false;
			}
			return flag;
		}
	}
}
