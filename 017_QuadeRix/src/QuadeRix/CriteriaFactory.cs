/*
 * Turns one criteria value into a matcher. Typed bool, double and ExcelError values give equality
 * criteria at once. Anything else is shown as a string, a leading operator is split off, and the
 * rest is tried as a boolean, then a number, then an error name, with a wildcard text criterion as
 * the last case. The flag b is passed unchanged to the bool and double parsers and to the numeric
 * criterion.
 */
using System.Collections;

namespace QuadeRix
{
	internal sealed class CriteriaFactory
	{
		public static IEqualityChecker Create(object a, bool b)
		{
			object result;
			if (a is bool)
			{
				result = new BooleanCriterion(CriteriaOperator.Blank, (bool)a);
			}
			else if (a is double)
			{
				result = new NumericCriterion(CriteriaOperator.Blank, (double)a, b);
			}
			else if (a is ExcelError)
			{
				result = new ErrorCriterion(CriteriaOperator.Blank, (ExcelError)a);
			}
			else
			{
				IEnumerable enumerable = CellValueConverter.ToDisplayString(a);
				object obj = CriteriaOperator.Parse(enumerable as string);
				bool flag = obj != CriteriaOperator.Blank;
				if (flag)
				{
					// Only the operator's own symbol is cut off, so ">=10" leaves "10" and "<>abc"
					// leaves "abc"; with Blank the text stays whole.
					enumerable = EncodingHelper.SubstringFrom(enumerable as string, EncodeStream.GetStringLength<string>((obj as CriteriaOperator).GetText(), 90, 109));
				}
				bool[] array = new bool[1];
				object obj2 = array;
				bool flag2 = CellValueConverter.TryGetBoolCore(enumerable as string, (bool[])obj2, b, false, false, false, true);
				if (flag2)
				{
					result = new BooleanCriterion(obj as CriteriaOperator, ((bool[])obj2)[0]);
				}
				else
				{
					double[] array2 = new double[1];
					object obj3 = array2;
					bool flag3 = CellValueConverter.TryGetDoubleCore((string)enumerable, (double[])obj3, b, false, true, false, true, false);
					if (flag3)
					{
						result = new NumericCriterion(obj as CriteriaOperator, ((double[])obj3)[0], b);
					}
					else
					{
						ExcelError error = ExcelError.Parse(enumerable as string);
						object obj4 = error;
						bool flag4 = error != null;
						if (flag4)
						{
							result = new ErrorCriterion(obj as CriteriaOperator, obj4 as ExcelError);
						}
						else
						{
							// Both flags are set, so the pattern is anchored at the start and gets
							// the same transform as the cell text it is compared with.
							result = new WildcardCriterion((CriteriaOperator)obj, (string)enumerable, true, true);
						}
					}
				}
			}
			return result as IEqualityChecker;
		}
	}
}
