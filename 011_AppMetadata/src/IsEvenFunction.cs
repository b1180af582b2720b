/*
 * Implements ISEVEN: reads the argument as a number and gives ErrorValue.Value when it cannot. It
 * then tests whether NumericHelper.FloorSafe of the value's magnitude is divisible by 2.
 */
using System;
namespace App.Metadata
{
    internal sealed class IsEvenFunction : ArgFunction
    {
        public override string GetName()
        {
            string name = "ISEVEN";
            return name;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            object result;
            if (!StringUtil.TryGetDouble(args[0], number, options.GetSkipHeader()))
            {
                result = ErrorValue.Value;
            }
            else
            {
                // The absolute value is taken first so the sign never changes the answer; -4 and 4
                // both give true.
                double whole = NumericHelper.FloorSafe(Math.Abs(number[0]));
                result = whole % 2d == 0d;
            }
            return result;
        }
        public override int GetMinArgs()
        {
            int count = 1;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 1;
            return count;
        }
    }
}
