/*
 * Returns the number of rows that ValueGrid.RowCount reports for a grid argument, and
 * ErrorValue.Value for any other argument. AcceptsReference returns true so a range argument can
 * arrive as a grid, and IsScalar returns false.
 */
namespace App.Metadata
{
    internal sealed class RowsFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = true;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            // Only args[0] is read, and any extra arguments are ignored.
            ValueGrid grid = args[0] as ValueGrid;
            if (grid == null)
            {
                return ErrorValue.Value;
            }
            return grid.RowCount();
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
            string result = "ROWS";
            return result;
        }
        public override bool IsScalar()
        {
            bool result = false;
            return result;
        }
        public override bool AcceptsReference()
        {
            bool result = true;
            return result;
        }
    }
}
