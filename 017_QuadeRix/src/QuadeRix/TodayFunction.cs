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
            // The current moment is reduced to its date part without the shared ExcelDate.Default,
            // so no other call's date is overwritten.
            System.DateTime now = ExcelDate.Now();
            return new System.DateTime(now.Date.Ticks);
        }

        #region API methods
        public override int GetMinArgs(){return 0;}
        public override int GetMaxArgs(){return 0;}
        public override string GetName(){return "TODAY";}
        #endregion
        #endregion

	}

}
