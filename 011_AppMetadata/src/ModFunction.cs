/*
 * Evaluates MOD on two arguments using floored division, so a nonzero result takes the sign of the
 * divisor.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class ModFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] dividend = new double[1];
            double[] divisor = new double[1];
            if (!StringUtil.f(args[0], dividend, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            if (!StringUtil.f(args[1], divisor, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            // Checked before dividing; a zero divisor returns ErrorValue.cul.
            if (divisor[0] == 0)
            {
                return ErrorValue.cul;
            }

            // e.g. -7 and 3: -7/3 floors to -3, giving -7 - 3*(-3) = 2; 7 and -3 give 7 - (-3)(-3)
            // = -2. The boxed double is returned without StringUtil.uZ.
            return dividend[0] - divisor[0] * NumericHelper.FloorSafe(dividend[0] / divisor[0]);
        }

        public override int GetMinArgs() => 2;

        public override int GetMaxArgs() => 2;

        public override string GetName() => "MOD";
    }
}
