/*
 * Implements ASIN: the one argument is converted to a double, and values outside the closed range
 * -1 to 1 give #NUMBER while non-numeric input gives #VALUE. The rest are passed to
 * System.Math.Asin and wrapped as a cell value.
 */
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class AsinFunction : ScalarFunction
	{
		internal sealed class AngleState {
			internal ElementList c;
			internal StringList Divisor, Fraction, Numerator;
			internal int Index;
		}
        public AsinFunction()
        {
        }
        #region overrides
        public override object Evaluate(object[] Functions, bool strict)
        {
            double[] values;
            
            double[] number = { 0 };
            values = number as double[];

            if (!CellValueConverter.TryGetDouble(Functions[0], values, strict))
            {
                return ExcelError.Value;
            }

            // Both ends are allowed, so -1 and 1 pass and give -π/2 and π/2 radians.
            if (values[0] < -1 || values[0] > 1)
            {
                return ExcelError.Number;
            }

            return CellValueConverter.ToCellValue(System.Math.Asin(values[0]));
        }

        #region API methods
        public override int GetMinArgs()
        {
            return 1;
        }

        public override int GetMaxArgs()
        {
            return 1;
        }

        public override string GetName()
        {
            return "ASIN";
        }

        #endregion

        #endregion

	}

}
