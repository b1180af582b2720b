/*
 * Evaluates the hyperbolic sine of one argument with Math.Sinh, returning ErrorValue.k when
 * StringUtil.f rejects it.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SinhFunction : ArgFunction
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
            // e.g. 0 gives 0 and 1 gives about 1.1752; beyond about ±710.5, Math.Sinh overflows to
            // infinity before StringUtil.uZ sees it.
            return StringUtil.uZ(Math.Sinh(value));
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "SINH";
    }
}
