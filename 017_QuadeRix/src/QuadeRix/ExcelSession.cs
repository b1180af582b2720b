/*
 * Adapts a CellStyleWrapper, created in the constructor and held in a StateHolder, into a session
 * for reading a worksheet. Most getters and setters forward to a single wrapper method whose name
 * differs from the session's, so each mapping has to be read method by method. Other settings and
 * queries go as text commands through ResolveStyleName, either key=value pairs or bare keys whose
 * reply is returned. The session registers itself as the wrapper's listener, and reported formula
 * errors and custom function calls are written to the log file when one is set. The open flag and
 * sheet name are also kept locally.
 */
using System;
using MelmeTro;

using MelmeTro.ExcelOps;

namespace QuadeRix {
    public class ExcelSession : IConnectionLogSink {
        private string logFile;
        private string sheetName;
        private bool open;

        private TransferTaskBase.StateHolder holder = new TransferTaskBase.StateHolder();
        public ExcelSession(string logFile) {
            // The wrapper is created and given this session as its listener before any command is
            // sent, and InsertWithFormat=false is set on every new session.
            holder.owner = new CellStyleWrapper();
            holder.owner.SetListener(this);
            this.logFile = logFile;
            // IsOpen reports only this local flag, which SetOpen changes without sending anything
            // to the wrapper.
            open = true;
            holder.owner.ResolveStyleName("InsertWithFormat=false");
        }

        public int GetRowCount() {
            return holder.owner.GetIndentation();
        }

        public string GetActiveSheetName() {
            return holder.owner.GetFontName();
        }

        /// <summary>
        /// Gets the reference to the defining dimension.
        /// </summary>
        /// <returns> the dimension reference </returns>
        public string GetDimension() {
            // Bare keys such as RefDimension return the wrapper's reply string as the result.
            return holder.owner.ResolveStyleName("RefDimension");
        }

        /// <summary>
        /// Gets cell number format.
        /// </summary>
        /// <returns> output format as a string </returns>
        public string GetNumberFormatCategory() {
            return holder.owner.ResolveStyleName("NumberFormatCategory");
        }

        /// <summary>
        /// Gets the named range value.
        /// </summary>
        /// <param name="name"> the name </param>
        /// <returns> the range value </returns>
        public string GetNamedRange(string name) {
            // The command is the text NamedRange= joined with the given name.
            return holder.owner.ResolveStyleName(PathAndCryptoSupport.JoinPaths<string, string>("NamedRange=", name, 686, 649));
        }

        public string GetSheetName() {
            return sheetName;
        }

        /// <summary>
        /// Gets the list of the named ranges.
        /// </summary>
        /// <returns> the list of named ranges. </returns>
        public string GetNamedRangeList() {
            return holder.owner.ResolveStyleName("ListNamedRanges");
        }

        /// <summary>
        /// Gets if empty rows will be skipped.
        /// </summary>
        /// <returns> true if empty rows will be skipped. </returns>
        public bool HasEmptyRows() {
            // A failing EmptyRows query reports false, but only an RSBException is caught here,
            // whereas Uses1904Dates below catches any exception.
            try {
                return FileUtils.ParseBool(holder.owner.ResolveStyleName("EmptyRows"), false);
            }
            catch (MelmeTro.RSBException) {
                return false;
            }
        }

        /// <summary>
        /// 1904 Dates.
        /// </summary>
        /// <returns> true if Use1904Dates </returns>
        public bool Uses1904Dates() {
            try {
                // A missing or unparsable reply parses to the default of false.
                return FileUtils.ParseBool(holder.owner.ResolveStyleName("Use1904Dates"), false);
            }
            catch (System.Exception) {
                return false;
            }
        }

        public int GetColumnCount() {
            return holder.owner.GetCellType();
        }

        public string GetSheetContent() {
            return holder.owner.GetCaption();
        }

        public bool IsOpen() {
            return open;
        }

        public void SetPassword(string value) {
            holder.owner.SetStyleName(value);
        }

        public void SetHeaderRow(int value) {
            holder.owner.SetCellType(value);
        }

        public void SetDateFormat(string value) {
            holder.owner.SetCaption(value);
        }

        public void SetDelimiter(string value) {
            holder.owner.SetKeyName(value);
        }

        public void SetStartRow(int value) {
            holder.owner.SetRotation(value);
        }

        /// <summary>
        /// Sets the LoadAllSheet.
        /// </summary>
        /// <param name="loadAllSheet"> the new LoadAllSheet </param>
        public void SetLoadAllSheets(bool loadAllSheet) {
            // The flag is turned into one of two literal command strings.
            if (loadAllSheet) {
                holder.owner.ResolveStyleName("LoadAllSheet=true");
            } else {
                holder.owner.ResolveStyleName("LoadAllSheet=false");
            }
        }

        /// <summary>
        /// Sets IgnoreCalculationErrors.
        /// </summary>
        /// <param name="ignoreCalculationErrors"> IgnoreCalculationErrors </param>
        public void SetIgnoreCalcErrors(bool ignoreCalculationErrors) {
            if (ignoreCalculationErrors) {
                holder.owner.ResolveStyleName("IgnoreCalculationErrors=true");
            } else {
                holder.owner.ResolveStyleName("IgnoreCalculationErrors=false");
            }
        }

        public void SetOpen(bool value) {
            open = value;
        }

        public void Recalculate() {
            holder.owner.ApplyAll();
        }

        public void SetRowRange(int first, int second) {
            holder.owner.SetDimension(first, second);
        }

        public void SetColumnRange(int first, int second) {
            holder.owner.SetPadding(first, second);
        }

        public void SetUseSharedStrings(bool value) {
            holder.owner.SetLocked(value);
        }

        public void SetSheetFilter(string value) {
            holder.owner.SetFontName(value);
        }

        public void SetSkipRange(int first, int second) {
            holder.owner.SetPosition(first, second);
        }

        public void SetRange(int beginRow, int beginCol, int endRow, int endCol) {
            holder.owner.SetBounds(beginRow, beginCol, endRow, endCol);
        }

        public void SetQuery(string value) {
            holder.owner.SetFontFace(value);
        }

        public void SetCellPosition(int row, int col) {
            holder.owner.SetRegion(row, col);
        }

        public void SetSheetName(string name) {
            // The name is kept locally for GetSheetName and is also passed on to the wrapper.
            sheetName = name;
            holder.owner.SetFontWeight(name);
        }

        public void LoadSelectedSheet() {
            // ReadNullAsEmpty=false is sent first, so it is already set when the LoadSelectedSheet
            // command runs.
            holder.owner.ResolveStyleName("ReadNullAsEmpty=false");
            holder.owner.ResolveStyleName("LoadSelectedSheet");
        }

        public void NotifyRecordUpdated(int code, string message) {
            // Without a log file the notification is dropped; otherwise the entry is written at
            // level 3 to the session found for that file.
            if (!FileUtils.IsNullOrEmpty(logFile)) {
                SinkEventSession session = SinkEventSession.Find(logFile);
                session.WriteEntryWithFields(3, "Formula Error: {0}", new string[] { message });
            }
        }

        public void NotifyBatchReceived(string functionName, string parameter, string[] parameters) {
            if (!FileUtils.IsNullOrEmpty(logFile)) {
                SinkEventSession session = SinkEventSession.Find(logFile);
                // Only the function name and the single parameter are written to the log entry.
                session.WriteEntryWithFields(3, "Custom function: {0}, function parameter: {1}", new string[] { functionName, parameter });
            }
        }

        public int GetRowValuesLastIndex(int index) {
            // The index is appended to the command text, and the reply is parsed as an int with a
            // default of 0.
            return FileUtils.ParseIntOrDefault(holder.owner.ResolveStyleName(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("RowValuesLastIndex=", index, 625, 636)), 0);
        }

        /// <summary>
        /// Gets the last column value index for the given ordinal.
        /// </summary>
        /// <param name="index"> the ordinal of the latest column to evaluate </param>
        /// <returns> valid column value last index </returns>
        public int GetColumnValuesLastIndex(int index) {
            return FileUtils.ParseIntOrDefault(holder.owner.ResolveStyleName(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("ColumnValuesLastIndex=", index, 766, 755)), 0);
        }

        /// <summary>
        /// Both helpers cast their arguments to StringBuilder and string before appending, so
        /// passing arguments of other types throws InvalidCastException.
        /// </summary>
        internal static System.Text.StringBuilder AppendText<T0, T1>(T0 builder, T1 text, int key1, int key2) where T0 : class where T1 : class
        {
            return ((System.Text.StringBuilder)(object)builder).Append((string)(object)text);
        }

        internal static System.Text.StringBuilder N<T0, T1>(T0 builder, T1 text, int key1, int key2) where T0 : class where T1 : class
        {
            return ((System.Text.StringBuilder)(object)builder).Append((string)(object)text);
        }
    }
}
