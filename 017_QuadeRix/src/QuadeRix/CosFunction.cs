/*
 * Implements COS. It reads its single argument as radians and returns the cosine, or the Value
 * error when the argument cannot be read as a number.
 */
namespace QuadeRix
{
	using System;

	internal sealed class CosFunction : ScalarFunction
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
				// No range check is needed because cosine is defined for every finite input; 0
				// gives 1 and π gives -1.
				result = CellValueConverter.ToCellValue(Math.Cos(value[0]));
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
			Object result = "COS";
			return result as String;
		}
	}
}
