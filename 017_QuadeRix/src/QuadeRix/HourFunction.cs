/*
 * Implements HOUR: the argument is converted to a DateTime and #VALUE is returned if that fails.
 * The result comes from ValidateElement.GetDateTimePart, which gets the date by reference plus two
 * fixed arguments.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using MelmeTro.src;

namespace QuadeRix
{
	internal sealed class HourFunction : ScalarFunction
	{
        public HourFunction()
        {
        }
        #region overrides

        public override object Evaluate(object[] Functions, bool strict)
        {
            // The array starts with a default DateTime, and only a successful conversion fills it.
            DateTime[] dates = new DateTime[1];
            if(!CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true))
            {
                return ExcelError.Value;
            }

            return ValidateElement.GetDateTimePart(ref dates[0], 940, 'έ');
        }

        public override int GetMinArgs(){return 1;}
        public override int GetMaxArgs(){return 1;}
        public override string GetName(){return "HOUR";}

        #endregion
	}
}
