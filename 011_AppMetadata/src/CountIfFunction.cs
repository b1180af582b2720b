/*
 * Counts the values that match a criteria object built once from the second argument and the scan
 * options. A grid first argument is flattened with Flatten(false), where the other counting
 * functions here pass true, and each of its values is tested. Any other first argument yields 1 on
 * a match and 0 otherwise.
 */
namespace App.Metadata
{
    internal sealed class CountIfFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            // The criteria is built before the grid test so that both branches share it.
            Criteria criteria = CriteriaFactory.Create(args[1], options);
            ValueGrid grid = args[0] as ValueGrid;
            if (grid != null)
            {
                int count = 0;
                object[] values = grid.Flatten(false);
                for (int i = 0; i < values.Length; i++)
                {
                    if (criteria.Matches(values[i]))
                    {
                        count++;
                    }
                }
                return count;
            }
            return criteria.Matches(args[0]) ? 1 : 0;
        }
        public override int GetMinArgs()
        {
            int result = 2;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 2;
            return result;
        }
        public override string GetName()
        {
            string result = "COUNTIF";
            return result;
        }
    }
}
