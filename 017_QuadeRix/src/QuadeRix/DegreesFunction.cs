/*
 * Implements DEGREES, which converts one argument from radians to degrees, with the Value error
 * when it cannot be read as a number. The class also holds a helper that sets a TextBox's scroll
 * bars.
 */
namespace QuadeRix
{
	using System;

	internal sealed class DegreesFunction : ScalarFunction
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
				// Multiplies by 180 before dividing by π, the same value as Math.PI: π/2 becomes
				// 90 and 1 becomes about 57.296.
				result = CellValueConverter.ToCellValue(180.0 * value[0] / 3.1415926535897931);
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
			Object result = "DEGREES";
			return result as String;
		}

		/// <summary>Sets the scroll bars of the box; the last two arguments are not used.</summary>
		internal static void ApplyScrollBars<T0>(T0 box, System.Windows.Forms.ScrollBars scrollBars, int key1, char key2) where T0 : System.Windows.Forms.TextBox { box.ScrollBars = scrollBars; }
	}
}
