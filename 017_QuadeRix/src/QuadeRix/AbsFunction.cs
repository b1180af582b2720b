/*
 * Implements the ABS spreadsheet function. The single argument is converted to a double through
 * CellValueConverter, and its absolute value is wrapped back as a cell value. An argument that
 * cannot be read as a number yields the #VALUE error.
 */
using MelmeTro;
using MelmeTro.Formatters;
using MelmeTro.src;

namespace QuadeRix
{
	internal sealed class AbsFunction : ScalarFunction
	{
        public AbsFunction()
        {
        }

        #region overrides
        public override object Evaluate(object[] Functions, bool strict)
        {
            double[] values;
            
            double[] number = { 0 };
            values = number as double[];

            // TryGetDouble writes its result into the one-element array, which acts as an out
            // slot; strict is passed through unchanged.
            if (!CellValueConverter.TryGetDouble(Functions[0], values, strict))
            {
                return ExcelError.Value;
            }

            return CellValueConverter.ToCellValue(System.Math.Abs(values[0]));
        }

        #region API methods
        public override int GetMinArgs(){return 1;}
        public override int GetMaxArgs(){return 1;}
        public override string GetName(){return "ABS";}
        #endregion

        #endregion
	}
}
