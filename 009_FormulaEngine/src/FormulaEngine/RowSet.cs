/*
 * Holds a jagged array of cell values built by SheetTable.BuildRowSet and hands it out one record
 * at a time, converting each value to its column's detected kind as it is read. Column names and
 * kinds are stored with an extra leading slot for the ID column, so position i in a record lines
 * up with position i in both arrays. In row layout each inner array is one record. In column
 * layout (byColumn) a record is assembled by taking the same index from every inner array. A
 * failed conversion changes a column's kind to Str, and that change holds for every later read.
 */
using System;
using MelmeTro.ExcelOps.calc;

namespace FormulaEngine
{
    internal sealed class RowSet
    {
        /// <summary>
        /// In row layout there is one inner array per record. In column layout there is one inner
        /// array per sheet row, with the records spread across them. Entries may be null where no
        /// sheet row existed.
        /// </summary>
        private object[][] rows;
        /// <summary>
        /// ConvertValue may overwrite an entry here with CellKind.Str after a failed conversion.
        /// </summary>
        private CellKind[] columnKinds;
        private string[] columnNames;
        internal SheetTable table;
        /// <summary>
        /// SheetTable.BuildRowSet sets this after construction. It selects how GetRow and
        /// GetColumnCount index the rows.
        /// </summary>
        internal bool byColumn = false;

        public RowSet(SheetTable table, object[][] rows)
        {
            this.rows = rows;
            this.table = table;
        }

        /// <summary>
        /// In column layout the count is the length of the first inner array; otherwise it is the
        /// number of outer arrays.
        /// </summary>
        public int GetColumnCount()
        {
            if (byColumn)
            {
                return rows[0].Length;
            }
            return rows.Length;
        }

        public void SetColumnNames(string[] names)
        {
            // Slot 0 is reserved for the ID column; for example, {"Name","Age"} becomes
            // {"ID","Name","Age"}.
            columnNames = new string[names.Length + 1];
            columnNames[0] = "ID";
            TimeUtility.CopyArray(names, 0, columnNames, 1, names.Length);
        }

        public string[] GetColumnNames()
        {
            return columnNames;
        }

        public void SetColumnKinds(CellKind[] kinds)
        {
            columnKinds = new CellKind[kinds.Length + 1];
            // The ID column is always numeric, and the data column kinds shift up by one position.
            columnKinds[0] = CellKind.Number;
            TimeUtility.CopyArray(kinds, 0, columnKinds, 1, kinds.Length);
        }

        public CellKind[] GetColumnKinds()
        {
            return columnKinds;
        }

        public object[] GetRow(int index)
        {
            object[] values = null;
            if (byColumn)
            {
                // Element i of the record comes from inner array i at the given index; a null
                // inner array leaves a null element.
                values = new object[rows.Length];
                bool allEmpty = true;
                for (int i = 0; i < rows.Length; i++)
                {
                    if (rows[i] == null)
                    {
                        continue;
                    }
                    values[i] = rows[i][index];
                    allEmpty = false;
                }
                // When no inner array exists, the record is reported as null rather than as an
                // array of nulls.
                if (allEmpty)
                {
                    values = null;
                }
            }
            else
            {
                // Row layout returns the stored array itself, so the conversions below write back
                // into the stored data.
                values = rows[index];
            }
            if (values == null)
            {
                return values;
            }
            // The loop starts at 1 so that slot 0, the ID, is never converted.
            for (int i = 1; i < values.Length; i++)
            {
                values[i] = ConvertValue(i, values[i]);
            }
            return values;
        }

        /// <summary>
        /// Booleans come back as 1 or 0, dates as DateTime and numbers as double, while numeric
        /// types pass through unchanged. A value that will not convert switches its column to Str
        /// for the rest of the set and is then handled as text below.
        /// </summary>
        private object ConvertValue(int column, object value)
        {
            CellKind kind = columnKinds[column];
            Worksheet sheet = table.GetOwner();
            // This is the workbook's calculation setting, which is passed to every FormulaUtil
            // conversion.
            bool flag = sheet.GetWorkbook().GetCalcSettings().IsEnabled();
            bool converted = false;
            double[] numbers;
            DateTime[] dates;
            bool[] booleans;
            if (value != null)
            {
                switch (kind)
                {
                    case CellKind.Boolean:
                        booleans = new bool[1];
                        converted = FormulaUtil.TryConvertToBool(value, booleans, flag, false, true, false, true);
                        if (converted)
                        {
                            return booleans[0] ? 1 : 0;
                        }
                        columnKinds[column] = CellKind.Str;
                        break;
                    case CellKind.DateTime:
                        if (value is DateTime)
                        {
                            return value;
                        }
                        numbers = new double[1];
                        dates = new DateTime[1];
                        // Numeric text is read as a number first and then as a date serial; any
                        // other text is parsed as a date string.
                        if (FormulaUtil.IsNumericText(value.ToString()))
                        {
                            FormulaUtil.TryConvertToDouble(value.ToString(), numbers, flag, false, true, false, false, false);
                            converted = FormulaUtil.TryGetDateTime(numbers[0], dates, flag, false);
                        }
                        else
                        {
                            converted = FormulaUtil.TryGetDateTime(value.ToString(), dates, flag, false);
                        }
                        if (converted)
                        {
                            return dates[0];
                        }
                        columnKinds[column] = CellKind.Str;
                        break;
                    case CellKind.Number:
                        if (FormulaUtil.IsNumericType(value))
                        {
                            return value;
                        }
                        numbers = new double[1];
                        converted = FormulaUtil.TryConvertToDouble(value, numbers, flag, false, true, false, false, false);
                        if (converted)
                        {
                            return numbers[0];
                        }
                        columnKinds[column] = CellKind.Str;
                        break;
                }
            }
            // The kind is read again because a failed conversion above may just have changed this
            // column to Str.
            CellKind current = columnKinds[column];
            bool isText = current == CellKind.Str
                || current == CellKind.SharedString
                || current == CellKind.InlineString
                || current == CellKind.Unkown
                || current == CellKind.Error;
            if (isText)
            {
                if (value == null)
                {
                    // Null text becomes "" only when emptyValueMode is ReadAsEmpty, compared
                    // case-insensitively; otherwise it stays null.
                    if (TextHelper.EqualsIgnoreCase(table.emptyValueMode, "ReadAsEmpty"))
                    {
                        value = "";
                    }
                }
                else
                {
                    // Text is trimmed, so "  " becomes "", and then null when nullValueMode is
                    // ReadAsNull.
                    value = value.ToString().Trim();
                    if (value.Equals("") && TextHelper.EqualsIgnoreCase(table.nullValueMode, "ReadAsNull"))
                    {
                        value = null;
                    }
                }
            }
            // Null values in Boolean, DateTime or Number columns skip every branch and are
            // returned as null.
            return value;
        }
    }
}
