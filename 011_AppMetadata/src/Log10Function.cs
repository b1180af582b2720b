/*
 * Evaluates the base-10 logarithm of one argument, refusing values at or below zero before
 * Math.Log10 is reached.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class Log10Function : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            // Zero and negatives return ErrorValue.o, where Math.Log10 would give -Infinity for 0
            // and NaN for negatives.
            if (number[0] <= 0)
            {
                return ErrorValue.o;
            }
            return StringUtil.uZ(Math.Log10(number[0]));
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "LOG10";
    }
}
