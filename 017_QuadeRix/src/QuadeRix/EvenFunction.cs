/*
 * Implements EVEN, which turns its argument into an even whole number, or returns the Value error
 * when it is not numeric. It also declares a nested class of plain fields holding a byte array and
 * five strings.
 */
namespace QuadeRix
{
	using System;

	internal sealed class EvenFunction : ScalarFunction
	{
		public override Object Evaluate(Object[] args, bool coerce)
		{
			Object result;
			double[] value = new double[1];
			double number;

			if (!CellValueConverter.TryGetDouble(args[0], value, coerce))
			{
				result = ExcelError.Value;
			}
			else
			{
				number = value[0];
				// Negatives go through Statistics.Ceiling and, if odd, are lowered by one; other
				// values go through Statistics.Floor and, if odd, are raised by one, so the odd
				// step always moves away from zero.
				if (number < 0.0)
				{
					number = Statistics.Ceiling(number);
					// C# % keeps the dividend's sign, so -3 % 2 is -1, which the != 0 test still
					// treats as odd.
					if (number % 2.0 != 0.0)
					{
						number -= 1.0;
					}
				}
				else
				{
					number = Statistics.Floor(number);
					if (number % 2.0 != 0.0)
					{
						number += 1.0;
					}
				}
				result = CellValueConverter.ToCellValue(number);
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
			Object result = "EVEN";
			return result as String;
		}

		internal sealed class Payload
		{
			internal byte[] Bytes;

			internal string KeyName;

			internal string Prefix;

			internal string Label;

			internal string Tag;

			internal string Hint;
		}
	}
}
