/*
 * Returns a column number, either for the cell being evaluated or for a reference argument. It
 * works only through EvaluateContextFree, which receives the caller's row, column and sheet,
 * because plain Evaluate throws. IsConstantFoldable returns false, which matches a result that
 * depends on the calling cell. AcceptsReference returns true, so a range can arrive as a grid that
 * keeps its source.
 */
namespace App.Metadata
{
    internal sealed class ColumnFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = true;
            return result;
        }
        public override object EvaluateContextFree(object[] args, int row, int column, Worksheet sheet)
        {
            // With no argument, the column passed in by the caller is returned plus one.
            if (args.Length == 0)
            {
                return column + 1;
            }
            if (args[0] is ErrorValue)
            {
                return args[0];
            }
            ValueGrid grid = args[0] as ValueGrid;
            // A non-grid argument, or a grid whose GetSource returns null, gives ErrorValue.Value.
            if (grid == null)
            {
                return ErrorValue.Value;
            }
            CellRange range = grid.GetSource();
            if (range == null)
            {
                return ErrorValue.Value;
            }
            // Adds one to the value that the source range's GetFirstRow returns.
            return range.GetFirstRow() + 1;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            throw new System.NotSupportedException("The function is not context free and can only be evaluated with the container cell.");
        }
        public override int GetMinArgs()
        {
            int result = 1;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 0;
            return result;
        }
        public override string GetName()
        {
            string result = "COLUMN";
            return result;
        }
        public override bool IsScalar()
        {
            bool result = false;
            return result;
        }
        public override bool IsConstantFoldable()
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
