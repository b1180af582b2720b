using MelmeTro;
using QuadeRix;
using System;

namespace QuadeRix
{
    /// <summary>
    /// Reads cells directly from the workbook session, one cell range per read.
    /// </summary>
    internal sealed class ForwardSheetReader : SheetReaderBase
    {
        public ForwardSheetReader(MelmeTro.RSBContext ctx, string sInHandle) : base(ctx, sInHandle)
        {
            // The sheet must be loaded before GetDimension is read and the cursor set up.
            this.Sheet.LoadSelectedSheet();
            this.FullRange = TextRange.Parse(this.Sheet.GetDimension());
            this.GenerateId();
        }

        public override bool AdvanceRow(bool skipEmpty)
        {
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'Ⱥ', 531);
            try
            {
                while (true)
                {
                    // Increments before the bound check, so the cursor starts one before the first
                    // row.
                    this.CurrentRow += 1;
                    if (this.CurrentRow > this.LastRow)
                    {
                        return false;
                    }

                    // When skipEmpty is false, every row up to LastRow is returned.
                    if (!skipEmpty || !this.HasCurrentRowData())
                    {
                        this.RowsEmitted += 1;
                        return true;
                    }
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, 'θ', 959);
            }
        }

        public override string ReadCellText(int colAbsIdx)
        {
            string colvalue;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'ˬ', 709);
            try
            {
                if (this.HeaderLocation2 == ExcelOperationBase.HeaderLocation.None || this.HeaderLocation2 == ExcelOperationBase.HeaderLocation.Top)
                {
                    // colAbsIdx is relative to the range start on the axis that is not the row
                    // cursor.
                    this.Sheet.SetRange(this.CurrentRow, this.Range.SecondStart + colAbsIdx, 1, 1);
                }
                else
                {
                    this.Sheet.SetRange(colAbsIdx + this.Range.FirstStart, this.CurrentRow, 1, 1);
                }

                colvalue = this.Sheet.GetSheetContent();

                // Null and blank cells are only swapped when the matching read mode is set;
                // otherwise they pass through.
                if (colvalue is null)
                {
                    if (this.ReadNullAsEmpty)
                    {
                        colvalue = "";
                    }
                }
                else if (TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(colvalue, 423, 429), "", 434, 389))
                {
                    if (this.ReadEmptyAsNull)
                    {
                        colvalue = null;
                    }
                }
                else
                {
                    // Only non-blank text is formatted, using the type of the cell just selected.
                    colvalue = this.FormatValue(colvalue, GetColumnType(this.Sheet), this.HasHeaders);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(ExcelOperationBase.SyncLock);
            }

            return colvalue;
        }

        public string ReadCell(int iRow, int iColumn)
        {
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, '>', 23);
            try
            {
                this.Sheet.SetRange(iRow, iColumn, 1, 1);
                string cellvalue = this.Sheet.GetSheetContent();
                // Unlike ReadCellText, null and blank both become "" here, whatever the read modes
                // are.
                if (FileUtils.IsNullOrEmpty(cellvalue))
                {
                    return "";
                }

                return this.FormatValue(cellvalue, GetColumnType(this.Sheet), this.HasHeaders);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, 'ǻ', 508);
            }
        }

        /// <summary>
        /// Negative bounds mean open-ended; starts come from FullRange and ends scan for the
        /// furthest used cell.
        /// </summary>
        public TextRange ExpandRange(TextRange range)
        {
            if (range.IsEmpty())
            {
                range = this.FullRange;
            }
            else
            {
                if (range.FirstStart < 0)
                {
                    range.FirstStart = this.FullRange.FirstStart;
                }

                if (range.SecondStart < 0)
                {
                    range.SecondStart = this.FullRange.SecondStart;
                }

                // The row end is the maximum last index over the chosen columns, and at least
                // FirstStart.
                if (range.FirstEnd < 0)
                {
                    range.FirstEnd = range.FirstStart;
                    for (int iColumn = range.SecondStart; iColumn <= (range.SecondEnd < 0 ? this.FullRange.SecondEnd : range.SecondEnd); iColumn++)
                    {
                        int lastIndex = this.Sheet.GetColumnValuesLastIndex(iColumn);
                        if (lastIndex > range.FirstEnd)
                        {
                            range.FirstEnd = lastIndex;
                        }
                    }
                }

                // Uses FirstEnd, so it must run after the row end above has been resolved.
                if (range.SecondEnd < 0)
                {
                    range.SecondEnd = range.SecondStart;
                    for (int iRow = range.FirstStart; iRow <= range.FirstEnd; iRow++)
                    {
                        int lastIndex = this.Sheet.GetRowValuesLastIndex(iRow);
                        if (lastIndex > range.SecondEnd)
                        {
                            range.SecondEnd = lastIndex;
                        }
                    }
                }
            }

            return range;
        }

        public override ExcelOperationBase.CellValueType GetCellType(int colAbsIdx)
        {
            ExcelOperationBase.CellValueType itype;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'œ', 378);
            try
            {
                if (this.HeaderLocation2 == ExcelOperationBase.HeaderLocation.None || this.HeaderLocation2 == ExcelOperationBase.HeaderLocation.Top)
                {
                    this.Sheet.SetRange(this.CurrentRow, this.Range.SecondStart + colAbsIdx, 1, 1);
                }
                else
                {
                    this.Sheet.SetRange(colAbsIdx + this.Range.FirstStart, this.CurrentRow, 1, 1);
                }

                itype = GetColumnType(this.Sheet);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, '_', 88);
            }

            return itype;
        }

        public override void Close()
        {
        }

        public override void SeekRow(int iRow)
        {
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'a', 72);
            try
            {
                // -1 returns to the header-dependent start position; any other value is used as
                // given.
                if (iRow == -1)
                {
                    this.ResetPosition();
                }
                else
                {
                    this.CurrentRow = iRow;
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, 'ϳ', 1012);
            }
        }

        public bool HasCurrentRowData()
        {
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'ȶ', 543);
            try
            {
                // Only row-oriented layouts are checked; the others always report false.
                if (this.HeaderLocation2 == ExcelOperationBase.HeaderLocation.Top || this.HeaderLocation2 == ExcelOperationBase.HeaderLocation.None)
                {
                    this.Sheet.SetRange(this.CurrentRow, 1, 1, 1);
                    return this.Sheet.HasEmptyRows();
                }

                return false;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, 'ȥ', 546);
            }
        }

        internal sealed class CellState
        {
            internal string Address;
            internal string Text;
            internal string Format;
            internal object Value;
        }
    }
}
