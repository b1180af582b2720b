using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	/// <summary>
	/// Scalar function TODAY, returning the current date with no time part.
	/// </summary>
	internal sealed class TodayFunction : ScalarFunction
	{
        public TodayFunction()
        {
        }
        #region overrides
        public override object Evaluate(object[] Functions, bool strict)
        {
            // The shared ExcelDate.Default instance is overwritten with the current moment, then
            // reduced to its date part.
            ExcelDate.Default.Replace(ExcelDate.Now());
            return ExcelDate.Default.GetDatePart();
        }

        #region API methods
        public override int GetMinArgs(){return 0;}
        public override int GetMaxArgs(){return 0;}
        public override string GetName(){return "TODAY";}
        #endregion
        #endregion

	}

}
