/*
 * Runs a parsed SQL statement (the NameResolver) against a CacheConnection and returns a
 * RecordSource with its rows. Execute checks the connection and stores the table name in a field.
 * It then sends CREATE and DROP TABLE to the tables view, statements with an agw request to
 * ExecuteStatement, and anything else to RunQuery wrapped in an RssDataReader. RunQuery picks the
 * execution mode and a method code, then builds the argument table. It uses BindStatement,
 * BindCondition and BindColumn for parsed statements, or BuildParameters for parameter lists,
 * before calling cache.ExecuteQuery. SetCommandType clears the statement, so call it before
 * SetStatement, and both SetStatement and SetSession must run before Execute. ResultCache is a
 * separate holder of row and item lookups that records when it was created so callers can test its
 * age.
 */
using System;

namespace FormulaEngine
{
    internal class CommandExecutor
    {
        public CommandExecutor()
        {
        }

        public void SetStatement(NameResolver statement)
        {
            this.statement = statement;
        }

        /// <summary>
        /// Replaces the command type read by RunQuery, GetColumnNames and GetTableName, which test
        /// for the values 1 and 4. It also drops any statement already set, so SetStatement must be
        /// called again afterwards.
        /// </summary>
        public void SetCommandType(int commandType)
        {
            this.commandType = commandType;
            statement = null;
        }

        public void SetSession(CacheConnection connection)
        {
            this.connection = connection;
        }

        // Execute the SqlCommand.
        public RecordSource Execute(int behavior, ListWrapper<QueryParameter2> parameters, int[] result)
        {
            // Connection must be opened.
            CheckConnection();

            // The table name is kept in a field because RunQuery and ExecuteStatement read it, so
            // it must be set before either of them runs.
            tableName = GetTableName();

            // The caller passes an array with at least one element as an out slot. It stays 0 for
            // CREATE and DROP, becomes -1 on the query path, and is set to 1 by ExecuteStatement
            // for non-select statements.
            result[0] = 0;

            bool firstOnly = false;
            // Bit 8 of behavior asks for only the first row. RunQuery then cuts any longer result
            // down to its first item.
            if ((behavior & 8) != 0)
            {
                firstOnly = true;
            }

            // A statement with S() or z() set skips ExecuteStatement even when agw is present and
            // goes straight to the RunQuery path below.
            bool special = statement.S() != null || statement.z() != null;
            // CREATE is tested before DROP, and both return an empty source without touching the
            // result count again.
            if (statement.x() != null)
            {
                this.CreateTable();
                return new EmptyRecordSource();
            }
            else if (statement.r() != null)
            {
                this.DropTable();
                return new EmptyRecordSource();
            }
            else if (statement.agw != null && !special)
            {
                return ExecuteStatement(firstOnly, behavior, parameters, result);
            }

            // Column names are taken before the query runs. For command type 1 they come from the
            // select list; otherwise they are the single entry "*".
            ListWrapper<string> columns = GetColumnNames();
            ListWrapper<MelmeTro.RSBItem> rows = this.RunQuery(firstOnly, parameters);

            result[0] = -1;

            return new RssDataReader(tableName, columns, rows, connection);
        }

        private void CreateTable()
        {
            // The tables view schema advertises its allowed methods in "info:methods". CREATE is
            // only allowed when that text contains "post", compared case-insensitively.
            string tablesView = SchemaHelper.TablesView + "." + SchemaHelper.RsdExtension;
            MelmeTro.RSBItem info = connection.GetSchemaItemsForTable(tablesView, true).ElementAt(0);
            string methods = info.GetAttr("info:methods");

            bool supported = methods != null && methods.ToLower().Contains("post");

            if (!supported) {
                throw new Exception("The query cannot be executed: [CREATE TABLE] is not supported.");
            }

            CreateTableStatement create = statement.x();

            // If the table already exists and IF NOT EXISTS was given, nothing happens. Without
            // that clause the call throws, and a missing table is created through method code 1.
            ListWrapper<MelmeTro.RSBItem> existing = connection.p(CatalogObjectKind.Table, create.afp);

            if (existing.GetCount() > 0)
            {
                if (!create.IfNotExists)
                {
                    throw new Exception("The table [" + create.afp + "] already exists.");
                }
            }
            else
            {
                ObjectTable args = new ObjectTable();
                args.Exchange("table", create.afp);
                connection.ExecuteQuery(tablesView, args, 1, ExecutionMode.Select);
            }
        }

        private void DropTable()
        {
            // Works like CreateTable but needs "delete" in the advertised methods and sends method
            // code 3. A missing table is only an error when IF EXISTS was not given.
            string tablesView = SchemaHelper.TablesView + "." + SchemaHelper.RsdExtension;
            MelmeTro.RSBItem info = connection.GetSchemaItemsForTable(tablesView, true).ElementAt(0);
            string methods = info.GetAttr("info:methods");

            bool supported = methods != null && methods.ToLower().Contains("delete");

            if (!supported) {
                throw new Exception("The query cannot be executed: [DROP TABLE] is not supported.");
            }


            DropTableStatement drop = statement.r();

            ListWrapper<MelmeTro.RSBItem> existing = connection.p(CatalogObjectKind.Table, drop.afp);

            if (existing.GetCount() > 0) {
                ObjectTable args = new ObjectTable();
                args.Exchange("table", drop.afp);
                connection.ExecuteQuery(tablesView, args, 3, ExecutionMode.Select);
            } else {
                if (!drop.IfExists)  {
                    throw new Exception("The table [" + drop.afp + "] does not exist.");
                }
            }
        }

        private ListWrapper<MelmeTro.RSBItem> RunQuery(bool firstOnly, ListWrapper<QueryParameter2> parameters)
        {
            CacheConnection cache = connection;

            cache.Mg();

            ExecutionMode mode = ExecutionMode.Select;

            string table = tableName;
            // Names that IsDeletedName flags lose their cache suffix, so the lookups below use the
            // base table name.
            if (SchemaHelper.IsDeletedName(table))
            {
                table = SchemaHelper.StripCacheSuffix(table);
            }

            string fileName = table;

            // isSelect is handed to GetSchemaFileName. It is true only for command type 1 when no
            // S() mapping statement is present.
            bool isSelect = (commandType == 1 && statement.S() == null) ? true : false;

            // One-element array used as an out flag by GetSchemaFileName. When that call sets it
            // to true, a "Table" argument holding the table name is added below.
            bool[] defaultTable = new bool[1];
            // For command type 4 or an S() statement, the resource catalog is searched for an item
            // whose table-name attribute matches the table, ignoring case. If none matches, the
            // mode becomes Read and the table name itself is used as the file name.
            if (commandType == 4 || statement.S() != null)
            {
                // If specified resource exists, then call the method from resource class.
                ListWrapper<MelmeTro.RSBItem> resources = cache.ui(CatalogObjectKind.Resource);
                bool uriBased = true;

                foreach (MelmeTro.RSBItem item in resources)
                {
                    string itemTable = item.GetAttr(SchemaHelper.ItemTableNameAttr);
                    if (itemTable != null && TextHelper.EqualsIgnoreCase(itemTable, table))
                    {
                        uriBased = false;
                        break;
                    }
                }

                if (uriBased)
                {
                    mode = ExecutionMode.Read;
                }

            }

            // Read mode keeps the raw table name. Every other mode resolves the schema file
            // through the connection.
            if (mode != ExecutionMode.Read)
            {
                fileName = cache.GetSchemaFileName(table, isSelect, defaultTable);
            }

            ObjectTable args = null;
            int method = 0;

            // Method codes come from the statement kind: y() gives 2, L() gives 1, B() gives 3,
            // O() gives 4, and a plain query stays 0. BindStatement treats 2 and 3 as the kinds
            // whose WHERE clause must cover the keys.
            if (commandType != 4 && statement.S() == null)
            {
                args = new ObjectTable();

                if (statement.agw == null)
                {
                    throw new MelmeTro.RSBException("", "Invalid statement for the command type specified.");
                }

                if (defaultTable[0])
                {
                    args.Exchange("Table", table);
                }

                if (statement.y() != null)
                {
                    method = 2;
                }
                else if (statement.L() != null)
                {
                    method = 1;
                }
                else if (statement.B() != null)
                {
                    method = 3;
                }
                else if (statement.O() != null)
                {
                    method = 4;
                }

                this.BindStatement(args, statement.agw, parameters, method);
            }
            else
            {
                // Each S() mapping becomes a name/value pair with one leading "@" removed from the
                // name. A value that is a parameter reference is looked up by name in the caller's
                // parameters and throws if it is missing. The resulting list replaces the incoming
                // one.
                if (statement.S() != null)
                {
                    ListWrapper<QueryParameter2> bound = new ListWrapper<QueryParameter2>();
                    foreach (ColumnMapping mapping in statement.S().afo)
                    {
                        string name = mapping.M;
                        object value = mapping.agg.agy;
                        if (name.StartsWith("@"))
                        {
                            name = TextHelper.Tail(name, 1);
                        }

                        if (mapping.agg.x())
                        {
                            QueryParameter2 parameter = DataTypes.FindFieldByName(parameters, mapping.agg.agy);
                            if (parameter == null)
                            {
                                throw new Exception("Unable to bind the parameter: " + mapping.agg.agy + ".");
                            }
                            value = parameter.Value;
                        }

                        bound.Add(new QueryParameter2(name, value));
                    }
                    parameters = bound;
                }

                ListWrapper<MelmeTro.RSBItem> columns = connection.GetColumnsOrSchema(tableName);


                // Replaces positional parameter names with column names.
                string pattern = @"^@*([0-9]+)";
                // Names made of an optional run of "@" and then digits are positional. For example
                // "@2" gives index 2 and is renamed to the "info:name" of the third column, but
                // only when the table has more than two columns.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
                foreach (QueryParameter2 parameter in parameters)
                {
                    string name = parameter.Name;
                    if (name != null && name.Length > 0)
                    {
                        System.Text.RegularExpressions.Match match = regex.Match(name);
                        if (match.Success)
                        {
                            int index = int.Parse(match.Groups[1].Value);
                            if (index < columns.GetCount())
                            {
                                parameter.Name = columns.ElementAt(index).GetAttr("info:name");
                            }
                        }
                    }
                }

                args = BuildParameters(parameters);
            }

            // Only plain queries (method 0) outside Read mode hand their last returned item to
            // cache.w. It is passed together with the arguments, the file name and the
            // connection's queryState.
            ObjectList3 results = cache.ExecuteQuery(fileName, args, method, mode);
            if (results.CountItems() > 0 && 
                mode != ExecutionMode.Read && method == 0)
            {
                MelmeTro.RSBItem last = (MelmeTro.RSBItem)results.GetItem(results.CountItems() - 1);
                cache.w(last, args, fileName, cache.queryState);
            }

            // Any result with more than one item is replaced by a new list holding only its first
            // item when a single row was asked for.
            if (firstOnly && results.CountItems() > 1)
            {
                ObjectList3 first = new ObjectList3();
                first.Add(results.GetItem(0));
                results = first;
            }

            ListWrapper<MelmeTro.RSBItem> items = ItemFactory.ToItemList(results);
            return items;
        }

        private ObjectTable BuildParameters(ListWrapper<QueryParameter2> parameters)
        {
            // Entries with a null name or a null value are left out. All other values are stored
            // as strings formatted with the connection's culture.
            ObjectTable table = new ObjectTable();
            int index = 0;
            while (index < parameters.GetCount())
            {
                QueryParameter2 parameter = parameters.ElementAt(index);
                if (parameter.Name != null && parameter.Value != null)
                {
                    table.Exchange(parameter.Name, GeneralHelper.ToCultureString(parameter.Value, connection.GetCulture()));
                }
                index++;
            }
            return table;
        }

        private void BindStatement(ObjectTable args, ColumnsRequest request, ListWrapper<QueryParameter2> parameters, Int32 method)
        {
            // INSERT, UPDATE or DELETE statements that carry a subquery get no arguments bound
            // here. The argument table keeps only what RunQuery put in it.
            bool insertSelect = (request is InsertStatement) && ((InsertStatement)request).GetSelect() != null;
            bool updateSelect = (request is UpdateStatement) && ((UpdateStatement)request).GetSubSelect() != null;
            bool deleteSelect = (request is DeleteStatement) && ((DeleteStatement)request).GetSubquery() != null;

            if (!insertSelect && !updateSelect && !deleteSelect)
            {                
                // Both lookups are keyed by the lower-cased table name and by each lower-cased
                // alias from aft. They pair each key with the column lists that connection.n and
                // connection.S return for it.
                GenericTable<string, ListWrapper<MelmeTro.RSBItem>> tableColumns = new GenericTable<string, ListWrapper<MelmeTro.RSBItem>>();
                GenericTable<string, ListWrapper<MelmeTro.RSBItem>> targetColumns = new GenericTable<string, ListWrapper<MelmeTro.RSBItem>>();
                tableColumns.Exchange(request.afp.ToLower(), connection.n(request.afp));
                targetColumns.Exchange(request.afp.ToLower(), connection.S(request.afp));
                if (request.aft.GetCount() > 0)
                {
                    foreach (SelectColumn column in request.aft)
                    {
                        tableColumns.Exchange(column.Alias.ToLower(), connection.n(column.Alias));
                        targetColumns.Exchange(column.Alias.ToLower(), connection.S(column.Alias));
                    }
                }
                // SET or VALUES mappings are bound only for non-zero method codes, and only
                // mappings with a value and the Value role are used. They are bound with multiple
                // set to true, so a repeated column gathers a list of values.
                if (request.afo != null && method != 0)
                {
                    foreach (ColumnMapping mapping in request.afo)
                    {
                        if (mapping.agg.agy == null || mapping.U != ColumnRole.Value)
                        {
                            continue;
                        }
                        this.BindColumn(args, mapping.M, mapping.agg, parameters, tableColumns, targetColumns, true);
                    }
                }

                ValueStore cfg = ExcelDriverSettings.Options;
                string withoutKeySetting = "AllowUpdateWithoutKey";
                // When AllowUpdateWithoutKey is flagged, both the key coverage check and the
                // missing-WHERE check below are skipped.
                bool skipKeyCheck = cfg.IsFlagged(withoutKeySetting);
                // Columns in WHERE clause.
                if (request.afq != null)
                {
                    // Checks whether specified key exists and its value.
                    if (method == 2 || method == 3)
                    {
                        string nonKeySetting = "AllowNonKeyColumnInWhereClause";
                        // keysOnly is true when the AllowNonKeyColumnInWhereClause setting is
                        // empty or not flagged. In that case only comparisons on key columns are
                        // bound.
                        bool keysOnly = cfg.GetText(nonKeySetting).Equals("") || !cfg.IsFlagged(nonKeySetting);

                        // This is to address update and delete case where where clause includes a non-key column while the same column is used for the initial query.
                        GenericTable<string, int> usedKeys = new GenericTable<string, int>();
                        this.BindCondition(args, request.afq, parameters, tableColumns, targetColumns, keysOnly, usedKeys);

                        // Counts the key columns of the main table so they can be compared with
                        // the distinct keys found in the WHERE clause.
                        ListWrapper<MelmeTro.RSBItem> columns = tableColumns.Lookup(request.afp.ToLower());
                        int keyCount = 0;
                        foreach (MelmeTro.RSBItem column in columns)
                        {
                            if (GeneralHelper.ParseBoolOr(column.GetAttr(SchemaHelper.IsKeyAttr), false))
                            {
                                keyCount++;
                            }
                        }

                        // If any key is not used, throws an error.
                        if (!(skipKeyCheck || usedKeys.CountEntries() != 0 && usedKeys.CountEntries() == keyCount))
                        {
                            // This is thrown when the WHERE clause names no key, or not every key.
                            // For example, with keys Id and Region, "WHERE Id = 1" gives one used
                            // key against two, which is error 405.
                            throw ProviderErrors.CreateError(405);
                        }
                    }
                    else
                    {
                        // Other method codes bind every comparison, with no key tracking and no
                        // key filter.
                        this.BindCondition(args, request.afq, parameters, tableColumns, targetColumns);
                    }
                }
                else if (!skipKeyCheck)
                {
                    if (method == 2 || method == 3)
                    {
                        // An UPDATE or DELETE-style method with no WHERE clause is refused unless
                        // the key check is switched off.
                        throw ProviderErrors.CreateError(405);
                    }
                }
            }
        }

        private void BindCondition(ObjectTable args, Condition condition, ListWrapper<QueryParameter2> parameters, GenericTable<string, ListWrapper<MelmeTro.RSBItem>> tableColumns, GenericTable<string, ListWrapper<MelmeTro.RSBItem>> targetColumns)
        {
            // Same as the full overload with keysOnly false and no key tracking, so every
            // qualifying comparison is bound.
            this.BindCondition(args, condition, parameters, tableColumns, targetColumns, false, null);
        }

        // keysOnly here indicates that the sql is update and the where clause references a non-key column only and shoft be able to bind a primary key to the data set.        
        // tableColumns - info about all tables and columns on virtual tables where specified
        // targetColumns - info about columns on Target tables
        private void BindCondition(ObjectTable args, Condition condition, ListWrapper<QueryParameter2> parameters, GenericTable<string, ListWrapper<MelmeTro.RSBItem>> tableColumns, GenericTable<string, ListWrapper<MelmeTro.RSBItem>> targetColumns, bool keysOnly, GenericTable<string, int> usedKeys)
        {
            // Walks the condition tree: comparisons are bound and logical nodes recurse into left
            // then right. Any other condition type fails the cast below.
            if (condition is ComparisonExpression)
            {
                ComparisonExpression comparison = (ComparisonExpression)condition;
                // Comparisons are bound only when the left side's U is non-zero or a function is
                // present.
                if (comparison.Left.U != 0 || comparison.Function != null)
                {
                    bool isKey = false;
                    if (usedKeys != null)
                    {
                        // Key tracking looks only at the main table's columns. A matching key
                        // column is recorded by its lower-cased name, so a key used twice is
                        // counted once.
                        ListWrapper<MelmeTro.RSBItem> columns = tableColumns.Lookup(statement.agw.afp.ToLower());
                        foreach (MelmeTro.RSBItem column in columns)
                        {
                            string columnName = SchemaHelper.GetColumnName(column);
                            if (comparison.Left.Equals(columnName))
                            {
                                isKey = SchemaHelper.GetIsKey(column);
                                if (isKey)
                                {
                                    usedKeys.Exchange(columnName.ToLower(), 1);
                                }
                                break;
                            }
                        }
                    }
                    // Binding happens when no tracking is in use, when keysOnly is off, or when
                    // the compared column is a key. With multiple false, an existing entry is not
                    // turned into a list.
                    if (usedKeys == null || !keysOnly || isKey)
                    {
                        this.BindColumn(args, comparison.Left.agy, comparison.Right, parameters, tableColumns, targetColumns, false);
                    }
                }
            }
            else
            {
                LogicalExpression logical = (LogicalExpression)condition;
                this.BindCondition(args, logical.Left, parameters, tableColumns, targetColumns, keysOnly, usedKeys);
                this.BindCondition(args, logical.Right, parameters, tableColumns, targetColumns, keysOnly, usedKeys);
            }
        }

        private void BindColumn(ObjectTable args, String column, ColumnSpec value, ListWrapper<QueryParameter2> parameters, GenericTable<string, ListWrapper<MelmeTro.RSBItem>> tableColumns, GenericTable<string, ListWrapper<MelmeTro.RSBItem>> targetColumns, bool multiple)
        {
            // Starts from the main table's column lists. A qualified name switches to the lists of
            // the table its prefix refers to.
            string table = statement.agw.afp.ToLower();
            ListWrapper<MelmeTro.RSBItem> columns = tableColumns.Lookup(table);
            ListWrapper<MelmeTro.RSBItem> targets = targetColumns.Lookup(table);

            // This is for complex data types.
            int dot = column.IndexOf('.');
            if (dot > -1)
            {
                // For "alias.Col" the prefix is matched against the values of agw.U, ignoring
                // case. The matching key, lower-cased, is then used to look up the column lists.
                table = column.ToLower().Substring(0, dot);
                ArrayListCursor keys = statement.agw.U.KeyList();
                while (keys.IsAtEnd())
                {
                    string key = (string)keys.NextItem();
                    string alias = (string)statement.agw.U.Lookup(key);

                    if (TextHelper.EqualsIgnoreCase(alias, table))
                    {
                        // By the reference because we need the proper name to retrieve attribute later.
                        table = key.ToLower();
                        break;
                    }
                }
                columns = tableColumns.Lookup(table);
                targets = targetColumns.Lookup(table);
            }

            // Column names are validated against both the virtual and the target column lists
            // before any value is stored.
            SchemaHelper.ValidateColumnNames(column, columns, targets);

            if (value.x())
            {
                QueryParameter2 parameter = this.FindParameter(parameters, value.agy);
                if (parameter != null && parameter.Value != null)
                {
                    // A parameter reference is added only when the column is not already present,
                    // so the first binding of a column wins. A null parameter value binds nothing.
                    if (!args.ContainsKey(column))
                    {
                        this.AddValue(args, column, GeneralHelper.ToCultureString(parameter.Value, connection.GetCulture()), multiple);
                    }
                }
            }
            else
            {
                // A literal is converted to the column's type and written back into value.agy
                // before it is stored. A Null literal binds nothing.
                if (value.U != ValueKind.Null)
                {
                    value.agy = this.ConvertToColumnType(columns, column, value.agy);
                    this.AddValue(args, column, value.agy, multiple);
                }
            }
        }

        private string ConvertToColumnType(ListWrapper<MelmeTro.RSBItem> columns, string column, string value)
        {
            // convert to Target data type.
            if (value != null && value.Length > 0)
            {
                // For example, with the invariant value "1.5" in a "double" column, the number is
                // parsed and then re-rendered with the connection's culture. If parsing fails, the
                // text is kept unchanged, and types other than double and decimal are returned as
                // given.
                string dataType = this.GetColumnAttribute(columns, column, SchemaHelper.SystemDataTypeAttr);
                string converted = value;
                if ("double".Equals(dataType))
                {
                    try
                    {
                        double number = double.Parse(converted, System.Globalization.CultureInfo.InvariantCulture);
                        converted = GeneralHelper.ToCultureString(number, connection.GetCulture());
                    }
                    catch (Exception) { };
                }
                else if ("decimal".Equals(dataType))
                {
                    try
                    {
                        decimal amount = decimal.Parse(converted, System.Globalization.CultureInfo.InvariantCulture);
                        converted = GeneralHelper.ToCultureString(amount, connection.GetCulture());
                    }
                    catch (Exception) { };
                }
                return converted;
            }
            return value;
        }

        private string GetColumnAttribute(ListWrapper<MelmeTro.RSBItem> columns, string column, string attribute)
        {
            try
            {
                // Drops the qualifier so that "t.Price" is matched as "Price". Column names are
                // compared ignoring case.
                int dot = column.IndexOf('.');
                if (dot > -1)
                {
                    column = TextHelper.Tail(column, dot + 1);
                }

                foreach (MelmeTro.RSBItem item in columns)
                {
                    string name = SchemaHelper.GetColumnName(item);
                    if (TextHelper.EqualsIgnoreCase(column, name))
                    {
                        string attributeValue = item.GetAttr(attribute);
                        return attributeValue;
                    }
                }
            }
            catch (Exception) 
            { }

            // An empty string is returned when no column matches or any step throws. A matching
            // column without the attribute returns whatever GetAttr gives.
            return "";
        }

        private void AddValue(ObjectTable args, String column, string value, bool multiple)
        {
            // The key drops any "#" suffix, so "Name#1" and "Name#2" share the key "Name". This
            // lets repeated bindings of one column collect in a single entry.
            string key = StripSuffix(column);
            // In multiple mode the first value is stored as a string. The second turns the entry
            // into a list holding both, and later values are appended, so three bindings give a
            // list of three.
            if (args.ContainsKey(key) && multiple)
            {
                Object existing = args.Lookup(key);
                if (existing is ListWrapper<string>)
                {
                    ((ListWrapper<string>)existing).Add(value);
                }
                else
                {
                    string previous = (string)existing;
                    args.TakeValue(key);
                    ListWrapper<string> values = new ListWrapper<string>();
                    values.Add(previous);
                    values.Add(value);
                    args.Exchange(key, values);
                }
            }
            else
            {
                args.Exchange(key, value);
            }
        }

        private string StripSuffix(string name)
        {
            string result;
            if (name.Contains("#"))
            {
                // Keeps the part of the name before the first "#".
                result = TextHelper.Slice(name, 0, name.IndexOf('#'));
            }
            else
            {
                result = name;
            }
            return result;
        }

        private QueryParameter2 FindParameter(ListWrapper<QueryParameter2> parameters, string name)
        {
            QueryParameter2 parameter = DataTypes.FindFieldByName(parameters, name);
            return parameter;
        }

        private RecordSource ExecuteStatement(bool firstOnly, int behavior, ListWrapper<QueryParameter2> parameters, int[] result)
        {
            RecordSource reader = null;

            // Queries (p()) and the O() statement build a row reader. Every other statement runs
            // once and reports a fixed count of 1.
            if (statement.p() != null || statement.O() != null)
            {
                ListWrapper<MelmeTro.RSBItem> cached = new ListWrapper<MelmeTro.RSBItem>();
                ListWrapper<MelmeTro.RSBItem> rows = new ListWrapper<MelmeTro.RSBItem>();

                GenericTable<string, ListWrapper<MelmeTro.RSBItem>> tables = new GenericTable<string, ListWrapper<MelmeTro.RSBItem>>();
                if (tableName != null && tableName.Length > 0)
                {
                    // Rows already cached for the table are read through connection.B and keyed by
                    // the lower-cased table name. Each select alias adds its own entry, so the
                    // reader can resolve qualified columns.
                    cached = connection.B(tableName, 0);
                    tables.Exchange(tableName.ToLower(), cached);

                    if (statement.p() != null && statement.p().aft.GetCount() > 0)
                    {
                        foreach (SelectColumn alias in statement.p().aft)
                        {
                            tables.Exchange(alias.Alias.ToLower(), connection.B(alias.Alias, 0));
                        }
                    }
                }

                //  SELECT SCOPE_IDENTITY()
                if (tableName.Equals("") && statement.p() != null && statement.p().afo.GetCount() == 1
                    && statement.p().afo.ElementAt(0) is FunctionCall && statement.p().afo.ElementAt(0).M.ToUpper().Equals("SCOPE_IDENTITY"))
                {
                    // With no table name and a single SCOPE_IDENTITY call, the reader serves the
                    // results that the non-select branch below stored with SetCachedResults.
                    rows = connection.GetCachedResults();
                }
                else if (statement.O() != null)
                {
                    // After the query, the first row's DELETEBY attribute, if present, is split on
                    // commas. Each trimmed name is appended to the statement's column mappings.
                    rows = this.RunQuery(firstOnly, parameters);

                    GetDeletedStatement deleted = statement.O();
                    if (rows.GetCount() > 0)
                    {
                        string deleteBy = rows.ElementAt(0).GetAttr("DELETEBY");
                        if (deleteBy != null && deleteBy.Length > 0)
                        {
                            foreach (string column in GeneralHelper.SplitTrimmedWith(deleteBy, true, ","))
                            {
                                deleted.afo.Add(new ColumnMapping(column));
                            }
                        }
                    }
                }
                else if (!(behavior == 2 && cached.GetCount() != 0))
                {
                    // With behavior exactly 2 and cached rows present, no query runs and rows
                    // stays empty. Otherwise the afv flag chooses the connection's stored results
                    // for the table over a fresh query.
                    if (statement.p().afv)
                    {
                        rows = connection.GetResultsFor(tableName);
                    }
                    else
                    {
                        rows = this.RunQuery(firstOnly, parameters);
                    }

                }

                reader = new TortaBexataReader(rows, tables, statement.agw, connection);
                // The reader takes the connection's pagingState as its session.
                reader.Session = connection.pagingState;

            }
            else
            {
                ListWrapper<MelmeTro.RSBItem> affected = this.RunQuery(firstOnly, parameters);
                if (connection.QueryCacheStore != null)
                {
                    // The table's entry in the query cache store is handled through its w method
                    // before the new results are stored for a later SCOPE_IDENTITY read.
                    connection.QueryCacheStore.w(tableName);
                }
                connection.SetCachedResults(tableName, affected);
                // The count is always 1, however many items the query returned.
                result[0] = 1;   // record processor count
                reader = new EmptyRecordSource(result[0]);
            }
            return reader;
        }

        private ListWrapper<string> GetColumnNames()
        {
            ListWrapper<string> columns = new ListWrapper<string>();

            // Only command type 1 without an S() mapping lists the selected names. If there is no
            // p() query the list is empty, and all other cases return the single "*".
            if (commandType == 1 && statement.S() == null)
            {
                QueryResult query = statement.p();
                if (query != null)
                {
                    foreach (ColumnMapping column in query.afo)
                    {
                        columns.Add(column.M);
                    }
                }
            }
            else
            {
                columns.Add("*");
            }

            return columns;
        }

        private string GetTableName()
        {
            string name;
            // Command type 1, S() and z() statements take the name from the agw request.
            // Everything else uses j().
            if (commandType == 1 || statement.S() != null)
            {
                name = statement.agw.afp;
            }
            else if (statement.z() != null)
            {
                name = statement.agw.afp;
            }
            else
            {
                name = statement.j();
            }
            return name;
        }

        private void CheckConnection()
        {
            if (connection == null)
            {
                // Error 240 means no connection was set and error 201 means it is not initialized.
                // Execute calls this check before anything else.
                throw ProviderErrors.CreateError(240);
            }
            if (connection.IsInitializedState() == false)
            {
                throw ProviderErrors.CreateError(201);
            }
        }

        public static String NextRowsMarker = "rows@next";

        private NameResolver statement;
        private CacheConnection connection = null;
        /// <summary>
        /// Defaults to 1, the command type that GetColumnNames and GetTableName treat as a query
        /// over the statement's own request.
        /// </summary>
        private int commandType = 1;
        /// <summary>
        /// Set by Execute on every call and read by RunQuery and ExecuteStatement.
        /// </summary>
        private string tableName = null;
    }

    /// <summary>
    /// Groups row lists and single items by table and by alias, stamped with its creation time so
    /// callers can discard it after a set age.
    /// </summary>
    internal sealed class ResultCache
    {
        public ResultCache()
        {
        }

        // In seconds.
        public bool IsExpired(Int32 seconds)
        {
            // Compares the milliseconds since construction with seconds times 1000, strictly. For
            // example, IsExpired(30) stays false up to exactly 30000 ms and turns true after that.
            long elapsed = TimeUtility.CurrentUnixMillis() - createdAt;
            bool expired = elapsed > (seconds * 1000);
            return expired;
        }

        public GenericTable<string, ListWrapper<MelmeTro.RSBItem>> RowsByTable = new GenericTable<string, ListWrapper<MelmeTro.RSBItem>>();
        public GenericTable<string, ListWrapper<MelmeTro.RSBItem>> RowsByAlias = new GenericTable<string, ListWrapper<MelmeTro.RSBItem>>();
        public GenericTable<string, MelmeTro.RSBItem> ItemByTable = new GenericTable<string, MelmeTro.RSBItem>(); 
        public GenericTable<string, MelmeTro.RSBItem> ItemByAlias = new GenericTable<string, MelmeTro.RSBItem>();
        public GenericTable<string, MelmeTro.RSBItem> ItemIndex = new GenericTable<string, MelmeTro.RSBItem>();
        public GenericTable<string, MelmeTro.RSBItem> AliasItemIndex = new GenericTable<string, MelmeTro.RSBItem>();

        /// <summary>
        /// Set once at construction. Nothing in this class resets it, so age always counts from
        /// creation.
        /// </summary>
        private long createdAt = TimeUtility.CurrentUnixMillis();   // When created.
    }
}
