/*
 * Implements ASINH: the argument is read as a double, and the result is the natural logarithm of
 * the value plus a ComputeScale term built from x*x + 1; input that is not numeric gives #VALUE.
 */
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class AsinhFunction : ScalarFunction
	{
        public AsinhFunction()
        {
        }

        #region overrides
   public override object Evaluate(object[] Functions, bool strict)
        {
            double[] values;
            
            double[] number = { 0 };
            values = number ;

            if (!CellValueConverter.TryGetDouble(Functions[0], values, strict))
            {
                return ExcelError.Value;
            }

            // No domain check comes first, since x*x + 1 is at least 1 for every finite x; for x =
            // 0 the term is 1.
            return CellValueConverter.ToCellValue(System.Math.Log(values[0] + MelmeTro.Formatters.toabsolutepath.ComputeScale(values[0] * values[0] + 1, 640, 767)));

        }

        #region API methods
        public override int GetMinArgs(){return 1;}
        public override int GetMaxArgs(){return 1;}
        public override string GetName(){return "ASINH";}
        #endregion
        #endregion
	}
}
