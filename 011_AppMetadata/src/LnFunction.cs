/*
 * Evaluates the natural logarithm of one argument with Math.Log once StringUtil.f accepts it;
 * otherwise ErrorValue.k is returned.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class LnFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            // The Math.Log result goes to StringUtil.uZ as is; e.g. an argument of Math.E gives 1.
            return StringUtil.uZ(Math.Log(number[0]));
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "LN";
    }
}
