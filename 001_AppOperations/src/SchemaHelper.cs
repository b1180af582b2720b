/*
 * Builds and reads schema metadata items (RSBItem attribute sets) for tables, views, procedures
 * and columns, and decides how a table's data is sourced. CreateColumnItem derives size,
 * precision, scale and nullability from a few inputs and writes a full set of schema-table
 * attributes. The internal getters read those same attribute names back, so the names written and
 * the names read must stay in step. Column selection text becomes ColumnSpec lists through
 * ParseColumnSpecs and is filtered per source by FilterColumns, and ValidateColumnRef checks query
 * column references against column items. ResolveSourceKind picks Data, Script or Schema by
 * testing for .rsd files and registered tables in a fixed priority order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MelmeTro;

namespace App.Operations
{
    class SchemaHelper
    {
        #region Constants
        #region Column names

        public static string TrialLabel  = "N/A-Trial Version";        

        /// <summary>
        /// Name suffixes that IsCacheName, IsDeletedName, IsTempName and StripSuffix match by
        /// lower-casing both sides, so "Orders#CACHE" counts as a cache name.
        /// </summary>
        public static string CacheSuffix  = "#Cache";
        public static string DeletedSuffix  = "#Deleted";
        public static string TempSuffix  = "#Temp";
        /// <summary>
        /// Size text used when CreateColumnItem gets a null or empty size, and always by the two
        /// shorter overloads.
        /// </summary>
        public static string DefaultSize  = "2000";

        #region GetTables
        /// <summary>
        /// Upper-case result column names for table listings.
        /// </summary>
        public static string TableCatColumn  = "TABLE_CAT";
        public static string  TableSchemaColumn  = "TABLE_SCHEM";
        public static string TableNameColumn  = "TABLE_NAME";
        #endregion

        #region GetColumns
        /// <summary>
        /// Upper-case column names for column listings, a separate naming set from the mixed-case
        /// schema attributes below.
        /// </summary>
        public static string ColumnNameColumn  = "COLUMN_NAME";
        public static string DataTypeColumn  = "DATA_TYPE";
        public static string TypeNameColumn  = "TYPE_NAME";
        public static string ColumnSizeColumn  = "COLUMN_SIZE";
        public static string BufferLengthColumn  = "BUFFER_LENGTH";
        public static string DecimalDigitsColumn  = "DECIMAL_DIGITS";
        public static string NumPrecRadixColumn  = "NUM_PREC_RADIX";
        public static string NullableColumn  = "NULLABLE";
        public static string IsAutoIncrementColumn  = "IS_AUTOINCREMENT";
        public static string IsReadOnlyColumn  = "ISREADONLY";
        public static string RemarksColumn  = "REMARKS";
        public static string ColumnDefaultColumn  = "COLUMN_DEF";
        public static string SqlDataTypeColumn  = "SQL_DATA_TYPE";
        public static string SqlDatetimeSubColumn  = "SQL_DATETIME_SUB";
        public static string CharOctetLengthColumn  = "CHAR_OCTET_LENGTH";
        public static string OrdinalPositionColumn  = "ORDINAL_POSITION";
        public static string IsNullableColumn  = "IS_NULLABLE";
        public static string IsKeyColumn  = "ISKEY";
        public static string ScopeCatalogColumn  = "SCOPE_CATLOG";
        public static string ScopeSchemaColumn  = "SCOPE_SCHEMA";
        public static string ScopeTableColumn  = "SCOPE_TABLE";
        public static string SourceDataTypeColumn  = "SOURCE_DATA_TYPE";
        public static string NumericPrecisionColumn  = "NUMERICPRECISION";
        #endregion

        #region GetSchema
        /// <summary>
        /// Attribute names written onto column items by CreateColumnItem and read back by the
        /// internal getters; renaming one here changes both sides at once.
        /// </summary>
        public static string IdAttr  = "Id";
        public static string ColumnNameAttr  = "ColumnName";
        public static string ColumnOrdinalAttr  = "ColumnOrdinal";
        public static string OrdinalAttr  = "Ordinal";
        public static string TableNameAttr  = "TableName";
        public static string BaseServerNameAttr  = "BaseServerName";
        public static string BaseSchemaNameAttr  = "BaseSchemaName";
        public static string BaseCatalogNameAttr  = "BaseCatalogName";
        public static string BaseTableNameAttr  = "BaseTableName";
        public static string BaseColumnNameAttr  = "BaseColumnName";
        public static string IsDbGeneratedAttr  = "IsDBGenerated";
        public static string ColumnSizeAttr  = "ColumnSize";
        public static string IsLongAttr  = "IsLong";
        public static string IsKeyAttr  = "IsKey";
        public static string IsRowVersionAttr  = "IsRowVersion";
        public static string SystemDataTypeAttr  = "SystemDataType";
        public static string DataTypeAttr  = "DataType";
        public static string IsNullableAttr  = "IsNullable";
        public static string IsExpressionAttr  = "IsExpression";
        public static string IsHiddenAttr  = "IsHidden";
        public static string IsReadOnlyAttr  = "IsReadOnly";
        public static string DescriptionAttr  = "Description";
        public static string IsAutoIncrementAttr  = "IsAutoIncrement";
        public static string IsUniqueAttr  = "IsUnique";
        public static string NonVersionedProviderTypeAttr  = "NonVersionedProviderType";
        public static string AllowDbNullAttr  = "AllowDBNull";
        public static string ProviderTypeAttr  = "ProviderType";
        public static string NumericScaleAttr  = "NumericScale";
        public static string NumericPrecisionAttr  = "NumericPrecision";
        public static string PropertiesAttr  = "Properties";
        public static string ReferenceAttr  = "Reference";
        public static string IsForeignKeyAttr  = "IsForeignKey";
        public static string ReferencedTableNameAttr  = "ReferencedTableName";
        public static string ReferencedColumnNameAttr  = "ReferencedColumnName";
        #endregion        
        #endregion

        #region GetSchemas

        /// <summary>
        /// Upper-case column names for schema listings.
        /// </summary>
        public static string TableCatMetaColumn  = "TABLE_CAT";
        public static string TableSchemaMetaColumn  = "TABLE_SCHEM";
        public static string TableNameMetaColumn  = "TABLE_NAME";
        public static string TableTypeMetaColumn  = "TABLE_TYPE";
        public static string RemarksMetaColumn  = "REMARKS";
        public static string TypeCatMetaColumn  = "TYPE_CAT";
        public static string TypeSchemaMetaColumn  = "TYPE_SCHEM";
        public static string TypeNameMetaColumn  = "TYPE_NAME";
        public static string SelfReferencingColumnMeta  = "SELF_REFERENCING_COL_NAME";
        public static string RefGenerationMetaColumn  = "REF_GENERATION";

        /// <summary>
        /// Attribute names BuildSchemaItem writes; the Id and TableName attributes both receive the
        /// object name.
        /// </summary>
        public static string ExtraPropertiesAttr = "Properties";
        public static string TableItemIdAttr = "Id";
        public static string TableItemNameAttr = "TableName";
        #endregion

        #region GetDataSourceInformation
        /// <summary>
        /// Catalog, schema and object type attributes that BuildSchemaItem sets.
        /// </summary>
        public static string SchemaNameAttr  = "SchemaName";
        public static string CatalogNameAttr  = "CatalogName";
        public static string TypeAttr  = "Type";
        #endregion

        #region GetStoredProcedures
        /// <summary>
        /// Attribute names BuildProcedureItem writes for a procedure entry.
        /// </summary>
        public static string ProcedureIdAttr  = "Id";
        public static string ProcedureNameAttr  = "ProcedureName";
        public static string ProcedureCatalogAttr  = "CatalogName";
        public static string ProcedureSchemaAttr  = "SchemaName";
        #endregion

        #region GetStoredProcedures
        public static string SpIdAttr  = "Id";
        public static string ParamProcedureNameAttr  = "ProcedureName";
        #endregion

        #region GetProcedureParameters
        /// <summary>
        /// Attribute names for procedure parameter rows.
        /// </summary>
        public static string ParameterNameAttr  = "ParameterName";
        public static string ParameterOrdinalAttr  = "Ordinal";
        public static string ParameterDataTypeAttr  = "DataType";
        public static string ParameterSystemTypeAttr  = "SystemDataType";
        public static string ParameterDescriptionAttr  = "Description";
        public static string ParameterDirectionAttr  = "Direction";
        public static string ParameterScaleAttr  = "Scale";
        #endregion

        /// <summary>
        /// Parallel to ColumnAttrTypes: entry i here is typed by entry i there, 30 entries each, so
        /// adding, removing or reordering a name needs the same change at the same index in the
        /// other array.
        /// </summary>
        public static string[] ColumnAttrNames = new string[] {
            IdAttr, ColumnNameAttr, ColumnOrdinalAttr, OrdinalAttr, TableNameAttr, BaseServerNameAttr,
            BaseSchemaNameAttr, BaseCatalogNameAttr, BaseTableNameAttr, BaseColumnNameAttr, IsDbGeneratedAttr,
            ColumnSizeAttr, IsLongAttr, IsKeyAttr, IsRowVersionAttr, SystemDataTypeAttr, DataTypeAttr,
            IsNullableAttr, IsExpressionAttr, IsHiddenAttr, IsReadOnlyAttr, DescriptionAttr, IsAutoIncrementAttr,
            IsUniqueAttr, NonVersionedProviderTypeAttr, AllowDbNullAttr, ProviderTypeAttr, NumericScaleAttr,
            NumericPrecisionAttr, OrdinalPositionColumn
        };

        /// <summary>
        /// Declared type for each name in ColumnAttrNames at the same index, e.g. ColumnSize is
        /// int, SystemDataType and DataType are Type, IsUnique is bool.
        /// </summary>
        public static Type[] ColumnAttrTypes = new Type[] {
            typeof( string ), typeof( string ), typeof( int ), typeof( int ), typeof( string ), typeof( string ),
            typeof( string ), typeof( string ), typeof( string ), typeof( string ), typeof( bool ),
            typeof( int ), typeof( bool ), typeof( bool ), typeof( bool ), typeof( Type ), typeof( Type ),
            typeof( bool ), typeof( bool ), typeof( bool ), typeof( bool ), typeof( string ), typeof( bool ),
            typeof( bool ), typeof( int ), typeof( bool ), typeof( int ), typeof( int ),
            typeof( int ), typeof( int )
        };

        /// <summary>
        /// Names of system tables and procedures; ResolveSourceKind and HasRsdMetadata append
        /// RsdExtension to the table names to form the file names they look for.
        /// </summary>
        public static string TableColumnsSysTable = "sys_tablecolumns";
        public static string ConnectProcedure = "sys_connect";
        public static string DisconnectProcedure = "sys_disconnect";
        public static string TablesSysTable = "sys_tables";
        public static string ProceduresSysTable = "sys_sps";
        public static string ViewsSysTable = "sys_views";
        public static string DataSysTable = "sys_data";
        public static string SysPrefix = "sys_";
        /// <summary>
        /// Separator between entries of the column selection text that ParseColumnSpecs reads.
        /// </summary>
        public static char[] SeparatorChars = new char[] { ';' };
        public static string RsdExtension = "rsd";
        public static string InDirection = "IN";
        #endregion

        /// <summary>
        /// Creates a metadata item for a table, view or procedure, with the given name as both Id
        /// and TableName, fixed catalog and schema names, and the properties text passed through
        /// unchanged.
        /// </summary>
        public static RSBItem BuildSchemaItem( string name, SchemaObjectKind kind, string properties )
        {
                RSBItem item = ItemHelper.CreateMetaItem();
                item.SetAttr(TableItemIdAttr, name);
                item.SetAttr(TableItemNameAttr, name);
                item.SetAttr(CatalogNameAttr, "MelmeTro");
                item.SetAttr(SchemaNameAttr, "Excel");
                // Only TABLE and VIEW get their own type text; every other SchemaObjectKind is
                // recorded as STORED_PROCEDURE.
                if(kind==SchemaObjectKind.TABLE)
                {
                    item.SetAttr(TypeAttr, "TABLE");
                }
                else if(kind==SchemaObjectKind.VIEW)
                {
                    item.SetAttr(TypeAttr, "VIEW");
                }
                else
                {
                    item.SetAttr(TypeAttr, "STORED_PROCEDURE");
                }
                item.SetAttr(ExtraPropertiesAttr, properties);

                return item;
        }

        /// <summary>
        /// Procedure counterpart of BuildSchemaItem: the name fills both Id and ProcedureName, with
        /// the same fixed catalog and schema names but no type or properties attribute.
        /// </summary>
        public static RSBItem BuildProcedureItem( string name )
        {
            RSBItem item = ItemHelper.CreateMetaItem();
            item.SetAttr(ProcedureIdAttr, name);
            item.SetAttr(ProcedureNameAttr, name);
            item.SetAttr(ProcedureCatalogAttr, "MelmeTro");
            item.SetAttr(ProcedureSchemaAttr, "Excel");

            return item;
        }

        #region Schema Helper Methods

        /// <summary>
        /// Uses DefaultSize, passes null nullability so the key and read-only flags decide it, and
        /// passes empty description, properties and scale, which leaves the scale at its default of
        /// 6 before it is capped.
        /// </summary>
        public static RSBItem CreateColumnItem( string tableName, string columnName, int ordinal, string dataType, bool isKey, bool isReadOnly ) 
        {
            return SchemaHelper.CreateColumnItem( tableName, columnName, DefaultSize, ordinal, dataType, isKey, isReadOnly, null, "", "", "" );
        }

        /// <summary>
        /// Same as the shorter overload but keeps the description.
        /// </summary>
        public static RSBItem CreateColumnItem( string tableName, string columnName, int ordinal, string dataType, bool isKey, bool isReadOnly, string description ) 
        {
            return SchemaHelper.CreateColumnItem( tableName, columnName, DefaultSize, ordinal, dataType, isKey, isReadOnly, null, description, "", "" );
        }

        /// <summary>
        /// Main column builder: derives size, precision and scale, limits string key sizes, decides
        /// nullability, then writes every schema attribute, with the size, precision and scale
        /// attributes chosen last by the DbType mapped from dataType.
        /// </summary>
        public static RSBItem CreateColumnItem( string tableName, string columnName, string size, int ordinal, string dataType, bool isKey, bool isReadOnly, string nullable, string description, string properties, string scale ) 
        {
            InfoElement element = new InfoElement();
            ContextItem contextItem = new ContextItem( element );
            contextItem.sK(true);
            RSBItem item = contextItem;

            int columnSize;
            int precision;
            int scaleValue;
            int maxKeySize;
            bool isNullable;
            DbType dbType;
            string nullableText;

            // An absent size falls back to DefaultSize, so a column always has a size to work
            // from.
            if (size == null || size.Length == 0)
            {
                size = DefaultSize;
            }

            columnSize = ValueConverter.r(size);
            // Precision is columnSize clamped to 1..38: 2000 gives 38, 10 gives 10, and 0 or a
            // negative value gives 1.
            precision = Math.Max(1, Math.Min(columnSize, 38));
            scaleValue = 6;

            // Scale starts at 6 and is replaced only when scale text is given; the cap below keeps
            // it no larger than precision, so precision 4 with the default gives scale 4.
            if (scale != null && scale.Length > 0)
            {
                scaleValue = ValueConverter.r(scale);
            }
            scaleValue = Math.Min(precision, scaleValue);

            // String key columns are size-limited: a positive MaxPrimaryKeyColumnSize value wins,
            // otherwise 255 is used, so size 2000 becomes 255. Only the default branch of the
            // switch below writes columnSize, so the limit shows up only for non-numeric types.
            if (isKey && NameComparer.sz("string", dataType))
            {
                maxKeySize = AppConfig.dcn.E("MaxPrimaryKeyColumnSize");

                if (maxKeySize > 0)
                {
                    columnSize = Math.Min(maxKeySize, columnSize);
                }
                else
                {
                    columnSize = Math.Min(255, columnSize);
                }
            }

            // Explicit nullable text always wins; without it non-key columns are nullable and key
            // columns take their read-only flag, so a writable key with no nullable text comes out
            // not nullable.
            isNullable = (nullable != null) ? MelmeTro.DortaRo.GetAsBool( nullable ) : ( (isKey) ? isReadOnly : true );
            item.SetAttr(IsKeyAttr, DataUtils.sP(isKey));
            item.SetAttr(IsReadOnlyAttr, DataUtils.sP(isReadOnly));
            // The same dataType-to-DbType conversion is repeated below for the two provider type
            // attributes.
            dbType = ValueConverter.s(ValueConverter.n(dataType));
            nullableText = (isNullable) ? "true" : "false";

            // Id combines both names in brackets, e.g. table Orders and column Total give
            // "[Orders][Total]".
            item.SetAttr(IdAttr, String.Format("[{0}][{1}]", tableName, columnName));
            item.SetAttr(ColumnNameAttr, columnName);
            // ColumnOrdinal and Ordinal hold the zero-based ordinal, while ORDINAL_POSITION
            // further down holds ordinal + 1, so ordinal 0 is written as position 1.
            item.SetAttr(ColumnOrdinalAttr, "" + ordinal);
            item.SetAttr(OrdinalAttr, "" + ordinal);
            item.SetAttr(TableNameAttr, tableName);
            item.SetAttr(BaseServerNameAttr, "");
            item.SetAttr(BaseSchemaNameAttr, "Excel");
            item.SetAttr(BaseCatalogNameAttr, "MelmeTro");
            item.SetAttr(BaseTableNameAttr, tableName);
            item.SetAttr(BaseColumnNameAttr, columnName);
            // IsDBGenerated and IsUnique both mirror isKey; IsPrimaryKey later also requires
            // IsReadOnly.
            item.SetAttr(IsDbGeneratedAttr, DataUtils.sP(isKey));
            item.SetAttr(IsLongAttr, "false");
            item.SetAttr(IsRowVersionAttr, "false");
            item.SetAttr(SystemDataTypeAttr, dataType);
            item.SetAttr(DataTypeAttr, dataType);
            item.SetAttr(IsNullableAttr, nullableText);
            item.SetAttr(IsExpressionAttr, "false");
            item.SetAttr(IsHiddenAttr, "false");
            item.SetAttr(DescriptionAttr, description);
            item.SetAttr(IsAutoIncrementAttr, "false");
            item.SetAttr(IsUniqueAttr, DataUtils.sP(isKey));
            // Both provider type attributes hold the integer value of the DbType enum that
            // dataType maps to.
            item.SetAttr(NonVersionedProviderTypeAttr, "" + ((int )ValueConverter.s(ValueConverter.n(dataType))));
            item.SetAttr(AllowDbNullAttr, nullableText);
            item.SetAttr(ProviderTypeAttr, "" + ((int )ValueConverter.s(ValueConverter.n(dataType))));
            item.SetAttr(PropertiesAttr, properties);
            // One-based counterpart of Ordinal.
            item.SetAttr(OrdinalPositionColumn, "" + (ordinal + 1));

            // Numeric types get a fixed byte size (Int32 4, Double and Int64 8, Decimal 17) plus
            // the derived precision and scale, so columnSize is ignored for them; e.g. an Int32
            // column with size "2000" gets ColumnSize 4, precision 38 and scale 6.
            switch (dbType)
            {
                case DbType.Int32:
                    {
                        item.SetAttr(ColumnSizeAttr, "4");
                        item.SetAttr(NumericPrecisionAttr, "" + (precision));
                        item.SetAttr(NumericScaleAttr, "" + (scaleValue));
                    }
                    break;

                case DbType.Double:
                case DbType.Int64:
                    {
                        item.SetAttr(ColumnSizeAttr, "8");
                        item.SetAttr(NumericPrecisionAttr, "" + (precision));
                        item.SetAttr(NumericScaleAttr, "" + (scaleValue));
                    }
                    break;

                case DbType.Decimal:
                    {
                        item.SetAttr(ColumnSizeAttr, "17");
                        item.SetAttr(NumericPrecisionAttr, "" + (precision));
                        item.SetAttr(NumericScaleAttr, "" + (scaleValue));
                    }
                    break;

                // Every other type uses the possibly limited columnSize, and precision and scale
                // are both set to 255 instead of the derived values.
                default:
                    {
                        item.SetAttr(ColumnSizeAttr, "" + (columnSize));
                        item.SetAttr(NumericPrecisionAttr, "" + (255));
                        item.SetAttr(NumericScaleAttr, "" + (255));
                    }
                    break;
            }

            return item;
        }

        /// <summary>
        /// Case-insensitive suffix test; a null name throws NullReferenceException from ToLower.
        /// </summary>
        public static bool IsCacheName(string name) {
            return name.ToLower().EndsWith(CacheSuffix.ToLower());
        }

        public static bool IsTempName(string name) {
            return name.ToLower().EndsWith(TempSuffix.ToLower());
        }

        public static bool IsDeletedName(string name) {
            return name.ToLower().EndsWith(DeletedSuffix.ToLower());
        }

        /// <summary>
        /// Appends #Cache only when it is not already there, so calling this twice gives the same
        /// name.
        /// </summary>
        public static string ToCacheName(string name) {
            return IsCacheName(name) ? name : name + CacheSuffix;
        }

        /// <summary>
        /// Removes at most one suffix, checked in the order cache, deleted, temp: "Orders#Cache"
        /// gives "Orders", while "A#Temp#Cache" gives "A#Temp". Because the length of the constant
        /// is used, mixed-case suffixes are removed as well.
        /// </summary>
        public static string StripSuffix(string name) {
            if (IsCacheName(name)) {
                return name.Substring(0, name.Length-CacheSuffix.Length );
            }
            if (IsDeletedName(name)) {
                return name.Substring(0, name.Length-DeletedSuffix.Length );
            }
            if (IsTempName(name)) {
                return name.Substring(0, name.Length-TempSuffix.Length );
            }
            return name;
        }

        /// <summary>
        /// Parses the selection text and keeps only the specs whose SourceName NameComparer.sz
        /// matches against sourceName, plus any spec whose SourceName is exactly "*"; empty text
        /// gives an empty list.
        /// </summary>
        public static ItemList<ColumnSpec> FilterColumns( string text, string sourceName ) {

            ItemList<ColumnSpec> specs = ParseColumnSpecs( text );
            ItemList<ColumnSpec> result = new ItemList<ColumnSpec>();

            foreach (ColumnSpec spec in specs) {
                if (NameComparer.sz( sourceName, spec.SourceName ) || spec.SourceName.Equals( "*" )) {
                    result.Add( spec );
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Reads entries of the form source=value,value. A value of "*" gives kind All, a value
        /// containing "-" gives Exclude, and anything else gives Include, each spec carrying the
        /// text left of "=" as its SourceName.
        /// </summary>
        public static ItemList<ColumnSpec> ParseColumnSpecs( string text )
        {
            ItemList<ColumnSpec> specs = new ItemList<ColumnSpec>();

            // No selection text means no specs, not an All spec.
            if ( DataUtils.ng( text ) ) {
                return specs;
            }

            string[] entries = DataUtils.X( text, true, new string( SeparatorChars ) );
            foreach ( string entry in entries )
            {
                string[] pair = entry.Split( '=' );
                string sourceName = pair[ 0 ];

                // An entry that is only "*" adds one All spec and returns at once: specs from
                // earlier entries stay in the list and later entries are never read.
                if ( "*".Equals( sourceName ) )
                {
                    ColumnSpec allSpec = new ColumnSpec();
                    allSpec.Name = "*";
                    allSpec.Kind = ColumnKind.All;
                    allSpec.SourceName = "*";
                    specs.Add( allSpec );
                    return specs;
                }

                // Only the text right of the first "="; anything after a second "=" in the entry
                // is dropped by the Split.
                string[] values = DataUtils.nn( pair[ 1 ], "," );
                foreach ( string value in values )
                {
                    ColumnKind kind;
                    if ( "*".Equals( value ) )
                    {
                        kind = ColumnKind.All;
                    }
                    else if ( value.Contains( "-" ) )
                    {
                        kind = ColumnKind.Exclude;
                    }
                    else
                    {
                        kind = ColumnKind.Include;
                    }
                    ColumnSpec spec = new ColumnSpec();
                    // Every hyphen is removed, not just a leading one: "-B" gives Name "B" and
                    // "A-B" gives Name "AB", both with kind Exclude.
                    spec.Name = value.IndexOf( '-' ) > -1 ? value.Replace( "-", "" ) : value;
                    spec.Kind = kind;
                    spec.SourceName = pair[ 0 ];
                    specs.Add( spec );
                }
            }
            return specs;
        }

        /// <summary>
        /// A custom schema always counts as a match. Otherwise each name in schema.columns is
        /// passed to the collector, and the result compares collector.sy() with
        /// schema.GetColumns().ns().
        /// </summary>
        public static bool ColumnsMatchSchema( TableSchema schema ) {
            ValueCollector collector = new ValueCollector();

            if (schema.hasCustomSchema) {
                return true;
            }

            foreach (ColumnInfo2 column in schema.columns) {
                collector.sQ(column.GetColumnName(), 0);
            }

            return collector.sy() == schema.GetColumns().ns();
        }

        /// <summary>
        /// True when any selected expression is "*"; if "*" appears while query.aca.ns() is above
        /// 1, the code throws what ErrorFactory.g builds from 400 and the message. A query with no
        /// "*" returns false.
        /// </summary>
        public static bool IsStarOnlyQuery( SelectQuery query ) {

            foreach (QueryExpression expression in query.aca) {
                if (expression.s.Equals( "*" )) {
                    if (query.aca.ns() > 1) {
                        throw ErrorFactory.g( 400, "'*' must be the only column in the query when used." );
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds column items from the attribute names of the item returned by items.sj(0). Each
        /// becomes a non-key, read-only string column of source.acb, numbered 0, 1, 2 in ListAttrs
        /// order. When items.ns() is below 1 an empty list is returned.
        /// </summary>
        public static ItemList<RSBItem> CreateColumnItems( ItemList<RSBItem> items, TableSource source ) {
            ItemList<RSBItem> result = new ItemList<RSBItem>();
            int ordinal = 0;

            if (items.ns() < 1)
            {
                return result;
            }

            foreach (string attrName in items.sj( 0 ).ListAttrs()) {
                result.Add( SchemaHelper.CreateColumnItem( source.acb, attrName, ordinal++, "string", false, true ) );
            }
            return result;
        }

        /// <summary>
        /// Priority order matters: a deleted table name, then a per-table script, then the columns
        /// system table, then the data system table, with Script as the last resort. Moving a check
        /// changes which kind wins when several files or tables exist.
        /// </summary>
        public static SourceKind ResolveSourceKind( string location, string tableName )
        {
            // A #Deleted table name returns Data before any file or registry lookup.
            if ( tableName != null && tableName.Length > 0 && IsDeletedName( tableName ) )
            {
                return SourceKind.Data;
            }

            string columnsFile = TableColumnsSysTable + "." + RsdExtension;
            string columnsPath = DataUtils.sw( location, columnsFile );

            if ( tableName != null && tableName.Length > 0 )
            {
                string scriptFile = tableName + "." + RsdExtension;
                string scriptPath = "";
                // If building the script path throws, scriptPath stays empty, so only the registry
                // check below can select Script.
                try
                {
                    scriptPath = DataUtils.sw( location, scriptFile );
                }
                catch { }
                // Since && binds tighter than ||, the file test runs only for a non-empty path,
                // while TableExists(scriptFile) is tried whether or not a path was built.
                if ( scriptPath.Length > 0 && new FileEntry( scriptPath ).Exists() || TableExists( scriptFile ) )
                {
                    return SourceKind.Script;
                }
            }

            // With a location (DataUtils.ng false), an existing sys_tablecolumns file or
            // registered table gives Schema, sys_data gives Data, and anything else falls back to
            // Script.
            if ( !DataUtils.ng( location ) )
            {
                if ( new FileEntry( columnsPath ).Exists() || TableExists( columnsFile ) )
                {
                    return SourceKind.Schema;
                }

                if ( HasRsdMetadata( location ) )
                {
                    return SourceKind.Data;
                }
                return SourceKind.Script;
            }

            // Without a location only registered tables are consulted, in the same Schema, Data,
            // Script order.
            if ( TableExists( columnsFile.ToUpper() ) )
            {
                return SourceKind.Schema;
            }

            if ( HasRsdMetadata( location ) )
            {
                return SourceKind.Data;
            }

            return SourceKind.Script;
        }

        /// <summary>
        /// True when sys_data.rsd exists under the location or a table of that name is registered;
        /// the file test is skipped when DataUtils.ng accepts the location.
        /// </summary>
        public static bool HasRsdMetadata ( string location ) {
            string dataFile = DataSysTable + "." + RsdExtension;
            string dataPath = DataUtils.sw( location, dataFile );

            if ( !DataUtils.ng( location ) )
            {
                if ( new FileEntry( dataPath ).Exists() )
                {
                    return true;
                }
            }

            return TableExists( dataFile.ToUpper() );
        }

        /// <summary>
        /// Null or empty names are never looked up and give false; other names are upper-cased
        /// before SchemaRegistry.EH is called, and any non-null result counts as found.
        /// </summary>
        public static bool TableExists( string name )
        {
            return ( (name == null ) || (name.Length == 0 )) ? false : ( SchemaRegistry.EH( name.ToUpper() ) != null );
        }

        /// <summary>
        /// Prefers SystemDataType over DataType. A cell that does not hold a Type object, such as a
        /// type name stored as text, becomes null through "as" and falls back to string, as does
        /// any exception.
        /// </summary>
        public static Type GetColumnType( DataRow row )
        {
            Type type = null;
            try
            {
                if ( row.Table.Columns.Contains( SystemDataTypeAttr ) )
                {
                    type = row[ SystemDataTypeAttr ] as Type;
                }
                else if ( row.Table.Columns.Contains( DataTypeAttr ) )
                {
                    type = row[ DataTypeAttr ] as Type;
                }
            }
            catch ( Exception )
            {
                type = typeof( string );
            }
            return ( type != null ) ? type : typeof( string );
        }

        /// <summary>
        /// These getters read back the attributes CreateColumnItem writes; items built elsewhere
        /// without them depend on what GetAttr returns for a missing name.
        /// </summary>
        internal static string GetTableName( RSBItem item ) {
            return item.GetAttr( TableNameAttr );
        }

        internal static string GetItemId( RSBItem item ) {
            return item.GetAttr( IdAttr );
        }

        internal static string GetColumnName( RSBItem item ) {
            return item.GetAttr( ColumnNameAttr );
        }

        /// <summary>
        /// Reads the zero-based Ordinal, not ORDINAL_POSITION.
        /// </summary>
        internal static int GetOrdinal( RSBItem item ) {
            return DataUtils.sB( item.GetAttr( OrdinalAttr ) );
        }

        /// <summary>
        /// Boolean getters convert the attribute text to bool through ValueConverter.s and then
        /// pass it to DataUtils.sy with false as the fallback.
        /// </summary>
        internal static bool IsNullable( RSBItem item ) {
            object value = ValueConverter.s( item.GetAttr( IsNullableAttr ), typeof( bool ), "" );
            return DataUtils.sy( DataUtils.sF( value ), false );
        }

        internal static int GetColumnSize( RSBItem item ) {
            return DataUtils.sB( item.GetAttr( ColumnSizeAttr ) );
        }

        internal static string GetDataTypeName( RSBItem item ) {
            return item.GetAttr( SystemDataTypeAttr );
        }

        internal static Type GetClrType( RSBItem item ) {
            object value = ValueConverter.s( item.GetAttr( SystemDataTypeAttr ), typeof( Type ), "" );
            return (Type)value;
        }

        internal static bool IsDbGenerated( RSBItem item ) {
            object value = ValueConverter.s( item.GetAttr( IsDbGeneratedAttr ), typeof( bool ), "" );
            return DataUtils.sy( DataUtils.sF( value ), false );
        }

        /// <summary>
        /// Unlike the other boolean getters, the IsKey text goes to DataUtils.sy directly, with no
        /// ValueConverter.s step.
        /// </summary>
        internal static bool IsKey( RSBItem item ) {
            return DataUtils.sy( item.GetAttr( IsKeyAttr ), false );
        }

        /// <summary>
        /// Requires both the key flag and the read-only flag. With CreateColumnItem, a key built
        /// with isReadOnly false is therefore not treated as a primary key.
        /// </summary>
        internal static bool IsPrimaryKey( RSBItem item ) {
            return IsKey( item ) && IsReadOnly( item );
        }

        internal static string GetBaseServerName( RSBItem item ) {
            return item.GetAttr( BaseServerNameAttr );
        }

        internal static string GetBaseSchemaName( RSBItem item ) {
            return item.GetAttr( BaseSchemaNameAttr );
        }

        internal static string GetBaseCatalogName( RSBItem item ) {
            return item.GetAttr( BaseCatalogNameAttr );
        }

        internal static string GetBaseTableName( RSBItem item ) {
            return item.GetAttr( BaseTableNameAttr );
        }

        internal static string GetBaseColumnName( RSBItem item ) {
            return item.GetAttr( BaseColumnNameAttr );
        }

        internal static string GetDescription( RSBItem item ) {
            return item.GetAttr( DescriptionAttr );
        }

        internal static bool IsExpression( RSBItem item ) {
            object value = ValueConverter.s( item.GetAttr( IsExpressionAttr ), typeof( bool ), "" );
            return DataUtils.sy( DataUtils.sF( value ), false );
        }

        internal static bool IsReadOnly( RSBItem item )
        {
            object value = ValueConverter.s( item.GetAttr( IsReadOnlyAttr ), typeof( bool ), "" );
            return DataUtils.sy( DataUtils.sF( value ), false );
        }

        internal static bool IsUnique( RSBItem item ) {
            object value = ValueConverter.s( item.GetAttr( IsUniqueAttr ), typeof( bool ), "" );
            return DataUtils.sy( DataUtils.sF( value ), false );
        }

        /// <summary>
        /// Returns true on the first spec whose Name matches the item's info:name or whose kind is
        /// not Exclude. So the result is false only when every spec is Exclude and none of them
        /// names the item, and an empty spec list also gives false.
        /// </summary>
        public static bool HasUnmatchedColumn( ItemList<ColumnSpec> specs, RSBItem item )
        {
            string name = item.GetAttr( "info:name" );
            foreach ( ColumnSpec spec in specs )
            {
                if ( NameComparer.sz( spec.Name, name ) || spec.Kind != ColumnKind.Exclude || spec.Kind == ColumnKind.All )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive comparison: only "decimal" and "double" get scale 6, every other
        /// type 0, and a null type name throws.
        /// </summary>
        internal static int GetDefaultScale( RSBItem item )
        {
            return ( GetDataTypeName( item ).Equals( "decimal" ) || GetDataTypeName( item ).Equals( "double" ) ) ? 6 : 0;
        }

        /// <summary>
        /// Each item is cast to ContextItem, so any other RSBItem implementation throws
        /// InvalidCastException. The attribute set from the source is handed to a fresh metadata
        /// item, so the list and its items are new objects.
        /// </summary>
        internal static ItemList<RSBItem> CloneItems( ICollection<RSBItem> items )
        {
            ItemList<RSBItem> result = new ItemList<RSBItem>();
            foreach ( RSBItem item in items )
            {
                RSBItem copy = ItemHelper.CreateMetaItem();
                ValueCollector attrs = ((ContextItem)item).sF().sy();
                ((ContextItem)copy).sF().sH(attrs);
                result.Add( copy );
            }
            return result;
        }

        /// <summary>
        /// Turns each reader row into an item with one text attribute per field. The reader is
        /// closed in finally even when reading throws, and an exception from Close is swallowed so
        /// it cannot hide the first error.
        /// </summary>
        public static ItemList<RSBItem> ReadItems( IDataReader reader )
        {
            try
            {
                ItemList<RSBItem> result = new ItemList<RSBItem>();
                while ( reader.Read() )
                {
                    InfoElement element = new InfoElement();
                    ContextItem contextItem = new ContextItem( element );
                    contextItem.sK(true);
                    RSBItem item = contextItem;
                    for ( int i = 0; i < reader.FieldCount; i++ )
                    {
                        string fieldName = reader.GetName( i );
                        object value = reader.GetValue( i );
                        // Null and DBNull become empty text, so every field yields an attribute.
                        if ( null == value || DBNull.Value == value )
                        {
                            value = "";
                        }
                        // The attribute name is DataUtils.nE of the field name, not necessarily
                        // the field name itself.
                        string attrName = DataUtils.nE( fieldName );
                        item.SetAttr( attrName, value.ToString() );
                    }
                    result.Add( item );
                }
                return result;
            }
            finally { try { reader.Close(); } catch { } }
        }

        /// <summary>
        /// A null or empty reference passes without checks. The reference is first stripped of its
        /// qualifier and then looked up in columns, then in extraColumns, where an entry named "*"
        /// accepts any name.
        /// </summary>
        public static void ValidateColumnRef( string column, ItemList<RSBItem> columns, ItemList<RSBItem> extraColumns )
        {
            if ( column == null || column.Length == 0 )
            {
                return;
            }

            column = StripQualifier( column );

            foreach ( RSBItem item in columns )
            {
                if ( NameComparer.sz( column, GetColumnName( item ) ) )
                {
                    return;
                }
            }

            foreach ( RSBItem item in extraColumns )
            {
                string name = GetColumnName( item );
                if ( "*".Equals( name ) || NameComparer.sz( column, name ) )
                {
                    return;
                }
            }

            // Reached only when neither list has a match; the message carries the stripped name.
            throw new Exception( "Unrecognized column [" + column + "], please check your query." );
        }

        /// <summary>
        /// Text before the last "#" wins if there is one, e.g. "Total#1" gives "Total"; otherwise
        /// text after the last ".", e.g. "t.Total" gives "Total". Since "#" is checked first,
        /// "t.Total#1" gives "t.Total".
        /// </summary>
        private static string StripQualifier( string column )
        {
            int index = column.LastIndexOf( "#" );
            if ( index > -1 )
            {
                return column.Substring( 0, index );
            }
            index = column.LastIndexOf( "." );
            return ( index > -1 ) ? column.Substring( index + 1 ) : column;
        }
    }
}
