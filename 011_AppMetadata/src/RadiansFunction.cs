/*
 * Converts one argument from degrees to radians, returning ErrorValue.k when StringUtil.f rejects
 * it.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class RadiansFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            if (!StringUtil.f(args[0], number, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            // Multiplies by π before dividing by 180; e.g. 180 gives π and 90 gives π/2.
            return StringUtil.uZ(Math.PI * number[0] / 180);
        }

        public override int GetMinArgs() => 1;

        public override int GetMaxArgs() => 1;

        public override string GetName() => "RADIANS";
    }
}
