/*
 * Evaluates a logarithm of the first argument in a base taken from the optional second argument,
 * with 10 as the default. Both arguments are read through StringUtil.f first, and the range checks
 * run only after both reads succeed.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class LogFunction : ArgFunction
    {

        public override bool AcceptsCount(int count) => count == 1;

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            // Prefilled with 10 so a one-argument call keeps this default; the second read is
            // skipped when args.Length is 1.
            double[] logBase = new double[] { 10 };
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            else if (args.Length > 1 && !StringUtil.f(args[1], logBase, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            else if (number[0] <= 0 || logBase[0] <= 0)
            {
                return ErrorValue.o;
            }
            else if (logBase[0] == 1)
            {
                return ErrorValue.cul;
            }
            else
            {
                return StringUtil.uZ(Math.Log(number[0], logBase[0]));
            }
        }

        public override int GetMinArgs() => 2;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "LOG";
    }
}
