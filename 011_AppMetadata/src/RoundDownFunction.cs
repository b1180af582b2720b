/*
 * Rounds the first argument toward zero at the number of decimal places given by the second, which
 * is read as an int through StringUtil.v. The value is scaled by a power of ten, cut to a whole
 * number by a helper chosen by sign, then scaled back.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class RoundDownFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            int[] places = new int[1];
            double value, scale;
            int digits;
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            if (!StringUtil.v(args[1], places, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            value = number[0];
            digits = places[0];
            // scale is PowerOfTen of |digits|; positive digits multiply by it and negative digits
            // divide, so -2 works in hundreds: 1234 becomes 12.34.
            scale = NumericHelper.PowerOfTen(Math.Abs(digits));
            if (digits >= 0)
            {
                value *= scale;
            }
            else
            {
                value /= scale;
            }
            // Negatives use RoundUpSafe and others FloorSafe, so both move toward zero; e.g. 3.789
            // at 1 place: 37.89 → 37 → 3.7, and -3.789 → -37 → -3.7.
            if (value < 0)
            {
                value = NumericHelper.RoundUpSafe(value);
            }
            else
            {
                value = NumericHelper.FloorSafe(value);
            }
            // Undoes the scaling in the opposite direction; e.g. 1234 with -2 places: 12 * 100 =
            // 1200.
            if (digits >= 0)
            {
                value /= scale;
            }
            else
            {
                value *= scale;
            }
            return StringUtil.uZ(value);
        }

        public override int GetMinArgs() => 2;

        public override int GetMaxArgs() => 2;

        public override string GetName() => "ROUNDDOWN";
    }
}
