/*
 * RANDBETWEEN function: reads two integer bounds, returning ExcelError.Value if either can't be
 * converted and ExcelError.Number when the upper bound is below the lower. Valid bounds and the
 * instance's Random go to LetterClassifier.l, whose result is returned, and the function reports
 * itself volatile.
 */
using System;

namespace QuadeRix
{
	internal sealed class RandBetweenImplementation : ScalarFunction
	{
		public override object Evaluate(object[] args, bool coerce)
		{
			int[] low = new int[1];
			int[] high = new int[1];
			bool flag = CellValueConverter.TryGetInt(args[0], low, coerce);
			object result;
			if (!flag)
			{
				result = ExcelError.Value;
			}
			else
			{
				flag = CellValueConverter.TryGetInt(args[1], high, coerce);
				if (!flag)
				{
					result = ExcelError.Value;
				}
				else
				{
					// Equal bounds are allowed; only high below low is rejected, so RANDBETWEEN(5,
					// 3) gives ExcelError.Number.
					flag = high[0] >= low[0];
					if (!flag)
					{
						result = ExcelError.Number;
					}
					else
					{
						result = LetterClassifier.l(generator, low[0], high[0], '\u008A', 'ù');
					}
				}
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int count = 2;
			return count;
		}

		public override int GetMaxArgs()
		{
			int count = 2;
			return count;
		}

		public override string GetName()
		{
			string name = "RANDBETWEEN";
			return name;
		}

		/// <summary>
		/// Returning true marks the function as volatile.
		/// </summary>
		public override bool IsVolatile()
		{
			bool isVolatile = true;
			return isVolatile;
		}

		/// <summary>
		/// One Random per function object, created with the object and shared by every call on it.
		/// </summary>
		private System.Random generator = new System.Random();

		public RandBetweenImplementation()
		{
		}

		internal sealed class TokenListHolder
		{
			internal ListWrapper<Token> tokens;
		}
	}
}
