/*
 * Defines the fixed set of comparison operators used by the criteria classes, each a shared
 * instance with a numeric code and its symbol text. FromSymbol reads an operator from the start of
 * a criterion string, and MatchesNumber or MatchesBool apply it to a comparison result.
 */
namespace App.Metadata
{
	internal sealed class CriteriaOperator
	{
		public static CriteriaOperator Empty = new CriteriaOperator(0, "");
		public static CriteriaOperator Equal = new CriteriaOperator(1, "=");
		public static CriteriaOperator NotEqual = new CriteriaOperator(2, "<>");
		public static CriteriaOperator LessOrEqual = new CriteriaOperator(3, "<=");
		public static CriteriaOperator Less = new CriteriaOperator(4, "<");
		public static CriteriaOperator Greater = new CriteriaOperator(5, ">");
		public static CriteriaOperator GreaterOrEqual = new CriteriaOperator(6, ">=");

		private int code;
		private string symbol;

		private CriteriaOperator(int code, string symbol)
		{
			this.code = code;
			this.symbol = symbol;
		}

		public int GetCode()
		{
			int id = code;
			return id;
		}

		public string GetSymbol()
		{
			string token = symbol;
			return token;
		}

		/// <summary>
		/// For a yes/no test, Empty and Equal pass the result through, NotEqual inverts it, and
		/// ordering operators always return false.
		/// </summary>
		public bool MatchesBool(bool value)
		{
			bool flag;
			int num = code;
			switch (num)
			{
				case 0:
				case 1:
					return value;

				case 2:
					return !value;
			}
			flag = false;
			return flag;
		}

		/// <summary>
		/// Only the sign of difference matters; e.g. 3 - 5 = -2 satisfies Less, LessOrEqual and
		/// NotEqual. Empty behaves like Equal.
		/// </summary>
		public bool MatchesNumber(double difference)
		{
			bool flag;
			int num = code;
			switch (num)
			{
				case 0:
				case 1:
					return difference == 0;

				case 2:
					return !(difference == 0);

				case 4:
					return difference < 0;

				case 3:
					return difference <= 0;

				case 5:
					return difference > 0;

				case 6:
					return difference >= 0;
			}
			flag = false;
			return flag;
		}

		/// <summary>
		/// Looks at no more than two leading characters: "&gt;=", "&lt;=" and "&lt;&gt;" win over
		/// "&gt;" and "&lt;", a lone "=" is Equal, and any other start, including an empty string,
		/// gives Empty. Callers strip GetSymbol().Length characters afterwards.
		/// </summary>
		public static CriteriaOperator FromSymbol(string text)
		{
			CriteriaOperator result;
			int num = text.Length;
			if ((num == 0))
			{
				result = Empty;
			}
			else {
				char ch = text[0];
				switch (ch)
				{
					case '=':
						return Equal;

					case '>':
						if (((num > 1) && (text[1] == '=')))
						{
							return GreaterOrEqual;
						}
						result = Greater;
						break;

					case '<':
						if ((num > 1))
						{
							switch (text[1])
							{
								case '=':
									return LessOrEqual;

								case '>':
									return NotEqual;
							}
						}
						result = Less;
						break;

					default:
						result = Empty;
						break;
				}
			}
			return result;
		}
	}
}
