/*
 * Exposes a list of result items as a forward-only record set with an ADO.NET schema table. The
 * constructor resolves select-list aliases, then builds one schema row per output column in
 * GetSchemaTable through AddItems. GetColumnList then caches per-column metadata, which GetValue
 * uses to read, compute or substitute each field of the current item. ReadNext advances through
 * the list and, when a session is present, fetches further pages from the cache connection. Close
 * drops the list and schema, after which ReadNext and HasCurrentRow return false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// Generic data reader used to convert a list of result items into
    /// an ADO.NET compatible record set.
    /// </summary>
    class TortaBexataReader : RecordSource
    {
        #region Private Fields

        /// <summary>
        /// The constructor reads a setting from this, so a null model fails there; later uses still
        /// check it for null.
        /// </summary>
        private CacheConnection _modelGenerator;
        /// <summary>
        /// The rows being read; replaced by each fetched page and set to null by Close.
        /// </summary>
        private List<RSBItem> _resultList = null;
        private DataTable _schemaTable = null;

        // instance members
        private int _recordPosition = -1;
        /// <summary>
        /// Unlike _recordPosition, which restarts at 0 on each fetched page, this counts every
        /// ReadNext call across all pages; GetValue compares it with the row threshold.
        /// </summary>
        private int _currentRow = 0;
        /// <summary>
        /// Running ordinal for schema rows while GetSchemaTable adds them; reset to 0 once the
        /// schema is built.
        /// </summary>
        private int _schemaRowIndex = 0;
        /// <summary>
        /// Pairs of upper-cased source expression (Primary) and output name (Secondary), filled
        /// from the select list of QueryResult commands only.
        /// </summary>
        private List<NamePair> _aliases = new List<NamePair>();
        /// <summary>
        /// Upper-cased names recorded by AddItems; the end of GetSchemaTable checks every select
        /// item against this list.
        /// </summary>
        private List<string> _columnNames = new List<string>();
        internal ColumnsRequest query = null;
        private ColumnInfo[] _schemaArray = null;
        /// <summary>
        /// Maps a lowercased unique column name to its qualified "table.column" name; GetColumnList
        /// uses it as the column's base name.
        /// </summary>
        private Dictionary<string, string> _aliasIndices = new Dictionary<string, string>();
        private string _dateTimeFormat = "";
        /// <summary>
        /// Set from treatInsertAsSelect; when true, columns are never writable and take their own
        /// name as base name.
        /// </summary>
        private bool _inserted = false;

        /// <summary>
        /// Makes the alias unique, ignoring case, by appending 1, 2, ... to the original alias:
        /// registering "id" three times yields "id", "id1" and "id2". The loop ends at the first
        /// free candidate.
        /// </summary>
        private string RegisterColumn(string aliasName, string name)
        {
            string uniqueAliasName = aliasName;
            bool contains = false;
            for (int counter = 1; true; counter++)
            {
                contains = _aliasIndices.ContainsKey(uniqueAliasName.ToLowerInvariant());
                if (!contains)
                    break;
                uniqueAliasName = aliasName + counter;
            }
            // Stored under a lowercase key so GetColumnList, which lowercases column names, finds
            // it.
            _aliasIndices[uniqueAliasName.ToLowerInvariant()] = name;
            return uniqueAliasName;
        }

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Constructs a DataReader from a list of result items.
        /// </summary>
        /// <param name="resultList"></param>
        /// <param name="primaryItems"></param>
        /// <param name="excelCommand"></param>
        /// <param name="model"></param>
        public TortaBexataReader(List<RSBItem> resultList, GenericTable<string, ListWrapper<RSBItem>> primaryItems, ColumnsRequest excelCommand, CacheConnection model)
            :
            this(resultList, primaryItems, excelCommand, model, false)
        {
        }

        /// <summary>
        /// Constructs a DataReader from a list of result items.
        /// Now allows the TreatInsertAsSelect boolean to be set. If true this will
        /// cause insert statements to return results as if a select happened.
        /// </summary>
        /// <param name="resultList"></param>
        /// <param name="primaryItems"></param>
        /// <param name="excelCommand"></param>
        /// <param name="model"></param>
        /// <param name="treatInsertAsSelect"></param>
        public TortaBexataReader(List<RSBItem> resultList, GenericTable<string, ListWrapper<RSBItem>> primaryItems, ColumnsRequest excelCommand, CacheConnection model, bool treatInsertAsSelect)
        {
            // setup private members...
            _resultList = resultList;
            query = excelCommand;
            _modelGenerator = model;

            // allows this reader to indicate data was inserted into memory model
            _inserted = treatInsertAsSelect;

            // Used as the date/time format whenever text is converted, both for schema rows and in
            // GetValue.
            _dateTimeFormat = model.GetSetting(CacheConnection.CultureSetting);

            // Only QueryResult commands get explicit aliases; for other commands _aliases stays
            // empty.
            if (excelCommand is QueryResult)
                PopulateUsingContainingList((QueryResult)excelCommand, primaryItems);

            // When no column definitions were passed in, they are built from the results and
            // stored under the lowercased command.afp, the key every later lookup uses.
            if (primaryItems == null || primaryItems.Count == 0)
            {
                ListWrapper<RSBItem> items = SchemaHelper.BuildColumnItems((ListWrapper<RSBItem>)resultList, excelCommand);
                primaryItems = new GenericTable<string, ListWrapper<RSBItem>>();
                primaryItems.Exchange(excelCommand.afp.ToLowerInvariant(), items);
            }

            // generate the table schema...
            _schemaTable = GetSchemaTable(primaryItems, excelCommand);
            // Must run after GetSchemaTable, because it reads the finished schema rows and the
            // alias map that schema building fills.
            _schemaArray = GetColumnList();
        }

        #endregion Constructors

        #region IRecordReader Members

        /// <summary>
        /// Accessor method used to retrieve the current data schema.
        /// </summary>
        /// <returns></returns>
        public override DataTable GetSchema()
        {
            return _schemaTable;
        }

        #endregion IRecordReader Members

        /// <summary>
        /// Turns each select item into a NamePair. When SchemaHelper.ValidateStarColumn accepts the
        /// command, no aliases are built. A "t.*" item expands to every column of table t as
        /// ("T.COL", col). Any other item maps its upper-cased selectItem.M to selectItem.f.
        /// </summary>
        private void PopulateUsingContainingList(QueryResult command, GenericTable<string, ListWrapper<RSBItem>> primaryItems)
        {
            if (SchemaHelper.ValidateStarColumn(command))
                // ok, this is a wildcard list, so continue
                return;

            Dictionary<string, int> primaryKeysUsed = new Dictionary<string, int>();

            for (int i = 0; i < command.afo.Count; i++)
            {
                ColumnMapping selectItem = command.afo[i];

                string containerName = command.afp;
                string subColumn = selectItem.M;

                // Splits at the last dot: "a.b.*" gives container "a.b" and sub-column "*";
                // without a dot the container is command.afp.
                int lastDotIndex = selectItem.M.LastIndexOf(".");
                if (lastDotIndex > -1)
                {
                    containerName = selectItem.M.Substring(0, lastDotIndex);
                    subColumn = selectItem.M.Substring(lastDotIndex + 1);
                }

                if (subColumn.Equals("*"))
                {
                    string normalizedTableName = DataTypes.FindMatchingName((ColumnsRequest)command, containerName);

                    // A table named by several wildcards is expanded only the first time, compared
                    // case-insensitively.
                    if (!primaryKeysUsed.ContainsKey(normalizedTableName.ToLower()))
                    {
                        primaryKeysUsed.Add(normalizedTableName.ToLower(), 1);
                        // Keys in primaryItems are lowercase; a table with no definitions stops
                        // construction with the exception below.
                        ListWrapper<RSBItem> dataColumns = primaryItems.Lookup(normalizedTableName.ToLower());
                        if (dataColumns == null)
                            throw new Exception("Unknown table [" + containerName + "] encountered.");

                        using (ListWrapperEnumerator<RSBItem> columnEnumerator = dataColumns.CreateEnumerator())
                        {
                            while (columnEnumerator.MoveNext())
                            {
                                RSBItem item = columnEnumerator.Current;
                                string realColumnName = SchemaHelper.GetColumnName(item);

                                NamePair column = new NamePair();
                                // The source name is qualified and upper-cased, while the output
                                // name keeps the column's own casing.
                                column.Primary = containerName.ToUpper() + "." + realColumnName.ToUpper();
                                column.Secondary = realColumnName;

                                _aliases.Add(column);
                            }
                        }
                    }
                }
                else
                {
                    NamePair column = new NamePair();
                    column.Primary = selectItem.M.ToUpper();
                    column.Secondary = selectItem.f;

                    _aliases.Add(column);
                }
            }
        }

        /// <summary>
        /// Appends one schema row for a column. Name and row-id columns receive tableName, ordinal
        /// columns the 0-based _schemaRowIndex, and the ordinal-position column that index plus
        /// one. The third column added therefore gets ordinals 2 and 3. Every other schema column
        /// is converted from the item's attribute of the same name. key is recorded upper-cased for
        /// the final select-list check.
        /// </summary>
        private void AddItems(string tableName, string key, DataTable table, RSBItem item)
        {
            // Duplicates are skipped, so the list holds each name once.
            if (!_columnNames.Contains(key.ToUpper()))
            {
                _columnNames.Add(key.ToUpper());
            }
            DataRow newRow = table.NewRow();
            foreach (DataColumn column in table.Columns)
            {
                string columnName = column.ColumnName;
                if (columnName.Equals(SchemaHelper.ColumnNameAttr) || columnName.Equals(SchemaHelper.RowIdAttr))
                {
                    newRow[columnName] = tableName;
                }
                else if (columnName.Equals(SchemaHelper.OrdinalAttr) || columnName.Equals(SchemaHelper.ColumnOrdinalAttr))
                {
                    newRow[columnName] = _schemaRowIndex;
                }
                else if (columnName.Equals(SchemaHelper.OrdinalPositionKey))
                {
                    newRow[columnName] = (_schemaRowIndex + 1);
                }
                else
                {
                    newRow[columnName] = DataTypes.ConvertValue(item.GetAttr(columnName), column.DataType, this._dateTimeFormat);
                }
            }
            table.Rows.Add(newRow);
            // Advanced after the row is added, so the next column gets the next ordinal.
            _schemaRowIndex++;
        }


        #region Schema Creation Code...
        /// <summary>
        /// Builds the schema one of three ways. GetDeletedStatement uses selected or key columns of
        /// the command's table. A lone "*" uses every column of that table, or every column of
        /// every table renamed uniquely when command.aft is not empty. Anything else adds one row
        /// per alias, resolved as a formula, a constant or a real column. Finally every select item
        /// must match a recorded column.
        /// </summary>
        private DataTable GetSchemaTable(GenericTable<string, ListWrapper<RSBItem>> primaryItems, ColumnsRequest command)
        {
            DataTable dataTable = new DataTable();
            for (int i = 0; i < SchemaHelper.ColumnAttrNames.Length; i++)
            {
                DataColumn column = new DataColumn(SchemaHelper.ColumnAttrNames[i], SchemaHelper.ColumnAttrTypes[i]);
                dataTable.Columns.Add(column);
            }
            // Row id is the primary key, so each output name must be unique; DataTable throws when
            // a second row has the same key, which is why joined columns go through
            // RegisterColumn.
            dataTable.PrimaryKey = new DataColumn[] { dataTable.Columns[SchemaHelper.RowIdAttr] };

            // add the table names...
            if (command is GetDeletedStatement)
            {
                // With explicit columns, each selected name adds the first definition whose name
                // matches ignoring case; names with no match add nothing and are left to the final
                // check.
                List<RSBItem> primaryDefinitions = (List<RSBItem>)primaryItems.Lookup(command.afp.ToLower());

                if (command.afo.GetCount() > 0)
                {
                    using (ListWrapperEnumerator<ColumnMapping> selectColumns = command.afo.CreateEnumerator())
                    {
                        while (selectColumns.MoveNext())
                        {
                            ColumnMapping primaryData = selectColumns.Current;
                            foreach (RSBItem def in primaryDefinitions)
                            {
                                string tableName = def.GetAttr(SchemaHelper.ColumnNameAttr);

                                if (string.Compare(tableName, primaryData.M, true) == 0)
                                {
                                    AddItems(tableName, tableName, dataTable, def);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without explicit columns, every definition whose key attribute parses as
                    // true is added.
                    foreach (RSBItem def in primaryDefinitions)
                    {
                        if (DataTypes.ParseBoolean(def.GetAttr(SchemaHelper.IsKeyAttr)))
                        {
                            string tableName = def.GetAttr(SchemaHelper.ColumnNameAttr);
                            AddItems(tableName, tableName, dataTable, def);
                        }
                    }
                }
            }
            else if (command.afo.Count == 1 && command.afo[0].M.Equals("*"))
            {
                RSBItem definition = null;
                // Without command.aft entries only the command's own table is used, its columns
                // added in definition order under their own names.
                if (command.aft == null || command.aft.GetCount() < 1)
                {
                    List<RSBItem> primaryDefinitions = (List<RSBItem>)primaryItems.Lookup(command.afp.ToLowerInvariant());

                    for (int index = 0; index < primaryDefinitions.Count; index++)
                    {
                        definition = primaryDefinitions[index];
                        string tableName = definition.GetAttr(SchemaHelper.ColumnNameAttr);
                        AddItems(tableName, tableName, dataTable, definition);
                    }
                }
                else
                {
                    // Otherwise every table in primaryItems contributes; a non-empty value in the
                    // command.U entry whose key matches the table, ignoring case, replaces the
                    // table name used as prefix.
                    foreach (DictionaryEntry entry in primaryItems)
                    {
                        string key = (string)entry.Key;
                        string tableName = key;
                        ListWrapper<RSBItem> detailDefinitions = (ListWrapper<RSBItem>)entry.Value;

                        foreach (DictionaryEntry connectClass in command.U)
                        {
                            if (((string)connectClass.Key).Equals(key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (connectClass.Value != null && !((string)connectClass.Value).Equals(""))
                                {
                                    tableName = (string)connectClass.Value;
                                }
                            }
                        }

                        for (int j = 0; j < detailDefinitions.Count; j++)
                        {
                            // Each definition is rebuilt through CloneItem and made writable
                            // before its attributes are changed.
                            definition = new FeedItem2(AttributeItem.CloneItem(((FeedItem2)detailDefinitions[j]).GetItemData(), false));
                            ((FeedItem2)definition).SetWritable(true);
                            string column = definition.GetAttr(SchemaHelper.ColumnNameAttr);
                            // Two tables that both have "id" yield columns "id" and "id1"; the
                            // alias map records "prefix.id" for each, which GetColumnList uses as
                            // base name.
                            string normalizedName = RegisterColumn(column, tableName + "." + column);
                            definition.SetAttr(SchemaHelper.ColumnNameAttr, normalizedName);
                            // The original column name and table key are kept in the base
                            // attributes while the schema name changes.
                            definition.SetAttr(SchemaHelper.BaseColumnNameAttr, column);
                            definition.SetAttr(SchemaHelper.BaseTableNameAttr, key);
                            AddItems(normalizedName, column, dataTable, definition);
                        }
                    }
                }
            }
            else
            {

                #region calculate column information
                // Each alias is resolved in order: a formula from GetTableInfo, then a constant
                // from GetViewInfo, then a real column.
                foreach (NamePair alias in _aliases)
                {
                    FunctionBinding valueType = null;
                    if (_modelGenerator != null)
                        valueType = _modelGenerator.GetTableInfo(alias.Secondary);

                    if (valueType != null)
                    {
                        ///
                        /// code to generate a column that matches to a function
                        /// eg: textcat(firstname, " ",lastname) as [Full name]
                        /// 
                        FunctionDefinition functionNode = valueType.GetDefinition();
                        // The size starts at the default and the scale at "6"; a cast with
                        // precision 10 and scale 2 gives "10" and "2", while precision 0 or scale
                        // -1 keeps the defaults. Scale 0 is used.
                        string scale5 = SchemaHelper.DefaultColumnSize;
                        string primaryKeyLengthFieldValue = string.Concat(6);
                        bool passScaleLimit = false;

                        if (functionNode is CastFunction)
                        {
                            CastFunction castNode = (CastFunction)functionNode;

                            if (castNode.Precision > 0)
                                scale5 = string.Concat(castNode.Precision);

                            if (castNode.Scale > -1)
                                primaryKeyLengthFieldValue = string.Concat(castNode.Scale);

                            List<RSBItem> primaryDefinitions = (List<RSBItem>)primaryItems.Lookup(command.afp.ToLowerInvariant());
                            // passScaleLimit takes the key flag of the table column named by the
                            // first element of valueType.Call.x(); if several match, the last one
                            // wins.
                            ColumnMapping pkParameterNode = valueType.Call.x().ElementAt(0);

                            foreach (RSBItem def in primaryDefinitions)
                            {
                                if (string.Compare(def.GetAttr(SchemaHelper.ColumnNameAttr), pkParameterNode.M, true) == 0)
                                {
                                    passScaleLimit = DortaRo.GetAsBool(def.GetAttr(SchemaHelper.IsKeyAttr));
                                }
                            }
                        }

                        // The generated column item is named alias.Primary, while its schema row
                        // id is alias.Secondary.
                        RSBItem newColumn = SchemaHelper.CreateColumnItem(command.afp, alias.Primary, scale5,
                            _schemaRowIndex, functionNode.ReturnType, passScaleLimit,
                            false, null, "This column is automatically generated and maps to the formula " + functionNode.Kind, null, primaryKeyLengthFieldValue);
                        AddItems(alias.Secondary, alias.Primary, dataTable, newColumn);
                        continue;
                    }
                    else
                    {
                        ColumnSpec expressionDef = null;
                        if (_modelGenerator != null)
                            expressionDef = _modelGenerator.GetViewInfo(alias.Secondary);

                        if (expressionDef != null)
                        {
                            // A constant's type is inferred: a number that parses as int, such as
                            // "42", becomes "int"; other numbers such as "4.2" become "double";
                            // booleans "bool"; anything else "string".
                            string columnType = "string";
                            if (expressionDef.U == ValueKind.Number)
                            {
                                int value = -1;
                                if (int.TryParse(expressionDef.agy, out value))
                                {
                                    columnType = "int";
                                }
                                else
                                {
                                    columnType = "double";
                                }
                            }
                            else if (expressionDef.U == ValueKind.Boolean)
                            {
                                columnType = "bool";
                            }

                            RSBItem newColumn = SchemaHelper.CreateColumnItem(
                                command.afp, alias.Secondary, _schemaRowIndex, columnType,
                                false, false, "This column ia automatically generated and maps to a constant.");

                            AddItems(alias.Secondary, alias.Primary, dataTable, newColumn);
                            continue;
                        }
                        else
                        {
                            // Real columns of a single table: the first definition whose name
                            // equals alias.Primary, ignoring case, is added; no match adds nothing
                            // and leaves it to the final check.
                            if (command.aft == null || command.aft.GetCount() < 1)
                            {
                                List<RSBItem> dataColumns =
                                    (List<RSBItem>)primaryItems.Lookup(command.afp.ToLowerInvariant());
                                for (int a = 0; a < dataColumns.Count; a++)
                                {
                                    if (string.Compare(dataColumns[a].GetAttr(SchemaHelper.ColumnNameAttr), alias.Primary, true) == 0)
                                    {
                                        RSBItem dat = dataColumns[a];
                                        AddItems(alias.Secondary, alias.Primary, dataTable, dat);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // With joined tables a column matches when "prefix.column" equals
                                // alias.Primary ignoring case, the prefix being the command.U
                                // override when present: alias "O.ID" matches column "id" of a
                                // table with prefix "o".
                                foreach (DictionaryEntry entry in primaryItems)
                                {
                                    string key = (string)entry.Key;
                                    string tableName = key;
                                    ListWrapper<RSBItem> detailDefinitions = (ListWrapper<RSBItem>)entry.Value;

                                    foreach (DictionaryEntry connectClass in command.U)
                                    {
                                        if (((string)connectClass.Key).Equals(key, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            if (connectClass.Value != null && !((string)connectClass.Value).Equals(""))
                                            {
                                                tableName = (string)connectClass.Value;
                                            }
                                        }
                                    }

                                    for (int j = 0; j < detailDefinitions.Count; j++)
                                    {
                                        RSBItem definition = new FeedItem2(AttributeItem.CloneItem(((FeedItem2)detailDefinitions[j]).GetItemData(), false));
                                        ((FeedItem2)definition).SetWritable(true);
                                        string column = definition.GetAttr(SchemaHelper.ColumnNameAttr);
                                        if (string.Compare(tableName + "." + column, alias.Primary, true) == 0)
                                        {
                                            // The unique name comes from alias.Secondary, and the
                                            // alias map records the table key rather than the
                                            // overridden prefix.
                                            string normalizedName = RegisterColumn(alias.Secondary, key + "." + column);
                                            definition.SetAttr(SchemaHelper.ColumnNameAttr, normalizedName);
                                            definition.SetAttr(SchemaHelper.BaseColumnNameAttr, column);
                                            definition.SetAttr(SchemaHelper.BaseTableNameAttr, key);
                                            AddItems(normalizedName, column, dataTable, definition);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // Each select item is checked by its part after the last dot, so "orders.total" is
            // checked as "TOTAL"; "*" is exempt, and a miss throws error 400 with the item text as
            // detail.
            using (ListWrapperEnumerator<ColumnMapping> selectColumns = command.afo.CreateEnumerator())
            {
                while (selectColumns.MoveNext())
                {
                    ColumnMapping column = selectColumns.Current;
                    string mappedName = (column.M.LastIndexOf(".") != -1) ? column.M.Substring(column.M.LastIndexOf(".") + 1) : column.M;
                    if (!_columnNames.Contains(mappedName.ToUpper()) && !mappedName.Equals("*"))
                        throw ProviderErrors.CreateErrorWithDetail(400, "Column \"" + column.M + "\" doesn't exist.");
                }
            }

            // Ordinals are only needed while building, so the counter returns to 0.
            _schemaRowIndex = 0;
            return dataTable;
        }

        public override bool HasCurrentRow()
        {
            // True only after a ReadNext that landed inside the current page; before the first
            // ReadNext the position is -1.
            if (_resultList == null)
                return false;

            if (_recordPosition >= 0 && _recordPosition < _resultList.Count)
                return true;

            return false;
        }

        /// <summary>
        /// Moves to the next record.
        /// </summary>
        /// <returns></returns>
        public override bool ReadNext()
        {
            if (_resultList == null)
                return false;

            // Both counters move before the bounds check, so the first call lands on index 0.
            _recordPosition++;
            _currentRow++;

            // ensure that we get all records from the source.
            if (_recordPosition >= _resultList.Count && Session != null)
            {
                // Past the end of the page with a session present, the next page replaces the list
                // and reading resumes at its first item; an empty page makes this call return
                // false.
                _resultList = (List<RSBItem>)_modelGenerator.ExecuteNextPage(this);
                _recordPosition = 0;
            }

            return _recordPosition < _resultList.Count;
        }

        /// <summary>
        /// Called to close the data recordset.
        /// </summary>
        public override void Close()
        {
            // _currentRow is left as it is; only the list, schema and page position are cleared.
            _resultList = null;
            _schemaTable = null;
            _recordPosition = -1;
        }

        #endregion Schema Creation Code...

        #region Data Retrieval routines...

        /// <summary>
        /// Quick function to store field attribute values for faster access.
        /// </summary>
        private ColumnInfo[] GetColumnList()
        {
            // get the column schema data...
            ColumnInfo[] columnArray = new ColumnInfo[_schemaTable.Rows.Count];

            // Rows are read in schema order, so the entry at index i serves ordinal i in GetValue.
            for (int i = 0; i < _schemaTable.Rows.Count; i++)
            {
                ColumnInfo column = new ColumnInfo();

                DataRow schemaRow = _schemaTable.Rows[i];
                column.BaseColumnName = schemaRow["basecolumnname"] as string;
                column.ColumnName = schemaRow["columnname"] as string;

                // inserted indicates if they desire to use insert as a select
                column.IsWritable = !_inserted;

                if (string.IsNullOrEmpty(column.BaseColumnName))
                    column.BaseColumnName = string.Empty;

                if (string.IsNullOrEmpty(column.ColumnName))
                    column.ColumnName = string.Empty;

                // Lowercased to match the keys of _aliasIndices and the names passed to
                // GetTableInfo and GetViewInfo.
                column.ColumnName = column.ColumnName.ToLowerInvariant();

                // Uniquified or joined columns take their qualified "table.column" base name from
                // the alias map.
                if (_aliasIndices.Count > 0 && _aliasIndices.ContainsKey(column.ColumnName))
                {
                    column.BaseColumnName = _aliasIndices[column.ColumnName];
                }

                // When ExcelDriverSettings is initialized and query.afp does not start with
                // "sys_", the base name becomes the column name, overriding the alias map;
                // insert-as-select does the same below.
                if (ExcelDriverSettings.IsInitialized && query != null && !query.afp.StartsWith("sys_"))
                {
                    column.BaseColumnName = column.ColumnName;
                }

                if (_inserted)
                {
                    column.BaseColumnName = column.ColumnName;
                }

                if (_modelGenerator != null)
                {
                    column.Formula = _modelGenerator.GetTableInfo(column.ColumnName);
                }

                // Unless insert-as-select is on, a column is writable when the driver settings are
                // uninitialized or the table starts with "sys_", and formula columns of kind
                // SCOPE_IDENTITY become writable in any case.
                if (column.IsWritable)
                {
                    column.IsWritable = !ExcelDriverSettings.IsInitialized || query.afp.ToLower().StartsWith("sys_");
                    if (column.Formula != null)
                        column.IsWritable |= column.Formula.GetDefinition().Kind.Equals("SCOPE_IDENTITY");
                }

                // The base name is parsed into the state GetValue reads through; if parsing gives
                // null, the name is converted with GeneralHelper.ToIdentifier and parsed again.
                if ((column.DbType = RequestHelpers.ParseIdentifier(column.BaseColumnName)) == null)
                {
                    column.BaseColumnName = GeneralHelper.ToIdentifier(column.BaseColumnName);
                    column.DbType = RequestHelpers.ParseIdentifier(column.BaseColumnName);
                }

                // WORK ON DATA TYPE HERE...	
                Type type = typeof(string);
                // The system type attribute is preferred over the plain data type attribute; a
                // value that is not a Type gives "string", and with neither column present
                // typeof(string) is named.
                if (schemaRow.Table.Columns.Contains(SchemaHelper.SystemDataTypeAttr))
                {
                    type = schemaRow[SchemaHelper.SystemDataTypeAttr] as Type;
                }
                else if (schemaRow.Table.Columns.Contains(SchemaHelper.DataTypeAttr))
                {
                    type = schemaRow[SchemaHelper.DataTypeAttr] as Type;
                }
                if (type != null)
                {
                    column.TypeName = DataTypes.GetTypeName(type);
                }
                else
                {
                    column.TypeName = "string";
                }

                int columnSize = (int)schemaRow["ColumnSize"];
                bool isNotNull = DortaRo.GetAsBool(schemaRow[SchemaHelper.IsKeyAttr].ToString());
                // In a partial result, non-key string columns at least as wide as the trial label
                // are flagged to show that label once the row threshold is passed.
                if (_modelGenerator != null && _modelGenerator.IsPartialResult
                    && !isNotNull
                    && column.TypeName.ToLower().Equals("string")
                    && columnSize >= SchemaHelper.TrialVersionLabel.Length)
                {
                    column.UseDefault = true;
                }

                if (_modelGenerator != null)
                {
                    // GetValue substitutes this constant only when IsSysTable is set and no
                    // formula value was produced.
                    column.ConstantValue = _modelGenerator.GetViewInfo(column.ColumnName);
                }

                column.IsSysTable = !ExcelDriverSettings.IsInitialized || query.afp.ToLower().StartsWith("sys_");

                // GetValue skips rounding when this is 255.
                column.NumericScale = (int)schemaRow["numericscale"];

                // if this is a type column, flag it so that its value
                // is resolved to a type
                column.IsTypeName = column.TypeName.Equals("type");
                columnArray[i] = column;
            }
            return columnArray;
        }

        /// <summary>
        /// Retrieves a value of the specified column.
        /// </summary>
        /// <param name="ordinal">Ordinal position of the field (0-based)</param>
        /// <returns>The value in that column</returns>
        public override object GetValue(int ordinal)
        {
            // The ordinal must be within the schema row count, and ReadNext must have positioned
            // the reader on an item.
            ColumnInfo column = _schemaArray[ordinal];

            // The count runs across all pages, so with a threshold of 100 rows 1 to 100 show real
            // data and from row 101 flagged columns return the trial label without touching the
            // item.
            if (column.UseDefault && _currentRow > this._modelGenerator.RowThreshold)
            {
                return SchemaHelper.TrialVersionLabel;
            }

            RSBItem item = _resultList[_recordPosition];
            object val = null;
            // Raw text is read through the parsed DbType of the column.
            string valueAsString = ((FeedItem2)item).GetItemData().GetAttrByName(column.DbType, true);

            // A writable formula column replaces the raw text with the formula result, which then
            // goes through the same type conversion.
            if (column.Formula != null && column.IsWritable)
            {
                val = valueAsString = column.Formula.Evaluate(item);
            }

            if (val == null && column.ConstantValue != null && column.IsSysTable)
            {
                val = valueAsString = column.ConstantValue.agy;
            }

            // Type-name columns return a Type; empty text gives typeof(string).
            if (column.IsTypeName)
            {
                // ok, this is the type column, so we need to return the type
                if (string.IsNullOrEmpty(valueAsString))
                {
                    return typeof(string);
                }
                val = DataTypes.ResolveType(valueAsString);
            }
            else
            {
                val = DataTypes.ConvertOrNull(valueAsString, column.TypeName, _dateTimeFormat);
            }

            // Rounding digits are clamped to 0 to 15 for double and 0 to 28 for decimal, the
            // ranges Math.Round accepts: scale 2 turns 3.14159 into 3.14, and a negative scale
            // rounds to a whole number.
            if (column.NumericScale != 255)
            {
                if (val is double)
                {
                    double v = (double)val;
                    val = Math.Round(v, Math.Min(Math.Max(0, column.NumericScale), 15));
                }
                else if (val is decimal)
                {
                    decimal v = (decimal)val;
                    val = Math.Round(v, Math.Min(Math.Max(0, column.NumericScale), 28));
                }
            }
            return val;
        }

        /// <summary>
        /// Checks to see if there is any data in the result list
        /// </summary>
        /// <returns>T/F on data rows</returns>
        public override bool HasRows()
        {
            // Counts the current page only, so after paging it reflects the latest fetched page.
            bool returnValue = _resultList.Count > 0;
            return returnValue;
        }

        #endregion Data Retrieval routines...

        #region Delegate method definitions...

        /// <summary>
        /// Per-column metadata computed once in GetColumnList, so GetValue does not look up schema
        /// rows or settings on every call.
        /// </summary>
        private sealed class ColumnInfo
        {
            public string TypeName;
            public FunctionBinding Formula;
            public ColumnSpec ConstantValue;

            public string BaseColumnName = "";
            public string ColumnName = "";
            /// <summary>
            /// Parsed from the base column name; GetValue reads the item's attribute through it.
            /// </summary>
            public FeedItemState DbType = null;

            /// <summary>
            /// Set for columns that return the trial label past the row threshold.
            /// </summary>
            public bool UseDefault = false;
            public bool IsWritable = true;
            public bool IsSysTable = true;
            public bool IsTypeName = false;
            public int NumericScale;
        }
        #endregion
    }
}
