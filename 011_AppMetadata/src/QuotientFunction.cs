/*
 * Divides the first argument by the second and keeps only the integer part, returned as a boxed
 * int.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class QuotientFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            double numerator;
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            // Copied out because the same buffer is reused for the second argument, which would
            // overwrite it.
            numerator = number[0];
            if (!StringUtil.f(args[1], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }

            double denominator = number[0];
            if (denominator == 0)
            {
                return ErrorValue.cul;
            }

            // The int cast truncates toward zero: 7/2 = 3.5 gives 3 and -7/2 = -3.5 gives -3.
            return (int)(numerator / denominator);
        }

        public override int GetMinArgs() => 2;

        public override int GetMaxArgs() => 2;

        public override string GetName() => "QUOTIENT";
    }
}
