/*
 * Implements the seconds-part function: the argument is converted to a DateTime, and a failure
 * gives #VALUE. Otherwise DateTime.Second is returned, a whole number from 0 to 59.
 */
using System;
using MelmeTro.src;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class SecondFunction : ScalarFunction
	{
        public SecondFunction()
        {
        }

        #region overrides

        public override object Evaluate(object[] Functions, bool strict)
        {
            DateTime[] dates = new DateTime[1];
            if ( !CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true) )
            {
                return ExcelError.Value;
            }

            // Second drops fractions of a second, so 10:15:42.9 yields 42.
            return dates[0].Second;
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
            return "Second";
        }

        #endregion
	}
}
