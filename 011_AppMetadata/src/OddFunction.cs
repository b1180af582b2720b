/*
 * Rounds one argument away from zero to the nearest odd whole number and returns it as a boxed
 * double.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class OddFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }

            // Negatives go down through FloorSafe, then one step further down if even; e.g. -1.5 →
            // -2 → -3. In C#, -2 % 2 is -0.0, which equals 0.
            if (number[0] < 0)
            {
                number[0] = NumericHelper.FloorSafe(number[0]);
                if (number[0] % 2 == 0)
                {
                    number[0]--;
                }
            }
            else
            {
                // Zero and positives go up through RoundUpSafe, then one step further if even;
                // e.g. 2.2 → 3, 4 → 5 and 0 → 1.
                number[0] = NumericHelper.RoundUpSafe(number[0]);
                if (number[0] % 2 == 0)
                {
                    number[0]++;
                }
            }

            return number[0];
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "ODD";
    }
}
