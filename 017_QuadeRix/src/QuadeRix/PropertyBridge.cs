using MelmeTro;

using static MelmeTro.help.mft.pg_RSBmatch_rst;

namespace QuadeRix {
    /// <summary>
    /// Bridge between engine scripts and a workbook: two WorkbookDocument instances are kept,
    /// helpState.Source for the working workbook and doc for content set through SetContent, which
    /// stays null until the first non-empty SetContent.
    /// </summary>
    sealed internal class PropertyBridge : ExpectSession, IFactory, IMessageSink2 {
        private WorkbookDocument doc;

        private IMessageSink2 messageSink;

        private readonly HelpState helpState;

        /// <summary>
        /// The owner becomes the message sink only if it implements IMessageSink2; otherwise
        /// OnResult and ReportBatch drop their reports without error.
        /// </summary>
        public PropertyBridge(object owner, object context) : base(context) {
            this.helpState = new HelpState();
            this.helpState.Source = new WorkbookDocument();
            this.doc = null;
            this.messageSink = null;

            if (owner is IMessageSink2) {
                this.messageSink = (IMessageSink2)owner;
            }
            // Registers this bridge with the new workbook so it can call back into OnResult and
            // ReportBatch; any workbook that replaces Source must be registered the same way.
            this.helpState.Source.nn(this);
        }
        public void SetContent(string content) {
            // Null content is ignored, and so is any content the Matches check accepts, so neither
            // creates doc nor changes it.
            if (content == null || TextHelper2.Matches<string, string>(content, "", 959, 904)) {
                return;
            }
            // doc is created lazily and keeps the same instance across later SetContent calls, so
            // its settings carry over from one load to the next.
            if (this.doc == null) {
                this.doc = new WorkbookDocument();
                this.doc.nn(this);
                // The dqa flag (the one read and written as IgnoreCalculationErrors) is set only
                // when doc is first created; the load call does not set it again.
                this.doc.oh().dqa = true;
            }
            this.doc.qY(content);
            // Runs after qY on every load, so each load of content ends with this call on the
            // options object.
            this.doc.oh().c(false);
        }
        public string GetContent() {
            // Returns an empty string rather than null when no content has been set since
            // construction or the last ResetWorkbook.
            if (this.doc == null) {
                return "";
            }
            object content = this.doc.oo();
            return (string)content;
        }
        public string GetTitle() {
            // A direct cast, so a non-string value throws InvalidCastException; the getters that
            // use "as" return null instead.
            object title = this.helpState.Source.oa();
            return (string)title;
        }
        public void AddSignedElementId(string id) {
            this.helpState.Source.v(id);
        }
        public string GetSyncObject() {
            object value = this.helpState.Source.hX();
            return value as string;
        }
        public void SetCaption(string caption) {
            this.helpState.Source.qr(caption);
        }
        public StyleSettings GetSheet() {
            return (StyleSettings)this.helpState.Source.hW();
        }
        public void SetSheet(StyleSettings sheet) {
            this.helpState.Source.qh(sheet);
        }
        public string IsDeliveryMode() {
            object value = this.helpState.Source.hW().XN();
            return value as string;
        }
        /// <summary>
        /// Casts the current sheet to StyleSettings, so it throws if hW returns another type, and a
        /// null sheet throws NullReferenceException.
        /// </summary>
        public void SetSheetName(string name) {
            ((StyleSettings)this.helpState.Source.hW()).k(name);
        }
        public string GetTag() {
            object tag = this.helpState.Source.hu();
            return tag as string;
        }
        public int GetSigningCertificate2() {
            return this.helpState.Source.hn();
        }
        public void SetIndex(int index) {
            this.helpState.Source.qD(index);
        }
        public string GetSigningCertificate() {
            object value = this.helpState.Source.hB();
            return value as string;
        }
        public void SetCulture(string culture) {
            this.helpState.Source.qc(culture);
        }
        public int GetOffset() {
            return this.helpState.Source.S();
        }
        public void SetOffset(int offset) {
            this.helpState.Source.c(offset);
        }
        public int ThrowPendingErrors() {
            return this.helpState.Source.v();
        }
        public void SetCount(int count) {
            this.helpState.Source.j(count);
        }
        public string GetDetail() {
            object detail = this.helpState.Source.z().r();
            return detail as string;
        }
        public void GetConfigValue(string value) {
            this.helpState.Source.nK(value);
        }
        public bool IsFlagged() {
            return this.helpState.Source.z().n();
        }
        public void SetFlagged(bool flagged) {
            this.helpState.Source.z().uc(flagged);
        }
        public bool IsEnabled() {
            return this.helpState.Source.hg();
        }
        public void SetEnabled(bool enabled) {
            this.helpState.Source.nY(enabled);
        }
        public void Hide() {
            this.helpState.Source.nq(false);
        }
        public void Show() {
            this.helpState.Source.nq(true);
        }
        public void SelectIndex(int index) {
            this.helpState.Source.qW(index);
        }
        public string ResolveValue(string name) {
            object resolved = this.helpState.Source.qx(name);
            return (string)resolved;
        }
        public void SetRange(int first, int second) {
            this.helpState.Source.z().sm(first, second);
        }
        public int GetRangeSize(int first, int second) {
            return this.helpState.Source.z().G(first, second);
        }
        public int MeasureRange(int first, int second) {
            return this.helpState.Source.z().m(first, second);
        }
        public void ApplyName(string name) {
            // Passes doc, which is null until SetContent has loaded content or again after
            // ResetWorkbook.
            this.helpState.Source.E(name, this.doc);
        }
        public void ResizeRange(int first, int second) {
            this.helpState.Source.G(first, second);
        }
        public void MoveTo(int first, int second) {
            this.helpState.Source.v(first, second);
        }
        public void ClearCell(int index) {
            this.helpState.Source.ql(index);
        }
        public void LoadData(string data) {
            this.helpState.Source.qY(data);
        }
        public void ShiftRow(int row) {
            // Uses the current value of ThrowPendingErrors as the first argument, so the row shift
            // works against that value.
            this.helpState.Source.j(ThrowPendingErrors(), row);
        }
        public void ScaleBy(int first, int second) {
            this.helpState.Source.k(first, second);
        }
        public void CopyPair(int first, int second) {
            this.helpState.Source.D(first, second);
        }
        public void ReapplyFormat() {
            this.helpState.Source.qg(ThrowPendingErrors());
        }
        public void SetPatternText(string text) {
            // Calls c(false) on the options before qp, the same order SetContent uses around qY.
            this.helpState.Source.oh().c(false);
            this.helpState.Source.qp(text);
        }
        public void FillBox(int first, int second, int third, int fourth) {
            this.helpState.Source.o(first, second, third, fourth);
        }
        public void FillRegion(int first, int second, int third) {
            this.helpState.Source.w(first, second, third);
        }
        public void ReplaceRegion(int first, int second, int third) {
            this.helpState.Source.S(first, second, third);
        }
        public void RecalculateAll() {
            this.helpState.Source.z().Vx();
        }
        public void AddSource(string source) {
            this.helpState.Source.qb(source);
        }
        public void RemoveSource(string source) {
            this.helpState.Source.qA(source);
        }
        /// <summary>
        /// Swaps in a fresh workbook and registers it, so all options set earlier on the old Source
        /// are lost; doc is dropped and GetContent returns an empty string until SetContent runs
        /// again.
        /// </summary>
        public void ResetWorkbook() {
            this.helpState.Source = new WorkbookDocument();
            this.helpState.Source.nn(this);
            this.doc = null;
        }
        public override void Abort() {
            this.helpState.Source.hc();
        }
        /// <summary>
        /// Dispatches a named option. For most names D() marks a read and the result comes back as
        /// a string; otherwise the option value is written and the result stays the initial empty
        /// string. Some names are read-only, write-only, or run an action when D() is true.
        /// Unmatched names go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option) {
            object result = "";
            if (option.H("ActiveSheet")) {
                if (option.D()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.helpState.Source.X(), 146, 159);
                }
                else {
                    this.helpState.Source.D(option.y());
                }
            }
            else if (option.H("MergedRangeCount")) {
                if (option.D()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.helpState.Source.hS(), 802, 815);
                }
            }
            else if (option.H("MergedRange")) {
                if (option.D()) {
                    result = this.helpState.Source.qO(option.q());
                }
            }
            else if (option.H("IgnoreCalculationErrors")) {
                // Booleans are returned through bool.ToString, giving "True" or "False"; the later
                // options use literal "true" and "false", so callers comparing text should ignore
                // case.
                if (option.D()) {
                    result = this.helpState.Source.oh().dqa.ToString();
                }
                else {
                    this.helpState.Source.oh().dqa = option.o();
                }
            }
            else if (option.H("UseR1C1Reference")) {
                if (option.D()) {
                    result = this.helpState.Source.oh().dpz.ToString();
                }
                else {
                    this.helpState.Source.oh().dpz = option.o();
                }
            }
            else if (option.H("Use1904Dates")) {
                if (option.D()) {
                    result = this.helpState.Source.oh().dpy.ToString();
                }
                else {
                    this.helpState.Source.oh().dpy = option.o();
                }
            }
            else if (option.H("RangeRowDelimiter")) {
                if (option.D()) {
                    result = this.helpState.Source.oh().dqj;
                }
                else {
                    this.helpState.Source.oh().dqj = option.X();
                }
            }
            else if (option.H("FrozenRows")) {
                if (option.D()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.z().VV(), "", 199, 202);
                }
            }
            else if (option.H("FrozenColumns")) {
                if (option.D()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.z().VW(), "", 732, 721);
                }
            }
            else if (option.H("AutoRecalculate")) {
                if (option.D()) {
                    result = this.helpState.Source.oh().W.ToString();
                }
                else {
                    this.helpState.Source.oh().W = option.o();
                }
            }
            else if (option.H("RowCount")) {
                if (option.D()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.z().o(), "", 30, 19);
                }
                else {
                    this.helpState.Source.qv(option.y());
                }
            }
            else if (option.H("ColumnCount")) {
                if (option.D()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.z().y(), "", 921, 916);
                }
                else {
                    this.helpState.Source.qj(option.y());
                }
            }
            else if (option.H("NamedRange")) {
                // NamedRange is a lookup that works only when D() is false: the name comes from
                // option.X() and qE's result is returned.
                if (!option.D()) {
                    result = this.helpState.Source.qE(option.X());
                }
            }
            else if (option.H("RemoveNamedRange")) {
                if (!option.D()) {
                    this.helpState.Source.qz(option.X());
                }
            }
            else if (option.H("AddNamedRange")) {
                if (!option.D()) {
                    this.helpState.Source.nI(option.X());
                }
            }
            else if (option.H("ListNamedRanges")) {
                if (option.D()) {
                    result = this.helpState.Source.hv();
                }
            }
            else if (option.H("NumberFormatCategory")) {
                if (option.D()) {
                    result = this.helpState.Source.hK();
                }
            }
            else if (option.H("FormulaParserLog")) {
                if (!option.D()) {
                    this.helpState.Source.z(option.X());
                }
            }
            else if (option.H("ReadNullAsEmpty")) {
                // When D() is true this runs oY and returns an empty string instead of the flag's
                // value.
                if (option.D()) {
                    this.helpState.Source.oY();
                }
                else {
                    this.helpState.Source.b(option.o());
                }
            }
            else if (option.H("EmptyRows")) {
                if (option.D()) {
                    result = this.helpState.Source.oX() ? "true" : "false";
                }
            }
            else if (option.H("RefDimension")) {
                if (option.D()) {
                    result = this.helpState.Source.on();
                }
            }
            else if (option.H("XMLCheckPendingException")) {
                if (option.D()) {
                    result = this.helpState.Source.oB() ? "true" : "false";
                }
                else {
                    this.helpState.Source.r(option.o());
                }
            }
            else if (option.H("LoadAllSheet")) {
                if (option.D()) {
                    result = this.helpState.Source.oL() ? "true" : "false";
                }
                else {
                    this.helpState.Source.A(option.o());
                }
            }
            else if (option.H("InsertWithFormat")) {
                if (option.D()) {
                    result = this.helpState.Source.oW() ? "true" : "false";
                }
                else {
                    this.helpState.Source.E(option.o());
                }
            }
            else if (option.H("LoadSelectedSheet")) {
                // An action rather than a getter: it loads the sheet whose index v returns, the
                // same value ThrowPendingErrors returns.
                if (option.D()) {
                    this.helpState.Source.qK(this.helpState.Source.v());
                }
            }
            else if (option.H("AutoFitColumnWidth")) {
                // AutoFitColumnWidth, AutoFitRowHeight and DeleteComment run their action when D()
                // is true and return an empty string; nothing happens when D() is false.
                if (option.D()) {
                    this.helpState.Source.ht();
                }
            }
            else if (option.H("AutoFitRowHeight")) {
                if (option.D()) {
                    this.helpState.Source.hJ();
                }
            }
            else if (option.H("CloseInputStreamAfterLoad")) {
                if (option.D()) {
                    result = this.helpState.Source.n() ? "true" : "false";
                }
                else {
                    this.helpState.Source.T(option.o());
                }
            }
            else if (option.H("CloseOutputStreamAfterSave")) {
                if (option.D()) {
                    // Unlike CloseInputStreamAfterLoad, the result is whatever L returns, passed
                    // through unchanged.
                    result = this.helpState.Source.L();
                }
                else {
                    this.helpState.Source.n(option.o());
                }
            }
            else if (option.H("DPI")) {
                if (option.D()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.c(), "", 63, 50);
                }
                else {
                    this.helpState.Source.qI(option.y());
                }
            }
            else if (option.H("CommentContent")) {
                if (option.D()) {
                    result = this.helpState.Source.hd();
                }
            }
            else if (option.H("ExistComment")) {
                if (option.D()) {
                    result = this.helpState.Source.he() ? "true" : "false";
                }
            }
            else if (option.H("DeleteComment")) {
                if (option.D()) {
                    this.helpState.Source.hp();
                }
            }
            else if (option.H("CopyStyleWithValue")) {
                if (option.D()) {
                    result = this.helpState.Source.ou() ? "true" : "false";
                }
                else {
                    this.helpState.Source.qq(option.o());
                }
            }
            else if (option.H("CellHasStyle") && option.D()) {
                result = this.helpState.Source.hh() ? "true" : "false";
            }
            else if (option.H("RowHasStyle") && option.D()) {
                result = this.helpState.Source.hY() ? "true" : "false";
            }
            else if (option.H("ColumnHasStyle") && option.D()) {
                result = this.helpState.Source.hL() ? "true" : "false";
            }
            else if (option.H("AllDimension")) {
                if (option.D()) {
                    result = this.helpState.Source.ot();
                }
            }
            else if (option.H("CopyPrinterSettings")) {
                if (!option.D()) {
                    this.helpState.Source.qT(option.y());
                }
            }
            else if (option.H("PrinterSettings")) {
                if (option.D()) {
                    result = this.helpState.Source.hM();
                }
            }
            else if (option.H("DirectCopy")) {
                if (option.D()) {
                    result = this.helpState.Source.oK() ? "true" : "false";
                }
                else {
                    this.helpState.Source.qn(option.o());
                }
            }
            else if (option.H("RowValuesLastIndex")) {
                // Queries that take an index work when D() is false: the index comes from
                // option.y() and the last index is returned as text.
                if (!option.D()) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)this.helpState.Source.qs(option.y()), "", 76, 65);
                }
            }
            else if (option.H("ColumnValuesLastIndex")) {
                if (!option.D()) {
                    result = this.helpState.Source.qu(option.y()) + "";
                }
            }
            else {
                result = base.ApplyConfigProperty(option);
            }
            // A non-string result from qO, qE, hv or the like becomes null here.
            return result as string;
        }
        public override void OnResult(int code, string message) {
            if (this.messageSink != null) this.messageSink.OnResult(code, message);
        }
        public void ReportBatch(string name, string values, string[] output) {
            if (this.messageSink != null) this.messageSink.ReportBatch(name, values, output);
        }
        /// <summary>
        /// args[0] is the batch name and the rest are joined with commas, e.g. {"n", "a", "b", "c"}
        /// gives "a,b,c"; with only a name the values are empty. An empty array throws
        /// IndexOutOfRangeException at args[0].
        /// </summary>
        public object JoinArguments(object[] args) {
            string joined = "";
            for (int index = 1; index < args.Length; index++) {
                joined = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(joined, args[index], 913, 924);
                if (index != args.Length - 1) {
                    joined = PathAndCryptoSupport.JoinPaths<string, string>(joined, ",", 864, 839);
                }
            }
            // A one-element array the sink can fill in; if there is no sink or it writes nothing,
            // the empty string is returned.
            string[] output = new string[] { "" };
            this.ReportBatch((string)args[0], joined, output);
            return output[0];
        }
        public void AddRange(StreamWrapper range) {
            this.helpState.Source.I(range);
        }
        public void LoadRange(StreamWrapper range) {
            this.helpState.Source.q(range);
        }
    }
}
