/*
 * Evaluates the sine of one argument, taken in radians as Math.Sin expects, after StringUtil.f
 * accepts it; otherwise ErrorValue.k.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SinFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }

            // e.g. an argument of π/2 gives 1, and π/6 gives about 0.5.
            return StringUtil.uZ(Math.Sin(number[0]));
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "SIN";
    }
}
