/*
 * ROUND function: converts a number to a double and a digit count to an int, returning
 * ExcelError.Value if either fails. The number is scaled by a power-of-ten factor, rounded half
 * away from zero, scaled back, and wrapped with CellValueConverter.ToCellValue.
 */
namespace QuadeRix
{
	internal sealed class RoundImplementation : ScalarFunction
	{
		public override object Evaluate(object[] args, bool coerce)
		{
			double[] number = new double[1];
			bool flag = CellValueConverter.TryGetDouble(args[0], number, coerce);
			object result;
			if (!flag)
			{
				result = ExcelError.Value;
			}
			else
			{
				int[] digits = new int[1];
				flag = CellValueConverter.TryGetInt(args[1], digits, coerce);
				if (!flag)
				{
					result = ExcelError.Value;
				}
				else
				{
					double value = number[0];
					int places = digits[0];
					double scale = Statistics.PowerOfTen(MelmeTro.src.startTimer_rsb.ComputeChecksum(places, 125, ':'));
					// Non-negative digit counts multiply by the scale and divide it back at the
					// end; negative counts do the reverse, so the two steps cancel apart from the
					// rounding.
					flag = places >= 0;
					if (!flag)
					{
						value /= scale;
					}
					else
					{
						value *= scale;
					}
					// Negative values subtract 0.5 and take the ceiling, the others add 0.5 and
					// floor.
					flag = !(value < 0);
					if (!flag)
					{
						// With a scale of 10, -2.25 gives -22.5, then -23 and -2.3; 2.25 gives
						// 22.5, then 23 and 2.3.
						value = Statistics.Ceiling(value - 0.5);
					}
					else
					{
						value = Statistics.Floor(value + 0.5);
					}
					flag = places >= 0;
					if (!flag)
					{
						value *= scale;
					}
					else
					{
						value /= scale;
					}
					result = CellValueConverter.ToCellValue(value);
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
			string name = "ROUND";
			return name;
		}
	}
}
