/*
 * Counts the values that StringUtil.IsNumber accepts across all arguments, flattening each grid
 * argument into its values. Error values and anything else that is not a number are skipped rather
 * than returned, so the result is always a count and never an error. AcceptsCount rejects a call
 * with zero arguments.
 */
namespace App.Metadata
{
    internal sealed class CountFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = count != 0;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            int count = 0;
            for (int i = 0; i < args.Length; i++)
            {
                ValueGrid grid = args[i] as ValueGrid;
                if (grid != null)
                {
                    object[] values = grid.Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        if (StringUtil.IsNumber(values[j]))
                        {
                            count++;
                        }
                    }
                }
                else if (StringUtil.IsNumber(args[i]))
                {
                    count++;
                }
            }
            return count;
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
            string result = "COUNT";
            return result;
        }
    }
}
