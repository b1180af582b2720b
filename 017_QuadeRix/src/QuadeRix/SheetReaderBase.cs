using MelmeTro;
using QuadeRix;
using System;

namespace QuadeRix
{
    /// <summary>
    /// Shared row cursor for sheet readers; subclasses supply the actual cell access.
    /// </summary>
    public abstract class SheetReaderBase : ExcelOperationBase
    {
        protected internal ExcelSession Sheet;

        protected internal TextRange Range;

        protected internal TextRange FullRange;

        protected internal string SheetName;

        protected internal string FileName;

        protected internal bool ReadEmptyAsNull = false;

        protected internal bool ReadNullAsEmpty = false;

        protected internal bool HasHeaders = false;

        protected internal int LastRow = 0;

        protected internal int RowCount = 0;

        protected internal ExcelOperationBase.HeaderLocation HeaderLocation2 = ExcelOperationBase.HeaderLocation.None;

        protected internal int RowsEmitted = 0;

        protected internal int CurrentRow = -1;

        internal string[] Labels = null;
        /// <summary>
        /// Falls back to a new workbook when the handle resolves nothing, so Sheet is never null
        /// afterwards.
        /// </summary>
        public SheetReaderBase(MelmeTro.RSBContext ctx, string sInHandle)
        {
            this.Sheet = this.GetWorkbook(ctx, sInHandle, false, false);
            if (this.Sheet is null)
            {
                this.Sheet = CreateWorkbook(ctx);
            }

            object emptyvaluereadmode = ctx.GetInput("emptyvaluereadmode");
            // Both modes are opt-in; any other value leaves the flag false.
            if (!FileUtils.IsNullOrEmpty((string)emptyvaluereadmode) && TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>((string)emptyvaluereadmode, 'Ǹ', 483), "readasnull", 293, 274))
            {
                this.ReadEmptyAsNull = true;
            }

            object nullvaluereadmode = ctx.GetInput("nullvaluereadmode");
            if (!FileUtils.IsNullOrEmpty((string)nullvaluereadmode) && TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>((string)nullvaluereadmode, 'ǅ', 478), "readasempty", 322, 373))
            {
                this.ReadNullAsEmpty = true;
            }

            this.HeaderLocation2 = ParseHeaderLocation(ctx.GetInput("headerlocation"));

            this.HasHeaders = ((ExcelSession)this.Sheet).Uses1904Dates();

            // The parsed range may have unset parts (below zero) that subclasses fill from
            // FullRange.
            this.Range = TextRange.Parse(ParseSheetName(ctx.GetInput("sheet"), (ExcelSession)this.Sheet));

            this.SheetName = ((ExcelSession)this.Sheet).GetActiveSheetName();

            this.FileName = ctx.GetInput("file");
        }

        public virtual bool AdvanceRow(bool cond)
        {
            return false;
        }

        public virtual string ReadCellText(int colAbsIdx)
        {
            return null;
        }

        public virtual ExcelOperationBase.CellValueType GetCellType(int colAbsIdx)
        {
            return ExcelOperationBase.CellValueType.Text;
        }

        public virtual ExcelOperationBase.CellValueType GetCellTypeByRow(int iColumnOrdinal)
        {
            return ExcelOperationBase.CellValueType.Text;
        }

        public virtual void Close()
        {
        }

        public virtual void SeekRow(int iRowAbs)
        {
        }

        public void ResetPosition()
        {
            // Every cursor access is serialised on the shared SyncLock and released in finally.
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'θ', 913);
            try
            {
                switch (this.HeaderLocation2)
                {
                    // Starts one before the first data index so the first AdvanceRow lands on it;
                    // Top starts on the header itself so the first advance skips it.
                    case ExcelOperationBase.HeaderLocation.None:
                        {
                            this.CurrentRow = this.Range.FirstStart - 1;
                            break;
                        }

                    case ExcelOperationBase.HeaderLocation.Top:
                        {
                            this.CurrentRow = this.Range.FirstStart;
                            break;
                        }

                    case ExcelOperationBase.HeaderLocation.Vertical:
                        {
                            this.CurrentRow = this.Range.SecondStart - 1;
                            break;
                        }

                    case ExcelOperationBase.HeaderLocation.Left:
                        {
                            this.CurrentRow = this.Range.SecondStart;
                            break;
                        }
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, 'ˠ', 743);
            }
        }

        public int GetCurrentRow()
        {
            int iResult;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'Ŏ', 359);
            try
            {
                iResult = (int)this.CurrentRow;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, 'Œ', 341);
            }

            return iResult;
        }

        public int GetRowsEmitted()
        {
            int iResult = (int)this.RowsEmitted;
            return iResult;
        }

        public bool IsAtEnd()
        {
            bool bResult;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'Ǝ', 423);
            try
            {
                // Only Top and Left report an end position here; the other locations always give
                // false.
                if (this.HeaderLocation2 == ExcelOperationBase.HeaderLocation.Left)
                {
                    bResult = (this.CurrentRow == this.Range.SecondStart);
                }
                else if (this.HeaderLocation2 == ExcelOperationBase.HeaderLocation.Top)
                {
                    bResult = (this.CurrentRow == this.Range.FirstStart);
                }
                else
                {
                    bResult = false;
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, 'ȕ', 530);
            }

            return bResult;
        }

        public ExcelOperationBase.HeaderLocation GetHeaderLocation()
        {
            return this.HeaderLocation2;
        }

        public int GetRowCount()
        {
            int iResult = (int)this.RowCount;
            return iResult;
        }

        /// <summary>
        /// Labels are built once and cached; later calls return the same array.
        /// </summary>
        public string[] GetLabels()
        {
            int iCounter;
            if (Labels is object)
            {
                return Labels;
            }
            // An empty array stays when the range length is zero, so the result is never null.
            Labels = new string[0];

            switch (this.HeaderLocation2)
            {
                case ExcelOperationBase.HeaderLocation.Top: case ExcelOperationBase.HeaderLocation.None:
                    {
                        if (Range.SecondLength() > 0)
                        {
                            Labels = new string[Range.SecondLength()];
                        }

                        for (iCounter = 0; iCounter < Labels.Length; iCounter++)
                        {
                            // Without row headers, labels are column names derived from each
                            // absolute column index.
                            Labels[iCounter] = CellReference2.ColumnIndexToName(this.Range.SecondStart + iCounter);
                        }

                        break;
                    }

                case ExcelOperationBase.HeaderLocation.Left: case ExcelOperationBase.HeaderLocation.Vertical:
                    {
                        if (this.Range.FirstLength() > 0)
                        {
                            Labels = new string[Range.FirstLength()];
                        }

                        for (iCounter = 0; iCounter < Labels.Length; iCounter++)
                        {
                            // Row labels are "R" plus a 1-based number, so FirstStart 0 gives
                            // "R1".
                            Labels[iCounter] = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("R", (object)(this.Range.FirstStart + iCounter + 1), 260, 265);
                        }

                        break;
                    }
            }

            return Labels;
        }

        /// <summary>
        /// Must run after FullRange is set: it merges it into Range and derives LastRow, RowCount
        /// and the start cursor.
        /// </summary>
        public new void GenerateId()
        {
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'ȫ', 514);
            try
            {
                this.Range = MergeRanges(this.Range, this.FullRange);
                switch (this.HeaderLocation2)
                {
                    case ExcelOperationBase.HeaderLocation.Top: case ExcelOperationBase.HeaderLocation.None:
                        {
                            // For Top/None, rows advance along the first axis and the columns come
                            // from the second.
                            this.LastRow = this.Range.FirstEnd;
                            this.RowCount = this.Range.SecondLength();
                            this.CurrentRow = this.Range.FirstStart - 1;
                            break;
                        }

                    case ExcelOperationBase.HeaderLocation.Left: case ExcelOperationBase.HeaderLocation.Vertical:
                        {
                            this.LastRow = this.Range.SecondEnd;
                            this.RowCount = this.Range.FirstLength();
                            this.CurrentRow = this.Range.SecondStart - 1;
                            break;
                        }
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, 'ƙ', 414);
            }
        }
        /// <summary>The culture of the current thread; the two arguments are not used.</summary>
        internal static System.Globalization.CultureInfo GetCurrentCulture(int key1, int key2) { return System.Globalization.CultureInfo.CurrentCulture; }
    }
}
