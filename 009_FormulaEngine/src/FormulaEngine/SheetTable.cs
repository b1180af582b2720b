/*
 * Describes one rectangular region of a worksheet and turns it into a RowSet. The region is
 * clipped to both the configured CellRange and the sheet's first and last rows and columns. The
 * layout chosen through SetMode decides whether headers sit in the first row or the first column,
 * and whether records run along rows or columns. Column kinds and header names are computed once
 * and then cached, so SetOptions, SetMode and SetCustomHeaders must come before the first
 * DescribeColumns, GetHeaders or BuildRowSet. As the sheet's row listener, the table also counts
 * parsed rows, flags a stop every BatchSize rows and resets the tokenizer once the row limit is
 * passed.
 */
using System;
using MelmeTro;
using MelmeTro.ExcelOps.calc;

namespace FormulaEngine
{
    internal sealed class SheetTable : SheetListener
    {
        /// <summary>
        /// worksheet of the query result
        /// </summary>
        private Worksheet owner;
        /// <summary>
        /// cell range of the query result
        /// </summary>
        private CellRange range;
        /// <summary>
        /// This is the internal layout derived by SetMode: Row, RowNoHeader, Column,
        /// ColumnNoHeader, or any other value handed in unchanged.
        /// </summary>
        private ReadMode mode;
        /// <summary>
        /// DetectColumnKinds caches one entry here per data column in row layout, or one per sheet
        /// row in column layout, never including the ID slot.
        /// </summary>
        private CellKind[] columnKinds;
        private bool hasHeaders;
        private string sourceName;
        private string name;
        internal string nullValueMode;
        internal string emptyValueMode;
        private int startRow;
        /// <summary>
        /// count of rows read since the start row
        /// </summary>
        private int readCount;
        /// <summary>
        /// A value of -1 means no limit; ResetCursor replaces it with the range's row count.
        /// </summary>
        private int rowLimit = -1;
        internal bool hasChanged = false;
        internal bool calcEnabled = true;
        /// <summary>
        /// These names override the leading header positions, in order.
        /// </summary>
        private string[] customHeaders = new string[0];
        /// <summary>
        /// This is the cache for GetHeaders and holds the deduplicated names.
        /// </summary>
        private string[] headers = null;
        /// <summary>
        /// This is the header location exactly as handed to SetMode, returned unchanged by GetMode.
        /// </summary>
        private ReadMode location;
        /// <summary>
        /// This is the number of counted rows between stop flags; 0 or less disables the flag.
        /// </summary>
        public int BatchSize = 100;

        public SheetTable()
        {
        }

        /// <summary>
        /// Any cell change marks the table as changed; the row and column are not recorded.
        /// </summary>
        public void MarkChanged(int row, int column)
        {
            hasChanged = true;
        }

        /// <summary>
        /// Rows before startRow are ignored. Once more rows than rowLimit have been counted and a
        /// limit is set, the owner's tokenizer is reset. On every BatchSize-th counted row (100,
        /// 200, 300 with the default) the owner's stopParsing is set.
        /// </summary>
        public void OnRowRead(int rowNumber)
        {
            if (rowNumber < startRow)
            {
                return;
            }
            readCount++;
            if (readCount > rowLimit && rowLimit > -1)
            {
                owner.ResetTokenizer();
            }
            if (BatchSize > 0 && readCount % BatchSize == 0)
            {
                owner.stopParsing = true;
            }
        }

        public void ResetCursor()
        {
            // Without a range, startRow stays -1, so no row number of 0 or more is skipped by
            // OnRowRead.
            startRow = -1;
            readCount = 0;
            if (range != null)
            {
                startRow = range.GetFirstRow();
                if (rowLimit == -1)
                {
                    rowLimit = range.GetRowCount();
                }
            }
            bool emitEvents = false;
            // Row events are turned on only in row layouts, only when there are no headers or the
            // calculation settings are Strict, and only when no source name is set.
            if (mode == ReadMode.Row || mode == ReadMode.RowNoHeader)
            {
                if (!hasHeaders || owner.GetWorkbook().GetCalcSettings().Strict)
                {
                    emitEvents = sourceName == null || sourceName.Length == 0;
                }
            }
            owner.emitRowEvents = emitEvents;
        }

        public void AttachOwner(Worksheet sheet)
        {
            // This registers the table with the sheet, so the sheet reports the rows it reads to
            // OnRowRead.
            owner = sheet;
            owner.SetRowListener(this);
        }

        public Worksheet GetOwner()
        {
            return owner;
        }

        /// <summary>
        /// In row layouts, one cell per column is sampled from the first data row, which is the row
        /// after the header in Row mode. In column layouts, one cell per sheet row is sampled from
        /// the first data column. With calcEnabled false, the array is allocated but left at its
        /// default values. For example, columns 2..5 in Row mode starting at row 0 sample cells
        /// (1,2) to (1,5) into four entries.
        /// </summary>
        private void DetectColumnKinds()
        {
            if (columnKinds != null)
            {
                return;
            }
            // These lines clip the range to the sheet's bounds; BuildRowSet and GetHeaders compute
            // the same four bounds.
            int startRow = Math.Max(range.GetFirstRow(), owner.GetFirstRow());
            int startCol = Math.Max(range.GetFirstColumn(), owner.GetFirstColumn());
            int endRow = Math.Min(range.GetLastRow(), owner.GetLastRow());
            int endCol = Math.Min(range.GetLastColumn(), owner.GetLastColumn());
            if (mode == ReadMode.RowNoHeader || mode == ReadMode.Row)
            {
                columnKinds = new CellKind[endCol - startCol + 1];
                if (!calcEnabled)
                {
                    return;
                }
                int dataRow = startRow;
                if (mode == ReadMode.Row)
                {
                    dataRow++;
                }
                Row row = owner.GetRowList().GetOrCreateRow(dataRow, false);
                // A missing sample row leaves every kind at its default value.
                if (row == null)
                {
                    return;
                }
                for (int c = startCol; c <= endCol; c++)
                {
                    Cell2 cell = row.GetOrCreateCell(c, false);
                    columnKinds[c - startCol] = DetectCellKind(cell);
                }
            }
            else
            {
                columnKinds = new CellKind[endRow - startRow + 1];
                if (!calcEnabled)
                {
                    return;
                }
                int dataCol = startCol;
                if (mode == ReadMode.Column)
                {
                    dataCol++;
                }
                for (int r = startRow; r <= endRow; r++)
                {
                    Row row = owner.GetRowList().GetOrCreateRow(r, false);
                    Cell2 cell = null;
                    if (row != null)
                    {
                        cell = row.GetOrCreateCell(dataCol, false);
                    }
                    columnKinds[r - startRow] = DetectCellKind(cell);
                }
            }
        }

        /// <summary>
        /// A missing or empty cell counts as Str, and an explicit cell kind is returned as it is.
        /// Only General cells are probed, in the order number, date, boolean, so text that parses
        /// as a number never reaches the date or boolean checks.
        /// </summary>
        private CellKind DetectCellKind(Cell2 cell)
        {
            if (cell == null || cell.GetValue() == null || cell.GetValue().Equals(""))
            {
                return CellKind.Str;
            }
            bool flag = owner.GetWorkbook().GetCalcSettings().IsEnabled();
            if (cell.GetKind() != CellKind.General)
            {
                return cell.GetKind();
            }
            if (FormulaUtil.TryConvertToDouble(cell.GetValue(), new double[1], flag, false, true, false, false, false))
            {
                return CellKind.Number;
            }
            if (FormulaUtil.TryGetDateTime(cell.GetValue(), new DateTime[1], flag, false))
            {
                return CellKind.DateTime;
            }
            if (FormulaUtil.TryConvertToBool(cell.GetValue(), new bool[1], flag, false, false, false, true))
            {
                return CellKind.Boolean;
            }
            return CellKind.Str;
        }

        /// <summary>
        /// In row layout each inner array is one sheet row, with slot 0 holding the one-based row
        /// number and slots 1 onward holding the cell values. In column layout, inner array 0 holds
        /// one-based column numbers, and each later inner array holds one sheet row's cells with no
        /// ID slot, so a record is a column.
        /// </summary>
        public RowSet BuildRowSet()
        {
            DetectColumnKinds();
            int startRow = Math.Max(range.GetFirstRow(), owner.GetFirstRow());
            int startCol = Math.Max(range.GetFirstColumn(), owner.GetFirstColumn());
            int endRow = Math.Min(range.GetLastRow(), owner.GetLastRow());
            int endCol = Math.Min(range.GetLastColumn(), owner.GetLastColumn());
            bool byColumn = false;
            // The header is skipped and column layout chosen only when the owner's WriteCount is
            // 1. Otherwise the region is read in row layout from its first row, with the header
            // row included.
            if (owner.WriteCount == 1)
            {
                switch (mode)
                {
                    case ReadMode.Column:
                        startCol++;
                        byColumn = true;
                        break;
                    case ReadMode.ColumnNoHeader:
                        byColumn = true;
                        break;
                    case ReadMode.Row:
                        startRow++;
                        break;
                }
            }
            int rowCount = endRow - startRow + 1;
            // The +2 leaves one extra slot for the ID; for example, columns 3..5 give 4 slots.
            int colCount = endCol - startCol + 2;
            if (byColumn)
            {
                // Column layout adds the numbering array at index 0 and drops the ID slot.
                rowCount++;
                colCount--;
            }
            object[][] values = new object[rowCount][];
            if (byColumn)
            {
                values[0] = new object[colCount];
                for (int c = startCol; c <= endCol; c++)
                {
                    values[0][c - startCol] = c + 1;
                }
            }
            for (int r = startRow; r <= endRow; r++)
            {
                Row row = owner.GetRowList().GetOrCreateRow(r, false);
                if (row == null)
                {
                    // A missing sheet row leaves a null inner array, which RowSet.GetRow skips or
                    // returns as null.
                    continue;
                }
                if (byColumn)
                {
                    values[r - startRow + 1] = new object[colCount];
                }
                else
                {
                    values[r - startRow] = new object[colCount];
                }
                for (int c = startCol; c <= endCol; c++)
                {
                    Cell2 cell = row.GetOrCreateCell(c, false);
                    if (cell == null)
                    {
                        continue;
                    }
                    if (byColumn)
                    {
                        values[r - startRow + 1][c - startCol] = cell.GetValue();
                    }
                    else
                    {
                        // The ID is written only when at least one cell of the row exists, so a
                        // row whose cells are all missing keeps a null ID.
                        values[r - startRow][0] = row.RowNumber + 1;
                        values[r - startRow][c - startCol + 1] = cell.GetValue();
                    }
                }
            }
            RowSet rowSet = new RowSet(this, values);
            rowSet.SetColumnNames(GetHeaders());
            rowSet.SetColumnKinds(columnKinds);
            rowSet.byColumn = byColumn;
            return rowSet;
        }

        /// <summary>
        /// Emits one item per column: first Id as int, then each header with a type name from its
        /// detected kind. Both the headers and columnKinds lack the ID slot, so index i refers to
        /// the same column in each.
        /// </summary>
        public void DescribeColumns(RSBContext ctx)
        {
            DetectColumnKinds();
            string[] lsa_cols = GetHeaders();
            string sa_dataType;
            string s_ID = "ColumnName";
            string s1_DataType = "DataType";
            ctx.SetOutput(s_ID, "Id");
            ctx.SetOutput(s1_DataType, "int");
            ctx.PushItem();
            for (int i = 0; i < lsa_cols.Length; i++)
            {
                ctx.SetOutput(s_ID, lsa_cols[i]);
                switch (columnKinds[i])
                {
                    case CellKind.Boolean:
                        sa_dataType = "bool";
                        break;
                    case CellKind.Number:
                        sa_dataType = "double";
                        break;
                    case CellKind.DateTime:
                        sa_dataType = "datetime";
                        break;
                    default:
                        sa_dataType = "string";
                        break;
                }
      
                ctx.SetOutput(s1_DataType, sa_dataType);
                ctx.PushItem();
            }
        }

        /// <summary>
        /// In Row mode, names come from the display text of the first row; in Column mode, from the
        /// first column of each row. The customHeaders entries fill the leading positions first. A
        /// blank or missing header cell falls back to column letters in row layouts, or to "R" plus
        /// the one-based row number in column layouts, so sheet row 4 becomes "R5".
        /// </summary>
        public string[] GetHeaders()
        {
            if (headers != null)
            {
                return headers;
            }
            int startRow = Math.Max(range.GetFirstRow(), owner.GetFirstRow());
            int startCol = Math.Max(range.GetFirstColumn(), owner.GetFirstColumn());
            int endRow = Math.Min(range.GetLastRow(), owner.GetLastRow());
            int endCol = Math.Min(range.GetLastColumn(), owner.GetLastColumn());
            switch (mode)
            {
                case ReadMode.Row:
                case ReadMode.RowNoHeader:
                    if (mode == ReadMode.Row)
                    {
                        Row headerData = owner.GetRowList().GetOrCreateRow(startRow, false);
                        if (headerData != null)
                        {
                            headers = new string[endCol - startCol + 1];
                            for (int c = startCol; c <= endCol; c++)
                            {
                                int index = c - startCol;
                                if (index < customHeaders.Length)
                                {
                                    headers[index] = customHeaders[index];
                                }
                                else
                                {
                                    Cell2 cell = headerData.GetOrCreateCell(c, false);
                                    if (cell == null || GeneralHelper.IsNullOrEmpty(cell.GetDisplayText()))
                                    {
                                        headers[index] = FormulaUtil.ColumnToLetters(c);
                                    }
                                    else
                                    {
                                        headers[index] = cell.GetDisplayText();
                                    }
                                }
                            }
                        }
                    }
                    // This branch is also reached in Row mode when the header row does not exist.
                    if (headers == null)
                    {
                        headers = new string[endCol - startCol + 1];
                        for (int c = startCol; c <= endCol; c++)
                        {
                            headers[c - startCol] = FormulaUtil.ColumnToLetters(c);
                        }
                    }
                    break;
                case ReadMode.Column:
                case ReadMode.ColumnNoHeader:
                    if (mode == ReadMode.Column)
                    {
                        headers = new string[endRow - startRow + 1];
                        for (int r = startRow; r <= endRow; r++)
                        {
                            int index = r - startRow;
                            if (index < customHeaders.Length)
                            {
                                headers[index] = customHeaders[index];
                                continue;
                            }
                            Row row = owner.GetRowList().GetOrCreateRow(r, false);
                            string header = null;
                            if (row != null)
                            {
                                Cell2 cell = row.GetOrCreateCell(startCol, false);
                                if (cell != null)
                                {
                                    string text = cell.GetDisplayText();
                                    if (text != null && text.Length > 0)
                                    {
                                        header = text;
                                    }
                                }
                            }
                            if (header == null)
                            {
                                header = "R" + (r + 1);
                            }
                            headers[index] = header;
                        }
                    }
                    if (headers == null)
                    {
                        headers = new string[endRow - startRow + 1];
                        for (int r = startRow; r <= endRow; r++)
                        {
                            headers[r - startRow] = "R" + (r + 1);
                        }
                    }
                    break;
            }
            return MakeColumnNamesUnique(headers);
        }

        /// <summary>
        /// Prepends the reserved "Id" name so HeaderDeduplicator treats it as taken, then copies
        /// the result back without it. The caller's array, and with it the cached headers, is
        /// changed in place.
        /// </summary>
        private static string[] MakeColumnNamesUnique(string[] names)
        {
            string[] colNames = new string[names.Length + 1];
            colNames[0] = "Id";
            TimeUtility.CopyArray(names, 0, colNames, 1, names.Length);
            colNames = HeaderDeduplicator.DeduplicateHeaders(colNames);
            TimeUtility.CopyArray(colNames, 1, names, 0, names.Length);
            return names;
        }

        public void SetOptions(CellRange cellRange)
        {
            range = cellRange;
        }

        public CellRange GetOptions()
        {
            return range;
        }

        // The operations hand in and ask for the header location; the table reads by its layout.
        public void SetMode(ReadMode readMode)
        {
            location = readMode;
            // Top or Bottom maps to Row, None to RowNoHeader, Left or Right to Column, and
            // NoneVertical to ColumnNoHeader; any other value is kept as it is.
            mode = readMode == ReadMode.Top || readMode == ReadMode.Bottom ? ReadMode.Row : readMode == ReadMode.None ? ReadMode.RowNoHeader
                : readMode == ReadMode.Left || readMode == ReadMode.Right ? ReadMode.Column : readMode == ReadMode.NoneVertical ? ReadMode.ColumnNoHeader : readMode;
        }

        public ReadMode GetMode()
        {
            return location;
        }

        public int GetRowLimit()
        {
            return rowLimit;
        }

        public void SetRowLimit(int limit)
        {
            rowLimit = limit;
        }

        public void SetHasHeaders(bool value)
        {
            hasHeaders = value;
        }

        public void SetSourceName(string value)
        {
            sourceName = value;
        }

        public void SetCustomHeaders(string[] names)
        {
            customHeaders = names;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public bool HasName()
        {
            return name != null && name.Length > 0;
        }
    }
}
