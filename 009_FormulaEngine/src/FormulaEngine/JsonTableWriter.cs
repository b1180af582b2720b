/*
 * Writes feed records as a JSONP table: the callback name wraps an object whose "data" holds one
 * array of string values per record, followed by "columnnames" and "columntypes". WriteStart finds
 * the operation for the request, builds the column list and types from it, and opens the payload.
 * WriteRecord appends rows in column order and flushes each one, and WriteEnd closes the data
 * array and writes the names and types. The column list is shared state: WriteStart fills it, and
 * with a "*" column WriteRecord keeps extending it as new attribute names appear.
 */
namespace FormulaEngine {
    using System;
    using System.Resources;
    using MelmeTro;
    using System.Security.Cryptography;

    internal sealed class JsonTableWriter: JsonWriter, FeedWriterBase, IFeedHost {
        public static String JavaScriptContentType = "application/javascript";
        /// <summary>
        /// Request item whose "_opname" value and first child drive column selection; WriteStart
        /// takes it from the context when it was not set beforehand.
        /// </summary>
        public AttributeItem RequestParams = null;

        private OperationInfo operation = null;
        /// <summary>
        /// Set by a "*" column; makes every record add its unseen attribute names to the columns.
        /// </summary>
        private bool allColumns = false;
        private ObjectList3 columns = new ObjectList3();
        /// <summary>
        /// Maps a column name to its type text; columns without an entry are reported as "string".
        /// </summary>
        private ObjectTable columnTypes = new ObjectTable();


        private bool firstRow = true;
        public override void WriteRecord(FeedContext context, AttributeItem item) {
            int i;

            bool cond = this.firstRow;
            if (!cond) {
                this.output.Append(",");
            }

            this.output.Append("[");

            cond = !this.allColumns;
            if (!cond) {
                // see all selectable fields
                ObjectList3 names = item.ListAttributeNames(null, false);
                // With "*" the columns grow as records arrive, so earlier rows can hold fewer
                // values than later ones and than the final columnnames list. Example: records {a}
                // then {a,b} give ["va"] then ["va","vb"].
                for (i = 0; i < names.CountItems(); i++) {
                    cond = !columns.Contains(names.GetItem(i));
                    if (!cond)
                        continue;

                    this.columns.Add(names.GetItem(i));
                }
            }

            for (i = 0; i < this.columns.CountItems(); i++) {
                cond = i <= 0;
                if (!cond) {
                    this.output.Append(",");
                }
                this.output.Append("\"");

                // Every value is written as a JSON string, whatever its column type.
                this.output.Append(EscapeJson(item.GetValue((string) this.columns.GetItem(i))));
                this.output.Append("\"");
            }

            output.Append("]");
            this.firstRow = false;

            this.Flush(context);
        }

        public override void WriteStart(FeedContext context) {
            bool cond = this.RequestParams != null;
            if (!cond) {
                this.RequestParams = context.PopItem();
            }

            // The operation comes from the script on top of the script stack; only when the stack
            // is empty is it looked up by the request's "_opname" value. If neither source yields
            // an operation, BuildColumns adds nothing and the columns stay empty.
            bool empty = context.OutputOptions.ScriptStack.GetCount() <= 0;
            if (!empty) {
                ScriptElement script = (ScriptElement) context.OutputOptions.ScriptStack.Peek();
                bool missing = script == null;
                if (!missing) {
                    this.operation = script.GetOperation();
                }
            }
            else {
                String name = this.RequestParams.FindFirstValue("_opname", false);
                bool unnamed = name == null;
                if (!unnamed) {
                    this.operation = (OperationInfo) context.OutputOptions.Operations.Lookup(name);
                }
            }

            BuildColumns();
         
            // The callback name is reduced to letters, digits, '_', '$' and '.' before it prefixes
            // the payload.
            this.output.Append(CallbackIdentifier(context.OutputOptions.CallbackName));
            this.output.Append("({\"data\":[");
        }

        public override void WriteEnd(FeedContext context) {
            this.output.Append("],");
            this.output.Append("\"columnnames\":[");
            int i = 0;
            while (i < this.columns.CountItems()) {
                bool first = i <= 0;
                if (!first) {
                    this.output.Append(",");
                }

                this.output.Append("\"");
                this.output.Append(EscapeJson(this.columns.GetItem(i).ToString()));
                this.output.Append("\"");

                i++;
            }

            output.Append("],\"columntypes\":[");
            i = 0;
            while (i < this.columns.CountItems()) {
                bool first = i <= 0;
                if (!first) {
                    this.output.Append(",");
                }

                String type = "string";

                String column = (String) this.columns.GetItem(i);
                bool unknown = !this.columnTypes.ContainsKey(column);
                if (!unknown) {
                    type = (String) this.columnTypes.Lookup(column);
                }

                this.output.Append("\"");
                this.output.Append(EscapeJson(type));
                this.output.Append("\"");

                i++;
            }
            // Closes the columntypes array, the object and the callback call opened in WriteStart.
            this.output.Append("]})");

            this.Flush(context);
        }

        public override void WriteError(FeedContext context, RSBException error) {
            this.output.Append(CallbackIdentifier(context.OutputOptions.CallbackName));
            this.output.Append("(");
            // The base class writes the error object, which is wrapped here in the callback call.
            base.WriteError(context, error);
            this.output.Append(")");

            this.Flush(context);
        }

        /// <summary>
        /// Keeps only letters, digits, '_', '$' and '.'; null is returned as null. Example:
        /// "cb(1);x" becomes "cb1x".
        /// </summary>
        private static String CallbackIdentifier(String name) {
            if (name == null) {
                return name;
            }

            System.Text.StringBuilder result = new System.Text.StringBuilder(name.Length);
            foreach (char c in name) {
                if (Char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '.') {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        private void BuildColumns() {
            if (this.operation == null) {
                return;
            }

            int i;

            ObjectList3 attributes = new ObjectList3();
            // Data attributes win when they are present and non-empty; output attributes are the
            // fallback, and with neither the list stays empty.
            bool empty = this.operation.dataAttributes == null || !(this.operation.dataAttributes.CountItems() > 0);
            if (!empty) {
                attributes = this.operation.dataAttributes;
            } else {
                bool missing = this.operation.outputAttributes == null;
                if (!missing) {
                    attributes = this.operation.outputAttributes;
                }
            }
            for  (i = 0; i < attributes.CountItems(); i++) {
                ProviderState column = ((ProviderState) attributes.GetItem(i));

                // Names are lowercased; "*" sets the all-columns flag and is not itself added as a
                // column.
                String name = (String)((ProviderState)attributes.GetItem(i)).ColumnName.ToLower();
                if (name.Equals("*")) {
                    this.allColumns = true;
                    continue;
                }

                this.columns.Add(name);
                if (column.ColumnType != null && column.ColumnType.Length > 0) {
                    this.columnTypes.Exchange((string) name, (String) column.ColumnType);
                }
            }

            // When the request's first child carries "prov:*@type" values, they replace the column
            // list built above. Types already known from the operation are kept, and the child's
            // values fill in the rest. The all-columns flag set above is not cleared.
            if (this.RequestParams.GetChildItems().CountItems() <= 0) {
                return;
            }

            AttributeItem child = (AttributeItem)this.RequestParams.GetChildItems().GetObject(0);
            ObjectList3 types = child.SelectValues("prov:*@type");
            if (types.CountItems() <= 0) {
                return;
            }

            // reset to compute accurate column list
            this.columns.Clear();

            for (i = 0; i < types.CountItems(); i++) {
                string key = (string) types.GetObject(i);
                string columnName = TextHelper.Slice(key, 5, key.Length - 5);

                this.columns.Add((object)columnName);
                if (!this.columnTypes.ContainsKey((object)columnName)) {
                    this.columnTypes.Exchange((object)columnName, child.GetValue(key));
                }
            }
        }

      

        public JsonTableWriter() {
        }

    
}

	}
