/*
 * Streams feed records to the response as JSON or as JSONP column data, turns rsb: script keywords
 * into directive objects, and runs operations and resource scripts whose records come back to a
 * caller's writer. A writer expects WriteHeader first, then WriteRecord once per item, then
 * WriteFooter, with WriteError usable in place of a record. The record, footer and error steps
 * build text in the shared output log and call Send, which writes it to context.asy; header text
 * stays buffered until the first of those calls. OperationStatement and the two resource handlers
 * sit on the source side: they set up parameters, execute the target, and route records to the
 * writer taken from the context. TraceLogger turns exceptions into log entries, and MapNode copies
 * attribute values between items by a parsed map string.
 */
#define TRACE
using System;

namespace App.Operations
{
    /// <summary>
    /// Writes records as {"items":[{...},{...}]}, wrapped as ({...}) when
    /// WebHelpers.ContainsText(Constants.a, context.aso) is true. Each record holds its attributes
    /// as members whose value is a string for one value or an array of strings otherwise.
    /// </summary>
    internal class JsonResponseWriter : FeedWriterBase, IFeedWriter
    {
        /// <summary>
        /// Set by WriteHeader when Constants.K is found and never reset, so exclusion then applies
        /// to every later record of this writer.
        /// </summary>
        private bool excludeRssAttributes = false;
        /// <summary>
        /// Empty before the first record and ",\n" after it, so every record after the first is
        /// preceded by a comma and newline inside the items array.
        /// </summary>
        private string separator = "";
        /// <summary>
        /// Pending text for the response; Send writes its contents and then calls sV(0) on it.
        /// JsonpDataWriter builds its output here as well.
        /// </summary>
        protected internal ExecutionLog output = new ExecutionLog();
        public JsonResponseWriter() { }
        /// <summary>
        /// JsonpDataWriter declares its own static ContentType, so the value a caller gets depends
        /// on which type it names.
        /// </summary>
        public static string ContentType = "application/json;charset=utf-8";

        /// <summary>
        /// Produces the comma-separated "name":value members of one record, without the surrounding
        /// braces. Names come from item.sa and are sorted before writing, so output order does not
        /// follow insertion order.
        /// </summary>
        private void WriteAttributes(InfoElement item)
        {
            ObjectList names = item.sa((string)null, false);
            if (names.ItemCount() > 0) { names.Sort(); }
            // Tracks whether a member has been written yet rather than using the loop index,
            // because skipped names would otherwise leave a leading comma.
            bool first = true;
            for (int index = 0; index < names.ItemCount(); index++)
            {
                string value = "";
                string name = (string)names.GetAt(index);
                AttributeDefinition definition = WebHelpers.ParseNameOnly(name);
                // A name is written only when ParseNameOnly returns non-null and either
                // definition.E is null, E is not "rss", or exclusion is off. For example
                // "rss:title" is only dropped once WriteHeader has turned exclusion on.
                if (definition != null && (definition.E == null || !definition.E.Equals("rss") || !excludeRssAttributes))
                {
                    ObjectList values = item.sj(name, true);
                    // Exactly one value gives a JSON string; zero values take the else branch and
                    // give [], and two or more give ["a","b"].
                    if (values.ItemCount() == 1)
                    {
                        value = "\"" + this.EscapeJson((string)values.GetAt(0)) + "\"";
                    }
                    else
                    {
                        value = "[";
                        for (int position = 0; position < values.ItemCount(); position++)
                        {
                            if (position != 0) { value += ","; }
                            value += "\"";
                            value += this.EscapeJson((string)values.GetAt(position));
                            value += "\"";
                        }
                        value += "]";
                    }
                    // The comma goes before each member except the first one actually written.
                    if (!first) { output.sj(","); }
                    // Both name and value are escaped; a name a"b with the single value x becomes
                    // "a\"b":"x".
                    output.sj("\"" + this.EscapeJson(name) + "\":" + value);
                    first = false;
                }
            }
        }

        /// <summary>
        /// Wraps one record in braces after the current separator, then sets the separator and
        /// sends at once, so each record reaches the stream as it is written. Two records read
        /// {..},\n{..} inside the array.
        /// </summary>
        public virtual void WriteRecord(RequestContext context, InfoElement item) { output.sj(this.separator + "{"); this.WriteAttributes(item); output.sj("}"); this.separator = ",\n"; this.Send(context); }
        /// <summary>
        /// The extra ) matches the ( that WriteHeader emits under the same Constants.a test, so
        /// both calls must see the same context.aso state for the output to balance.
        /// </summary>
        public virtual void WriteFooter(RequestContext context) { if (WebHelpers.ContainsText(Constants.a, context.aso)) { output.sj("]})"); } else { output.sj("]}"); } this.Send(context); }
        /// <summary>
        /// Pushes all pending text out in one write. When context.asy is null nothing is written,
        /// but sV(0) is still called on the buffer. Any failure, including during byte conversion,
        /// is rethrown as an RSBException whose message carries the original error formatted by
        /// ExceptionFormatter.sM.
        /// </summary>
        protected internal void Send(RequestContext context)
        {
            try
            {
                byte[] bytes = NameComparer.su(output.ng());
                // Flushing after every write lets each record leave the stream without waiting for
                // the footer.
                if (context.asy != null) { context.asy.Write(bytes); context.asy.Flush(); }
                output.sV(0);
            }
            catch (System.Exception e) { throw new MelmeTro.RSBException("rsb:json_repsonse", "Unable to write JSON to the response." + "The write failed because of the following error." + ExceptionFormatter.sM(e)); }
        }
        /// <summary>
        /// Emits an error as another element of the items array,
        /// {"rsb:ecode":"&lt;code&gt;","rsb:emessage":"&lt;message&gt;"}, preceded by the current
        /// separator so it follows earlier records correctly. Code and message are both escaped.
        /// </summary>
        public virtual void WriteError(RequestContext context, MelmeTro.RSBException error) { output.sj(this.separator + "{"); ExecutionLog codeOutput = output; string[] parts = new string[5]; parts[0] = "\""; parts[1] = this.EscapeJson("rsb:ecode"); parts[2] = "\":\""; parts[3] = this.EscapeJson(error.GetCode()); parts[4] = "\","; codeOutput.sj(string.Concat(parts)); ExecutionLog messageOutput = output; parts = new string[5]; parts[0] = "\""; parts[1] = this.EscapeJson("rsb:emessage"); parts[2] = "\":\""; parts[3] = this.EscapeJson(error.GetMessage()); parts[4] = "\""; messageOutput.sj(string.Concat(parts)); output.sj("}"); this.Send(context); }
        /// <summary>
        /// Escapes quote, backslash, forward slash, newline, carriage return, tab, backspace (8)
        /// and form feed (12) with backslash sequences, and copies every other character unchanged.
        /// Null or empty input returns "". For example a/b"c becomes a\/b\"c.
        /// </summary>
        protected internal string EscapeJson(string text)
        {
            string escaped = "";
            if (text != null && text.Length > 0)
            {
                for (int index = 0; index < text.Length; index++)
                {
                    char c = text[index];
                    if (c == '"') { escaped += "\\\""; }
                    else if (c == '\n') { escaped += "\\n"; }
                    else if (c == '\r') { escaped += "\\r"; }
                    else if (c == '\t') { escaped += "\\t"; }
                    else if (c == 8) { escaped += "\\b"; }
                    else if (c == 12) { escaped += "\\f"; }
                    else if (c == '/') { escaped += "\\/"; }
                    else if (c == '\\') { escaped += "\\\\"; }
                    else { escaped = escaped + c; }
                }
            }
            return escaped;
        }

        /// <summary>
        /// Must run before any record: it decides rss exclusion, sets the download file name and
        /// emits the opening of the items array. The name is melmetro.json unless the InfoElement
        /// from context.sz() has rss:title, so a title News gives News.json. Content-Disposition is
        /// only set when context.sM(ContentHeaders.g) is non-null. Nothing is sent here.
        /// </summary>
        public virtual void WriteHeader(RequestContext context)
        {
            if (WebHelpers.ContainsText(Constants.K, context.aso)) { excludeRssAttributes = true; }
            string fileName = "melmetro.json"; InfoElement info = context.sz();
            string title = info.sV("rss:title"); if (title != null) { fileName = title + ".json"; }
            if (context.sM(ContentHeaders.g) != null) { context.sM(ContentHeaders.g).so("Content-Disposition", "attachment; filename=" + fileName); }
            if (WebHelpers.ContainsText(Constants.a, context.aso)) { output.sj("({\"items\":["); } else { output.sj("{\"items\":["); }
        }
    }

    /// <summary>
    /// Writes records as a callback call,
    /// name({"data":[[...],[...]],"columnnames":[...],"columntypes":[...]}), each record being an
    /// array of string values in columnNames order. Columns come from the operation's declared
    /// attributes or outputs and can grow while records arrive when a "*" column is declared.
    /// </summary>
    internal sealed class JsonpDataWriter : JsonResponseWriter, IFeedWriter
    {
        public InfoElement requestParams = null;
        private OperationService operation = null;
        /// <summary>
        /// Set by LoadColumns when a column named "*" is declared; each record then appends its
        /// unseen attribute names to columnNames.
        /// </summary>
        private bool includeAllColumns = false;
        /// <summary>
        /// Ordered column names; the same order drives record values and both footer lists.
        /// </summary>
        private ObjectList columnNames = new ObjectList();
        private ValueCollector columnTypes = new ValueCollector();
        /// <summary>
        /// Gives rows a leading comma after the first one; the base separator is never changed by
        /// this class.
        /// </summary>
        private bool isFirst = true;
        public JsonpDataWriter() { }
        public static string ContentType = "application/javascript";

        /// <summary>
        /// With "*" columns, new names from this item are appended first, so the column list only
        /// grows and earlier rows may hold fewer values than later ones. Columns [id,name] and an
        /// item with id 1 give ["1","&lt;name value&gt;"].
        /// </summary>
        public override void WriteRecord(RequestContext context, InfoElement item)
        {
            if (!this.isFirst) { output.sj(","); }
            output.sj("[");
            if (includeAllColumns)
            {
                ObjectList names = item.sa((string)null, false);
                for (int index = 0; index < names.ItemCount(); index++)
                {
                    if (!columnNames.Contains(names.ItemAt(index))) { columnNames.Add(names.ItemAt(index)); }
                }
            }
            for (int index = 0; index < columnNames.ItemCount(); index++)
            {
                if (index > 0) { output.sj(","); }
                // If item.sV returns null for a column, EscapeJson turns it into "" and the cell
                // is written as "".
                output.sj("\""); output.sj(this.EscapeJson(item.sV((string)columnNames.ItemAt(index)))); output.sj("\"");
            }
            output.sj("]"); this.isFirst = false; this.Send(context);
        }

        /// <summary>
        /// Resolves the operation, loads columns, then emits the callback name and ({"data":[. When
        /// context.aso.ahc.sz() is positive the operation comes from the ScriptNode returned by
        /// ahc.ng(); otherwise it is looked up in context.aso.ahd by the _opname parameter. If
        /// neither gives one, LoadColumns returns early and no columns are declared.
        /// </summary>
        public override void WriteHeader(RequestContext context)
        {
            // Must come before LoadColumns, which reads requestParams without a null check.
            if (requestParams == null) { requestParams = context.sz(); }
            if (context.aso.ahc.sz() > 0)
            {
                ScriptNode node = (ScriptNode)context.aso.ahc.ng();
                if (node != null) { operation = node.sB(); }
            }
            else
            {
                string operationName = requestParams.sK("_opname", false);
                if (operationName != null) { operation = (OperationService)context.aso.ahd.sj(operationName); }
            }
            // CallbackName filters context.aso.a, so the callback prefix holds only letters,
            // digits, _, $ and dots.
            this.LoadColumns(); output.sj(CallbackName(context.aso.a)); output.sj("({\"data\":[");
        }

        /// <summary>
        /// Closes the data array and adds columnnames and columntypes arrays of equal length, one
        /// entry per final column, then ends with ]}). Since columns can grow during records, both
        /// lists cover every column seen; for example ["id","name"] with ["int","string"] when only
        /// id had a declared type.
        /// </summary>
        public override void WriteFooter(RequestContext context)
        {
            output.sj("],"); output.sj("\"columnnames\":[");
            for (int index = 0; index < columnNames.ItemCount(); index++)
            {
                if (index > 0) { output.sj(","); }
                output.sj("\""); output.sj(this.EscapeJson(columnNames.ItemAt(index).ToString())); output.sj("\"");
            }
            output.sj("],\"columntypes\":[");
            for (int index = 0; index < columnNames.ItemCount(); index++)
            {
                if (index > 0) { output.sj(","); }
                string type = "string"; string name = (string)columnNames.ItemAt(index);
                if (columnTypes.ContainsKey((object)name)) { type = (string)columnTypes.sj(name); }
                output.sj("\""); output.sj(this.EscapeJson(type)); output.sj("\"");
            }
            output.sj("]})"); this.Send(context);
        }

        /// <summary>
        /// Puts the base error object inside its own callback call; the base method sends its part,
        /// then this call sends the closing parenthesis. The base separator stays "" here because
        /// the overriding WriteRecord never sets it.
        /// </summary>
        public override void WriteError(RequestContext context, MelmeTro.RSBException error) { output.sj(CallbackName(context.aso.a)); output.sj("("); base.WriteError(context, error); output.sj(")"); this.Send(context); }

        /// <summary>
        /// Keeps letters, digits, underscore, dollar and dot and drops everything else, so cb(1);x
        /// becomes cb1x. Null stays null and a name with no accepted character gives "".
        /// char.IsLetterOrDigit also accepts non-ASCII letters and digits.
        /// </summary>
        private static string CallbackName(string name)
        {
            if (name == null) { return null; }
            System.Text.StringBuilder builder = new System.Text.StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '.') { builder.Append(c); }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Builds columns from the operation's attributes when there are any, else its outputs,
        /// else none. Each attribute.t is lower-cased; "*" turns on includeAllColumns instead of
        /// becoming a column, and a non-empty attribute.L records the column's type.
        /// </summary>
        private void LoadColumns()
        {
            if (operation == null) { return; }
            ObjectList columns = new ObjectList();
            if (operation.attributes != null && operation.attributes.ItemCount() > 0) { columns = operation.attributes; }
            else if (operation.outputs != null) { columns = operation.outputs; }
            for (int index = 0; index < columns.ItemCount(); index++)
            {
                OperationAttribute attribute = (OperationAttribute)columns.ItemAt(index);
                string name = attribute.t.ToLower();
                if (name.Equals("*")) { includeAllColumns = true; }
                else
                {
                    columnNames.Add((object)name);
                    if (attribute.L != null && attribute.L.Length > 0) { columnTypes.sQ(name, attribute.L); }
                }
            }
            // Only reached with a non-null operation. When the first element of requestParams.sC()
            // has prov:*@type attributes, these replace the column names entirely.
            if (requestParams.sC().ItemCount() > 0)
            {
                InfoElement first = (InfoElement)requestParams.sC().GetAt(0);
                ObjectList typeNames = first.so("prov:*@type");
                if (typeNames.ItemCount() > 0)
                {
                    // Clearing drops the operation-derived names but keeps includeAllColumns and
                    // the types already collected.
                    columnNames.Clear();
                    for (int index = 0; index < typeNames.ItemCount(); index++)
                    {
                        string typeName = (string)typeNames.GetAt(index);
                        // The column name is what ReadModeOptions.M returns for typeName with
                        // offset 5 and length typeName.Length - 5.
                        string name = ReadModeOptions.M(typeName, 5, typeName.Length - 5);
                        columnNames.Add((object)name);
                        // A type declared by the operation wins over the prov:*@type value for the
                        // same column.
                        if (!columnTypes.ContainsKey((object)name)) { columnTypes.sQ(name, first.sV(typeName)); }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps an element's keyword to its directive class and stores the result on element.cme;
    /// aliases such as select/switch, equal/equals and exist/exists/notnull share one class.
    /// </summary>
    internal sealed class KeywordNodeFactory
    {
        /// <summary>
        /// Returns null when element.cme is already set, so each element is built once and callers
        /// needing the directive must read element.cme. Names from element.ng() without the rsb:
        /// prefix are rejected before any keyword comparison.
        /// </summary>
        public static IDirective CreateNode(Element element)
        {
            IDirective directive = null;
            string keyword = element.nn();
            if (element.cme != null) { return null; }
            if (!element.ng().StartsWith("rsb:"))
            {
                throw new ScriptException("rsb:parse", "Could not recognize the keyword '" + element.ng() + "'. " + "Please verify the keyword name.", element);
            }
            // Keywords are compared one branch at a time; anything not listed falls to the final
            // else and raises the same parse error, quoting element.nn() rather than element.ng().
            if (ReadModeOptions.su(keyword, "info")) { directive = new Vs(element); }
            else if (ReadModeOptions.su(keyword, "set")) { directive = new MV(element); }
            else if (ReadModeOptions.su(keyword, "call")) { directive = new Kg(element); }
            else if (ReadModeOptions.su(keyword, "check")) { directive = new aw(element); }
            else if (ReadModeOptions.su(keyword, "enum")) { directive = new at(element); }
            else if (ReadModeOptions.su(keyword, "first")) { directive = new ao(element); }
            else if (ReadModeOptions.su(keyword, "last")) { directive = new LastNode(element); }
            else if (ReadModeOptions.su(keyword, "unset")) { directive = new Mr(element); }
            else if (ReadModeOptions.su(keyword, "restrict")) { directive = new Mt(element); }
            else if (ReadModeOptions.su(keyword, "include")) { directive = new ay(element); }
            else if (ReadModeOptions.su(keyword, "map")) { directive = new MapNode(element); }
            else if (ReadModeOptions.su(keyword, "cache")) { directive = new CacheDirective(element); }
            else if (ReadModeOptions.su(keyword, "select") || ReadModeOptions.su(keyword, "switch")) { directive = new Ma(element); }
            else if (ReadModeOptions.su(keyword, "case")) { directive = new Mj(element); }
            else if (ReadModeOptions.su(keyword, "render")) { directive = new Mn(element); }
            else if (ReadModeOptions.su(keyword, "else")) { directive = new ag(element); }
            else if (ReadModeOptions.su(keyword, "equal") || ReadModeOptions.su(keyword, "equals")) { directive = new aC(element); }
            else if (ReadModeOptions.su(keyword, "exist") || ReadModeOptions.su(keyword, "exists") || ReadModeOptions.su(keyword, "notnull")) { directive = new aB(element); }
            else if (ReadModeOptions.su(keyword, "notexist") || ReadModeOptions.su(keyword, "notexists") || ReadModeOptions.su(keyword, "null")) { directive = new aP(element); }
            else if (ReadModeOptions.su(keyword, "notequal") || ReadModeOptions.su(keyword, "notequals")) { directive = new aF(element); }
            else if (ReadModeOptions.su(keyword, "throw")) { directive = new Mo(element); }
            else if (ReadModeOptions.su(keyword, "finally")) { directive = new aM(element); }
            else if (ReadModeOptions.su(keyword, "pipe")) { directive = new VD(element); }
            else if (ReadModeOptions.su(keyword, "try")) { directive = new MH(element); }
            else if (ReadModeOptions.su(keyword, "print")) { directive = new Vz(element); }
            else if (ReadModeOptions.su(keyword, "catch")) { directive = new Ks(element); }
            else if (ReadModeOptions.su(keyword, "break")) { directive = new BreakDirective(element); }
            else if (ReadModeOptions.su(keyword, "push")) { directive = new Ms(element); }
            else if (ReadModeOptions.su(keyword, "match")) { directive = new VQ(element); }
            else if (ReadModeOptions.su(keyword, "continue")) { directive = new Kj(element); }
            else if (ReadModeOptions.su(keyword, "default")) { directive = new MK(element); }
            else if (ReadModeOptions.su(keyword, "script")) { directive = new ScriptNode(element); }
            else if (ReadModeOptions.su(keyword, "sign")) { directive = new MM(element); }
            else if (ReadModeOptions.su(keyword, "connector")) { directive = new ScriptElement(element); }
            else if (ReadModeOptions.su(keyword, "import")) { directive = new aD(element); }
            else { throw new ScriptException("rsb:parse", "Could not recognize the keyword '" + keyword + "'. " + "Please verify the keyword name.", element); }
            // Stored before the hook below, so the IPostProcessor on element.nt() can already read
            // this directive through element.cme when y is called.
            element.cme = directive;
            if (element.nt() != null && element.nt().cme is IPostProcessor) { ((IPostProcessor)element.nt().cme).y(element); }
            return directive;
        }
    }

    /// <summary>
    /// Directive for rsb:last; it is accepted only when the directive of element.nt() is Kg or at,
    /// the classes the factory builds for call and enum, and only with no attributes.
    /// </summary>
    internal sealed class LastNode : IDirective
    {
        private Element element;
        public LastNode(Element element)
        {
            // Builds the directive of element.nt() first so its cme is set before the type check;
            // if it was built earlier, CreateNode returns null but cme stays in place.
            this.element = element; KeywordNodeFactory.CreateNode(this.element.nt());
            if (!(this.element.nt().cme is Kg || this.element.nt().cme is at)) { throw new ScriptException("rsb:last", "rsb:last can only be within rsb:call or rsb:enum.", this.element); }
            if (!(element.clt == null || element.clt.ItemCount() == 0)) { throw new ScriptException("rsb:last", "rsb:last should not have any attributes.", this.element); }
        }
        /// <summary>
        /// Calls context.sD() and context.ng with element.cma, then executes each child's directive
        /// in order; children whose cme is null are skipped.
        /// </summary>
        public void Execute(RequestContext context)
        {
            context.sD(); context.ng(this.element.cma);
            ObjectList children = this.element.nj(); ObjectEnumerator enumerator = children.CreateReader();
            while (enumerator.HasNext())
            {
                Element child = (Element)enumerator.Next(); IDirective directive = (IDirective)child.cme;
                if (directive != null) { directive.Execute(context); }
            }
        }

        /// <summary>
        /// Concatenates the text of each child directive in order and returns "" when there are
        /// none.
        /// </summary>
        public string GetText()
        {
            string text = ""; ObjectList children = this.element.nj(); ObjectEnumerator enumerator = children.CreateReader();
            while (enumerator.HasNext())
            {
                Element child = (Element)enumerator.Next(); IDirective directive = (IDirective)child.cme;
                if (directive != null) { text = text + directive.GetText(); }
            }
            return text;
        }
    }
    /// <summary>
    /// Runs a named operation from a query-style statement: ParseQueryString yields the operation
    /// name and its parameters. Script operations run inside a scope pushed on the context; other
    /// operations get an input item built by OperationService.
    /// </summary>
    internal sealed class OperationStatement : IFeedSource
    {
        private string operationName;
        private MelmeTro.RSBOperation operation;
        private string statement = "";
        private string tail = "";
        private InfoElement parameters = new InfoElement();
        private OperationService service = null;
        public OperationStatement(string statement) { this.statement = statement;
            // These constructor parameters are replaced on each Run, which reparses the statement
            // with its tail.
            string[] nameParts = new string[1]; WebHelpers.ParseQueryString(statement, parameters, nameParts); this.operationName = nameParts[0]; }

        /// <summary>
        /// Creates and caches the OperationService on first call, initialised from operation.Info()
        /// when that is non-null; Run shares the same cached object.
        /// </summary>
        public OperationService GetOperation(RequestContext context)
        {
            if (service == null)
            {
                service = new OperationService(this.operationName); operation = context.sI(this.operationName);
                string info = operation.Info(); if (info != null) { service.Initialize(info); }
            }
            return service;
        }

        /// <summary>
        /// The tail is concatenated to the statement before parsing in Run, so it can add
        /// parameters.
        /// </summary>
        public void SetTailText(string tail) { this.tail = tail; }
        /// <summary>
        /// Looks the operation up again and reparses statement plus tail on every call, so a
        /// changed tail takes effect.
        /// </summary>
        public void Run(RequestContext context, bool s)
        {
            operation = context.sI(this.operationName); parameters = new InfoElement(); WebHelpers.ParseQueryString(this.statement + this.tail, parameters, null);
            // For script operations, context.nt() is passed to parameters.z and the result to
            // context.sB; context.na() in finally runs even when ExecuteWithContext throws.
            if ((object)operation is ScriptOperation)
            {
                ScriptOperation scriptOperation = (ScriptOperation)(object)operation; parameters.z(context.nt());
                try { context.sB(parameters); scriptOperation.ExecuteWithContext(context, s); } finally { context.na(); }
                return;
            }
            // Same lazy initialisation as GetOperation.
            if (service == null) { service = new OperationService(this.operationName); string info = operation.Info(); if (info != null) { service.Initialize(info); } }
            // When context.aso.E equals Constants.F the service handles the request itself and the
            // operation is not executed here.
            if (context.aso.E != null && context.aso.E.Equals(Constants.F)) { service.ProcessRequest(context); return; }
            // For services that are not strict, the raw parameters are also passed to input.z
            // after BuildInfoItem.
            parameters.z(context.nt()); InfoElement input = service.BuildInfoItem(parameters, context); if (!service.IsStrict) { input.z(parameters); }
            ContextItem inputItem = new ContextItem(input); ContextItem outputItem = new ContextItem(context.nj()); ContextItem requestItem = new ContextItem(context.nL()); InfoElement requestInfo = context.nL(); NamespaceDeclaration declaration = new NamespaceDeclaration(); ObjectList namespaceUris = service.GetNamespaceUris(); ObjectList namespacePrefixes = service.GetNamespacePrefixes();
            // A positive namespace cursor hands the current prefix to the output item; the finally
            // block later calls context.nj().sn with the same cursor.
            if (service.GetNamespaceCursor() > 0) { outputItem.sj(service.GetCurrentPrefix()); }
            try
            {
                try
                {
                    // _path is set only around Exec; the finally block resets it with a null list,
                    // whether Exec succeeds or throws.
                    requestInfo.sH("_path", (string)context.atb.ng());
                    operation.Exec(new ContextProvider(context, inputItem, outputItem, requestItem, context.nE()));
                }
                catch (System.Exception ex)
                {
                    // ScriptException and Ko pass through unchanged. An RSBException keeps a
                    // non-empty code; with an empty code it is re-raised under a code made from
                    // the operation name by ToNamespacedKey. Any other exception becomes an
                    // RSBException with that code, its message and its stack trace.
                    if ((object)ex is ScriptException) { throw (ScriptException)(object)ex; }
                    if ((object)ex is Ko) { throw (Ko)(object)ex; }
                    if ((object)ex is MelmeTro.RSBException)
                    {
                        MelmeTro.RSBException error = (MelmeTro.RSBException)(object)ex;
                        if (!(error.GetCode() != null && error.GetCode().Length != 0)) { throw new MelmeTro.RSBException(WebHelpers.ToNamespacedKey(this.operationName), error.GetMessage(), error.GetDetails()); }
                        throw error;
                    }
                    throw new MelmeTro.RSBException(WebHelpers.ToNamespacedKey(this.operationName), ex.Message, ex.StackTrace);
                }
            }
            finally { requestInfo.sH("_path", (ObjectList)null); context.nj().sn(service.GetNamespaceCursor()); }
        }
    }

    /// <summary>
    /// Runs a script resource as a nested request: Execute builds a child context whose writer is
    /// this handler, so each record the script writes returns through WriteRecord and is forwarded
    /// to the caller's writer. When caching applies, records are also collected and saved after the
    /// script finishes.
    /// </summary>
    internal class ResourceHandler : IFeedSource, IFeedWriter
    {
        /// <summary>
        /// Slot 0 receives the resource name and slot 1 a value that Execute assigns to child.aso.s
        /// when non-null.
        /// </summary>
        private string[] nameParts = new string[2];
        private IFeedWriter writer = null;
        private RequestContext callerContext = null;
        private InfoElement callerParams = null;
        private InfoElement requestInfo = null;
        private InfoElement outputItem = null;
        /// <summary>
        /// Set once any record is forwarded; Execute then calls callerContext.nV() in its finally
        /// block.
        /// </summary>
        private bool wroteRecords = false;
        private string resourcePath = "";
        /// <summary>
        /// Cache rows: the request info first, then one entry per record; empty means nothing is
        /// saved.
        /// </summary>
        protected internal ObjectList results = new ObjectList();
        protected internal InfoElement parameters = new InfoElement();
        protected internal ResourceLoader resourceLoader;
        public ResourceHandler(string path) { bool embedded = false;
            if (path.StartsWith("resource://")) { resourcePath = ReadModeOptions.sI(path, "resource://".Length); embedded = true; } else if (path.StartsWith("jar://")) { resourcePath = ReadModeOptions.sI(path, "jar://".Length); embedded = true; } else { resourcePath = path; }
            WebHelpers.ParseQueryString(resourcePath, this.parameters, this.nameParts); if (!embedded) { resourceLoader = new ResourceLoader(this.nameParts[0]);
                resourceLoader.sP(); } else { resourceLoader = new ResourceLoader((string)null); resourceLoader.g(null, this.nameParts[0], WebHelpers.LookupResource(this.nameParts[0]), null, null); } }

        /// <summary>
        /// Rebuilds parameters from the resource path plus the tail; nameParts is not passed, so
        /// the name parsed in the constructor stays.
        /// </summary>
        public void SetTailText(string tail) { this.parameters = new InfoElement(); WebHelpers.ParseQueryString(resourcePath + tail, this.parameters, null); }
        /// <summary>
        /// Captures the caller's output item, parameters, writer and request info before building
        /// the child, because WriteRecord uses them later. The loader's aqe goes to
        /// callerContext.aso.ahc.sj and sy is called in finally, so the pair brackets the script
        /// run. With s true the streams are handed to the child and copied back afterward.
        /// </summary>
        public virtual void Execute(RequestContext context, bool s)
        {
            StreamAdapter outputStream = null; StreamAdapter inputStream = null; this.outputItem = context.nj(); callerParams = context.nt(); writer = context.nE(); this.requestInfo = context.nL(); callerContext = context; callerContext.aso.ahc.sj(resourceLoader.aqe);
            if (s) { outputStream = context.asy; inputStream = context.nH(); }
            RequestContext child = callerContext.K(this, outputStream, inputStream); child.aso = callerContext.aso; child.asr.sQ(RequestContext.E, this.requestInfo);
            // Copies each key listed in aso.ahe from the caller's asr to the child's, skipping
            // null values.
            for (int index = 0; index < child.aso.ahe.ItemCount(); index++)
            {
                string key = (string)callerContext.aso.ahe.ItemAt(index);
                if (callerContext.asr.sj(key) != null) { child.asr.sQ(key, callerContext.asr.sj(key)); }
            }
            child.nV();
            child.sD(this.requestInfo); if (this.nameParts[1] != null) { child.aso.s = this.nameParts[1]; }
            // The resource's own parameters are passed to childParams.z first, then the caller's.
            InfoElement childParams = child.sH(RequestContext.n); childParams.z(this.parameters); childParams.z(callerParams); child.no(); child.asv = context.asv; results = new ObjectList();
            // SaveCache only runs when at least one record was collected while caching applied.
            try { resourceLoader.sL(child); if (!(results == null || !(results.ItemCount() > 0))) { resourceLoader.aqe.sw().SaveCache(context, results); } } finally { if (wroteRecords) { callerContext.nV(); } callerContext.aso.ahc.sy(); if (s) { context.asy = child.asy; context.ns(child.nH()); } }
        }
        /// <summary>
        /// Called by the child script for each record: the item goes into the caller's output item,
        /// the request info is merged into the current info unless both are the same object, and
        /// the caller's writer gets the record in the caller context. outputItem.sg(null) runs
        /// before and after.
        /// </summary>
        public virtual void WriteRecord(RequestContext context, InfoElement item)
        {
            this.outputItem.sg((string)null); this.outputItem.sE(item, false); InfoElement current = context.sz(); InfoElement request = context.nL(); if ((object)current != (object)request) { current.z(request); }
            callerContext.sD(current); wroteRecords = true; writer.WriteRecord(callerContext, this.outputItem); this.outputItem.sg((string)null);
            if (!(resourceLoader.aqe == null || resourceLoader.aqe.sw() == null))
            {
                CacheDirective cache = resourceLoader.aqe.sw();
                // Collects only when the cache directive allows caching and is not already cached;
                // the first entry holds the request info so SaveCache receives it ahead of the
                // records.
                if (!(cache.IsCached() || !cache.allowCaching))
                {
                    if (results.ItemCount() == 0) { results.Add((object)InfoElement.sr(this.requestInfo, false)); }
                    results.Add((object)InfoElement.sr(item, false));
                }
            }
        }

        public OperationService GetResult(RequestContext context) { OperationService service = resourceLoader.aqe.sB(); return service; }
    }
    /// <summary>
    /// Runs the resource in the caller's own context instead of a child: it installs itself as the
    /// writer, forwards each record to the writer that was there before, and collects cache rows
    /// the same way as its base.
    /// </summary>
    internal sealed class DirectResourceHandler : ResourceHandler
    {
        private int recordCount = 0;
        private IFeedWriter previousWriter = null;
        public DirectResourceHandler(string path) : base(path) { }

        public override void Execute(RequestContext context, bool s)
        {
            context.aso.ahc.sj(resourceLoader.aqe); InfoElement childParams = context.sH(RequestContext.n); childParams.z(this.parameters); results = new ObjectList();
            // previousWriter is read before sC(this) replaces the writer; context.nK() and
            // aso.ahc.sy() in finally run even when the script throws.
            try { previousWriter = context.nE(); context.sC(this); resourceLoader.sL(context); if (!(results == null || !(results.ItemCount() > 0))) { resourceLoader.aqe.sw().SaveCache(context, results); } } finally { context.nK(); context.aso.ahc.sy(); }
        }
        public override void WriteRecord(RequestContext context, InfoElement item)
        {
            this.recordCount++;
            // When no writer was installed before, records are only collected for the cache.
            if (previousWriter != null) { previousWriter.WriteRecord(context, item); }
            if (!(resourceLoader.aqe == null || resourceLoader.aqe.sw() == null))
            {
                CacheDirective cache = resourceLoader.aqe.sw();
                if (!(cache.IsCached() || !cache.allowCaching))
                {
                    if (results.ItemCount() == 0) { results.Add((object)InfoElement.sr(context.nL(), false)); }
                    results.Add((object)InfoElement.sr(item, false));
                }
            }
        }
    }
    /// <summary>
    /// Turns errors and messages into entries with script, type, message and timestamp fields,
    /// handing each to the Logger when one is set and to System.Diagnostics.Trace.
    /// </summary>
    internal sealed class TraceLogger
    {
        public static string LogFormat = LogFormats.g;
        private Logger logger = null;
        internal TraceLogger(Logger logger) { this.logger = logger; }
        public void LogError(string message, System.Exception error) { this.Log("", message, error); }
        /// <summary>
        /// Errors of type KH are skipped entirely, even with a message. A ScriptException adds
        /// code, message and details; an RSBException adds code and message; anything else adds the
        /// formatted exception. Message Failed with a ScriptException of code rsb:map and message
        /// Bad gives "Failed \nrsb:map: Bad \n" plus details.
        /// </summary>
        public void Log(string script, string message, System.Exception error)
        {
            string text = "";
            if (message != null) { text = text + message + " \n"; }
            if (!((object)error is KH))
            {
                if ((object)error is ScriptException)
                {
                    ScriptException scriptError = (ScriptException)(object)error;
                    string[] parts = new string[6]; parts[0] = text; parts[1] = scriptError.GetCode(); parts[2] = ": "; parts[3] = scriptError.GetMessage(); parts[4] = " \n"; parts[5] = scriptError.GetDetails(); text = string.Concat(parts);
                }
                else if ((object)error is MelmeTro.RSBException)
                {
                    MelmeTro.RSBException rsbError = (MelmeTro.RSBException)(object)error; text = text + rsbError.GetCode() + ": " + rsbError.GetMessage();
                }
                else { text += ExceptionFormatter.sM(error); }
                this.WriteTrace(script, "error", text);
            }
        }

        /// <summary>
        /// Null or empty messages are ignored. When script names an existing file, the result of
        /// StripAppPath gets forward slashes and a ~ prefix: /views/a.rsb becomes ~/views/a.rsb,
        /// and views/a.rsb becomes ~/views/a.rsb too.
        /// </summary>
        public void WriteTrace(string script, string type, string message)
        {
            if (!(message != null && message.Length > 0)) { return; }
            if (new FileEntry(script).Exists()) { script = WebHelpers.StripAppPath(script); script = script.Replace("\\", "/"); if (script.StartsWith("/")) { script = "~" + script; } if (!script.StartsWith("~")) { script = "~/" + script; } }
            InfoElement entry = new InfoElement();
            entry.sH("script", script); entry.sH("type", type); entry.sH("message", message); entry.sH("timestamp", Timestamp());
            if (logger != null) { logger.a("log", entry, null); }
            // Trace.WriteLine is compiled in because TRACE is defined at the top of the file; type
            // serves as the category.
            System.Diagnostics.Trace.WriteLine(message, type);
        }
        /// <summary>
        /// The pattern gives date, time to milliseconds and the zone offset.
        /// </summary>
        public static string Timestamp() { string stamp = new ry().sB("yyyy-MM-dd'T'HH:mm:ss.fff zzzz");
            return stamp; }
    }

    /// <summary>
    /// rsb:map directive: copies values from the input item named by from to the output item named
    /// by to, following a map string of target and source name pairs.
    /// </summary>
    internal sealed class MapNode : IDirective
    {
        private CacheValue fromValue;
        private CacheValue mapValue;
        private Element element;
        private CacheValue toValue;
        internal InfoElement inputItem = null;
        internal ValueCollector mappings = null;
        internal string mapSpec = null;
        internal InfoElement outputItem = null;
        /// <summary>
        /// Accepts from or any name starting with in, to or any name starting with out, and map;
        /// any other attribute is a parse error, and all three values are required.
        /// </summary>
        public MapNode(Element element)
        {
            this.element = element;
            ObjectEnumerator enumerator = this.element.clt.CreateReader();
            while (enumerator.HasNext())
            {
                NameValueItem attribute = (NameValueItem)enumerator.Next();
                string name = attribute.ng();
                string value = attribute.nn();
                if (name.Equals("from") || name.StartsWith("in")) { this.fromValue = new CacheValue(value, this.element); }
                else if (name.Equals("to") || name.StartsWith("out")) { this.toValue = new CacheValue(value, this.element); }
                else if (name.Equals("map")) { this.mapValue = new CacheValue(value, this.element); }
                else { throw new ScriptException("rsb:map", "Unknown attribute \"" + name + "\".", this.element); }
            }
            if (!(this.fromValue != null && this.toValue != null && this.mapValue != null)) { throw new ScriptException("rsb:map", "The \"from\", \"to\" and \"map\" attributes must be specified.", this.element); }
        }

        /// <summary>
        /// Every value of source is passed to outputItem.so under target#n with n counting from 1,
        /// so values [x,y] with target b:v give b:v#1 and b:v#2.
        /// </summary>
        private void CopyValues(string source, string target, InfoElement from, InfoElement to)
        {
            ObjectList values = from.sj(source, true);
            if (values != null)
            {
                for (int index = 0; index < values.ItemCount(); index++)
                {
                    outputItem.so(target + "#" + (index + 1), (string)values.GetAt(index));
                }
            }
        }
        /// <summary>
        /// A missing input item raises a ScriptException. The map string is parsed only on the
        /// first run or when mapValue.sD() is true; otherwise the mappings from the last parse are
        /// reused.
        /// </summary>
        public void Execute(RequestContext context)
        {
            context.sD(); context.ng(element.cma); inputItem = context.sM(this.fromValue.sj(context));
            if (inputItem == null) { throw new ScriptException("rsb:map", "The input item " + this.fromValue.sj(context) + " could not be found.", element); }
            outputItem = context.so(this.toValue.sj(context));
            if (mapSpec == null || this.mapValue.sD())
            {
                mapSpec = this.mapValue.sj(context); mappings = new ValueCollector(); string target = null; string token = "";
                // Tokens alternate target then source. Letters, digits, :, @, #, _ and * build a
                // token and any other character ends it, so "out:a -> in:b" maps target out:a from
                // source in:b.
                int expectTarget = 1; int expectSource = 2; int state = expectTarget;
                for (int index = 0; index < mapSpec.Length; index++)
                {
                    char c = mapSpec[index];
                    bool isSeparator;
                    if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == ':' || c == '@' || c == '#' || c == '_') { isSeparator = false; }
                    else { isSeparator = !(c == '*'); }
                    if (!isSeparator) { token = token + c; }
                    else if (!token.Equals(""))
                    {
                        if (state == expectTarget) { state = expectSource; target = token.ToString(); token = ""; }
                        else { state = expectTarget; mappings.sQ(target, token); token = ""; }
                    }
                }
                // A leftover token must be a source; a string ending after a target leaves state
                // on expectSource and is rejected.
                if (!token.Equals("")) { if (state != expectSource) { throw new ScriptException("rsb:map", "Invalid map string.", element); } mappings.sQ(target, token); }
                else { if (state == expectSource) { throw new ScriptException("rsb:map", "Invalid map string.", element); } }
            }
            // Once a mapping with * in its source has been handled, any further mapping raises an
            // error.
            bool aggregate = false; ObjectEnumerator keys = mappings.sz();
            while (keys.HasNext())
            {
                if (aggregate) { throw new ScriptException("rsb:map", "The map can have only one mapping if an aggregate " + "map (foo:* -> bar:*) is used.", element); }
                // A * only in the target falls through to a plain copy under the literal name.
                string targetName = (string)keys.Next(); string sourceName = (string)mappings.sj(targetName); int targetStar = targetName.IndexOf("*"); int sourceStar = sourceName.IndexOf("*");
                if (sourceStar != -1)
                {
                    aggregate = true;
                    if (targetStar == -1) { throw new ScriptException("rsb:map", "If the source maps to more than one attribute, the " + "destination cannot be a single attribute.", element); }
                    ObjectList sourceNames = inputItem.so(sourceName);
                    for (int index = 0; index < sourceNames.ItemCount(); index++)
                    {
                        // The new name joins ReadModeOptions.M of targetName with 0 and
                        // targetStar, and ReadModeOptions.sI of the matched name with sourceStar.
                        string newName = ""; newName = newName + ReadModeOptions.M(targetName, 0, targetStar); string name = (string)sourceNames.GetAt(index); newName = newName + ReadModeOptions.sI(name, sourceStar); this.CopyValues(name, newName, inputItem, outputItem);
                    }
                }
                else { this.CopyValues(sourceName, targetName, inputItem, outputItem); }
            }
        }
        /// <summary>
        /// Maps produce no text, so this always returns "".
        /// </summary>
        public string GetText() { string text = ""; return text; }
    }
}
