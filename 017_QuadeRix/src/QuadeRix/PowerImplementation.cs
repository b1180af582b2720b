/*
 * Two-argument POWER function: converts the base and then the exponent to doubles, returning
 * ExcelError.Value as soon as either conversion fails. Otherwise both go to
 * CryptoContext.ComputePower, and its result is wrapped with CellValueConverter.ToCellValue.
 */
namespace QuadeRix
{
	internal sealed class PowerImplementation : ScalarFunction
	{
		/// <summary>
		/// Only index 1, the exponent, is reported as a reference argument; index 0 and every other
		/// index give false.
		/// </summary>
		public override bool IsArgumentRef(int index)
		{
			bool isRef = index == 1;
			return isRef;
		}

		public override object Evaluate(object[] args, bool coerce)
		{
			double[] baseValue = new double[1];
			double[] exponent = new double[1];
			bool flag = CellValueConverter.TryGetDouble(args[0], baseValue, coerce);
			object result;
			if (!flag)
			{
				result = ExcelError.Value;
			}
			else
			{
				flag = CellValueConverter.TryGetDouble(args[1], exponent, coerce);
				if (!flag)
				{
					result = ExcelError.Value;
				}
				else
				{
					// The two trailing arguments are fixed and do not depend on the inputs.
					result = CellValueConverter.ToCellValue(CryptoContext.ComputePower(baseValue[0], exponent[0], 'ǁ', 420));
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
			string name = "POWER";
			return name;
		}
	}
}
