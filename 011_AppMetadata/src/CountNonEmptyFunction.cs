/*
 * Counts every non-null value across all arguments, flattening each grid argument. Unlike COUNT it
 * applies no type test, so text, booleans and ErrorValue objects are all counted, and unlike AND
 * or MAX it never returns an error.
 */
namespace App.Metadata
{
    internal sealed class CountNonEmptyFunction : ArgFunction
    {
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
                        if (values[j] != null)
                        {
                            count++;
                        }
                    }
                }
                else if (args[i] != null)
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
            string result = "COUNTA";
            return result;
        }
    }
}
