using MelmeTro;
using QuadeRix;
using System;
using System.Windows.Forms;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
    /// <summary>
    /// Reads forward from a connection, caching the current cell run so rows within one run reuse
    /// it.
    /// </summary>
    internal sealed class CachedSheetReader : SheetReaderBase, IConnectionCloseSink
    {
        private CachedCell currentCell;

        private string logFile;

        private ConnectionFacade2.ConnectionState2 connectionState = new ConnectionFacade2.ConnectionState2();

        public CachedSheetReader(MelmeTro.RSBContext ctx, string sInHandle) : base(ctx, sInHandle)
        {
            this.connectionState.Client = new BusConnection2();
            this.logFile = ctx.GetInput("logfile");
            // The connection must be opened on file and sheet before Dimension is queried.
            this.connectionState.Client.SetValue(this.FileName, this.SheetName);

            this.FullRange = TextRange.Parse(this.connectionState.Client.Query("Dimension"));

            // Entries is sized after GenerateId, since RowCount is only set there.
            this.GenerateId();

            this.connectionState.Entries = new CachedCell[this.RowCount];
        }

        public override bool AdvanceRow(bool cond)
        {
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'ʵ', 668);
            try
            {
                this.CurrentRow += 1;

                // A cached run spanning several rows moves the cursor to its end and is kept as
                // the only entry.
                if (!(this.currentCell == null))
                {
                    if (this.CurrentRow < this.currentCell.EndRow)
                    {
                        this.CurrentRow = this.currentCell.EndRow;
                    }

                    // Entries is rebuilt on every call, so only the run still in use stays cached.
                    this.connectionState.Entries = new CachedCell[this.RowCount];

                    // Entries are indexed relative to Range.SecondStart; a StartRow outside the
                    // range would index out of bounds.
                    this.connectionState.Entries[this.currentCell.StartRow - base.Range.SecondStart] = this.currentCell;
                }

                while (this.connectionState.Client.IsReady())
                {
                    if (this.CurrentRow > this.LastRow)
                    {
                        return false;
                    }

                    if (!(this.CurrentRow > this.connectionState.Client.GetStatus()))
                    {
                        // Only runs whose start falls inside the column bounds are kept.
                        if (!(base.Range.SecondEnd < this.connectionState.Client.GetCount()) && !(base.Range.SecondStart > this.connectionState.Client.GetCount()))
                        {
                            this.currentCell = new CachedCell();
                            this.currentCell.StartRow = this.connectionState.Client.GetCount();
                            this.currentCell.EndRow = this.connectionState.Client.GetStatus();
                            this.currentCell.Text = this.connectionState.Client.ReadTitle();
                            this.currentCell.TypeName = this.connectionState.Client.ReadName();

                            if (this.CurrentRow < this.currentCell.EndRow)
                            {
                                this.RowsEmitted += 1;
                                return true;
                            }

                            this.connectionState.Entries[this.currentCell.StartRow - base.Range.SecondStart] = this.currentCell;
                        }
                    }
                }

                // Once the connection stops, a run ending exactly at the cursor still counts as a
                // row.
                if (!(currentCell == null) && this.CurrentRow == this.currentCell.EndRow)
                {
                    return true;
                }

                return false;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, 'Ό', 907);
            }
        }

        public override void Close()
        {
            this.connectionState.Client.Commit();
        }

        public override string ReadCellText(int colAbsIdx)
        {
            // colAbsIdx indexes the cached entries directly; a missing entry reads as null.
            object inarr = this.connectionState.Entries[colAbsIdx];
            string colvalue;

            if (((CachedCell)inarr) is null)
            {
                colvalue = null;
            }
            else
            {
                colvalue = ((CachedCell)inarr).Text;
            }

            if (colvalue is null)
            {
                if (this.ReadNullAsEmpty)
                {
                    colvalue = "";
                }
            }
            else
            {
                if (TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(colvalue, 813, 807), "", 115, 68))
                {
                    if (ReadEmptyAsNull)
                    {
                        colvalue = null;
                    }
                }
                else
                {
                    colvalue = this.FormatValue(colvalue, ParseCellType(((CachedCell)inarr).TypeName), this.HasHeaders);
                }
            }

            return colvalue as string;
        }

        public override CellValueType GetCellType(int colAbsIdx)
        {
            object inarr = this.connectionState.Entries[colAbsIdx];
            CellValueType itype;

            if ((CachedCell)inarr is null)
            {
                itype = CellValueType.Text;
            }
            else
            {
                CellValueType ty;
                ty = ParseCellType(((CachedCell)inarr).TypeName);
                itype = ty;
            }

            return itype;
        }

        public override CellValueType GetCellTypeByRow(int ci)
        {
            string typename = this.connectionState.Client.GetItem(base.Range.SecondStart + ci);

            CellValueType ctype = ParseCellType(typename);
            return ctype;
        }

        public override void SeekRow(int iRow)
        {
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ExcelOperationBase.SyncLock, 'æ', 207);
            try
            {
                // Moving backwards reopens the connection and clears the cache, since reading only
                // goes forward.
                if (iRow < this.CurrentRow)
                {
                    // need to reset the underlying connection
                    this.connectionState.Client.Commit();
                    this.connectionState.Client.SetValue(this.FileName, this.SheetName);
                    this.currentCell = null;
                    this.connectionState.Entries = new CachedCell[this.RowCount];
                    this.ResetPosition();
                }

                // Moving forward just advances the cursor; an equal row is a no-op.
                if (iRow > this.CurrentRow)
                {
                    this.CurrentRow = iRow;
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ExcelOperationBase.SyncLock, 'P', 87);
            }
        }

        /// <summary>
        /// Maps short type codes to value types; unknown or empty codes give Text.
        /// </summary>
        private static CellValueType ParseCellType(string stype)
        {
            CellValueType ratype;
            if (FileUtils.IsNullOrEmpty(stype))
            {
                ratype = CellValueType.Text;
            }
            else if (TextHelper2.Matches<string, string>(stype, "date", 879, 856))
            {
                ratype = CellValueType.DateTime;
            }
            else if (TextHelper2.Matches<string, string>(stype, "n", 418, 405))
            {
                ratype = CellValueType.Number;
            }
            else if (TextHelper2.Matches<string, string>(stype, "b", 31, 40))
            {
                ratype = CellValueType.Boolean;
            }
            else if (TextHelper2.Matches<string, string>(stype, "e", 179, 132))
            {
                ratype = CellValueType.Other;
            }
            else
            {
                ratype = CellValueType.Text;
            }

            return ratype;
        }

        public void OnMessage(int iRowNum, string errString)
        {
            // Errors are only logged when a log file was given; otherwise they are dropped.
            if (!FileUtils.IsNullOrEmpty(this.logFile))
            {
                SinkEventSession.Find(this.logFile).WriteEntryWithFields(1, "Error: {0}", new string[] { errString });
            }
        }

        internal sealed class CachedCell
        {
            public int EndRow;
            public int StartRow;
            public string Text;
            public string TypeName;
        }
        /// <summary>The result a button gives its dialog; the last two arguments are not used.</summary>
        internal static void SetDialogResult<T0>(T0 button, System.Windows.Forms.DialogResult result, char key1, int key2) where T0 : System.Windows.Forms.Button { button.DialogResult = result; }
    }
}
