/*
 * QUOTIENT function: converts the dividend and divisor to doubles, returning ExcelError.Value if
 * either fails and ExcelError.DivZero when the divisor is zero. Otherwise it returns the truncated
 * quotient, as an int when it fits.
 */
namespace QuadeRix
{
	internal sealed class QuotientImplementation : ScalarFunction
	{
		public override object Evaluate(object[] args, bool coerce)
		{
			double[] value = new double[1];
			bool flag = CellValueConverter.TryGetDouble(args[0], value, coerce);
			object result;
			if (!flag)
			{
				result = ExcelError.Value;
			}
			else
			{
				// The dividend is copied out because value is reused as the out-slot for the
				// divisor.
				double dividend = value[0];
				flag = CellValueConverter.TryGetDouble(args[1], value, coerce);
				if (!flag)
				{
					result = ExcelError.Value;
				}
				else
				{
					double divisor = value[0];
					// Only an exact zero is rejected; a tiny divisor such as 1e-300 passes and can
					// push the quotient past the int range into the double branch.
					flag = !(divisor == 0);
					if (!flag)
					{
						result = ExcelError.DivZero;
					}
					else
					{
						// The int cast truncates toward zero: 7/2 gives 3, -7/2 gives -3; a quotient
						// outside the int range is returned as a truncated double.
						double quotient = System.Math.Truncate(dividend / divisor);
						if (quotient >= int.MinValue && quotient <= int.MaxValue)
						{
							result = (int)quotient;
						}
						else
						{
							result = quotient;
						}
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
			string name = "QUOTIENT";
			return name;
		}
	}
}
