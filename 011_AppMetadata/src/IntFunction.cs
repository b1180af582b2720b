/*
 * Evaluates INT on one argument: the value StringUtil.f leaves in a one-element buffer is passed
 * through NumericHelper.FloorSafe, then StringUtil.uZ.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class IntFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            // A false result from StringUtil.f ends evaluation with ErrorValue.k, so FloorSafe and
            // StringUtil.uZ run only on success.
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            return StringUtil.uZ(NumericHelper.FloorSafe(number[0]));
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "INT";
    }
}
