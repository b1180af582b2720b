/*
 * Evaluates RANDBETWEEN, marked volatile. Both bounds are read as ints, and a high bound below the
 * low one gives ErrorValue.InvalidNumber. Otherwise a whole number from the inclusive range is
 * drawn from this instance's Random.
 */
using System;

namespace FormulaEngine
{
	internal sealed class RandBetweenFunction : SpreadsheetFunction
	{
		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			int[] low = new int[1];
			int[] high = new int[1];
			object result;
			if (!FormulaUtil.TryGetInt(args[0], low, flags.IsEnabled()))
			{
				result = ErrorValue.InvalidValue;
			}
			else if (!FormulaUtil.TryGetInt(args[1], high, flags.IsEnabled()))
			{
				result = ErrorValue.InvalidValue;
			}
			else if (high[0] < low[0])
			{
				// Only a high bound strictly below the low one fails this check, so equal bounds
				// pass.
				result = ErrorValue.InvalidNumber;
			}
			else
			{
				// The span is worked in long so that both bounds can be returned, and
				// equal bounds always return low.
				result = (int)(low[0] + (long)(this.random.NextDouble() * ((long)high[0] - low[0] + 1)));
			}
			// With bounds 3 and 5 the span is 3. NextDouble, which is below 1, times 3 truncates
			// to 0, 1 or 2, giving 3, 4 or 5.
			return result;
		}

		public override int MaxArgs()
		{
			int count = 2;
			return count;
		}

		public override int MinArgs()
		{
			int count = 2;
			return count;
		}

		public override string FunctionName()
		{
			string name = "RANDBETWEEN";
			return name;
		}

		public override bool IsVolatile()
		{
			bool isVolatile = true;
			return isVolatile;
		}

		/// <summary>
		/// Each instance builds its own Random with the default constructor, so draws come from
		/// that instance's sequence.
		/// </summary>
		private Random random = new Random();
	}
}
