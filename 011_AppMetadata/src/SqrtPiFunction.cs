/*
 * Returns the square root of the argument times π, refusing negatives with ErrorValue.o and values
 * StringUtil.f rejects with ErrorValue.k.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class SqrtPiFunction : ArgFunction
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
            // The check runs on the raw argument; π is positive, so the product has the same sign.
            if (value < 0)
            {
                return ErrorValue.o;
            }

            // e.g. 1 gives √π ≈ 1.7725 and 4 gives 2√π ≈ 3.5449.
            return StringUtil.uZ(Math.Sqrt(value * Math.PI));
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "SQRTPI";
    }
}
