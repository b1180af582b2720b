/*
 * Raises the first argument to the power of the second with Math.Pow, after StringUtil.f accepts
 * both in order; e.g. 2 and 10 give 1024.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class PowerFunction : ArgFunction
    {

        public override bool AcceptsCount(int count) => count == 1;

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            double[] exponent = new double[1];
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            else if (!StringUtil.f(args[1], exponent, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            else
            {
                // Results from Math.Pow itself, such as NaN for a negative base with a fractional
                // exponent or infinity on overflow, go to StringUtil.uZ unchanged.
                return StringUtil.uZ(Math.Pow(number[0], exponent[0]));
            }
        }

        public override int GetMinArgs() => 2;

        public override int GetMaxArgs() => 2;

        public override string GetName() => "POWER";
    }
}
