/*
 * Implements DATEVALUE: the argument's display text is checked with GetStringLength, then the
 * argument is converted to a DateTime and that date to a double, which is returned as the serial
 * value. A zero length or either failed conversion gives #VALUE.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using MelmeTro.src;

namespace QuadeRix
{
	internal sealed class DateValueFunction : ScalarFunction
	{
        public DateValueFunction()
        {
        }

        #region overrides

        public override object Evaluate(object[] Functions, bool strict)
        {
            object text = CellValueConverter.ToDisplayString(Functions[0]);
            DateTime[] dates = new DateTime[1];

            double[] serial = { 0 };
            if (EncodeStream.GetStringLength<string>(text as string, 455, 496) == 0)
            {
                return ExcelError.Value;
            }

            // The conversion works on Functions[0] itself; the display text above serves only the
            // length check.
            if (!CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true) || !CellValueConverter.TryGetDouble(dates[0], serial as double[], strict))
            {
                return ExcelError.Value;
            }

            return (serial as double[])[0];
        }

        public override int GetMinArgs()
        {
            return 1;
        }

        public override int GetMaxArgs(){return 1;}
        public override string GetName(){return "DATEVALUE";}

        #endregion

	}
}
