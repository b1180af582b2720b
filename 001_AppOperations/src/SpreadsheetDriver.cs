/*
 * Reads a rectangular cell range into row arrays. SheetReader is configured through its setters
 * and attached to a SheetContext. It then clamps its range to the bounds from rowSource and
 * context, samples one cell per column or per row to pick value kinds, and names columns from a
 * header row, a header column, custom names or generated names. BuildResultSet copies cell values
 * into a jagged array in either a column layout with a leading Id slot or a row-oriented layout
 * with a leading array of column numbers. SheetResultSet serves records from that array,
 * converting values to their column kind and demoting a column to text once a value fails.
 */
using System;
using MelmeTro;
using CellKind = MelmeTro.ExcelOps.calc.CellKind;

namespace App.Operations
{
    /// <summary>
    /// cellKinds and columnNames are built on first use and never reset by the setters, so settings
    /// changed after the first BuildResultSet or GetColumnNames call do not affect them.
    /// </summary>
    internal sealed class SheetReader : SheetSourceBase
    {
        private SheetContext context;
        private RangeSource rowSource;
        private RangeMode rangeMode;
        private CellKind[] cellKinds;
        private bool readEmptyCells;
        private string emptyValue;
        private string sheetName;
        internal string NullValueReadMode;
        internal string EmptyValueReadMode;
        private int startRow;
        private int rowCounter;
        /// <summary>
        /// A value of -1 means no limit. InitializeRead replaces -1 with rowSource.nK(), so a limit
        /// set earlier through SetRowLimit wins.
        /// </summary>
        private int rowLimit = -1;
        internal bool IsDirty = false;
        internal bool IncludeHeaders = true;
        /// <summary>
        /// Custom names fill the leading positions of the column names; the default empty array
        /// leaves every name to the sheet.
        /// </summary>
        private string[] customColumnNames = new string[0];
        private string[] columnNames = null;
        public int ProgressInterval = 100;

        public void MarkDirty(int row, int column)
        {
            this.IsDirty = true;
        }

        public void AdvanceRow(int row)
        {
            // Rows before startRow are not counted. Without a rowSource, startRow stays -1, so
            // every row at -1 or above counts.
            if (row < this.startRow)
            {
                return;
            }
            this.rowCounter++;
            // The check repeats on every later row. With rowLimit 10, context.nw() runs on the
            // 11th counted row and again on each one after it.
            if (this.rowCounter > this.rowLimit && this.rowLimit > -1)
            {
                this.context.nw();
            }
            // With the default interval of 100, counted rows 100, 200, 300… set context.dao; an
            // interval of zero or less never sets it.
            if (this.ProgressInterval > 0 && this.rowCounter % this.ProgressInterval == 0)
            {
                this.context.dao = true;
            }
        }

        public void InitializeRead()
        {
            // The counters reset on every call, but rowLimit is filled from rowSource only while
            // it is still -1, so a second call keeps the first value.
            this.startRow = -1;
            this.rowCounter = 0;
            if (this.rowSource != null)
            {
                this.startRow = this.rowSource.nE();
                if (this.rowLimit == -1)
                {
                    this.rowLimit = this.rowSource.nK();
                }
            }
            SheetContext current = this.context;
            // context.dam is true only when three conditions hold: the mode is FirstRowHeader or
            // NoColumnHeader, empty cells are not read or context.nX().nw().t holds, and no
            // emptyValue text is set.
            current.dam =
                (this.rangeMode == RangeMode.FirstRowHeader || this.rangeMode == RangeMode.NoColumnHeader) &&
                (!this.readEmptyCells || this.context.nX().nw().t) &&
                (this.emptyValue == null || this.emptyValue.Length == 0);
        }

        public void AttachContext(SheetContext context)
        {
            // The field is set before context.ng receives this reader, so GetContext already
            // returns the new context during that call.
            this.context = context;
            this.context.ng(this);
        }

        public SheetContext GetContext()
        {
            return this.context;
        }

        private void EnsureCellKinds()
        {
            if (this.cellKinds != null)
            {
                return;
            }
            // The bounds are clamped: top and left take the larger, and bottom and right the
            // smaller, of the rowSource and context values. BuildResultSet and GetColumnNames
            // repeat the same clamp.
            int top = Math.Max(this.rowSource.nE(), this.context.nD());
            int left = Math.Max(this.rowSource.nt(), this.context.nF());
            int bottom = Math.Min(this.rowSource.nL(), this.context.ny());
            int right = Math.Min(this.rowSource.nj(), this.context.nP());
            if (this.rangeMode == RangeMode.NoColumnHeader || this.rangeMode == RangeMode.FirstRowHeader)
            {
                // One kind per column. With IncludeHeaders false, the array keeps its default
                // entries and no cell is read.
                this.cellKinds = new CellKind[right - left + 1];
                if (!this.IncludeHeaders)
                {
                    return;
                }
                // Kinds are sampled from row top, or from the row after it for FirstRowHeader,
                // because GetColumnNames reads names from row top in that mode. Example: top 0,
                // left 2, right 4 samples cells 2 to 4 of row 1.
                int typeRow = top;
                if (this.rangeMode == RangeMode.FirstRowHeader)
                {
                    typeRow++;
                }
                Worksheet row = this.context.nu().sB(typeRow, false);
                if (row == null)
                {
                    // A missing sample row leaves every kind at its default rather than Str.
                    return;
                }
                for (int col = left; col <= right; col++)
                {
                    Cell2 cell = row.sB(col, false);
                    this.cellKinds[col - left] = this.DetectCellKind(cell);
                }
            }
            else
            {
                this.cellKinds = new CellKind[bottom - top + 1];
                if (!this.IncludeHeaders)
                {
                    return;
                }
                // The other modes keep one kind per row, sampled from column left, or left plus
                // one for FirstColumnHeader; a missing row or cell yields Str.
                int typeColumn = left;
                if (this.rangeMode == RangeMode.FirstColumnHeader)
                {
                    typeColumn++;
                }
                for (int r = top; r <= bottom; r++)
                {
                    Worksheet row = this.context.nu().sB(r, false);
                    Cell2 cell = null;
                    if (row != null)
                    {
                        cell = row.sB(typeColumn, false);
                    }
                    this.cellKinds[r - top] = this.DetectCellKind(cell);
                }
            }
        }

        private CellKind DetectCellKind(Cell2 cell)
        {
            if (cell == null || cell.nt() == null || cell.nt().Equals(""))
            {
                return CellKind.Str;
            }
            bool flag = this.context.nX().nw().nr();
            // A cell whose own kind is not General keeps that kind. General cells go through the
            // checks below in a fixed order, double buffer first, then DateTime, then bool, so a
            // value passing more than one check gets the first match.
            if (cell.nI() != CellKind.General)
            {
                return cell.nI();
            }
            if (CellParser.g(cell.nt(), new double[1], flag, false, true, false, false, false))
            {
                return CellKind.Number;
            }
            if (CellParser.L(cell.nt(), new DateTime[1], flag, false))
            {
                return CellKind.DateTime;
            }
            if (CellParser.g(cell.nt(), new bool[1], flag, false, false, false, true))
            {
                return CellKind.Boolean;
            }
            return CellKind.Str;
        }

        public SheetResultSet BuildResultSet()
        {
            this.EnsureCellKinds();
            int top = Math.Max(this.rowSource.nE(), this.context.nD());
            int left = Math.Max(this.rowSource.nt(), this.context.nF());
            int bottom = Math.Min(this.rowSource.nL(), this.context.ny());
            int right = Math.Min(this.rowSource.nj(), this.context.nP());
            bool rowOriented = false;
            // The range is trimmed and the layout chosen only when context.t is 1; otherwise every
            // mode gives the column layout over the whole clamped range. FirstRowHeader drops row
            // top and FirstColumnHeader drops column left, the cells that GetColumnNames takes
            // names from.
            if (this.context.t == 1)
            {
                switch (this.rangeMode)
                {
                    case RangeMode.FirstRowHeader:
                        top++;
                        break;
                    case RangeMode.FirstColumnHeader:
                        left++;
                        rowOriented = true;
                        break;
                    case RangeMode.NoRowHeader:
                        rowOriented = true;
                        break;
                }
            }
            // The column layout has one array per sheet row plus slot 0 for the Id, hence +2. The
            // row-oriented layout adds array 0 for column numbers and drops the Id slot. Example:
            // rows 1–3 and columns 0–2 give 3 arrays of 4 slots, or 4 arrays of 3 slots.
            int rowCount = bottom - top + 1;
            int columnCount = right - left + 2;
            if (rowOriented)
            {
                rowCount++;
                columnCount--;
            }
            object[][] rows = new object[rowCount][];
            if (rowOriented)
            {
                rows[0] = new object[columnCount];
                for (int col = left; col <= right; col++)
                {
                    rows[0][col - left] = col + 1;
                }
            }
            for (int r = top; r <= bottom; r++)
            {
                Worksheet row = this.context.nu().sB(r, false);
                // A missing sheet row leaves its array null; GetRow returns null for it in the
                // column layout and skips it in the row-oriented one.
                if (row == null)
                {
                    continue;
                }
                if (rowOriented)
                {
                    rows[r - top + 1] = new object[columnCount];
                }
                else
                {
                    rows[r - top] = new object[columnCount];
                }
                for (int col = left; col <= right; col++)
                {
                    Cell2 cell = row.sB(col, false);
                    if (cell == null)
                    {
                        // Missing cells stay null. The Id slot, row.czt plus one, is written only
                        // inside this loop, so a row with no cells keeps a null Id.
                        continue;
                    }
                    if (rowOriented)
                    {
                        rows[r - top + 1][col - left] = cell.nt();
                    }
                    else
                    {
                        rows[r - top][0] = row.czt + 1;
                        rows[r - top][col - left + 1] = cell.nt();
                    }
                }
            }
            SheetResultSet result = new SheetResultSet(this, rows);
            // Both setters prepend an entry for the Id slot, so names and kinds line up with row
            // slots.
            result.SetColumnNames(this.GetColumnNames());
            result.SetCellKinds(this.cellKinds);
            result.IsRowOriented = rowOriented;
            return result;
        }

        public void WriteColumnSchema(RSBContext ctx)
        {
            this.EnsureCellKinds();
            string[] names = this.GetColumnNames();
            string nameKey = "ColumnName";
            string typeKey = "DataType";
            // An Id column typed int is pushed before the sheet columns, and then one item per
            // name follows.
            ctx.SetOutput(nameKey, "Id");
            ctx.SetOutput(typeKey, "int");
            ctx.PushItem();
            for (int i = 0; i < names.Length; i++)
            {
                ctx.SetOutput(nameKey, names[i]);
                // Boolean maps to bool, Number to double and DateTime to datetime; any other kind,
                // including defaults left unsampled, maps to string.
                switch (this.cellKinds[i])
                {
                    case CellKind.Boolean:
                        ctx.SetOutput(typeKey, "bool");
                        break;
                    case CellKind.Number:
                        ctx.SetOutput(typeKey, "double");
                        break;
                    case CellKind.DateTime:
                        ctx.SetOutput(typeKey, "datetime");
                        break;
                    default:
                        ctx.SetOutput(typeKey, "string");
                        break;
                }
                ctx.PushItem();
            }
        }

        public string[] GetColumnNames()
        {
            // Names are cached. The first call runs MakeUniqueNames on the cached array and
            // returns it, and later calls return that same array directly.
            if (this.columnNames != null)
            {
                return this.columnNames;
            }
            int top = Math.Max(this.rowSource.nE(), this.context.nD());
            int left = Math.Max(this.rowSource.nt(), this.context.nF());
            int bottom = Math.Min(this.rowSource.nL(), this.context.ny());
            int right = Math.Min(this.rowSource.nj(), this.context.nP());
            switch (this.rangeMode)
            {
                case RangeMode.FirstRowHeader:
                case RangeMode.NoColumnHeader:
                    {
                        // Each position takes a custom name first, then the header cell's nL()
                        // value unless DataUtils.ng returns true for it, and finally
                        // CellParser.sD(col).
                        if (this.rangeMode == RangeMode.FirstRowHeader)
                        {
                            Worksheet headerRow = this.context.nu().sB(top, false);
                            if (headerRow != null)
                            {
                                this.columnNames = new string[right - left + 1];
                                for (int col = left; col <= right; col++)
                                {
                                    int index = col - left;
                                    if (index < this.customColumnNames.Length)
                                    {
                                        this.columnNames[index] = this.customColumnNames[index];
                                    }
                                    else
                                    {
                                        Cell2 cell = headerRow.sB(col, false);
                                        if (cell != null && !DataUtils.ng(cell.nL()))
                                        {
                                            this.columnNames[index] = cell.nL();
                                        }
                                        else
                                        {
                                            this.columnNames[index] = CellParser.sD(col);
                                        }
                                    }
                                }
                            }
                        }
                        // NoColumnHeader, or a missing header row, names every column by
                        // CellParser.sD(col) and ignores custom names.
                        if (this.columnNames == null)
                        {
                            this.columnNames = new string[right - left + 1];
                            for (int col = left; col <= right; col++)
                            {
                                this.columnNames[col - left] = CellParser.sD(col);
                            }
                        }
                        break;
                    }
                case RangeMode.FirstColumnHeader:
                case RangeMode.NoRowHeader:
                    {
                        if (this.rangeMode == RangeMode.FirstColumnHeader)
                        {
                            // Each position takes a custom name, then the non-empty nL() value of
                            // the cell in column left, and otherwise "R" plus the one-based row,
                            // so row 4 becomes "R5".
                            this.columnNames = new string[bottom - top + 1];
                            for (int r = top; r <= bottom; r++)
                            {
                                int index = r - top;
                                if (index < this.customColumnNames.Length)
                                {
                                    this.columnNames[index] = this.customColumnNames[index];
                                    continue;
                                }
                                Worksheet row = this.context.nu().sB(r, false);
                                string name = null;
                                if (row != null)
                                {
                                    Cell2 cell = row.sB(left, false);
                                    if (cell != null)
                                    {
                                        string text = cell.nL();
                                        if (text != null && text.Length > 0)
                                        {
                                            name = text;
                                        }
                                    }
                                }
                                if (name == null)
                                {
                                    name = "R" + (r + 1);
                                }
                                this.columnNames[index] = name;
                            }
                        }
                        // NoRowHeader uses only the generated names R1, R2… by one-based row, with
                        // no custom names or cell values.
                        if (this.columnNames == null)
                        {
                            this.columnNames = new string[bottom - top + 1];
                            for (int r = top; r <= bottom; r++)
                            {
                                this.columnNames[r - top] = "R" + (r + 1);
                            }
                        }
                        break;
                    }
            }
            return MakeUniqueNames(this.columnNames);
        }

        private static string[] MakeUniqueNames(string[] names)
        {
            // The names reach ArrayTransform.sH behind a leading "Id" entry that is dropped on the
            // way back, so the transform sees Id next to the sheet names while the returned array
            // is the one passed in.
            string[] withId = new string[names.Length + 1];
            withId[0] = "Id";
            Clock.CopyBlock(names, 0, withId, 1, names.Length);
            withId = ArrayTransform.sH(withId);
            Clock.CopyBlock(withId, 1, names, 0, names.Length);
            return names;
        }

        public void SetRowSource(RangeSource source)
        {
            this.rowSource = source;
        }

        public RangeSource GetRowSource()
        {
            return this.rowSource;
        }

        public void SetRangeMode(RangeMode mode)
        {
            this.rangeMode = mode;
        }

        public RangeMode GetRangeMode()
        {
            return this.rangeMode;
        }

        public int GetRowLimit()
        {
            return this.rowLimit;
        }

        public void SetRowLimit(int limit)
        {
            this.rowLimit = limit;
        }

        public void SetReadEmptyCells(bool value)
        {
            this.readEmptyCells = value;
        }

        public void SetEmptyValue(string value)
        {
            this.emptyValue = value;
        }

        public void SetCustomColumnNames(string[] names)
        {
            this.customColumnNames = names;
        }

        public string GetSheetName()
        {
            return this.sheetName;
        }

        public void SetSheetName(string name)
        {
            this.sheetName = name;
        }

        public bool HasSheetName()
        {
            return this.sheetName != null && this.sheetName.Length > 0;
        }
    }

    /// <summary>
    /// Wraps the array from BuildResultSet. Column names and kinds carry one extra leading entry
    /// for the Id slot, and index 0 is never converted.
    /// </summary>
    internal sealed class SheetResultSet
    {
        private object[][] rows;
        private CellKind[] cellKinds;
        private string[] columnNames;
        internal SheetReader Owner;
        internal bool IsRowOriented = false;

        public SheetResultSet(SheetReader owner, object[][] rows)
        {
            this.rows = rows;
            this.Owner = owner;
        }

        public int GetRowCount()
        {
            // In the row-oriented layout each sheet column is one record, so the count is the
            // length of array 0. In the column layout it is the number of arrays, null ones
            // included.
            if (this.IsRowOriented)
            {
                return this.rows[0].Length;
            }
            return this.rows.Length;
        }

        public void SetColumnNames(string[] names)
        {
            this.columnNames = new string[names.Length + 1];
            this.columnNames[0] = "ID";
            Clock.CopyBlock(names, 0, this.columnNames, 1, names.Length);
        }

        public string[] GetColumnNames()
        {
            return this.columnNames;
        }

        public void SetCellKinds(CellKind[] kinds)
        {
            this.cellKinds = new CellKind[kinds.Length + 1];
            this.cellKinds[0] = CellKind.Number;
            Clock.CopyBlock(kinds, 0, this.cellKinds, 1, kinds.Length);
        }

        public CellKind[] GetCellKinds()
        {
            return this.cellKinds;
        }

        public object[] GetRow(int index)
        {
            object[] values = null;
            if (this.IsRowOriented)
            {
                // A record is assembled from position index of each stored array. Array 0 supplies
                // the column number, the rest supply that column's cell in each sheet row, and
                // missing rows are left null.
                values = new object[this.rows.Length];
                bool empty = true;
                for (int i = 0; i < this.rows.Length; i++)
                {
                    if (this.rows[i] == null)
                    {
                        continue;
                    }
                    values[i] = this.rows[i][index];
                    empty = false;
                }
                if (empty)
                {
                    values = null;
                }
            }
            else
            {
                // The stored array itself is returned and converted in place, so a later call for
                // the same index sees values that are already converted.
                values = this.rows[index];
            }
            if (values == null)
            {
                return values;
            }
            for (int column = 1; column < values.Length; column++)
            {
                values[column] = this.ConvertValue(column, values[column]);
            }
            return values;
        }

        private object ConvertValue(int column, object value)
        {
            CellKind kind = this.cellKinds[column];
            SheetContext context = this.Owner.GetContext();
            bool flag = context.nX().nw().nr();
            // A null value skips typed conversion, so a null in a Number, DateTime or Boolean
            // column is returned as null.
            if (value != null)
            {
                switch (kind)
                {
                    case CellKind.Boolean:
                        {
                            bool[] parsed = new bool[1];
                            if (CellParser.g(value, parsed, flag, false, true, false, true))
                            {
                                // A value accepted by the bool-buffer check comes back as the int
                                // 1 or 0.
                                return parsed[0] ? 1 : 0;
                            }
                            // A failed value demotes the whole column to Str for all later rows,
                            // and the value then falls through to the text handling below.
                            this.cellKinds[column] = CellKind.Str;
                            break;
                        }
                    case CellKind.DateTime:
                        {
                            if (value is DateTime)
                            {
                                return value;
                            }
                            double[] number = new double[1];
                            DateTime[] date = new DateTime[1];
                            bool parsed;
                            // When CellParser.sI accepts the text, it first goes through the
                            // double-buffer check and the resulting number goes to CellParser.L;
                            // other text goes to CellParser.L directly.
                            if (CellParser.sI(value.ToString()))
                            {
                                CellParser.g((object)value.ToString(), number, flag, false, true, false, false, false);
                                parsed = CellParser.L(number[0], date, flag, false);
                            }
                            else
                            {
                                parsed = CellParser.L(value.ToString(), date, flag, false);
                            }
                            if (parsed)
                            {
                                return date[0];
                            }
                            this.cellKinds[column] = CellKind.Str;
                            break;
                        }
                    case CellKind.Number:
                        {
                            // Values for which CellParser.su returns true come back unchanged;
                            // others must pass the double-buffer check to come back as a double.
                            if (CellParser.su(value))
                            {
                                return value;
                            }
                            double[] number = new double[1];
                            if (CellParser.g(value, number, flag, false, true, false, false, false))
                            {
                                return number[0];
                            }
                            this.cellKinds[column] = CellKind.Str;
                            break;
                        }
                }
            }
            // The kind is read again after the switch, so a value whose conversion just failed is
            // handled as text. Example: once a Number column is demoted, a later 12 in it comes
            // back as the trimmed string "12".
            CellKind current = this.cellKinds[column];
            bool textLike =
                current == CellKind.Str ||
                current == CellKind.SharedString ||
                current == CellKind.InlineString ||
                current == CellKind.Unkown ||
                current == CellKind.Error;
            if (textLike)
            {
                if (value == null)
                {
                    // A null text value becomes "" when ReadModeOptions.su returns true for
                    // EmptyValueReadMode and "ReadAsEmpty"; otherwise it stays null.
                    if (ReadModeOptions.su(this.Owner.EmptyValueReadMode, "ReadAsEmpty"))
                    {
                        value = "";
                    }
                }
                else
                {
                    // Other values are trimmed, and text left empty becomes null when
                    // ReadModeOptions.su returns true for NullValueReadMode and "ReadAsNull".
                    value = value.ToString().Trim();
                    if (value.Equals("") && ReadModeOptions.su(this.Owner.NullValueReadMode, "ReadAsNull"))
                    {
                        value = null;
                    }
                }
            }
            return value;
        }
    }
}
