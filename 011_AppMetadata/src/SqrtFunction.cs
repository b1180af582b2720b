/*
 * Takes the square root of one argument, refusing negatives before Math.Sqrt is called.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SqrtFunction : ArgFunction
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
            // Negatives return ErrorValue.o in place of the NaN Math.Sqrt would give; zero passes
            // and gives 0.
            if (value < 0)
            {
                return ErrorValue.o;
            }

            // e.g. 2.25 gives 1.5.
            return StringUtil.uZ(Math.Sqrt(value));
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "SQRT";
    }
}
