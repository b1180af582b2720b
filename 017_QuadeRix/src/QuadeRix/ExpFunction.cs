/*
 * Implements EXP for one argument. It hands the number to PlainInsertStatement.ComputeValue and
 * wraps the result as a cell value, or returns the Value error for non-numeric input. A nested
 * class groups six TextBuffer2 fields.
 */
namespace QuadeRix
{
	using System;

	internal sealed class ExpFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] value = new double[1];

			if (!CellValueConverter.TryGetDouble(args[0], value, coerce))
			{
				result = ExcelError.Value;
			}
			else
			{
				// Two fixed extra arguments go along with the number, and no overflow or range
				// check is made before the call.
				result = CellValueConverter.ToCellValue(PlainInsertStatement.ComputeValue(value[0], 'Ė', 260));
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int result = 1;
			return result;
		}

		public override int GetMaxArgs()
		{
			int result = 1;
			return result;
		}

		public override String GetName()
		{
			Object result = "EXP";
			return result as String;
		}

		internal sealed class Mapping
		{
			internal TextBuffer2 Primary;

			internal TextBuffer2 Secondary;

			internal TextBuffer2 Tertiary;

			internal TextBuffer2 Quaternary;

			internal TextBuffer2 Quinary;

			internal TextBuffer2 Senary;
		}
	}
}
