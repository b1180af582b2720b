/*
 * Returns the largest value that converts to a double across all arguments, flattening each grid
 * argument. The first ErrorValue met is returned as is, values that fail conversion are skipped,
 * and with no convertible values the result is 0.
 */
namespace App.Metadata
{
    internal sealed class MaxFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            double[] number = new double[1];
            double max = 0d;
            // The first flag lets the first number replace the starting 0 unconditionally, so
            // MAX(-5, -2) gives -2 rather than 0.
            bool first = true;
            for (int i = 0; i < args.Length; i++)
            {
                ValueGrid grid = args[i] as ValueGrid;
                if (grid != null)
                {
                    object[] values = grid.Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        if (StringUtil.TryToDouble(value, number, options.GetSkipHeader()))
                        {
                            if (first || number[0] > max)
                            {
                                max = number[0];
                                first = false;
                            }
                        }
                    }
                }
                else
                {
                    if (args[i] is ErrorValue)
                    {
                        return args[i];
                    }
                    // A non-grid argument follows the same rule as grid values: an error is
                    // returned and an unconvertible value is skipped.
                    if (StringUtil.TryToDouble(args[i], number, options.GetSkipHeader()))
                    {
                        if (first || number[0] > max)
                        {
                            max = number[0];
                            first = false;
                        }
                    }
                }
            }
            // The result is returned as a double, even when it is the default 0.
            return max;
        }
        public override int GetMinArgs()
        {
            int result = 255;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 1;
            return result;
        }
        public override string GetName()
        {
            string result = "MAX";
            return result;
        }
    }
}
