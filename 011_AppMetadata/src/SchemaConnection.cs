/*
 * Serves GetSchema-style metadata for a provider derived from DbConnection. GetSchema2 either
 * passes the request to the session's schema provider or matches the collection name
 * case-insensitively and builds the table itself. Fixed collections come from embedded XML or
 * in-memory type rows. Tables, columns, views, procedures and foreign keys come from SQL over sys_
 * catalog tables run through the abstract ReadRows, with any name filter bound as @p1. Index
 * collections are derived from the Tables and Columns results, and the DataTypes table is built
 * once and then cached. One CacheConnection session per instance backs the open-state checks and
 * is released in the finalizer.
 */
namespace App.Metadata
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.IO;

    public abstract class SchemaConnection : DbConnection
    {
        // Abstract methods that need to be overridden by the derived providers
        abstract internal DataTable ReadRows(string query, string parameterName, string parameterValue, DataTable table);
        abstract internal DataTable GetDataSourceInformation();

        /// <summary>
        /// Runs only when the garbage collector finalizes the object; Component.Dispose suppresses
        /// finalization, so a connection disposed explicitly does not reach this ReleaseProvider
        /// call.
        /// </summary>
        ~SchemaConnection()
        {
            Session.ReleaseProvider();
        }

        // Connection string helper methods.
        //
        protected
        void EnsureNotOpen()
        {
            // Once the session reports initialized, settings are frozen and error code 200 with
            // this message is raised instead.
            if (Session.IsInitialized())
            {
                throw ErrorFactory.CreateWithDetail(200, "Can't change connection string after the connection has been opened.");
            }
        }

        internal bool IsConnectionOpen()
        {
            // Open state is read straight from Session.IsOffline; no field on this class records
            // it.
            bool res = Session.IsOffline();
            return res;
        }

        internal bool IsReady()
        {
            // The non-short-circuit & calls Session.IsPassthroughEnabled even when the connection
            // is not open; the result is true only when both calls return true.
            bool res = (this.IsConnectionOpen() & Session.IsPassthroughEnabled());
            return res;
        }

        protected DataTable GetSchema2(string collectionName, string[] restrictions)
        {
            DataTable schemaTable;
            // A session-level schema provider takes over completely and receives the restrictions
            // unchanged, null included; none of the branches below run.
            if (Session.SchemaProvider != null)
            {
                schemaTable = Session.SchemaProvider.GetSchema(collectionName, restrictions);
            }
            else
            {
                // use the existing meta data collection and its implementation.
                if (restrictions == null)
                {
                    // A null array becomes a one-element array holding null, so methods that read
                    // restrictions[0] get no filter. For example, GetTables then sees Length 1,
                    // skips both its name and type checks, and returns every table and view.
                    restrictions = new String[] { null };
                }

                // Each match goes through NameComparer, invariant and case-insensitive by default,
                // so "tables" or "TABLES" selects the Tables branch.
                if (NameComparer.Compare(collectionName, DbMetaDataCollectionNames.MetaDataCollections) == 0)
                {
                    schemaTable = GetMetaDataCollections();
                }
                else if (NameComparer.Compare(collectionName, DbMetaDataCollectionNames.DataSourceInformation) == 0)
                {
                    schemaTable = this.GetDataSourceInformation();
                }
                else if (NameComparer.Compare(collectionName, DbMetaDataCollectionNames.ReservedWords) == 0)
                {
                    schemaTable = this.GetReservedWords();
                }
                else if (NameComparer.Compare(collectionName, DbMetaDataCollectionNames.DataTypes) == 0)
                {
                    // Built on the first DataTypes request and reused afterwards. Later calls
                    // return the same DataTable instance, so a caller that edits it changes what
                    // the next caller sees.
                    if (dataTypes == null)
                    {
                        dataTypes = BuildDataTypes();
                    }

                    schemaTable = dataTypes;
                }
                else if (NameComparer.Compare(collectionName, "Tables") == 0)
                {
                    schemaTable = this.GetTables(restrictions);
                }
                else if (NameComparer.Compare(collectionName, "Columns") == 0)
                {
                    schemaTable = this.GetColumns(restrictions);
                }
                else if (NameComparer.Compare(collectionName, "Views") == 0)
                {
                    schemaTable = this.GetViews(restrictions);
                }
                else if (NameComparer.Compare(collectionName, "ViewColumns") == 0)
                {
                    schemaTable = GetViewColumns(restrictions);
                }
                else if (NameComparer.Compare(collectionName, "Procedures") == 0)
                {
                    schemaTable = GetProcedures(restrictions);
                }
                else if (NameComparer.Compare(collectionName, "ProcedureParameters") == 0)
                {
                    schemaTable = this.GetProcedureParameters(restrictions);
                }
                else if (NameComparer.Compare(collectionName, "Indexes") == 0 || NameComparer.Compare(collectionName, "Index") == 0)
                {
                    // Both the plural and the singular name reach the same index builder.
                    schemaTable = this.GetIndexes(restrictions);
                }
                else if (NameComparer.Compare(collectionName, "IndexColumns") == 0)
                {
                    schemaTable = this.GetIndexColumns(restrictions);
                }
                else if (NameComparer.Compare(collectionName, "ForeignKeys") == 0)
                {
                    schemaTable = this.GetForeignKeys(restrictions);
                }
                else
                {
                    // An unknown collection name yields an empty DataTable with no columns rather
                    // than an exception.
                    schemaTable = new DataTable();
                }
            }

            return schemaTable;
        }

        /// <summary>
        /// Obtains the MetaDataCollections schema table for this connection.
        /// The table will contain the list of supported schema collections. The columns are:
        /// 
        ///     Column                  Type        Notes
        ///     ---------------------------------------
        ///     CollectionName          nvarchar    Name of the schema collection
        ///     NumberOfRestrictions    int         Number of restrictions supported for the schema table
        ///     NumberOfIdentifierParts int         Number of parts in the schema table identifier
        /// </summary>
        private static DataTable GetMetaDataCollections()
        {
            // ReadXml takes rows from elements named like the table, so the table must carry the
            // MetaDataCollections name for the embedded rows to load.
            DataTable metaData = new DataTable(DbMetaDataCollectionNames.MetaDataCollections);
            // The invariant locale keeps sorting and string comparison in this table independent
            // of the current culture.
            metaData.Locale = CultureInfo.InvariantCulture;

            metaData.Columns.Add(DbMetaDataColumnNames.CollectionName, typeof(string));
            metaData.Columns.Add(DbMetaDataColumnNames.NumberOfRestrictions, typeof(int));
            metaData.Columns.Add(DbMetaDataColumnNames.NumberOfIdentifierParts, typeof(int));

            // BeginLoadData suspends notifications, index upkeep and constraints while the XML
            // rows are read; EndLoadData restores them after AcceptChanges.
            metaData.BeginLoadData();
            StringReader sr = new StringReader(SchemaConnection.MetaDataCollectionsXml);
            try
            {
                metaData.ReadXml(sr);
            }
            finally
            {
                // Closing in finally releases the reader even when ReadXml throws.
                sr.Close();
            }

            // AcceptChanges marks the loaded rows Unchanged, so callers get a table with no
            // pending edits.
            metaData.AcceptChanges();
            metaData.EndLoadData();

            return metaData;
        }

        /// <summary>
        /// Obtains the collection of supported reserved words.
        /// </summary>
        protected virtual DataTable GetReservedWords()
        {
            // The base version is a one-column table with no rows, so no word is reported as
            // reserved unless a derived class overrides this.
            DataTable reservedWords = new DataTable();
            reservedWords.Columns.Add("ReservedWord", typeof(string));

            return reservedWords;
        }

        /// <summary>
        /// Obtains a list of supported data types along with the underlying
        /// types to which they are mapped.
        /// </summary>
        protected virtual DataTable BuildDataTypes()
        {
            DataTable types = CreateDataTypeTable();

            // There are sixteen CLR types, and each adds exactly one row in this order; a derived
            // override can supply a different set.
            Type[] types2 = new Type[] {
				typeof(byte), typeof(sbyte),
				typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
				typeof(float), typeof(double), typeof(decimal),
				typeof(System.DateTime), typeof(System.Guid), typeof(string), typeof(object), typeof(bool)
			};

            foreach (Type type2 in types2)
            {
                this.AddDataType(types, type2);
            }

            return types;
        }

        /// <summary>
        /// Generates the structure of the DataTypes collection table without any
        /// actual data.
        /// </summary>
        protected DataTable CreateDataTypeTable()
        {
            DataTable types = new DataTable();

            // all properties are sorted by name so that this table is in 
            // alphabetical order
            types.Columns.Add(DbMetaDataColumnNames.TypeName, typeof(string));
            types.Columns.Add(DbMetaDataColumnNames.ProviderDbType, typeof(int));
            types.Columns.Add(DbMetaDataColumnNames.ColumnSize, typeof(int));
            types.Columns.Add(DbMetaDataColumnNames.CreateFormat, typeof(string));
            types.Columns.Add(DbMetaDataColumnNames.CreateParameters, typeof(string));
            types.Columns.Add(DbMetaDataColumnNames.DataType, typeof(string));
            types.Columns.Add(DbMetaDataColumnNames.IsAutoIncrementable, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsBestMatch, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsCaseSensitive, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsConcurrencyType, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsFixedLength, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsFixedPrecisionScale, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsLiteralSupported, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsLong, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsNullable, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsSearchable, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsSearchableWithLike, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.IsUnsigned, typeof(bool));
            types.Columns.Add(DbMetaDataColumnNames.LiteralPrefix, typeof(string));
            types.Columns.Add(DbMetaDataColumnNames.LiteralSuffix, typeof(string));
            types.Columns.Add(DbMetaDataColumnNames.MaximumScale, typeof(int));
            types.Columns.Add(DbMetaDataColumnNames.MinimumScale, typeof(int));

            return types;
        }

        /// <summary>
        /// Populates a datatypes data table with a given type's data.
        /// </summary>
        protected void AddDataType(DataTable table, System.Type type)
        {
            // Only some columns are set here. ColumnSize, CreateFormat, CreateParameters,
            // IsAutoIncrementable, IsCaseSensitive, IsConcurrencyType, IsFixedPrecisionScale,
            // IsLong, IsSearchableWithLike and both scale columns stay DBNull in every row added.
            DataRow dr = table.NewRow();

            // Worked example for typeof(int): TypeName Int32, DataType System.Int32,
            // IsLiteralSupported true because Int32 is primitive, IsFixedLength and IsSearchable
            // true, IsUnsigned false, and no literal delimiters.
            dr[DbMetaDataColumnNames.TypeName] = type.Name;
            dr[DbMetaDataColumnNames.ProviderDbType] = (int)DataTypeHelper.ToDbType(type);
            dr[DbMetaDataColumnNames.DataType] = type.ToString();
            dr[DbMetaDataColumnNames.IsBestMatch] = true;
            // decimal, DateTime and Guid are not CLR primitives, so like object they get false
            // here; string is the one non-primitive added.
            dr[DbMetaDataColumnNames.IsLiteralSupported] = (type.IsPrimitive || type == typeof(string));
            dr[DbMetaDataColumnNames.IsNullable] = true;
            // Only string is reported as variable length; every other type, including object and
            // decimal, is reported as fixed length.
            dr[DbMetaDataColumnNames.IsFixedLength] = !(type == typeof(string));  // hack
            // object is the only type in the base list reported as not searchable.
            dr[DbMetaDataColumnNames.IsSearchable] = !(type == typeof(object));   // hack
            // sbyte is signed and stays false; these four are the only types marked unsigned.
            dr[DbMetaDataColumnNames.IsUnsigned] = (type == typeof(byte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong));
            // Strings alone get single-quote delimiters; for every other type LiteralPrefix and
            // LiteralSuffix stay DBNull.
            if (type == typeof(string))
            {
                dr[DbMetaDataColumnNames.LiteralPrefix] = "'";
                dr[DbMetaDataColumnNames.LiteralSuffix] = "'";
            }

            table.Rows.Add(dr);
        }

        /// <summary>
        /// These are names for data source information entries, readable by derived classes; the
        /// thirteen above the DbMetaDataColumnNames group are literal strings.
        /// </summary>
        protected static readonly String Ansi92SqlSupportKey = "SupportsAnsi92Sql";
        protected static readonly String QuotedIdentifierPartsKey = "SupportsQuotedIdentifierParts";
        protected static readonly String IdentifierOpenQuoteKey = "IdentifierOpenQuote";
        protected static readonly String IdentifierCloseQuoteKey = "IdentifierCloseQuote";
        protected static readonly String ParameterPrefixKey = "ParameterPrefix";
        protected static readonly String ParameterPrefixInNameKey = "ParameterPrefixInName";
        protected static readonly String VerifySqlSupportKey = "SupportsVerifySQL";
        protected static readonly String ColumnAliasSupportKey = "ColumnAliasSupported";
        protected static readonly String TableAliasSupportKey = "TableAliasSupported";
        protected static readonly String TableSupportKey = "TableSupported";
        protected static readonly String UserSupportKey = "UserSupported";
        protected static readonly String SchemaSupportKey = "SchemaSupported";
        protected static readonly String CatalogSupportKey = "CatalogSupported";
        /// <summary>
        /// The last six take their text from DbMetaDataColumnNames, so they equal the standard
        /// DataSourceInformation column names.
        /// </summary>
        protected static readonly String SupportedJoinOperatorsKey = DbMetaDataColumnNames.SupportedJoinOperators;
        protected static readonly String ParameterNamePatternKey = DbMetaDataColumnNames.ParameterNamePattern;
        protected static readonly String ParameterMarkerFormatKey = DbMetaDataColumnNames.ParameterMarkerFormat;
        protected static readonly String ParameterNameMaxLengthKey = DbMetaDataColumnNames.ParameterNameMaxLength;
        protected static readonly String DataSourceProductNameKey = DbMetaDataColumnNames.DataSourceProductName;
        protected static readonly String DataSourceProductVersionKey = DbMetaDataColumnNames.DataSourceProductVersion;

        /// <summary>
        /// Cache for the DataTypes collection. It is null until GetSchema2 first asks for it and is
        /// never reset on this instance.
        /// </summary>
        private DataTable dataTypes = null;

        /// <summary>
        /// This field is not readonly, so a derived class can assign another comparer. It governs
        /// only the collection-name matching in GetSchema2; GetTables compares table types with its
        /// own ignore-case string.Compare.
        /// </summary>
        protected StringComparer NameComparer = StringComparer.InvariantCultureIgnoreCase;

        /// <summary>
        /// Each MetaDataCollections element becomes one row of the table built in
        /// GetMetaDataCollections, holding a collection name with its restriction and
        /// identifier-part counts.
        /// </summary>
        private static readonly String MetaDataCollectionsXml = @"<?xml version='1.0' encoding='utf-8'?><DocumentElement><MetaDataCollections><CollectionName>MetaDataCollections</CollectionName><NumberOfRestrictions>0</NumberOfRestrictions><NumberOfIdentifierParts>0</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>DataSourceInformation</CollectionName><NumberOfRestrictions>0</NumberOfRestrictions><NumberOfIdentifierParts>0</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>DataTypes</CollectionName><NumberOfRestrictions>0</NumberOfRestrictions><NumberOfIdentifierParts>0</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>ReservedWords</CollectionName><NumberOfRestrictions>0</NumberOfRestrictions><NumberOfIdentifierParts>0</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>DataTypes</CollectionName><NumberOfRestrictions>0</NumberOfRestrictions><NumberOfIdentifierParts>0</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>DataTypes</CollectionName><NumberOfRestrictions>0</NumberOfRestrictions><NumberOfIdentifierParts>0</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>Tables</CollectionName><NumberOfRestrictions>4</NumberOfRestrictions><NumberOfIdentifierParts>3</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>Columns</CollectionName><NumberOfRestrictions>4</NumberOfRestrictions><NumberOfIdentifierParts>4</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>Views</CollectionName><NumberOfRestrictions>3</NumberOfRestrictions><NumberOfIdentifierParts>3</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>ViewColumns</CollectionName><NumberOfRestrictions>4</NumberOfRestrictions><NumberOfIdentifierParts>4</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>Indexes</CollectionName><NumberOfRestrictions>4</NumberOfRestrictions><NumberOfIdentifierParts>3</NumberOfIdentifierParts></MetaDataCollections><MetaDataCollections><CollectionName>IndexColumns</CollectionName><NumberOfRestrictions>5</NumberOfRestrictions><NumberOfIdentifierParts>4</NumberOfIdentifierParts></MetaDataCollections></DocumentElement>";

        /// <summary>
        /// Created with the connection and shared by the finalizer, EnsureNotOpen,
        /// IsConnectionOpen, IsReady and the schema-provider check in GetSchema2.
        /// </summary>
        internal CacheConnection Session = new CacheConnection();

        // Index:
        //    0) None
        //    1) Catalog
        //    2) Schema
        //    3) Table
        protected DataTable GetIndexes(string[] restrictions)
        {
            // This is implemented becausse there's no Primary Keys metadatacollection in the spec like there is for
            // foreign keys

            DataTable tables = this.GetTables(restrictions);

            // The same restrictions went to GetTables, so a table name at index 2 or a type at
            // index 3 narrows this list the same way.
            DataTable result = new DataTable("Index");
            result.Columns.Add("TableName", typeof(string));
            result.Columns.Add("IndexName", typeof(string));
            result.Columns.Add("IsUnique", typeof(bool));
            result.Columns.Add("IsPrimary", typeof(bool));

            // Every table or view row yields one index row named PrimaryKeys, marked unique and
            // primary, without looking at the table's key columns.
            foreach (DataRow dr in tables.Rows)
            {
                DataRow indexRow = result.NewRow();
                // The query's TABLE_NAME column is found here as Table_Name because DataTable
                // column lookup falls back to a case-insensitive match.
                indexRow[0] = dr["Table_Name"];
                indexRow[1] = "PrimaryKeys";
                indexRow[2] = true;
                indexRow[3] = true;

                result.Rows.Add(indexRow);
            }

            return result;
        }

        // Index Columns:
        //    0) None
        //    1) Catalog
        //    2) Schema
        //    3) Table
        //    4) Index Name
        protected DataTable GetIndexColumns(string[] restrictions)
        {
            // The filter follows GetColumns: with exactly four restrictions the table name comes
            // from index 2, otherwise from index 0.
            DataTable columns = this.GetColumns(restrictions);

            DataTable result = new DataTable("IndexColumns");
            result.Columns.Add("TableName", typeof(string));
            result.Columns.Add("IndexName", typeof(string));
            result.Columns.Add("ColumnName", typeof(string));
            result.Columns.Add("Ordinal", typeof(int));

            foreach (DataRow dr in columns.Rows)
            {
                // Only columns flagged IsKey become rows. Each is named PrimaryKeys to match the
                // index rows from GetIndexes, and Ordinal carries the column's ordinal within its
                // table.
                if (Convert.ToBoolean(dr["IsKey"]))
                {
                    DataRow indexRow = result.NewRow();
                    indexRow[0] = dr["TableName"];
                    indexRow[1] = "PrimaryKeys";
                    indexRow[2] = dr["ColumnName"];
                    indexRow[3] = dr["ColumnOrdinal"];

                    result.Rows.Add(indexRow);
                }
            }

            return result;
        }

        // Foreign Keys:
        //    0) None
        //    1) Catalog
        //    2) Schema
        //    3) Table
        protected DataTable GetForeignKeys(string[] restrictions)
        {
            string strForeignKeys = "SELECT TableName, ColumnName, IsForeignKey, ReferencedTableName, ReferencedColumnName FROM sys_keycolumns";
            string tableName = string.Empty;
            // Four restrictions put the table name at index 2; any other length, including the
            // one-element array GetSchema2 makes from null, reads index 0.
            if (restrictions.Length == 4)
            {
                tableName = restrictions[2];
            }
            else
            {
                tableName = restrictions[0];
            }

            // Null or empty adds no WHERE clause, so key columns of every table are read; the
            // value is still passed to ReadRows as @p1.
            if (!string.IsNullOrEmpty(tableName))
            {
                strForeignKeys += " WHERE TableName=@p1";
            }

            DataTable keycolumns = this.ReadRows(strForeignKeys, "@p1", tableName, new DataTable());

            // The result uses upper-case, information-schema style column names, filled by
            // position in the loop below.
            DataTable dt = new DataTable("ForgeinKeys");
            dt.Columns.Add("TABLE_NAME", typeof(string));
            dt.Columns.Add("COLUMN_NAME", typeof(string));
            dt.Columns.Add("FOREIGN_KEY_TABLE_NAME", typeof(string));
            dt.Columns.Add("FOREIGN_KEY_COLUMN_NAME", typeof(string));
            dt.Columns.Add("TYPE", typeof(string));
            dt.Columns.Add("IS_DEFERRABLE", typeof(string));
            dt.Columns.Add("INITIALLY_DEFERRED", typeof(string));

            foreach (DataRow dr in keycolumns.Rows)
            {
                // A key-column row is kept only when Utility.ParseBoolOrDefault returns true for
                // its IsForeignKey text, with false passed as the default.
                if (Utility.ParseBoolOrDefault(dr["IsForeignKey"].ToString(), false))
                {
                    DataRow drow = dt.NewRow();
                    drow[0] = dr["TableName"];
                    drow[1] = dr["ColumnName"];
                    drow[2] = dr["ReferencedTableName"];
                    drow[3] = dr["ReferencedColumnName"];
                    // The constraint type and both deferrability flags are the same constants on
                    // every row.
                    drow[4] = "FOREIGN KEY";
                    drow[5] = "NO";
                    drow[6] = "NO";

                    dt.Rows.Add(drow);
                }
            }

            return dt;
        }

        // Tables:
        //    0) None
        //    1) Catalog
        //    2) Schema
        //    3) Table Name
        //    4) Table Type
        protected DataTable GetTables(string[] restrictions)
        {
            // Build the commands in terms of the restrictions
            string strTables = "SELECT CatalogName as TABLE_CATALOG, SchemaName as TABLE_SCHEMA, TableName as TABLE_NAME, '{0}' as TABLE_TYPE FROM {1}";
            // An empty string, not null, so with fewer than three restrictions no WHERE clause is
            // added.
            string tableName = "";
            int tableType;

            if (restrictions.Length > 2)
            {
                // Index 2 carries the table name; for example, {null, null, "Orders"} filters both
                // queries on TableName = Orders.
                tableName = restrictions[2];
            }

            // 0 selects base tables and views, 1 base tables only, and 2 views only.
            tableType = 0;
            if (restrictions.Length > 3)
            {
                if (restrictions[3] == null)
                {
                    // A null type behaves like no type restriction.
                    tableType = 0;
                }
                else if (string.Compare("TABLE", restrictions[3], true) == 0 || string.Compare("BASE TABLE", restrictions[3], true) == 0)
                {
                    // "TABLE" and "BASE TABLE" are both accepted, compared ignoring case.
                    tableType = 1;
                }
                else if (string.Compare("VIEW", restrictions[3], true) == 0)
                {
                    tableType = 2;
                }
                else
                {
                    // if the where clause does not match any of the types get nothing
                    strTables = string.Format(strTables, "BASE TABLE", "sys_tables") + " WHERE 0=1 ";

                    // WHERE 0=1 matches no row, so the caller gets a table with the query's TABLE_
                    // columns and zero rows.
                    DataTable dtempty = this.ReadRows(strTables, "@p1", tableName, new DataTable());
                    return dtempty;
                }
            }

            // The WHERE is appended before formatting, so it ends up in both the base-table and
            // the view query built from this one template.
            if (!string.IsNullOrEmpty(tableName))
            {
                strTables += " WHERE TableName=@p1";
            }

            // {0} fills the constant TABLE_TYPE value and {1} the catalog table; for example, the
            // view query selects 'VIEW' as TABLE_TYPE FROM sys_views.
            string baseTable = string.Format(strTables, "BASE TABLE", "sys_tables");
            string views = string.Format(strTables, "VIEW", "sys_views");
            DataTable tables;
            switch (tableType)
            {
                case 1:
                    tables = this.ReadRows(baseTable, "@p1", tableName, new DataTable());
                    break;

                case 2:
                    tables = this.ReadRows(views, "@p1", tableName, new DataTable());
                    break;

                default:
                    DataTable baseTables = this.ReadRows(baseTable, "@p1", tableName, new DataTable());
                    DataTable viewTables = this.ReadRows(views, "@p1", tableName, new DataTable());
                    // The untyped tables have no primary key, so Merge appends the view rows after
                    // the base-table rows instead of matching them.
                    baseTables.Merge(viewTables);
                    tables = baseTables;
                    break;
            }

            return tables;
        }

        // Columns
        //    0) None
        //    1) Catalog
        //    2) Schema
        //    3) Table Name
        //    4) Column Name
        protected DataTable GetColumns(string[] restrictions)
        {
            // The aliases map catalog columns onto SchemaTable names. IsKey fills both IsUnique
            // and IsKey, SystemDataType fills DataType, NonVersionedProviderType and ProviderType,
            // and ProviderType becomes CompactDataType.
            string strColumns = @"SELECT 
                       ColumnName, Ordinal as ColumnOrdinal, TableName, ColumnSize,
                       IsDBGenerated as IsAutoIncrement,
                       IsKey as IsUnique, IsKey, SystemDataType as DataType,
                       SystemDataType as NonVersionedProviderType,
                       IsNullable as AllowDBNull, SystemDataType as ProviderType,
                       ProviderType as CompactDataType,
                       IsExpression, IsReadOnly,
                       Description, NumericScale, 
					   NumericPrecision,
                       ORDINAL_POSITION					   
                     FROM sys_tablecolumns";

            // Build the commands in terms of the restrictions
            string tableName = string.Empty;
            // For example, {null, null, "Orders", null} filters on Orders, while a five-element
            // array carrying a column name reads its table filter from index 0.
            if (restrictions.Length == 4)
            {
                tableName = restrictions[2];
            }
            else
            {
                tableName = restrictions[0];
            }

            if (!string.IsNullOrEmpty(tableName))
            {
                strColumns += " WHERE TableName=@p1";
            }

            // Loading into a SchemaTable makes the query aliases map onto its columns and gives
            // missing values the SchemaTable defaults. Its ColumnName key is dropped, as the
            // columns of two tables can share a name.
            DataTable columnOutput = this.ReadRows(strColumns, "@p1", tableName, new SchemaTable() { PrimaryKey = null });

            return columnOutput;
        }

        // Views
        //    0) None
        //    1) Catalog
        //    2) Schema
        //    3) Table
        protected DataTable GetViews(string[] restrictions)
        {
            // CHECK_OPTION and IS_UPDATEABLE are constants, so every view is reported as 'NONE'
            // and 'NO'.
            string strInformationSchemaViews = "SELECT CatalogName as TABLE_CATALOG, SchemaName as TABLE_SCHEMA, TableName as TABLE_NAME, 'NONE' as CHECK_OPTION, 'NO' as IS_UPDATEABLE FROM sys_views";
            // Only restrictions[0] is read, so the array needs at least one element; the
            // one-element null array from GetSchema2 gives no filter.
            string tableName = restrictions[0];
            if (!string.IsNullOrEmpty(tableName))
            {
                strInformationSchemaViews += " WHERE TableName=@p1";
            }

            DataTable tables = this.ReadRows(strInformationSchemaViews, "@p1", tableName, new DataTable());
            return tables;
        }

        // View Columns
        //    0) None
        //    1) Catalog
        //    2) Schema
        //    3) View
        //    4) Column
        protected DataTable GetViewColumns(string[] restrictions)
        {
            // Uses the same projection as GetColumns, but reads sys_viewcolumns and does not
            // select ORDINAL_POSITION.
            string strViewColumns = @"SELECT 
                       ColumnName, Ordinal as ColumnOrdinal, TableName, ColumnSize,
                       IsDBGenerated as IsAutoIncrement,
                       IsKey as IsUnique, IsKey, SystemDataType as DataType,
                       SystemDataType as NonVersionedProviderType,
                       IsNullable as AllowDBNull, SystemDataType as ProviderType,
                       ProviderType as CompactDataType,
                       IsExpression, IsReadOnly,
                       Description,NumericScale, 
                       NumericPrecision
                     FROM sys_viewcolumns";

            // The view name filter comes from restrictions[0]; null or empty returns columns of
            // every view.
            string tableName = restrictions[0];
            if (!string.IsNullOrEmpty(tableName))
            {
                strViewColumns += " WHERE TableName=@p1";
            }

            // ViewColumnTable keeps the ColumnName primary key from SchemaTable, which GetColumns
            // clears on its own target.
            DataTable columnOutput = this.ReadRows(strViewColumns, "@p1", tableName, new ViewColumnTable());

            return columnOutput;
        }

        // Procedures
        //    0) None
        //    1) Catalog
        //    2) Schema
        //    3) Procedure Name
        protected DataTable GetProcedures(string[] restrictions)
        {
            // Returns only the catalog, schema and name of each procedure; restrictions[0] filters
            // by ProcedureName.
            string strInformationSchemaProcedures = "SELECT CatalogName as PROCEDURE_CATALOG, SchemaName as PROCEDURE_SCHEMA, ProcedureName as PROCEDURE_NAME FROM sys_procedures";
            string tableName = restrictions[0];
            if (!string.IsNullOrEmpty(tableName))
            {
                strInformationSchemaProcedures += " WHERE ProcedureName=@p1";
            }

            DataTable tables = this.ReadRows(strInformationSchemaProcedures, "@p1", tableName, new DataTable());
            return tables;
        }

        // Procedure Parameters
        //    0) None
        //    1) Catalog
        //    2) Schema
        //    3) Procedure Name
        //    4) Parameter
        protected DataTable GetProcedureParameters(string[] restrictions)
        {
            // Direction is renamed Mode, and SystemDataType fills both Type-typed columns of
            // ProcedureParameterTable.
            string strInformationSchemaProcedures = @"SELECT
                       ProcedureName, ParameterName, Ordinal,
                       Direction as Mode, SystemDataType as DataType,
                       SystemDataType as ProviderType, Description
                     FROM sys_procedureparameters";

            string tableName = restrictions[0];
            if (!string.IsNullOrEmpty(tableName))
            {
                strInformationSchemaProcedures += " WHERE ProcedureName=@p1";
            }

            // The target passed in already has the seven ProcedureParameterTable columns the
            // aliases above are named for.
            DataTable tables = this.ReadRows(strInformationSchemaProcedures, "@p1", tableName, new ProcedureParameterTable());
            return tables;
        }

        protected override void Dispose(bool disposing)
        {
            // Close runs only on explicit disposal; when disposing is false, only the base cleanup
            // below runs.
            if (disposing)
            {
                Close();
            }

            base.Dispose(disposing);
        }
    }
}
