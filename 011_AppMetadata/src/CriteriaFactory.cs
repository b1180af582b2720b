/*
 * Builds the Criteria object for a matching condition. Booleans, doubles and ErrorValue objects
 * become exact-match criteria with the Empty operator; any other value is turned into text, a
 * leading comparison symbol is split off, and the rest is tried as boolean, then number, then
 * error name, ending as a case-insensitive anchored WildcardCriteria.
 */
namespace App.Metadata
{
	internal sealed class CriteriaFactory
	{
		public static Criteria Create(object value, ScanOptions options)
		{
			Criteria criteria;
			if ((value is bool))
			{
				criteria = new BooleanCriteria(CriteriaOperator.Empty, (bool)value);
			}
			else {
				if ((value is double))
				{
					criteria = new NumberCriteria(CriteriaOperator.Empty, (double)value, options);
				}
				else {
					if ((value is ErrorValue))
					{
						criteria = new ErrorCriteria(CriteriaOperator.Empty, (ErrorValue)value);
					}
					else {
						string text1 = StringUtil.uI(value);
						CriteriaOperator op = CriteriaOperator.FromSymbol(text1);
						if ((op != CriteriaOperator.Empty))
						{
							text1 = StringHelper.uS(text1, op.GetSymbol().Length);
						}
						bool[] boolResult = new bool[1];
						// E.g. ">=10" gives GreaterOrEqual with text "10", which becomes a
						// NumberCriteria if StringUtil.q accepts it as a number; "<>abc" ends as a
						// WildcardCriteria with NotEqual.
						if (StringUtil.q((object)text1, boolResult, options.GetSkipHeader(), false, false, false, true))
						{
							criteria = new BooleanCriteria(op, boolResult[0]);
						}
						else {
							double[] numberResult = new double[1];
							if (StringUtil.q((object)text1, numberResult, options.GetSkipHeader(), false, true, false, true, false))
							{
								criteria = new NumberCriteria(op, numberResult[0], options);
							}
							else {
								ErrorValue error = ErrorValue.uv(text1);
								if ((error != null))
								{
									criteria = new ErrorCriteria(op, error);
								}
								else {
									criteria = new WildcardCriteria(op, text1, true, true);
								}
							}
						}
					}
				}
			}
			return criteria;
		}
	}
}
