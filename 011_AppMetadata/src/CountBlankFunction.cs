/*
 * Counts null entries, either across the flattened values of a grid argument or as 0 or 1 for a
 * single non-grid argument.
 */
namespace App.Metadata
{
    internal sealed class CountBlankFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            int count = 0;
            ValueGrid grid = args[0] as ValueGrid;
            if (grid != null)
            {
                object[] values = grid.Flatten(true);
                for (int i = 0; i < values.Length; i++)
                {
                    // Only null counts as blank here, so error values and every other object are
                    // left out of the count.
                    if (values[i] == null)
                    {
                        count++;
                    }
                }
            }
            else if (args[0] == null)
            {
                count++;
            }
            return count;
        }
        public override int GetMinArgs()
        {
            int result = 1;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 1;
            return result;
        }
        public override string GetName()
        {
            string result = "COUNTBLANK";
            return result;
        }
    }
}
