/*
 * Selects one cell, one row, one column or the whole of a grid argument by one-based row and
 * column numbers. An omitted number, Formula2.Sentinel and 0 all mean the whole dimension, while
 * other out-of-range numbers return ErrorValue.Reference. A non-grid argument or an unconvertible
 * number returns ErrorValue.Value. A grid holding data yields a new grid of copied values, and a
 * grid without data yields a grid over a new CellRange on the source sheet.
 */
namespace App.Metadata
{
    internal sealed class IndexFunction : ArgFunction
    {
        public override bool AcceptsCount(int count)
        {
            bool result = count > 0;
            return result;
        }
        public override object Evaluate(object[] args, ScanOptions options)
        {
            ValueGrid grid = args[0] as ValueGrid;
            if (grid == null)
            {
                return ErrorValue.Value;
            }
            int rowCount = grid.RowCount();
            int columnCount = grid.ColumnCount();
            int[] number = new int[1];
            // -1 stands for the whole dimension, and a row number n becomes n - 1, so 0 also lands
            // on -1.
            int rowIndex = -1;
            if (args.Length > 1 && args[1] != Formula2.Sentinel)
            {
                if (!StringUtil.TryToInt(args[1], number, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                rowIndex = number[0] - 1;
            }
            // With 3 rows, for example, the numbers 0 to 3 are accepted, while 4 or -1 give
            // Reference.
            if (rowIndex < -1 || rowIndex >= rowCount)
            {
                return ErrorValue.Reference;
            }
            int columnIndex = -1;
            if (args.Length > 2 && args[2] != Formula2.Sentinel)
            {
                if (!StringUtil.TryToInt(args[2], number, options.GetSkipHeader()))
                {
                    return ErrorValue.Value;
                }
                columnIndex = number[0] - 1;
            }
            if (columnIndex < -1 || columnIndex >= columnCount)
            {
                return ErrorValue.Reference;
            }
            int firstRow = rowIndex;
            int lastRow = rowIndex;
            if (rowIndex == -1)
            {
                firstRow = 0;
                lastRow = rowCount - 1;
            }
            int firstColumn = columnIndex;
            int lastColumn = columnIndex;
            if (columnIndex == -1)
            {
                firstColumn = 0;
                lastColumn = columnCount - 1;
            }
            if (grid.HasData())
            {
                // The copy treats the flattened values as row-major, with columnCount values per
                // row. For a 3 by 4 grid and INDEX(g, 2, 0), rowIndex is 1 and all columns are
                // taken, so height is 1, width is 4 and the copy starts at offset 1 * 4 + 0 = 4.
                object[] values = grid.Flatten(false);
                int height = lastRow - firstRow + 1;
                int width = lastColumn - firstColumn + 1;
                object[][] rows = new object[height][];
                for (int i = 0; i < height; i++)
                {
                    rows[i] = new object[width];
                    TimeUtil2.CopyArray(values, (i + firstRow) * columnCount + firstColumn, rows[i], 0, width);
                }
                return new ValueGrid(rows);
            }
            // Without data, the chosen offsets are added to the corner of the source range to
            // build the result range on the same sheet.
            CellRange source = grid.GetSource();
            int startRow = source.GetFirstCol() + firstRow;
            int endRow = source.GetFirstCol() + lastRow;
            int startColumn = source.GetFirstRow() + firstColumn;
            int endColumn = source.GetFirstRow() + lastColumn;
            CellRange range = new CellRange(source.GetSheet(), startRow, startColumn, endRow, endColumn);
            return new ValueGrid(range);
        }
        public override int GetMinArgs()
        {
            int result = 3;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 2;
            return result;
        }
        public override string GetName()
        {
            string result = "INDEX";
            return result;
        }
        public override bool IsScalar()
        {
            bool result = false;
            return result;
        }
    }
}
