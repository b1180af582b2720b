/*
 * Rounds the first argument to the number of decimal places in the second, with halves moving away
 * from zero. Scaling by a power of ten, rounding to a whole number and then unscaling lets one
 * whole-number step serve any place count, negative ones included.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class RoundFunction : ArgFunction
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
            // scale is PowerOfTen of |digits|; 2 places multiply by 100 first, while -2 divide by
            // 100 so rounding happens at the hundreds.
            scale = NumericHelper.PowerOfTen(Math.Abs(digits));
            if (digits >= 0)
            {
                value *= scale;
            }
            else
            {
                value /= scale;
            }
            // Adding 0.5 before FloorSafe, or subtracting it before RoundUpSafe for negatives,
            // sends halves away from zero; e.g. 1.25 at 1 place: 12.5 + 0.5 → 13 → 1.3, and -1.25
            // → -13 → -1.3.
            if (value < 0)
            {
                value = NumericHelper.RoundUpSafe(value - 0.5);
            }
            else
            {
                value = NumericHelper.FloorSafe(value + 0.5);
            }
            // Reverses the scaling; e.g. 1250 with -2 places: 12.5 + 0.5 → 13 → 1300.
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

        public override string GetName() => "ROUND";
    }
}
