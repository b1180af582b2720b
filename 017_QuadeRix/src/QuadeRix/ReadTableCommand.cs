/*
 * Reads rows from a remote table by calling a remote function (RFC_READ_TABLE, or a name set
 * through CustomReadTableFunction) and turning its FIELDS and DATA table parameters into the
 * columns and byte rows of a ResultTable. Callers set the table name, the comma-separated fields
 * and options, and the row skip and limit, then call ReadTable. QueryFieldInfo separately calls
 * DDIF_FIELDINFO_GET and fills the settings row with field metadata, which ApplyConfigProperty
 * later reads by index. The callback overrides pass work to the owner only when it is a
 * ResultHandler. IntList is a small int list that grows as values are added.
 */
#pragma warning disable
using System;
using System.Web;


namespace QuadeRix {
    internal sealed class ReadTableCommand : QuadeRix.RfcConnection2 {
        /// <summary>
        /// Error code thrown by ReadTable and QueryFieldInfo when no table name has been set.
        /// </summary>
        private const int ErrorNoTableName = 830;
        /// <summary>
        /// Error code for an option that is too long and for a table parameter missing from the
        /// function's result.
        /// </summary>
        private const int ErrorParameter = 831;
        /// <summary>
        /// Each comma-separated option becomes one row of the OPTIONS table, and ReadTable rejects
        /// any option longer than this before it builds the call.
        /// </summary>
        private const int MaxOptionLength = 72;
        private const string ReadTableFunction = "RFC_READ_TABLE";
        private ResultHandler handler;
        /// <summary>
        /// Shared request state: Previous holds the options text, Next the table name, Source the
        /// rows read back, and Position the row limit. The fields text is kept in errorBuffer.
        /// </summary>
        private ArchiveCallbacks.ChainLink link;
        /// <summary>
        /// The handler stays null unless the owner is a ResultHandler, and in that case every
        /// callback override below does nothing.
        /// </summary>
        public ReadTableCommand(object owner, object context) : base(owner, context) {
            link = new ArchiveCallbacks.ChainLink();
            base.nameBuffer = new TextBuffer2();
            this.handler = null;
            this.errorBuffer = new TextBuffer2();
            bool notHandler;
            object options = new TextBuffer2();
            link.Previous = (options as TextBuffer2);
            object source = new ResultTable();
            link.Source = (source as ResultTable);
            settings = new TableRow();
            object tableName = new TextBuffer2();
            link.Next = (tableName as TextBuffer2);
            notHandler = !(owner is ResultHandler);
            if (notHandler) return;
            this.handler = ((ResultHandler) owner);
        }
        /// <summary>
        /// OnResult, SetName, SendBuffer and WriteLog all follow the same rule: they forward to the
        /// handler only when one exists and drop the call otherwise.
        /// </summary>
        public override void OnResult(int code, string text) {
            bool noHandler = this.handler == null;
            if (noHandler) return;
            this.handler.OnMessage(code, text);
        }
        public override void SetName(string name) {
            bool noHandler = this.handler == null;
            if (noHandler) return;
            this.handler.uN(name);
        }
        public override void SendBuffer(byte[] buffer, string first, string second, string third, bool[] flags) {
            bool noHandler = this.handler == null;
            if (noHandler) return;
            this.handler.J(buffer, first, second, third, flags);
        }
        public override void WriteLog(string message) {
            bool noHandler = this.handler == null;
            if (noHandler) return;
            this.handler.OnError(message);
        }
        public void SetTableName(string value) {
            link.Next.Set(value);
        }
        public void SetFields(string value) {
            this.errorBuffer.Set(value);
        }
        public void SetOptions(string value) {
            link.Previous.Set(value);
        }
        /// <summary>
        /// A limit of 0 means ReadTable sends no ROWCOUNT parameter.
        /// </summary>
        public void SetRowLimit(int value) {
            this.link.Position = value;
        }
        /// <summary>
        /// A skip of 0 means ReadTable sends no ROWSKIPS parameter.
        /// </summary>
        public void SetRowSkip(int value) {
            this.nextIndex = value;
        }
        /// <summary>
        /// The index is checked against the current rows before it is stored, so an index outside
        /// the rows throws and the previous index is kept.
        /// </summary>
        public void SetRowIndex(int value) {
            this.link.Source.CheckRowIndex(value);
            this.tableIndex = value;
        }
        public string GetImportParams() {
            object value = this.link.Next.GetText();
            return (value as string);
        }
        public string GetAttachments() {
            object value = this.errorBuffer.GetText();
            return (value as string);
        }
        public string GetOptions() {
            object value = this.link.Previous.GetText();
            return (value as string);
        }
        /// <summary>
        /// The stored index is checked again here because ReadTable clears and refills the rows
        /// after the index may have been set.
        /// </summary>
        public ElementList HasValidHeader() {
            this.link.Source.CheckRowIndex(this.tableIndex);
            object value = this.link.Source.GetRow(this.tableIndex).GetValues();
            return (ElementList) value;
        }
        public ElementList GetCurrentTable() {
            object value = this.settings.GetValues();
            return (value as ElementList);
        }
        public int GetExportParams() {
            int value = this.link.Source.GetRowCount();
            return value;
        }
        /// <summary>
        /// Returns the bytes of the row at the current index. This connection is passed in for
        /// decoding, and the index is checked against the rows again first.
        /// </summary>
        public byte[] GetTimeoutValue() {
            this.link.Source.CheckRowIndex(this.tableIndex);
            object value = this.link.Source.GetRowBytes(this.tableIndex, ((QuadeRix.SapRfcNative) this));
            return (value as byte[]);
        }
        public int GetHashAlgorithm() {
            int value = this.tableIndex;
            return value;
        }
        public int GetRowSkip() {
            int value = this.nextIndex;
            return value;
        }
        public int GetRowLimit() {
            int value = this.link.Position;
            return value;
        }
        /// <summary>
        /// Returns every request setting and result to its starting state, including the row limit,
        /// the skip and the current index, and turns row firing off on the result table.
        /// </summary>
        private void ClearState() {
            this.errorBuffer.Reset();
            this.link.Previous.Reset();
            this.link.Next.Reset();
            this.link.Source.ClearRows();
            this.link.Source.SetFireRows(false);
            this.settings.Clear();
            this.link.Position = 0;
            this.nextIndex = 0;
            this.tableIndex = 0;
        }
        /// <summary>
        /// The command's own state is cleared before the base reset runs.
        /// </summary>
        public override int Reset() {
            ClearState();
            int result = base.Reset();
            return result;
        }
        /// <summary>
        /// Builds and sends the read: it checks the inputs, sets the function name and import
        /// parameters, fills the OPTIONS and FIELDS tables, and makes the call. It then turns the
        /// FIELDS rows into columns and the DATA rows into byte rows.
        /// </summary>
        public void ReadTable() {
            bool flag = this.link.Next.GetLength() == 0;
            if (flag) throw new ConnectionException(ReadTableCommand.ErrorNoTableName, "Table name not specified.");
            object options = new StringList();
            bool hasOptions = !(this.link.Previous.GetLength() == 0);
            if (hasOptions) {
                // SplitInto keeps only the non-empty pieces, so an options text of "A,,B" yields
                // the two options A and B.
                SplitInto(this.link.Previous.GetText(), ",", (options as StringList));
                int i = 0;
                // Every option is checked before anything is sent. A 73-character option throws
                // ErrorParameter with a message that names the limit of 72.
                while (i < (options as StringList).S()) {
                    bool fits = (options as StringList).T(i) <= ReadTableCommand.MaxOptionLength;
                    if (!fits) {
                        object message = new TextBuffer2();
                        (message as TextBuffer2).Append("Each query option length can't be more than ");
                        (message as TextBuffer2).v(ReadTableCommand.MaxOptionLength);
                        (message as TextBuffer2).Append(".");
                        throw new ConnectionException(ReadTableCommand.ErrorParameter, (message as TextBuffer2).GetText());
                    }
                    i++;
                }
            }
            // A function name stored through CustomReadTableFunction replaces the default
            // RFC_READ_TABLE.
            flag = this.nameBuffer.GetLength() > 0;
            if (flag) this.SetFieldName(this.nameBuffer.GetText());
            else this.SetFieldName(ReadTableCommand.ReadTableFunction);
            this.GetTransactionId();
            this.GetRequestParameter("QUERY_TABLE", this.link.Next.GetText());
            object number = new TextBuffer2();
            // The same number buffer is reset before each use, so the skip value cannot carry over
            // into ROWCOUNT.
            flag = this.nextIndex != 0;
            if (flag) {
                (number as TextBuffer2).Reset();
                (number as TextBuffer2).v(this.nextIndex);
                this.GetRequestParameter("ROWSKIPS", (number as TextBuffer2).GetText());
            }
            flag = this.link.Position != 0;
            if (flag) {
                (number as TextBuffer2).Reset();
                (number as TextBuffer2).v(this.link.Position);
                this.GetRequestParameter("ROWCOUNT", (number as TextBuffer2).GetText());
            }
            // The tables are searched by exact ordinal name. If no table matches, the loop ends
            // with the last table selected, and the second comparison after the loop detects that
            // the table is absent.
            flag = (options as StringList).S() > 0;
            if (flag) {
                int tableNumber = 0;
                while (tableNumber < ((RfcConnection) this).GetTableCount()) {
                    this.SelectTable(tableNumber);
                    bool found = this.CompareOrdinal(this.GetCurrentTableName(), "OPTIONS") == 0;
                    if (found) break;
                    tableNumber++;
                }
                flag = this.CompareOrdinal(this.GetCurrentTableName(), "OPTIONS") != 0;
                if (flag) throw new ConnectionException(ReadTableCommand.ErrorParameter, "Table parameter OPTIONS not found in function RFC_READ_TABLE.");
                // The field offset is given the option count before the rows are filled. Row i
                // then receives option i, encoded with the default encoding, in data column 0.
                this.SetFieldOffset((options as StringList).S());
                int rowNumber = 0;
                while (rowNumber < (options as StringList).S()) {
                    object table = ((RfcConnection) this).GetCurrentTable();
                    object row = (table as ResultTable).GetRow(rowNumber);
                    (row as TableRow).SetData(0, EncodingHelper.EncodeDefault((options as StringList).G(rowNumber)));
                    rowNumber++;
                }
            }
            // The fields text follows the same pattern. If it splits into no pieces, the FIELDS
            // table is left unfilled and no lookup is made.
            flag = this.errorBuffer.GetLength() > 0;
            if (flag) {
                object fields = new StringList();
                SplitInto(this.errorBuffer.GetText(), ",", (StringList) fields);
                flag = (fields as StringList).S() > 0;
                if (flag) {
                    int tableNumber = 0;
                    while (tableNumber < ((RfcConnection) this).GetTableCount()) {
                        this.SelectTable(tableNumber);
                        bool found = this.CompareOrdinal(this.GetCurrentTableName(), "FIELDS") == 0;
                        if (found) break;
                        tableNumber++;
                    }
                    flag = this.CompareOrdinal(this.GetCurrentTableName(), "FIELDS") != 0;
                    if (flag) throw new ConnectionException(ReadTableCommand.ErrorParameter, "Table parameter FIELDS not found in function RFC_READ_TABLE.");
                    this.SetFieldOffset((fields as StringList).S());
                    int rowNumber = 0;
                    while (rowNumber < (fields as StringList).S()) {
                        object table = ((RfcConnection) this).GetCurrentTable();
                        object row = (table as ResultTable).GetRow(rowNumber);
                        (row as TableRow).SetData(0, EncodingHelper.EncodeDefault((fields as StringList).G(rowNumber)));
                        rowNumber++;
                    }
                }
            }
            // Text conversion is used for every connection type other than 1. Column strings are
            // switched on for the call and switched off again at the end of this method.
            bool convertText = !(this.Settings.GetConnectionType() == 1);
            flag = convertText;
            if (flag) SetColumnStrIncluded(true);
            // Every import and table parameter is set before this call, and FIELDS and DATA are
            // read only after it, as the function's results.
            this.GenerateKeyParameters();
            // Rows from an earlier read are cleared before the new columns and rows are added.
            this.link.Source.ClearRows();
            int fieldsTable = 0;
            while (fieldsTable < ((RfcConnection) this).GetTableCount()) {
                this.SelectTable(fieldsTable);
                bool found = this.CompareOrdinal(this.GetCurrentTableName(), "FIELDS") == 0;
                if (found) break;
                fieldsTable++;
            }
            flag = this.CompareOrdinal(this.GetCurrentTableName(), "FIELDS") != 0;
            if (flag) throw new ConnectionException(ReadTableCommand.ErrorParameter, "Can't find table parameter FIELDS in function RFC_READ_TABLE.");
            // Each FIELDS row defines one result column: its name from FIELDNAME, its offset and
            // length parsed from OFFSET and LENGTH, and its type taken from the first character of
            // the TYPE text.
            int fieldRow = 0;
            while (fieldRow < this.GetRowCount()) {
                object table = ((RfcConnection) this).GetCurrentTable();
                object row = (table as ResultTable).GetRow(fieldRow);
                object type = new TextBuffer2();
                object fieldName = new TextBuffer2();
                (type as TextBuffer2).k((row as TableRow).GetText("TYPE"), 1);
                (fieldName as TextBuffer2).Set((row as TableRow).GetText("FIELDNAME"));
                (fieldName as TextBuffer2).b();
                int offset = this.ParseInt((row as TableRow).GetText("OFFSET"));
                int length = this.ParseInt((row as TableRow).GetText("LENGTH"));
                this.link.Source.AddColumn((fieldName as TextBuffer2).GetText(), offset, length, (type as TextBuffer2).CharAt(0));
                fieldRow++;
            }
            int dataTable = 0;
            while (dataTable < ((RfcConnection) this).GetTableCount()) {
                this.SelectTable(dataTable);
                bool found = this.CompareOrdinal(this.GetCurrentTableName(), "DATA") == 0;
                if (found) break;
                dataTable++;
            }
            flag = this.CompareOrdinal(this.GetCurrentTableName(), "DATA") != 0;
            if (flag) throw new ConnectionException(ReadTableCommand.ErrorParameter, "Table parameter DATA not found in function RFC_READ_TABLE.");
            // Each DATA row starts from the raw data in column 0. Under text conversion, the
            // encoded text value of that column is added too.
            int dataRow = 0;
            while (dataRow < this.GetRowCount()) {
                object table = ((RfcConnection) this).GetCurrentTable();
                object row = (table as ResultTable).GetRow(dataRow);
                object bytes = new ByteBuffer();
                (bytes as ByteBuffer).j((row as TableRow).GetData(0));
                flag = convertText;
                if (flag) {
                    object text = ((DbColumn) (row as TableRow).GetValues().k(0)).GetTextValue();
                    (bytes as ByteBuffer).j(QuadeRix.EndianConverter.GetStringBytes((text as string), true));
                }
                // The row is padded with encoded spaces toward the width of column 0, so the
                // column offsets from FIELDS stay inside the row bytes.
                int width = (row as TableRow).GetWidth(0);
                while (width > (bytes as ByteBuffer).r()) (bytes as ByteBuffer).U(QuadeRix.EndianConverter.GetStringBytes(" ", convertText));
                // This connection is passed for decoding, and convertText tells the result table
                // how the bytes were produced.
                this.link.Source.AddRow((bytes as ByteBuffer).o(), ((QuadeRix.SapRfcNative) this), false, convertText);
                dataRow++;
            }
            flag = convertText;
            if (flag) SetColumnStrIncluded(false);
        }
        /// <summary>
        /// Calls DDIF_FIELDINFO_GET with TABNAME set to the table name, then rebuilds settings with
        /// one column per DFIES_TAB row: the name, the INTLEN length, a type index from the first
        /// INTTYPE character, the decimals and the offset.
        /// </summary>
        public void QueryFieldInfo() {
            bool flag = this.link.Next.GetLength() == 0;
            if (flag) throw new ConnectionException(ReadTableCommand.ErrorNoTableName, "Table name not specified.");
            this.SetFieldName("DDIF_FIELDINFO_GET");
            this.GetTransactionId();
            this.GetRequestParameter("TABNAME", this.link.Next.GetText());
            this.GenerateKeyParameters();
            int tableNumber = 0;
            while (tableNumber < ((RfcConnection) this).GetTableCount()) {
                this.SelectTable(tableNumber);
                bool found = this.CompareOrdinal(this.GetCurrentTableName(), "DFIES_TAB") == 0;
                if (found) break;
                tableNumber++;
            }
            flag = this.CompareOrdinal(this.GetCurrentTableName(), "DFIES_TAB") != 0;
            if (flag) throw new ConnectionException(ReadTableCommand.ErrorParameter, "Can't find table parameter DFIES_TAB in function DDIF_FIELDINFO_GET.");
            // Settings are cleared first so that repeated calls do not pile up columns.
            this.settings.Clear();
            int rowNumber = 0;
            while (rowNumber < this.GetRowCount()) {
                object table = ((RfcConnection) this).GetCurrentTable();
                object row = (table as ResultTable).GetRow(rowNumber);
                object type = new TextBuffer2();
                object fieldName = new TextBuffer2();
                (type as TextBuffer2).k((row as TableRow).GetText("INTTYPE"), 1);
                (fieldName as TextBuffer2).Set((row as TableRow).GetText("FIELDNAME"));
                (fieldName as TextBuffer2).b();
                int offset = this.ParseInt((row as TableRow).GetText("OFFSET"));
                int length = this.ParseInt((row as TableRow).GetText("INTLEN"));
                int decimals = this.ParseInt((row as TableRow).GetText("DECIMALS"));
                this.settings.AddColumn((fieldName as TextBuffer2).GetText(), length, this.GetTypeIndex((type as TextBuffer2).CharAt(0)), decimals, offset);
                rowNumber++;
            }
        }
        /// <summary>
        /// Reads one column's text from DFIES_TAB row index into result. This needs the DFIES_TAB
        /// table from a prior QueryFieldInfo call, and an index below 0 or at or past the row count
        /// throws ErrorTableIndexRange.
        /// </summary>
        private void GetFieldInfoValue(int index, string column, TextBuffer2 result) {
            int tableNumber = 0;
            while (tableNumber < ((RfcConnection) this).GetTableCount()) {
                this.SelectTable(tableNumber);
                bool found = this.CompareOrdinal(this.GetCurrentTableName(), "DFIES_TAB") == 0;
                if (found) break;
                tableNumber++;
            }
            bool flag = this.CompareOrdinal(this.GetCurrentTableName(), "DFIES_TAB") != 0;
            if (flag) throw new ConnectionException(ReadTableCommand.ErrorParameter, "Table parameter DFIES_TAB missing, call QueryTableFields before attempting this operation.");
            flag = (index < 0) || (index >= this.GetRowCount());
            if (flag) throw new ConnectionException(QuadeRix.RfcConnection.ErrorTableIndexRange, "Index out of range.");
            object table = ((RfcConnection) this).GetCurrentTable();
            object row = (table as ResultTable).GetRow(index);
            result.Set((row as TableRow).GetText(column));
        }
        /// <summary>
        /// Splits text on the separator and adds each piece whose length is above zero to result,
        /// in order.
        /// </summary>
        public static void SplitInto(string text, string separator, StringList result) {
            result.w();
            object parts = EncodingHelper.SplitTextDefault(text, separator);
            int i = 0;
            while (i < (parts as string[]).Length) {
                bool notEmpty = EncodeStream.GetStringLength<string>(((string[]) parts)[i], 244, 195) > 0;
                if (notEmpty) result.q(((string[]) parts)[i]);
                i++;
            }
        }
        /// <summary>
        /// Handles three kinds of option names and passes every other option to the base class.
        /// TableFieldDecimal is tested before the general TableField prefix, so it returns the
        /// decimals from settings and never reaches the DFIES_TAB lookup.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option) {
            bool match = option.Is("TableFieldDecimal");
            if (match) {
                int index = option.AsIndex();
                return ((object) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) this.settings.GetDecimals(index), 73, 68) as string);
            }
            // When the value is requested, this returns the stored function name. When it is set,
            // it stores the name that ReadTable will call and returns an empty string.
            match = option.Is("CustomReadTableFunction");
            if (match) {
                match = option.IsValueRequest();
                if (match) return this.nameBuffer.GetText();
                this.nameBuffer.Set(option.AsString());
                return "";
            }
            match = TextHelper2.Matches<string, string>(option.NameText(), "TableField", 658, 682);
            if (match) {
                // The text after the first 10 characters is the column name. For example,
                // "TableFieldOFFSET" reads the OFFSET column of the DFIES_TAB row given by the
                // option's index.
                object column = OpmlReader.SliceFrom<string>(option.NameText(), 10, 615, 617);
                int index = option.AsIndex();
                object result = new TextBuffer2();
                this.GetFieldInfoValue(index, (string) column, (result as TextBuffer2));
                return (result as TextBuffer2).GetText();
            }
            return base.ApplyConfigProperty(option);
        }
        internal static void ApplyRecordPatch<T0>(T0 entry, int address, char key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY { entry.ipaddrDns = ProfileManager.ToRasIpAddr(address); }
    }
    /// <summary>
    /// An int list backed by an array that starts with Capacity slots and grows by half whenever it
    /// fills.
    /// </summary>
    internal sealed class IntList {
        public const int Capacity = 10;
        private int count;
        private MelmeTro.PortOps.GetProfile.OutputHolder holder;
        public IntList() {
            this.holder = new MelmeTro.PortOps.GetProfile.OutputHolder();
            this.holder.indexes = null;
            this.count = 0;
            // Clear allocates the first array, so Add and Get have storage from construction
            // onward.
            this.Clear();
        }
        public void Clear() {
            this.holder.indexes = new int[IntList.Capacity];
            this.count = 0;
        }
        /// <summary>
        /// Get indexes the backing array directly, so a position past count but inside the array
        /// reads as 0.
        /// </summary>
        public int Get(int index) {
            int value = this.holder.indexes[index];
            return value;
        }
        public void Add(int value) {
            bool full = this.count == this.holder.indexes.Length;
            if (full) {
                // The new length is the old length plus half of it, rounded down: 10 grows to 15,
                // then 15 grows to 22.
                int[] grown = new int[(this.holder.indexes.Length) + (this.holder.indexes.Length / 2)];
                // The old values are copied to the same positions before the new array replaces
                // the old one, so count stays valid.
                UtilityHelpers.CopyArray(this.holder.indexes, 0, grown, 0, this.holder.indexes.Length);
                this.holder.indexes = grown;
            }
            this.holder.indexes[this.count] = value;
            this.count++;
        }
    }
}
