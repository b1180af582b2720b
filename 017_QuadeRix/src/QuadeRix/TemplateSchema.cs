using System;

using MelmeTro;

using QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// A database template schema with its columns and nested tables.
    /// </summary>
    public class TemplateSchema : SettingsBase2
    {
        public const int None = 0;
        public const int Insert = 1;
        public const int Update = 2;
        public const int Delete = 4;
        public const int Select = 8;

        public const int InsertOrUpdate = 3;

        public const char EscapeChar = '@';
        public const string EscapedAt = @"@@";

        /// <summary>
        /// The operations defined for this table.
        /// </summary>
        private int _ODS = 0;

        /// <summary>
        /// Each child node of the path is sorted into a column or a table. A node that has its own
        /// first child, or that carries a "table" attribute, becomes a nested table.
        /// </summary>
        public TemplateSchema(SolviTiaion4 parser, string path)
            : base(parser, path)
        {
            nestedSettings = new TypedTable<string, ColumnFilter>();
            validators = new TypedTable<string, TemplateSchema>();
            this._ODS = 0; //none
            this.loaded = false;

            if (!path.EndsWith("/"))
            {
                path += @"/";
            }

            int UBound = parser.GetRowCount();
            for (int I = 0; I < UBound; ++I)
            {
                // Child positions start at 1, so the first child of "/[1]/" is "/[1]/[1]".
                string TSTable = path + @"[" + (I + 1) + @"]";

                bool isTable = parser.PathExists(TSTable + @"/[1]");
                if (!isTable)
                {
                    //Is a column.
                    ColumnFilter col = new ColumnFilter(parser, TSTable);
                    if (!FileUtils.IsNullOrEmpty(col.GetValue("table")))
                    {
                        isTable = true;
                    }
                    else
                    {
                        // Columns are keyed by name, so a later column with the same name replaces
                        // an earlier one.
                        this.nestedSettings.Put(col.Name(), col);
                    }
                }
                if (isTable)
                {
                    //Is a table.
                    TemplateSchema table = new TemplateSchema(parser, TSTable);
                    // Tables are keyed by name, so a duplicate name keeps only the last table.
                    this.validators.Put(table.Name(), table);
                }
            }
        }

        /// <summary>
        /// The foundation schema template.
        /// </summary>
        /// <param name="fileName">The file name of the template.</param>
        /// <returns></returns>
        public static TemplateSchema LoadFromFile(string fileName)
        {
            SolviTiaion4 parser = new SolviTiaion4();
            parser.ResolveId("IgnoreBadElementPrefixes=false");
            parser.ResolveId("IgnoreBadAttributePrefixes=false");
            // Both loaders configure the parser the same way before reading. Prefix errors are not
            // ignored, and the custom namespace is set.
            parser.ResolveId("CustomNamespace=:http://www.melmetro.com");
            parser.SetEnabled(true);
            parser.Register(fileName);
            parser.Refresh();
            // Only the root schema built by a loader is marked as loaded. IsRoot relies on this.
            TemplateSchema result = new TemplateSchema(parser, "/[1]/");
            result.loaded = true;
            return result;
        }

        public static TemplateSchema LoadFromString(string content)
        {
            SolviTiaion4 parser = new SolviTiaion4();
            parser.ResolveId("IgnoreBadElementPrefixes=false");
            parser.ResolveId("IgnoreBadAttributePrefixes=false");
            parser.ResolveId("CustomNamespace=:http://www.melmetro.com");
            parser.SetEnabled(true);
            parser.RemoveItem(content);
            parser.Refresh();
            TemplateSchema result = new TemplateSchema(parser, "/[1]/");
            result.loaded = true;
            return result;
        }

        /// <summary>
        /// True only for a schema created through LoadFromFile or LoadFromString.
        /// </summary>
        public bool IsRoot()
        {
            return this.loaded;
        }

        public bool IsSimple()
        {
            // A schema counts as simple unless "simple" is set to false.
            return GetBoolValue("simple", true);
        }


        /// <summary>
        /// Gets the given table's name.
        /// </summary>
        /// <returns></returns>
        public string GetTable()
        {
            return GetValue("table");
        }

        /// <summary>
        /// The operations defined for this table.
        /// </summary>
        /// <returns></returns>
        public int GetOperationMask()
        {
            return this._ODS;
        }

        public string GetInsertQuery()
        {
            return GetQuery(Insert);
        }

        public string GetUpdateQuery()
        {
            return GetQuery(Update);
        }

        public string GetDeleteQuery()
        {
            return GetQuery(Delete);
        }

        public string GetSelectQuery()
        {
            return GetQuery(Select);
        }

        public string GetInsertValue()
        {
            return GetOperationValue(Insert);
        }

        public string GetUpdateValue()
        {
            return GetOperationValue(Update);
        }

        public string GetDeleteValue()
        {
            return GetOperationValue(Delete);
        }

        public string GetSelectValue()
        {
            return GetOperationValue(Select);
        }

        /// <summary>
        /// Use all columns from the Table.
        /// </summary>
        /// <returns></returns>
        public bool GetAllColumns()
        {
            return GetBoolValue("allColumns", false);
        }

        /// <summary>
        /// Skip the processed rows or not.
        /// </summary>
        /// <returns></returns>
        public bool GetSkipProcessedRows()
        {
            return GetBoolValue("SkipProcessedRows", false);
        }

        /// <summary>
        /// For the update query, whether to check table's modifications to ensure data integrity.
        /// </summary>
        /// <returns></returns>
        public bool GetCheckModification()
        {
            return GetBoolValue("CheckModification", false);
        }

        /// <summary>
        /// Return all the columns specified in this complex schema.
        /// </summary>
        /// <returns></returns>
        public TypedTable<string, ColumnFilter> GetColumns()
        {
            return this.nestedSettings;
        }

        /// <summary>
        /// Return all the tables specified in this complex schema.
        /// </summary>
        /// <returns></returns>
        public TypedTable<string, TemplateSchema> GetTables()
        {
            return this.validators;
        }

        /// <summary>
        /// Find some column in this schema
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ColumnFilter FindColumn(string name)
        {
            ColumnFilter tuCol = this.nestedSettings.Get(name) as ColumnFilter;
            return tuCol;
        }

        /// <summary>
        /// Find some table in this schema
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public TemplateSchema FindTable(string name)
        {
            TemplateSchema tuCol = validators.Get(name) as TemplateSchema;
            return tuCol;
        }

        public override bool CanHandle(FileLogger context)
        {
            // Validates this table and then recurses into its columns and nested tables. It throws
            // RSBException on the first problem found.
            base.CanHandle(context);

            //Validates its sub elements.
            if (!GetAllColumns() && this.nestedSettings.CountEntries() == 0)
            {
                throw new RSBException("ValidateSchema", "No columns found in the template. You must specify a column or use the AllColumns attribute for this template.");
            }

            //Check the query attribute and the column's one is conflict.
            int NumOps = 0;
            // The operation mask is rebuilt on each call. The Insert branch assigns instead of
            // ORing, so a repeated call starts fresh; any other single-operation value left from a
            // call without Insert is kept.
            if (HasQuery(Insert))
            {
                _ODS = Insert;
                NumOps++;
            }
            if (HasQuery(Update))
            {
                _ODS |= Update;
                NumOps++;
            }
            if (HasQuery(Delete))
            {
                _ODS |= Delete;
                NumOps++;
            }
            if (HasQuery(Select))
            {
                _ODS |= Select;
                NumOps++;
            }

            // At most one of insert, update, delete or select may be defined per table. For
            // example, insertQuery together with updateQuery is rejected.
            if (NumOps > 1)
            {
                throw new RSBException("ValidateSchema", "There are more than one operation definitions under table: " + this.Name());
            }

            //Validates the schema tables(complex table schema)
            bool complex = !IsSimple();

            // Iterates over a copy of the keys.
            ListCursor keys = (ListCursor)FileUtils.CopyMap<string, ColumnFilter>(this.nestedSettings);
            while (keys.HasNext())
            {
                ColumnFilter column = this.nestedSettings.Get((string)keys.Next()) as ColumnFilter;
                // A complex schema (simple=false) needs a column attribute on every column and a
                // table attribute on every nested table.
                if (complex && FileUtils.IsNullOrEmpty(column.ColumnName()))
                {
                    throw new RSBException("ValidateSchema", "The column attribute is expected for complex table schema: " + this.Name() + " (" + column.Name() + ").");
                }
                column.CanHandle(context);
            }

            keys = (ListCursor)FileUtils.CopyMap<string, TemplateSchema>(this.validators);
            while (keys.HasNext())
            {
                TemplateSchema table = this.validators.Get((string)keys.Next()) as TemplateSchema;
                if (complex && FileUtils.IsNullOrEmpty(table.GetTable()))
                {
                    throw new RSBException("ValidateSchema", "The table attribute is expected for complex table schema: " + this.Name() + " (" + table.Name() + ").");
                }
                table.CanHandle(context);
            }

            return true;
        }

        /// <summary>
        /// Gets the name of the given operation.
        /// </summary>
        /// <param name="operationFlag">The operation flag</param>
        /// <returns></returns>
        private string GetStatement(int operationFlag)
        {
            // Any flag other than Update, Delete or Select, including InsertOrUpdate, maps to
            // "insert".
            string operation = "insert";
            if (operationFlag == Update)
            {
                operation = "update";
            }
            else if (operationFlag == Delete)
            {
                operation = "delete";
            }
            else if (operationFlag == Select)
            {
                operation = "select";
            }

            return operation;
        }

        /// <summary>
        /// Gets the query of the given operation.
        /// </summary>
        /// <param name="operationFlag">The operation flag</param>
        /// <returns></returns>
        private string GetQuery(int operationFlag)
        {
            // The attribute name is the operation name plus "Query", for example "updateQuery".
            return GetValue(GetStatement(operationFlag) + "Query");
        }

        /// <summary>
        /// Always returns null, so HasQuery depends only on the query attribute.
        /// </summary>
        private string GetOperationValue(int operationFlag)
        {
            return null;
        }

        /// <summary>
        /// Checks the existence of the contained or given operation.
        /// </summary>
        /// <param name="operationFlag">The operation flag</param>
        /// <returns></returns>
        private bool HasQuery(int operationFlag)
        {
            return !FileUtils.IsNullOrEmpty(GetQuery(operationFlag)) || !FileUtils.IsNullOrEmpty(GetOperationValue(operationFlag));
        }

        internal static int HandleToInt(ref IntPtr handle)
        {
            return handle.ToInt32();
        }
    }
}
