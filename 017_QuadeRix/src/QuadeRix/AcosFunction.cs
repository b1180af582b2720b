/*
 * Implements ACOS: one argument is read as a double into a one-element array, and System.Math.Acos
 * of it is returned as a cell value, or #VALUE when the argument is not numeric.
 */
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class AcosFunction : ScalarFunction
	{
        public AcosFunction()
        {
        }

        #region overrides
        public override object Evaluate(object[] Functions, bool strict)
        {
            double[] values;
            
            double[] number = { 0 };
            values = number;

            if (!CellValueConverter.TryGetDouble(Functions[0], values as double[], strict))
            {
                return ExcelError.Value;
            }

            // Math.Acos returns NaN for inputs outside -1 to 1, and that value is handed to
            // ToCellValue as it is.
            return CellValueConverter.ToCellValue(System.Math.Acos(values[0]));
        }

        #region API methods
        public override int GetMinArgs(){return 1;}
        public override int GetMaxArgs(){return 1;}
        public override string GetName(){return "ACOS";}
        #endregion

        #endregion
	}

}
