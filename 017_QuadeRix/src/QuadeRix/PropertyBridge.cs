/*
 * Bridges a host's get/set calls and named-option requests onto spreadsheet documents. Nearly
 * every public method forwards one call to helpState.Source or to its active sheet, style or
 * engine. A second document, doc, is created lazily by SetContent and is used only by SetContent,
 * GetContent and ApplyName. ApplyConfigProperty maps option names to reads or writes on Source and
 * returns text, handing unknown names to the base class. Results and batch reports go to the owner
 * only when the owner implements IMessageSink2.
 */
using MelmeTro;

using static MelmeTro.help.mft.pg_RSBmatch_rst;

namespace QuadeRix {
    sealed internal class PropertyBridge : ExpectSession, IFactory, IMessageSink2 {
        /// <summary>
        /// Stays null until SetContent receives content it accepts, and ResetWorkbook sets it back
        /// to null. It is a different instance from helpState.Source, so content loaded through
        /// SetContent is not what the property methods below read or change.
        /// </summary>
        private WorkbookDocument doc;

        /// <summary>
        /// Remains null when the owner does not implement IMessageSink2, and in that case OnResult
        /// and ReportBatch drop everything they receive.
        /// </summary>
        private IMessageSink2 messageSink;

        /// <summary>
        /// The field is readonly, but ResetWorkbook replaces its Source. Every method reads Source
        /// again on each call, so all of them follow the replacement.
        /// </summary>
        private readonly HelpState helpState;

        /// <summary>
        /// The context goes to the base class. Source is built and given its host before any other
        /// member can run, so the property methods can use it straight after construction.
        /// </summary>
        public PropertyBridge(object owner, object context) : base(context) {
            this.helpState = new HelpState();
            this.helpState.Source = new WorkbookDocument();
            this.doc = null;
            this.messageSink = null;

            // A null owner fails this type test, which leaves messageSink null.
            if (owner is IMessageSink2) {
                this.messageSink = (IMessageSink2)owner;
            }
            // SetHost runs last, after messageSink has been settled.
            this.helpState.Source.SetHost(this);
        }
        public void SetContent(string content) {
            // An early return keeps any doc that already exists, together with its loaded content,
            // unchanged.
            if (content == null || TextHelper2.Matches<string, string>(content, "", 959, 904)) {
                return;
            }
            if (this.doc == null) {
                this.doc = new WorkbookDocument();
                this.doc.SetHost(this);
                // The IgnoreCalculationErrors flag is set only
                // when doc is first created; the load call does not set it again.
                this.doc.GetEngine().IgnoreCalculationErrors = true;
            }
            // Later calls reuse the same doc instance. The IgnoreCalculationErrors value set at
            // creation stays in place unless it is changed on doc's engine.
            this.doc.Open(content);
            // Runs after Open on every load, so each load of content ends with this call on the
            // options object.
            this.doc.GetEngine().c(false);
        }
        public string GetContent() {
            // Returns an empty string before the first accepted SetContent and after
            // ResetWorkbook.
            if (this.doc == null) {
                return "";
            }
            object content = this.doc.GetFileName();
            // This is a hard cast, so a non-string result throws InvalidCastException, while a
            // null result passes through as null.
            return (string)content;
        }
        public string GetTitle() {
            object title = this.helpState.Source.GetCellValue();
            // Uses a hard cast like GetContent. Getters written with "as string", such as
            // GetSyncObject, return null instead of throwing.
            return (string)title;
        }
        public void AddSignedElementId(string id) {
            this.helpState.Source.SetCellValue(id);
        }
        public string GetSyncObject() {
            object value = this.helpState.Source.GetReference();
            // A value that is not a string becomes null here.
            return value as string;
        }
        public void SetCaption(string caption) {
            this.helpState.Source.SetReference(caption);
        }
        public StyleSettings GetSheet() {
            // A hard cast, so a style of another type throws InvalidCastException.
            return (StyleSettings)this.helpState.Source.GetStyle();
        }
        public void SetSheet(StyleSettings sheet) {
            this.helpState.Source.SetStyle(sheet);
        }
        public string IsDeliveryMode() {
            // Calls XN on whatever GetStyle returns, without the StyleSettings cast that GetSheet
            // and SetSheetName use.
            object value = this.helpState.Source.GetStyle().XN();
            return value as string;
        }
        /// <summary>
        /// Casts the current sheet to StyleSettings, so it throws if GetStyle returns another type, and a
        /// null sheet throws NullReferenceException.
        /// </summary>
        public void SetSheetName(string name) {
            ((StyleSettings)this.helpState.Source.GetStyle()).k(name);
        }
        public string GetTag() {
            object tag = this.helpState.Source.GetFormattedValue();
            return tag as string;
        }
        public int GetSigningCertificate2() {
            // Passes the int from GetCellType through unchanged.
            return this.helpState.Source.GetCellType();
        }
        public void SetIndex(int index) {
            this.helpState.Source.SetCellType(index);
        }
        public string GetSigningCertificate() {
            object value = this.helpState.Source.GetNumberFormat();
            return value as string;
        }
        public void SetCulture(string culture) {
            this.helpState.Source.SetNumberFormat(culture);
        }
        public int GetOffset() {
            // GetOffset and SetOffset read and write the sheet count on Source.
            return this.helpState.Source.GetSheetCount();
        }
        public void SetOffset(int offset) {
            this.helpState.Source.SetSheetCount(offset);
        }
        public int ThrowPendingErrors() {
            // Returns the selected sheet index. ShiftRow and ReapplyFormat call it so that their
            // work targets that sheet.
            return this.helpState.Source.GetSelectedSheet();
        }
        public void SetCount(int count) {
            // Despite the parameter name, the value becomes the selected sheet index that
            // ThrowPendingErrors later returns.
            this.helpState.Source.SetSelectedSheet(count);
        }
        public string GetDetail() {
            // This method and the ones that follow call GetActiveSheet on every use instead of
            // caching it, so each call acts on whichever sheet is active at that moment.
            object detail = this.helpState.Source.GetActiveSheet().r();
            return detail as string;
        }
        public void GetConfigValue(string value) {
            // Sets the active sheet from a string through SetActiveSheet. Nothing is read back.
            this.helpState.Source.SetActiveSheet(value);
        }
        public bool IsFlagged() {
            return this.helpState.Source.GetActiveSheet().n();
        }
        public void SetFlagged(bool flagged) {
            this.helpState.Source.GetActiveSheet().uc(flagged);
        }
        public bool IsEnabled() {
            return this.helpState.Source.GetSharedText();
        }
        public void SetEnabled(bool enabled) {
            this.helpState.Source.SetSharedText(enabled);
        }
        public void Hide() {
            // Hide and Show both call Recalculate and differ only in the flag, false here and true
            // in Show.
            this.helpState.Source.Recalculate(false);
        }
        public void Show() {
            this.helpState.Source.Recalculate(true);
        }
        public void SelectIndex(int index) {
            // Removes the sheet at the given index through RemoveSheetAt.
            this.helpState.Source.RemoveSheetAt(index);
        }
        public string ResolveValue(string name) {
            object resolved = this.helpState.Source.EvaluateFormula(name);
            // A hard cast, so an evaluation result that is not a string throws
            // InvalidCastException.
            return (string)resolved;
        }
        public void SetRange(int first, int second) {
            // SetRange, GetRangeSize and MeasureRange pass both ints unchanged to sm, G and m on
            // the active sheet.
            this.helpState.Source.GetActiveSheet().sm(first, second);
        }
        public int GetRangeSize(int first, int second) {
            return this.helpState.Source.GetActiveSheet().G(first, second);
        }
        public int MeasureRange(int first, int second) {
            return this.helpState.Source.GetActiveSheet().m(first, second);
        }
        public void ApplyName(string name) {
            // Hands the name and the lazily created doc to Source. doc is null until SetContent
            // has accepted content, and again after ResetWorkbook.
            this.helpState.Source.CopySheetFrom(name, this.doc);
        }
        public void ResizeRange(int first, int second) {
            // ResizeRange and MoveTo pass their two ints straight to InsertRows and InsertColumns.
            this.helpState.Source.InsertRows(first, second);
        }
        public void MoveTo(int first, int second) {
            this.helpState.Source.InsertColumns(first, second);
        }
        public void ClearCell(int index) {
            this.helpState.Source.RemoveRow(index);
        }
        public void LoadData(string data) {
            // Opens data into Source, not doc. Unlike SetContent it has no null check and does not
            // call c(false) on the engine afterwards.
            this.helpState.Source.Open(data);
        }
        public void ShiftRow(int row) {
            // Example: with sheet 2 selected, ShiftRow(10) calls SetSheetRowCount(2, 10).
            this.helpState.Source.SetSheetRowCount(ThrowPendingErrors(), row);
        }
        public void ScaleBy(int first, int second) {
            // SetReference has overloads that take a string (SetCaption), two ints (here) or four
            // ints (FillBox).
            this.helpState.Source.SetReference(first, second);
        }
        public void CopyPair(int first, int second) {
            this.helpState.Source.RemoveColumns(first, second);
        }
        public void ReapplyFormat() {
            // Saves the sheet that ThrowPendingErrors reports as selected.
            this.helpState.Source.SaveSheet(ThrowPendingErrors());
        }
        public void SetPatternText(string text) {
            // Calls c(false) on the options before SetFormula, the same order SetContent uses around Open.
            this.helpState.Source.GetEngine().c(false);
            // Both steps act on Source and its engine. SetContent's c(false) call acts on doc's
            // engine, which is a separate object.
            this.helpState.Source.SetFormula(text);
        }
        public void FillBox(int first, int second, int third, int fourth) {
            this.helpState.Source.SetReference(first, second, third, fourth);
        }
        public void FillRegion(int first, int second, int third) {
            // FillRegion and ReplaceRegion take the same three ints and differ only in calling
            // CopyValues or CopyFormats.
            this.helpState.Source.CopyValues(first, second, third);
        }
        public void ReplaceRegion(int first, int second, int third) {
            this.helpState.Source.CopyFormats(first, second, third);
        }
        public void RecalculateAll() {
            // Runs Vx on whichever sheet is active at the time of the call.
            this.helpState.Source.GetActiveSheet().Vx();
        }
        public void AddSource(string source) {
            // AddSource and RemoveSource identify sheets by name, while SelectIndex removes one by
            // index.
            this.helpState.Source.AddSheet(source);
        }
        public void RemoveSource(string source) {
            this.helpState.Source.RemoveSheet(source);
        }
        public void ResetWorkbook() {
            // Drops every setting made through the property methods along with the loaded sheets.
            // The new instance is given this bridge as host straight away, just as the constructor
            // does.
            this.helpState.Source = new WorkbookDocument();
            this.helpState.Source.SetHost(this);
            // With doc null, the next accepted SetContent builds a new doc and sets
            // IgnoreCalculationErrors on it again.
            this.doc = null;
        }
        public override void Abort() {
            // Clears Source in place, so the same instance and doc are kept, unlike ResetWorkbook.
            this.helpState.Source.Clear();
        }
        /// <summary>
        /// Dispatches a named option. For most names IsValueRequest() marks a read and the result comes back as
        /// a string; otherwise the option value is written and the result stays the initial empty
        /// string. Some names are read-only, write-only, or run an action when IsValueRequest() is true.
        /// Unmatched names go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option) {
            // Starts as an empty string, which write branches and action branches return
            // unchanged.
            object result = "";
            // For read/write options, IsValueRequest() true reads the value and false writes the
            // option's converted value. ActiveSheet reads GetActiveIndex and writes SetActiveIndex
            // with AsInt().
            if (option.Is("ActiveSheet")) {
                if (option.IsValueRequest()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.helpState.Source.GetActiveIndex(), 146, 159);
                }
                else {
                    this.helpState.Source.SetActiveIndex(option.AsInt());
                }
            }
            else if (option.Is("MergedRangeCount")) {
                if (option.IsValueRequest()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.helpState.Source.GetMergedRangeCount(), 802, 815);
                }
            }
            else if (option.Is("MergedRange")) {
                if (option.IsValueRequest()) {
                    // The index of the merged range comes from AsIndex(), not from AsInt().
                    result = this.helpState.Source.GetMergedRange(option.AsIndex());
                }
            }
            else if (option.Is("IgnoreCalculationErrors")) {
                if (option.IsValueRequest()) {
                    // bool.ToString yields "True" or "False" with a capital letter, while the
                    // branches that use ?: yield lowercase "true" or "false", so callers comparing
                    // text must accept both forms.
                    result = this.helpState.Source.GetEngine().IgnoreCalculationErrors.ToString();
                }
                else {
                    this.helpState.Source.GetEngine().IgnoreCalculationErrors = option.AsBool();
                }
            }
            else if (option.Is("UseR1C1Reference")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetEngine().UseR1C1Reference.ToString();
                }
                else {
                    this.helpState.Source.GetEngine().UseR1C1Reference = option.AsBool();
                }
            }
            else if (option.Is("Use1904Dates")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetEngine().Use1904Dates.ToString();
                }
                else {
                    this.helpState.Source.GetEngine().Use1904Dates = option.AsBool();
                }
            }
            else if (option.Is("RangeRowDelimiter")) {
                if (option.IsValueRequest()) {
                    // The delimiter string is returned as stored, and a write stores AsRawText()
                    // without conversion.
                    result = this.helpState.Source.GetEngine().RangeRowDelimiter;
                }
                else {
                    this.helpState.Source.GetEngine().RangeRowDelimiter = option.AsRawText();
                }
            }
            else if (option.Is("FrozenRows")) {
                if (option.IsValueRequest()) {
                    // FrozenRows and FrozenColumns are read-only. A write request does nothing and
                    // returns an empty string.
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.GetActiveSheet().VV(), "", 199, 202);
                }
            }
            else if (option.Is("FrozenColumns")) {
                if (option.IsValueRequest()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.GetActiveSheet().VW(), "", 732, 721);
                }
            }
            else if (option.Is("AutoRecalculate")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetEngine().AutoRecalculate.ToString();
                }
                else {
                    this.helpState.Source.GetEngine().AutoRecalculate = option.AsBool();
                }
            }
            else if (option.Is("RowCount")) {
                if (option.IsValueRequest()) {
                    // A read takes the count from the active sheet's o(), while a write goes
                    // through Source.SetRowCount. ColumnCount follows the same split with y() and
                    // SetColumnCount.
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.GetActiveSheet().o(), "", 30, 19);
                }
                else {
                    this.helpState.Source.SetRowCount(option.AsInt());
                }
            }
            else if (option.Is("ColumnCount")) {
                if (option.IsValueRequest()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.GetActiveSheet().y(), "", 921, 916);
                }
                else {
                    this.helpState.Source.SetColumnCount(option.AsInt());
                }
            }
            else if (option.Is("NamedRange")) {
                // NamedRange is a lookup that works only when IsValueRequest() is false: the name comes from
                // option.AsRawText() and GetNamedRange's result is returned.
                if (!option.IsValueRequest()) {
                    result = this.helpState.Source.GetNamedRange(option.AsRawText());
                }
            }
            else if (option.Is("RemoveNamedRange")) {
                if (!option.IsValueRequest()) {
                    // RemoveNamedRange, AddNamedRange, FormulaParserLog and CopyPrinterSettings
                    // are write-only. They act on the option's text or int and always return an
                    // empty string.
                    this.helpState.Source.RemoveNamedRange(option.AsRawText());
                }
            }
            else if (option.Is("AddNamedRange")) {
                if (!option.IsValueRequest()) {
                    this.helpState.Source.AddNamedRange(option.AsRawText());
                }
            }
            else if (option.Is("ListNamedRanges")) {
                if (option.IsValueRequest()) {
                    // ListNamedRanges, NumberFormatCategory, RefDimension, CommentContent,
                    // AllDimension and PrinterSettings are read-only and return what Source gives
                    // back.
                    result = this.helpState.Source.GetNamedRanges();
                }
            }
            else if (option.Is("NumberFormatCategory")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetFormatCategory();
                }
            }
            else if (option.Is("FormulaParserLog")) {
                if (!option.IsValueRequest()) {
                    this.helpState.Source.SetLogFile(option.AsRawText());
                }
            }
            else if (option.Is("ReadNullAsEmpty")) {
                // When IsValueRequest() is true this runs GetNullAsEmpty and returns an empty string instead of the flag's
                // value.
                if (option.IsValueRequest()) {
                    this.helpState.Source.GetNullAsEmpty();
                }
                else {
                    this.helpState.Source.SetNullAsEmpty(option.AsBool());
                }
            }
            else if (option.Is("EmptyRows")) {
                if (option.IsValueRequest()) {
                    // Read-only. It reports whether Source has a blank row as lowercase text.
                    result = this.helpState.Source.HasBlankRow() ? "true" : "false";
                }
            }
            else if (option.Is("RefDimension")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetUsedRange();
                }
            }
            else if (option.Is("XMLCheckPendingException")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetCheckPending() ? "true" : "false";
                }
                else {
                    this.helpState.Source.SetCheckPending(option.AsBool());
                }
            }
            else if (option.Is("LoadAllSheet")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetLoadAll() ? "true" : "false";
                }
                else {
                    this.helpState.Source.SetLoadAll(option.AsBool());
                }
            }
            else if (option.Is("InsertWithFormat")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetInsertWithFormat() ? "true" : "false";
                }
                else {
                    this.helpState.Source.SetInsertWithFormat(option.AsBool());
                }
            }
            else if (option.Is("LoadSelectedSheet")) {
                if (option.IsValueRequest()) {
                    // A read request loads the sheet chosen through SetCount and returns an empty
                    // string. A write request does nothing.
                    this.helpState.Source.LoadSheet(this.helpState.Source.GetSelectedSheet());
                }
            }
            else if (option.Is("AutoFitColumnWidth")) {
                // AutoFitColumnWidth, AutoFitRowHeight and DeleteComment run their action when IsValueRequest()
                // is true and return an empty string; nothing happens when IsValueRequest() is false.
                if (option.IsValueRequest()) {
                    this.helpState.Source.AutoFitColumns();
                }
            }
            else if (option.Is("AutoFitRowHeight")) {
                if (option.IsValueRequest()) {
                    this.helpState.Source.AutoFitRows();
                }
            }
            else if (option.Is("CloseInputStreamAfterLoad")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetCloseInput() ? "true" : "false";
                }
                else {
                    this.helpState.Source.SetCloseInput(option.AsBool());
                }
            }
            else if (option.Is("CloseOutputStreamAfterSave")) {
                if (option.IsValueRequest()) {
                    // Unlike CloseInputStreamAfterLoad, the read puts GetCloseOutput's value into
                    // result as it is, so it reaches the caller as text only when that value is
                    // already a string.
                    result = this.helpState.Source.GetCloseOutput();
                }
                else {
                    this.helpState.Source.SetCloseOutput(option.AsBool());
                }
            }
            else if (option.Is("DPI")) {
                if (option.IsValueRequest()) {
                    // DPI reads through GetDpi and ToStringOf, and a write passes AsInt() to
                    // SetDpi.
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.GetDpi(), "", 63, 50);
                }
                else {
                    this.helpState.Source.SetDpi(option.AsInt());
                }
            }
            else if (option.Is("CommentContent")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetComment();
                }
            }
            else if (option.Is("ExistComment")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.HasComment() ? "true" : "false";
                }
            }
            else if (option.Is("DeleteComment")) {
                if (option.IsValueRequest()) {
                    // RemoveComment acts on Source itself. The option supplies no cell or index.
                    this.helpState.Source.RemoveComment();
                }
            }
            else if (option.Is("CopyStyleWithValue")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetCopyStyle() ? "true" : "false";
                }
                else {
                    this.helpState.Source.SetCopyStyle(option.AsBool());
                }
            }
            else if (option.Is("CellHasStyle") && option.IsValueRequest()) {
                result = this.helpState.Source.HasCellFormat() ? "true" : "false";
            }
            else if (option.Is("RowHasStyle") && option.IsValueRequest()) {
                result = this.helpState.Source.HasRowFormat() ? "true" : "false";
            }
            else if (option.Is("ColumnHasStyle") && option.IsValueRequest()) {
                result = this.helpState.Source.HasColumnFormat() ? "true" : "false";
            }
            else if (option.Is("AllDimension")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetUsedRanges();
                }
            }
            else if (option.Is("CopyPrinterSettings")) {
                if (!option.IsValueRequest()) {
                    this.helpState.Source.CopyPrintSetup(option.AsInt());
                }
            }
            else if (option.Is("PrinterSettings")) {
                if (option.IsValueRequest()) {
                    result = this.helpState.Source.GetSheetPropertiesXml();
                }
            }
            else if (option.Is("DirectCopy")) {
                if (option.IsValueRequest()) {
                    // DirectCopy is an ordinary read/write flag that reads as lowercase "true" or
                    // "false".
                    result = this.helpState.Source.GetDirectCopy() ? "true" : "false";
                }
                else {
                    this.helpState.Source.SetDirectCopy(option.AsBool());
                }
            }
            else if (option.Is("RowValuesLastIndex")) {
                // Queries that take an index work when IsValueRequest() is false: the index comes from
                // option.AsInt() and the last index is returned as text.
                if (!option.IsValueRequest()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.GetLastColumn(option.AsInt()), "", 76, 65);
                }
            }
            else if (option.Is("ColumnValuesLastIndex")) {
                if (!option.IsValueRequest()) {
                    // Concatenating with an empty string turns the int into text, so 42 becomes
                    // "42".
                    result = this.helpState.Source.GetLastRow(option.AsInt()) + "";
                }
            }
            else {
                // Any name not matched above is handled by ExpectSession's implementation, and its
                // result also goes through the final string conversion.
                result = base.ApplyConfigProperty(option);
            }
            // A non-string result from GetMergedRange, GetNamedRange, GetNamedRanges or the like becomes null here.
            return result as string;
        }
        /// <summary>
        /// Forwards the code and message unchanged. Without a sink they are dropped.
        /// </summary>
        public override void OnResult(int code, string message) {
            if (this.messageSink != null) this.messageSink.OnResult(code, message);
        }
        public void ReportBatch(string name, string values, string[] output) {
            // The sink fills output. Without a sink the array keeps whatever the caller put in it.
            if (this.messageSink != null) this.messageSink.ReportBatch(name, values, output);
        }
        /// <summary>
        /// args[0] must be the batch name, since it is cast to string and passed as ReportBatch's
        /// name. An empty array throws IndexOutOfRangeException at that access, after the loop,
        /// which does not run.
        /// </summary>
        public object JoinArguments(object[] args) {
            string joined = "";
            // Starts at index 1 to skip the name. With four elements the separator step runs after
            // items 1 and 2 but not after item 3, the last one.
            for (int index = 1; index < args.Length; index++) {
                joined = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(joined, args[index], 913, 924);
                if (index != args.Length - 1) {
                    joined = PathAndCryptoSupport.JoinPaths<string, string>(joined, ",", 864, 839);
                }
            }
            // A one-element array serves as the slot for the reply. It stays an empty string when
            // there is no sink or the sink does not write to it.
            string[] output = new string[] { "" };
            this.ReportBatch((string)args[0], joined, output);
            // The sink's reply is returned as the result of the call.
            return output[0];
        }
        public void AddRange(StreamWrapper range) {
            // AddRange opens Source from the stream, and LoadRange saves Source into it. Both work
            // on Source, never on doc.
            this.helpState.Source.Open(range);
        }
        public void LoadRange(StreamWrapper range) {
            this.helpState.Source.Save(range);
        }
    }
}
