/*
 * Implements MONTH: one argument is converted to a DateTime and a failed conversion returns
 * #VALUE. The result is taken from HourReader.H, with the date passed by reference and two fixed
 * integers.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class MonthFunction : ScalarFunction
	{
       public MonthFunction()
        {
         }

        #region overrides

        public override object Evaluate(object[] Functions, bool strict)
        {
            // A one-element array acts as the out slot that TryGetDateTime fills.
            DateTime[] dates = new DateTime[1];
            if (!CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true))
            {
                return ExcelError.Value;
            }

            return HourReader.H(ref dates[0], 293, 319);
        }

        public override int GetMinArgs()
        {
            return 1; // 1 argument
        }

        public override int GetMaxArgs()
        {
            return 1;
        }

        public override string GetName()
        {
            return "MONTH";
        }

        #endregion
		
	}
}
