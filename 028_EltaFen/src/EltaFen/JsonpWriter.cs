/*
 * Streams a feed as a JSONP call of the form
 * callback({"data":[...],"columnnames":[...],"columntypes":[...]}). BeginResponse settles the
 * source feed and an OperationInfo. It then lets InitializeColumns fill itemList with column names
 * and writer.l with column types, and writes the checked callback name and the opening of the data
 * array. Each WriteItem call adds one row of quoted, escaped strings in itemList order.
 * EndResponse closes the array and writes the names and types of the same columns, while
 * WriteError wraps the base error output in the same callback.
 */
namespace EltaFen {
    using MelmeTro;
    internal sealed class JsonpWriter : JsonResponseWriter, EntryCollection, FeedBase {
        public const string JavaScriptMimeType = "application/javascript";
        public FeedData Source;
        /// <summary>
        /// A comma goes before every row but the first, because writer.F starts true in the
        /// constructor and is cleared at the end of this method. When writer.d is set by a "*"
        /// output, names from this item that ComputeFlag reports as absent are appended to itemList
        /// first, so later rows and columnnames carry them too. For example, columns [id, name] and
        /// an item giving 7 and "a" yield ["7","a"].
        /// </summary>
        public override void WriteItem(BusContext context, FeedData item) {
            bool flag = writer.F;
            if (false == flag) {
                this.writer.TF(",");
            }
            this.writer.TF("[");
            flag = writer.d;
            if (true == flag) {
                ObjectList names = item.yF(null, false) as ObjectList;
                for (int index = 0; (index < names.t()); index
                    ++) {
                    flag = EnumKeyword.ComputeFlag<object, System.Collections.ArrayList>(itemList, names.G(index), 935, 1016);
                    if (false == flag) {
                        ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(itemList, names.G(index), 155, 157);
                    }
                }
            }
            for (int index = 0; (index < itemList.t()); index
                ++) {
                flag = index > 0;
                if (true == flag) {
                    this.writer.TF(",");
                }
                this.writer.TF("\"");
                this.writer.TF(this.EscapeJson(item.o((string) ((object) itemList.G(index)))));
                this.writer.TF("\"");
            }
            this.writer.TF("]");
            {
                JsonpWriter self = this;
                bool first = false;
                self.writer.F = first;
                this.WriteResponseBody(context);
            }
        }
        /// <summary>
        /// This must run before any WriteItem. It falls back to the context's PeekItem when no
        /// Source was set, because InitializeColumns reads Source.ql().
        /// </summary>
        public override void BeginResponse(BusContext context) {
            bool flag;
            if (null == Source) {
                {
                    Source = context.PeekItem();
                }
            }
            // When the options hold entries, the OperationInfo comes from the TemplateResult
            // returned by m(). Otherwise a string "_opname" value on the source picks one through
            // context.Options.k. If writer.r stays null, InitializeColumns adds no columns at all.
            flag = context.Options.I.Q() > 0;
            if (true == flag) {
                ExecutableNode node;
                node = (TemplateResult) context.Options.I.m();
                if ((null != node)) {
                    this.writer.r = ((TemplateResult) node).v() as OperationInfo;
                }
            }
            else {
                System.IEquatable<string> operationName;
                operationName = this.Source.yC("_opname", false);
                if ((null != operationName as string)) {
                    {
                        JsonpWriter self = this;
                        object operation = ((OperationInfo) context.Options.k.X((string) ((object) operationName)));
                        self.writer.r = operation as OperationInfo;
                    }
                }
            }
            // Columns are settled before the prefix is written, and CallbackName may throw here
            // before the data array is opened.
            this.InitializeColumns();
            this.writer.TF(CallbackName(context.Options.B));
            this.writer.TF("({\"data\":[");
        }
        /// <summary>
        /// Names and types follow the same itemList order as the row values. A type is "string"
        /// unless writer.l holds an entry for that name, so columns [id, size] with only size
        /// mapped to "int" give ["string","int"].
        /// </summary>
        public override void EndResponse(BusContext context) {
            System.IComparable<string> name;
            object type;
            this.writer.TF("],");
            this.writer.TF("\"columnnames\":[");
            for (int index = 0; (index < this.itemList.t()); index++) {
                bool flag = index > 0;
                if (true == flag) {
                    this.writer.TF(",");
                }
                this.writer.TF("\"");
                this.writer.TF(this.EscapeJson(AesCounter.FormatValue<object>(this.itemList.G(index), 794, 863)));
                this.writer.TF("\"");
            }
            this.writer.TF("],\"columntypes\":[");
            for (int index = 0; (index < this.itemList.t()); index++) {
                bool flag = index > 0;
                if (true == flag) {
                    this.writer.TF(",");
                }
                type = "string";
                name = ((string) ((object) this.itemList.G(index)));
                flag = AesDecryptStream.TableHasKey<object, System.Collections.Hashtable>(this.writer.l, (object) name as string, 'ī', 256);
                if (true == flag) {
                    type = (string) this.writer.l.X((object) name as string);
                }
                this.writer.TF("\"");
                this.writer.TF(this.EscapeJson((string) type));
                this.writer.TF("\"");
            }
            this.writer.TF("]})");
            this.WriteResponseBody(context);
        }
        /// <summary>
        /// The base error body sits between "callback(" and ")", so a failure still reaches the
        /// caller as a JSONP call.
        /// </summary>
        public override void WriteError(BusContext context, RSBException error) {
            this.writer.TF(CallbackName(context.Options.B));
            this.writer.TF("(");
            base.WriteError(context, error);
            this.writer.TF(")");
            this.WriteResponseBody(context);
        }
        /// <summary>
        /// Only letters, digits, '_', '$' and '.' are accepted, so "app.cb_1" passes while "cb()"
        /// throws at '('. A null or empty name is returned unchecked, and char.IsLetterOrDigit also
        /// admits non-ASCII letters.
        /// </summary>
        private static string CallbackName(string name) {
            if (!string.IsNullOrEmpty(name)) {
                foreach (char c in name) {
                    if (!char.IsLetterOrDigit(c) && c != '_' && c != '$' && c != '.') {
                        throw new System.ArgumentException("Invalid JSONP callback name.");
                    }
                }
            }
            return name;
        }
        /// <summary>
        /// Columns come from Attributes when that list is non-empty, else from Outputs, else from
        /// nothing. Each Separator is lowercased. A "*" adds no column and instead sets writer.d,
        /// while any other name is appended and a non-empty Header is stored under it in writer.l
        /// for EndResponse.
        /// </summary>
        private void InitializeColumns() {
            object outputs;
            if (null == this.writer.r) {
                return;
            }
            outputs = new ObjectList();
            if ((null != this.writer.r.Attributes) && (this.writer.r.Attributes.t() > 0)) {
                {
                    outputs = this.writer.r.Attributes;
                }
            }
            else {
                if ((null != this.writer.r.Outputs)) {
                    {
                        outputs = this.writer.r.Outputs;
                    }
                }
            }
            for (int index = 0; (index < ((ObjectList) outputs).t()); index++) {
                FilterOptions output;
                System.Collections.Generic.IEnumerable<char> name;
                bool flag;
                output = ((FilterOptions) ((ObjectList) outputs).G(index));
                name = ObjectStack.ToLowerText<string>(output.Separator, 176, 141);
                flag = S3FileService.S3Location.StringEquals<string, string>(((string) name), "*", 580, 574);
                if (true == flag) {
                    {
                        JsonpWriter self = this;
                        bool all = true;
                        self.writer.d = all;
                    }
                }
                else {
                    ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(itemList, (object) name as string, 770, 772);
                    flag = (false == ((string.Equals(output.Header, null))) && (ConnectionBase.MeasureLength<string>(output.Header, 875, 'Ϳ') > 0));
                    if (true == flag) {
                        {
                            this.writer.l.p((object) name as string, output.Header);
                        }
                    }
                }
            }
            // Only the first feed item is inspected. When it has "prov:*@type" matches, itemList
            // is cleared and replaced by those names minus their first five characters. Each such
            // column takes its type from the item unless writer.l already holds one.
            bool hasItems;
            hasItems = this.Source.ql().t() > 0;
            if (true == hasItems) {
                object first;
                first = ((FeedData) this.Source.ql().v(0));
                ObjectList types;
                types = ((FeedData) first).a("prov:*@type") as ObjectList;
                hasItems = types.t() > 0;
                if (true == hasItems) {
                    PropertyBag.ClearItems<System.Collections.ArrayList>(itemList, 216, 251);
                    for (int index = 0; (index < types.t()); index++) {
                        System.Collections.Generic.IEnumerable<char> name;
                        // For example, a 14-character entry keeps the 9 characters from index 5
                        // on.
                        name = ByteConverter.SubstringRange(((string) types.v(index)), 5, ConnectionBase.MeasureLength<string>(((string) types.v(index)), 191, '«') - 5);
                        ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(itemList, (object) name as string, 953, 959);
                        hasItems = AesDecryptStream.TableHasKey<object, System.Collections.Hashtable>(writer.l, (object) name as string, 'ƞ', 437);
                        if (false == hasItems) {
                            {
                                this.writer.l.p((object) name as string, ((FeedData) first).o(((string) types.v(index))));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The object starts with no source or operation, no per-item names, an empty column list
        /// and table, and writer.F true so the first row gets no leading comma.
        /// </summary>
        public JsonpWriter() {
            {
                this.writer = new AssemblyCompanyReader.A();
                this.Source = null;
                this.writer.r = null;
                bool all = false;
                this.writer.d = all;
                this.itemList = new ObjectList();
                System.Collections.Hashtable types = new ArgumentTable();
                this.writer.l = ((ArgumentTable) types);
                bool first = true;
                this.writer.F = first;
            }
        }
    }
}
