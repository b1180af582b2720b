using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	/// <summary>
	/// Scalar function EOMONTH, producing a date shifted by a month count.
	/// </summary>
	internal sealed class EomonthFunction : ScalarFunction
	{
		/// <summary>
		/// The ASCII armor codec's state: its header names (Origin), the armor text being built
		/// (Delta), the undecoded input (Anchor), its read and decode buffers (Bytes, Data) with
		/// their positions (Index, Total), the running CRC-24 (Gap) and the first and last line
		/// flags.
		/// </summary>
		internal sealed class PeriodState
		{
			internal StringList Origin;
			internal TextBuffer2 Delta;
			internal TextBuffer2 Anchor;
			internal byte[] Bytes;
			internal byte[] Data;
			internal int Index;
			internal int Total;
			internal int Gap;
			internal bool IsFirst;
			internal bool IsLast;
		}

  public EomonthFunction()
        {
        }
        #region overrides
        public override object Evaluate(object[] Functions, bool strict)
        {
            DateTime[] dates = { new DateTime() };
            int[] months = { 0 };

            // Unlike EDATE, a start date that does not convert yields #NUM! rather than #VALUE!.
            if ( !CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true) )
            {
                return ExcelError.Number;
            }

            if ( !CellValueConverter.TryGetInt(Functions[1], months as int[], strict) )
            {
                return ExcelError.Value;
            }

            // The shared ExcelDate.Default instance is overwritten here, so callers must not rely
            // on its earlier state.
            DateTime shifted = dates[0].AddMonths(months[0]);
            ExcelDate.Default.Replace(shifted.AddDays(DateTime.DaysInMonth(shifted.Year, shifted.Month) - shifted.Day));

            return ExcelDate.Default.GetValue();
        }

        #region API methods
        public override int GetMinArgs()
        {
            return 2; // 2 arguments
        }

        public override int GetMaxArgs()
        {
            return 2;
        }

        public override string GetName()
        {
            return "EOMONTH";
        }
        #endregion
        #endregion

	}
}
