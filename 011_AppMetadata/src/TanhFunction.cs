/*
 * Evaluates the hyperbolic tangent of one argument through NumericHelper.Tanh, passing its result
 * to StringUtil.uZ; a value StringUtil.f rejects gives ErrorValue.k.
 */
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class TanhFunction : ArgFunction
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
            return StringUtil.uZ(NumericHelper.Tanh(value));
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "TANH";
    }
}
