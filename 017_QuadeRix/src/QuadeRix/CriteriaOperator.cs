/*
 * Represents the comparison operator of a criterion as a fixed set of shared instances, one per
 * kind 0 to 6, each with its symbol. Parse reads the operator at the start of a criteria string.
 * Callers then decide a match by giving MatchesNumber the difference cell minus criterion, or
 * MatchesBoolean a match result.
 */
namespace QuadeRix
{
	internal sealed class CriteriaOperator
	{
		public const int Any = 0;

		public const int Equal = 1;

		public const int NotEqual = 2;

		public const int LessOrEqual = 3;

		public const int Less = 4;

		public const int Greater = 5;

		public const int GreaterOrEqual = 6;

		/// <summary>
		/// kind holds one of the constants above; Blank (kind 0) acts like Equal in both Matches
		/// methods.
		/// </summary>
		private int kind;
		private CDataMySqlProvider.ProviderInfo text = new CDataMySqlProvider.ProviderInfo();

		public static CriteriaOperator Blank = new CriteriaOperator(0, "");

		public static CriteriaOperator EqualTo = new CriteriaOperator(1, "=");

		public static CriteriaOperator NotEqualTo = new CriteriaOperator(2, "<>");

		public static CriteriaOperator LessThanOrEqualTo = new CriteriaOperator(3, "<=");

		public static CriteriaOperator LessThan = new CriteriaOperator(4, "<");

		public static CriteriaOperator GreaterThan = new CriteriaOperator(5, ">");

		public static CriteriaOperator GreaterThanOrEqualTo = new CriteriaOperator(6, ">=");

		private CriteriaOperator(int a, string b)
		{
			this.kind = a;
			this.text.Value = b;
		}

		public int GetKind()
		{
			return this.kind;
		}

		public string GetText()
		{

			return (string)(object)this.text.Value;
		}

		/// <summary>
		/// Blank and Equal pass the result through, NotEqual negates it, and the ordering kinds
		/// give false.
		/// </summary>
		public bool MatchesBoolean(bool a)
		{
			bool result;
			switch (this.kind)
			{
			case 0:
			case 1:
				result = a;
				break;
			case 2:
				result = !a;
				break;
			default:
				result = false;
				break;
			}
			return result;
		}

		/// <summary>
		/// The argument is a difference, not a value: with GreaterThan, a cell of 7 against
		/// criterion 5 passes 2, and 2 &gt; 0 gives true.
		/// </summary>
		public bool MatchesNumber(double a)
		{
			bool result;
			switch (this.kind)
			{
			case 0:
			case 1:
				result = (a == 0.0);
				break;
			case 2:
				result = (a != 0.0);
				break;
			case 3:
				result = (a <= 0.0);
				break;
			case 4:
				result = (a < 0.0);
				break;
			case 5:
				result = (a > 0.0);
				break;
			case 6:
				result = (a >= 0.0);
				break;
			default:
				result = false;
				break;
			}
			return result;
		}

		/// <summary>
		/// Only the first one or two characters are read: "&lt;&gt;5" gives NotEqualTo, "&lt;=5"
		/// LessThanOrEqualTo, "&lt;5" and "&lt;&lt;5" LessThan, "&gt;=5" GreaterThanOrEqualTo,
		/// "&gt;5" GreaterThan, "=5" and "==5" EqualTo, and empty text or any other first character
		/// gives Blank.
		/// </summary>
		public static CriteriaOperator Parse(string a)
		{
			int num = EncodeStream.GetStringLength<string>(a, 719, 760);
			object result;
			bool flag = num == 0;
			if (flag)
			{
				result = CriteriaOperator.Blank;
			}
			else
			{
				char c = DotStuffedReader.CharAt<string>(a, 0, 'ε', 933);
				switch (c)
				{
				case '<':
					flag = (num > 1);
					if (flag)
					{
						c = DotStuffedReader.CharAt<string>(a, 1, 'ϱ', 993);
						switch (c)
						{
						case '<':
							break;
						case '=':
							result = CriteriaOperator.LessThanOrEqualTo;
							return result as CriteriaOperator;
						case '>':
							result = CriteriaOperator.NotEqualTo;
							return result as CriteriaOperator;
						default:
							result = CriteriaOperator.LessThan;
							return result as CriteriaOperator;
						}
					}
					result = CriteriaOperator.LessThan;
					break;
				case '=':
					result = CriteriaOperator.EqualTo;
					break;
				case '>':
					flag = (num > 1 && DotStuffedReader.CharAt<string>(a, 1, 'ï', 255) == '=');
					if (flag)
					{
						result = CriteriaOperator.GreaterThanOrEqualTo;
					}
					else 
					{
						result = CriteriaOperator.GreaterThan;
					}
					break;
				default:
					result = CriteriaOperator.Blank;
					break;

				}
			}
			return result as CriteriaOperator;
		}

	}
}
