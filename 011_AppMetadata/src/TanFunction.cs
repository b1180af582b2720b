/*
 * Evaluates the tangent of one argument in radians with Math.Tan after StringUtil.f accepts it;
 * otherwise ErrorValue.k.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class TanFunction : ArgFunction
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
            // e.g. π/4 gives about 1; at π/2, the double nearest π/2 gives a very large finite
            // value, not an error.
            return StringUtil.uZ(Math.Tan(value));
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "TAN";
    }
}
