/*
 * Evaluates SUMIF. The first argument must be a ValueBlock over a valid cell range, and its
 * flattened values are tested against a Criteria built from the second argument. Matching
 * positions are summed from those same values, or from an optional third range rebuilt to the test
 * range's shape. A non-block range gives ErrorValue.InvalidValue, and a null or invalid range
 * gives ErrorValue.InvalidName.
 */
namespace FormulaEngine
{
	internal sealed class SumIfFunction : SpreadsheetFunction
	{
		public override bool AcceptsArgCount(int count)
		{
			bool accepted = count > 1;
			return accepted;
		}

		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			if (!(args[0] is ValueBlock))
			{
				return ErrorValue.InvalidValue;
			}
			ValueBlock block = (ValueBlock)args[0];
			CellRange range = block.GetRange();
			// A block with no range, or a range FormulaUtil.IsValidCell rejects, gives
			// ErrorValue.InvalidName before any value is tested.
			if (range == null || !FormulaUtil.IsValidCell(range))
			{
				return ErrorValue.InvalidName;
			}
			object[] values = block.Flatten(false);
			// Without a third argument, the tested cells are also the cells summed.
			object[] sumValues = values;
			if (args.Length > 2)
			{
				if (!(args[2] is ValueBlock))
				{
					return ErrorValue.InvalidValue;
				}
				CellRange sumRange = ((ValueBlock)args[2]).GetRange();
				if (sumRange == null || !FormulaUtil.IsValidCell(sumRange))
				{
					return ErrorValue.InvalidName;
				}
				// The sum range keeps its top-left cell but is resized to the test range's size, so
				// the two flattened arrays line up cell for cell.
				sumRange = new CellRange(sumRange.GetSheet(), sumRange.GetFirstRow(), sumRange.GetFirstColumn(), sumRange.GetFirstRow() + (range.GetLastRow() - range.GetFirstRow()), sumRange.GetFirstColumn() + (range.GetLastColumn() - range.GetFirstColumn()));
				sumValues = new ValueBlock(sumRange).Flatten(false);
			}
			// The criteria is built only once, after both ranges have passed their checks, and is
			// then reused for every cell.
			Criteria criteria = CriteriaFactory.Create(args[1], flags);
			double sum = 0.0;
			double[] number = new double[1];
			for (int i = 0; i < values.Length; i++)
			{
				// Example: test values 1, 5 and 9 with a criteria that matches 5 and 9, and sum
				// values 10, 20 and 30, give 20 + 30 = 50.
				if (criteria.Matches(values[i]))
				{
					// A matched cell that cannot be read as a number is skipped.
					if (!FormulaUtil.TryGetDouble(sumValues[i], number, flags.IsEnabled()))
					{
						continue;
					}
					sum += number[0];
				}
			}
			return FormulaUtil.ToValueOrError(sum);
		}

		public override int MaxArgs()
		{
			int count = 3;
			return count;
		}

		public override int MinArgs()
		{
			int count = 2;
			return count;
		}

		public override string FunctionName()
		{
			string name = "SUMIF";
			return name;
		}

		public override bool ReturnsScalar()
		{
			bool scalar = false;
			return scalar;
		}
	}
}
