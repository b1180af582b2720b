/*
 * Rounds the first argument away from zero at the decimal places in the second, by scaling with a
 * power of ten, rounding to a whole number and scaling back. It follows the same steps as
 * ROUNDDOWN with the two rounding helpers swapped by sign.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class RoundUpFunction : ArgFunction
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
            // Positive digits multiply by scale and negative digits divide, so -1 places rounds at
            // the tens.
            scale = NumericHelper.PowerOfTen(Math.Abs(digits));
            if (digits >= 0)
            {
                value *= scale;
            }
            else
            {
                value /= scale;
            }
            // Negatives go down through FloorSafe and others up through RoundUpSafe, so both grow
            // away from zero; e.g. 3.21 at 1 place: 32.1 → 33 → 3.3, and -3.21 → -33 → -3.3.
            if (value < 0)
            {
                value = NumericHelper.FloorSafe(value);
            }
            else
            {
                value = NumericHelper.RoundUpSafe(value);
            }
            // Reverses the scaling; e.g. 123 with -1 places: 12.3 → 13 → 130.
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

        public override string GetName() => "ROUNDUP";
    }
}
