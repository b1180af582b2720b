/*
 * Implements VALUE: converts the argument to a number, trying a plain numeric reading first. If
 * that fails it reads the argument as a date and turns the DateTime into a number, giving
 * ErrorValue.Value when both paths fail.
 */
using System;
namespace App.Metadata
{
    internal sealed class ValueFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            object result;
            if (StringUtil.TryGetDouble(args[0], number, options.GetSkipHeader()))
            {
                result = number[0];
            }
            else
            {
                System.DateTime[] date = new System.DateTime[1];
                // Date parsing is tried only after numeric conversion fails, so text that reads as
                // a number never goes through it; both the date read and its numeric conversion
                // must succeed.
                if (StringUtil.TryGetDate(args[0], date, options.GetSkipHeader(), true) && StringUtil.TryGetDouble(date[0], number, options.GetSkipHeader()))
                {
                    result = number[0];
                }
                else
                {
                    result = ErrorValue.Value;
                }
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
        public override string GetName()
        {
            string name = "VALUE";
            return name;
        }
    }
}
