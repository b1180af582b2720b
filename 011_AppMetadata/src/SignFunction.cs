/*
 * Reports the sign of one argument as a boxed int: 0 for zero, -1 for negatives and 1 for
 * positives, or ErrorValue.k when StringUtil.f rejects it.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SignFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            double value;
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            value = number[0];
            // Zero is tested first, and negative zero compares equal to 0, so it also gives 0.
            return value == 0 ? 0 : value < 0 ? -1 : 1;
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "SIGN";
    }
}
