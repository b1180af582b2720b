/*
 * Implements MINUTE: the argument is converted to a DateTime and a failure gives #VALUE. The value
 * returned is what TextPair.ComputeCode yields for that date, passed by reference with two fixed
 * character arguments.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class MinuteFunction : ScalarFunction
	{
        public MinuteFunction()
        {
        }
        #region overrides

        public override object Evaluate(object[] Functions, bool strict)
        {
            DateTime[] dates = new DateTime[1];
            if (!CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true))
            {
                return ExcelError.Value;
            }

            // The date is passed by reference, so ComputeCode works on the array slot itself.
            return TextPair.ComputeCode(ref dates[0], 'ͫ', '\u0379');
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
            return "MINUTE";
        }

        #endregion
	}
}
