/*
 * Builds the metadata records that describe tables, procedures and columns as RSBItem attribute
 * sets, and reads typed values back from them. The public static strings name every attribute and
 * schema key, and the static constructor fills ColumnNames and ColumnTypes as parallel arrays.
 * BuildColumnItemFull writes the column attributes that the Get* accessors later parse. The class
 * also handles the '#Cache', '#Deleted' and '#Temp' table-name suffixes, parses ';'-separated
 * column-filter specs into ColumnSpec entries, and decides whether a name is a table, procedure or
 * data source by looking for '.rsd' script files on disk or as stored script resources.
 */
using System;
using System.Collections.Generic;
using MelmeTro;
using System.Data;

namespace App.Metadata
{
    //
    // All of the MelmeTro specific Schema column names.
    //
    // NOTE: Do not modify this file unless you intend
    //       to modify the schema.
    //
    internal class MetadataHelper
    {
        // Trial string
        public static string TrialLabel = "N/A-Trial Version";

        //Cache string
        public static string CacheSuffix = "#Cache";
        /// <summary>
        /// The suffix checks compare these case-insensitively, and StripCacheSuffix removes exactly
        /// one of them from the end of a name.
        /// </summary>
        public static string DeletedSuffix = "#Deleted";
        public static string TempSuffix = "#Temp";

        /// <summary>
        /// BuildColumnItemFull uses this when no column size is given. It parses to 2000, which the
        /// numeric branches then clamp to a precision of 38.
        /// </summary>
        public static string DefaultLength = "2000";

        // Column names
        public static string TableCatalogKey = "TABLE_CAT";
        /// <summary>
        /// These key strings are plain constants. None of the shown methods reads them.
        /// </summary>
        public static string TableSchemaKey = "TABLE_SCHEM";
        public static string TableNameKey = "TABLE_NAME";
        public static string ColumnNameKey = "COLUMN_NAME";
        public static string DataTypeKey = "DATA_TYPE";
        public static string TypeNameKey = "TYPE_NAME";
        public static string ColumnSizeKey = "COLUMN_SIZE";
        public static string BufferLengthKey = "BUFFER_LENGTH";
        public static string DecimalDigitsKey = "DECIMAL_DIGITS";
        public static string NumPrecRadixKey = "NUM_PREC_RADIX";
        public static string NullableKey = "NULLABLE";
        public static string IsAutoIncrementKey = "IS_AUTOINCREMENT";
        public static string IsReadOnlyKey = "ISREADONLY";
        public static string RemarksKey = "REMARKS";
        public static string ColumnDefKey = "COLUMN_DEF";
        public static string SqlDataTypeKey = "SQL_DATA_TYPE";
        public static string SqlDateTimeSubKey = "SQL_DATETIME_SUB";
        public static string CharOctetLengthKey = "CHAR_OCTET_LENGTH";
        public static string OrdinalPositionKey = "ORDINAL_POSITION";
        public static string IsNullableKey = "IS_NULLABLE";
        public static string IsKeyKey = "ISKEY";
        public static string ScopeCatalogKey = "SCOPE_CATLOG";
        public static string ScopeSchemaKey = "SCOPE_SCHEMA";
        public static string ScopeTableKey = "SCOPE_TABLE";
        public static string SourceDataTypeKey = "SOURCE_DATA_TYPE";
        public static string NumericPrecisionColumnKey = "NUMERICPRECISION";
        /// <summary>
        /// These attribute names are the keys that BuildColumnItemFull writes on a column item and
        /// that the Get* accessors read back. Each one also appears in ColumnNames, at the index of
        /// its type in ColumnTypes.
        /// </summary>
        public static string IdAttr = "Id";
        public static string ColumnNameAttr = "ColumnName";
        public static string ColumnOrdinalAttr = "ColumnOrdinal";
        public static string OrdinalAttr = "Ordinal";
        public static string TableNameAttr = "TableName";
        public static string BaseServerNameAttr = "BaseServerName";
        public static string BaseSchemaNameAttr = "BaseSchemaName";
        public static string BaseCatalogNameAttr = "BaseCatalogName";
        public static string BaseTableNameAttr = "BaseTableName";
        public static string BaseColumnNameAttr = "BaseColumnName";
        public static string IsDBGeneratedAttr = "IsDBGenerated";
        public static string ColumnSizeAttr = "ColumnSize";
        public static string IsLongAttr = "IsLong";
        public static string IsKeyAttr = "IsKey";
        public static string IsRowVersionAttr = "IsRowVersion";
        public static string SystemDataTypeAttr = "SystemDataType";
        public static string DataTypeAttr = "DataType";
        public static string IsNullableAttr = "IsNullable";
        public static string IsExpressionAttr = "IsExpression";
        public static string IsHiddenAttr = "IsHidden";
        public static string IsReadOnlyAttr = "IsReadOnly";
        public static string DescriptionAttr = "Description";
        public static string IsAutoIncrementAttr = "IsAutoIncrement";
        public static string IsUniqueAttr = "IsUnique";
        public static string NonVersionedProviderTypeAttr = "NonVersionedProviderType";
        public static string AllowDBNullAttr = "AllowDBNull";
        public static string ProviderTypeAttr = "ProviderType";
        public static string NumericScaleAttr = "NumericScale";
        public static string NumericPrecisionAttr = "NumericPrecision";
        public static string PropertiesAttr = "Properties";
        public static string ReferenceAttr = "Reference";
        public static string IsForeignKeyAttr = "IsForeignKey";
        public static string ReferencedTableNameAttr = "ReferencedTableName";
        public static string ReferencedColumnNameAttr = "ReferencedColumnName";
        /// <summary>
        /// The Meta* keys reuse some of the same strings as fields above. MetaTableNameKey and
        /// TableNameKey are both "TABLE_NAME", so either field addresses the same column.
        /// </summary>
        public static string MetaTableCatalogKey = "TABLE_CAT";
        public static string MetaTableSchemaKey = "TABLE_SCHEM";
        public static string MetaTableNameKey = "TABLE_NAME";
        public static string MetaTableTypeKey = "TABLE_TYPE";
        public static string MetaRemarksKey = "REMARKS";
        public static string MetaTypeCatalogKey = "TYPE_CAT";
        public static string MetaTypeSchemaKey = "TYPE_SCHEM";
        public static string MetaTypeNameKey = "TYPE_NAME";
        public static string MetaSelfReferencingColumnKey = "SELF_REFERENCING_COL_NAME";
        public static string MetaRefGenerationKey = "REF_GENERATION";
        /// <summary>
        /// These are the keys for table and procedure list items. IdKey, ProcedureIdKey and
        /// ParameterIdKey all hold "Id", and ItemTableNameKey holds the same string as
        /// TableNameAttr.
        /// </summary>
        public static string PropertiesKey = "Properties";
        public static string IdKey = "Id";
        public static string ItemTableNameKey = "TableName";
        public static string SchemaNameKey = "SchemaName";
        public static string CatalogNameKey = "CatalogName";
        public static string TypeKey = "Type";
        public static string ProcedureIdKey = "Id";
        public static string ProcedureNameKey = "ProcedureName";
        public static string ProcedureCatalogKey = "CatalogName";
        public static string ProcedureSchemaKey = "SchemaName";
        public static string ParameterIdKey = "Id";
        public static string ParameterProcedureNameKey = "ProcedureName";
        public static string ParameterNameKey = "ParameterName";
        public static string ParameterOrdinalKey = "Ordinal";
        public static string ParameterDataTypeKey = "DataType";
        public static string ParameterSystemDataTypeKey = "SystemDataType";
        public static string ParameterDescriptionKey = "Description";
        public static string ParameterDirectionKey = "Direction";
        public static string ParameterScaleKey = "Scale";
        /// <summary>
        /// ColumnNames and ColumnTypes stay null until the static constructor runs. After that,
        /// index i of ColumnTypes gives the type of the column named at index i of ColumnNames.
        /// </summary>
        public static string[] ColumnNames = null;
        public static System.Type[] ColumnTypes = null;
        /// <summary>
        /// These are script base names. ResolveSourceKind and IsDataSource append "." and
        /// RsdExtension, so sys_tablecolumns becomes sys_tablecolumns.rsd before the lookup on disk
        /// or in ScriptStore.
        /// </summary>
        public static string SysTableColumnsName = "sys_tablecolumns";
        public static string SysConnectName = "sys_connect";
        public static string SysDisconnectName = "sys_disconnect";
        public static string SysTablesName = "sys_tables";
        public static string SysProceduresName = "sys_sps";
        public static string SysViewsName = "sys_views";
        public static string SysDataName = "sys_data";
        public static string SysPrefix = "sys_";
        /// <summary>
        /// ParseColumnSpec splits a filter spec on this character, one entry per table.
        /// </summary>
        public static char[] PathSeparators = new char[] { ';' };
        public static string RsdExtension = "rsd";
        public static string InDirection = "IN";

        /// <summary>
        /// Runs once before first use of the class. It fills the two parallel arrays from the
        /// attribute fields, so a new name added here needs a type added at the same position in
        /// ColumnTypes.
        /// </summary>
        static MetadataHelper()
        {
            // There are thirty names: the twenty-nine column attributes plus ORDINAL_POSITION,
            // which holds the 1-based position.
            ColumnNames = new string[] {
                IdAttr,
                ColumnNameAttr,
                ColumnOrdinalAttr,
                OrdinalAttr,
                TableNameAttr,
                BaseServerNameAttr,
                BaseSchemaNameAttr,
                BaseCatalogNameAttr,
                BaseTableNameAttr,
                BaseColumnNameAttr,
                IsDBGeneratedAttr,
                ColumnSizeAttr,
                IsLongAttr,
                IsKeyAttr,
                IsRowVersionAttr,
                SystemDataTypeAttr,
                DataTypeAttr,
                IsNullableAttr,
                IsExpressionAttr,
                IsHiddenAttr,
                IsReadOnlyAttr,
                DescriptionAttr,
                IsAutoIncrementAttr,
                IsUniqueAttr,
                NonVersionedProviderTypeAttr,
                AllowDBNullAttr,
                ProviderTypeAttr,
                NumericScaleAttr,
                NumericPrecisionAttr
			,
                OrdinalPositionKey
		};
            // There are thirty types, matched by position. SystemDataType and DataType hold
            // System.Type values, and ORDINAL_POSITION is an int.
            ColumnTypes = new System.Type[] {
                typeof(string),
                typeof(string),
                typeof(int),
                typeof(int),
                typeof(string),
                typeof(string),
                typeof(string),
                typeof(string),
                typeof(string),
                typeof(string),
                typeof(bool),
                typeof(int),
                typeof(bool),
                typeof(bool),
                typeof(bool),
                typeof(Type),
                typeof(Type),
                typeof(bool),
                typeof(bool),
                typeof(bool),
                typeof(bool),
                typeof(string),
                typeof(bool),
                typeof(bool),
                typeof(int),
                typeof(bool),
                typeof(int),
                typeof(int),
                typeof(int),
                typeof(int)
		};
        }

        /// <summary>
        /// Builds a table-list record under catalog "MelmeTro" and schema "Excel"; any kind other
        /// than table or view is labelled STORED_PROCEDURE, and remarks go into Properties.
        /// </summary>
        public static RSBItem BuildTableItem(string tableName, TableKind type, string remarks)
        {
            RSBItem newElement = ItemFactory.CreateEmptyItem();
            newElement.SetAttr(MetadataHelper.IdKey, tableName);
            newElement.SetAttr(MetadataHelper.ItemTableNameKey, tableName);
            newElement.SetAttr(MetadataHelper.CatalogNameKey, "MelmeTro");
            newElement.SetAttr(MetadataHelper.SchemaNameKey, "Excel");
            if (type == TableKind.table)
            {
                newElement.SetAttr(MetadataHelper.TypeKey, "TABLE");
            }
            else if (type == TableKind.view)
            {
                newElement.SetAttr(MetadataHelper.TypeKey, "VIEW");
            }
            else
            {
                newElement.SetAttr(MetadataHelper.TypeKey, "STORED_PROCEDURE");
            }

            newElement.SetAttr(MetadataHelper.PropertiesKey, remarks);
            return newElement;
        }

        /// <summary>
        /// Builds a procedure-list item. The name goes in both Id and ProcedureName, and it gets
        /// the same fixed catalog and schema values as table items.
        /// </summary>
        public static RSBItem BuildProcedureItem(string procedureName)
        {
            RSBItem newElement = ItemFactory.CreateEmptyItem();
            newElement.SetAttr(MetadataHelper.ProcedureIdKey, procedureName);
            newElement.SetAttr(MetadataHelper.ProcedureNameKey, procedureName);
            newElement.SetAttr(MetadataHelper.ProcedureCatalogKey, "MelmeTro");
            newElement.SetAttr(MetadataHelper.ProcedureSchemaKey, "Excel");
            return newElement;
        }

        /// <summary>
        /// Creates a column with the default size, no explicit nullability, an empty description
        /// and no properties, and takes a scale of 6 from the fall-through in BuildColumnItemFull.
        /// </summary>
        public static RSBItem BuildColumnItem(string tableName, string columnDataName, int ordinal, string sqlType, bool isPrimaryKey, bool isReadOnly)
        {
            return BuildColumnItemFull(tableName, columnDataName, MetadataHelper.DefaultLength, ordinal, sqlType, isPrimaryKey, isReadOnly, null, "", "", "");
        }

        /// <summary>
        /// Same as BuildColumnItem except that it also stores a description.
        /// </summary>
        public static RSBItem BuildColumnItemWithProperties(string tableName, string columnDataName, int ordinal, string sqlType, bool isPrimaryKey, bool isReadOnly, string description)
        {
            return BuildColumnItemFull(tableName, columnDataName, MetadataHelper.DefaultLength, ordinal, sqlType, isPrimaryKey, isReadOnly, null, description, "", "");
        }

        /// <summary>
        /// Builds one complete column item. It derives size, precision, scale and nullability from
        /// the arguments, then writes every attribute that the getters below read back.
        /// </summary>
        public static RSBItem BuildColumnItemFull(string tableName, string columnDataName, string columnSize, int ordinal, string sqlType, bool isPrimaryKey, bool isReadOnly, string isNullable, string description, string attributesXml, string alternateName)
        {
            // The wrapper is set writable before any attribute is written to it.
            RsbItem data = new RsbItem();
            ItemWrapper wrapper = new ItemWrapper(data);
            wrapper.SetWritable(true);
            RSBItem newElement = wrapper;

            // Default to short string
            if (columnSize == null || columnSize.Length <= 0)
                columnSize = MetadataHelper.DefaultLength;

            // For a size of "2000", intColumnSizeBase is 2000. The next line clamps it into 1..38,
            // giving intColumnSize 38.
            int intColumnSizeBase = DataTypeHelper.ParseInteger(columnSize);
            int intColumnSize = Math.Max(1, Math.Min(intColumnSizeBase, 38));
            // The scale defaults to 6 unless alternateName holds a number. It is then capped by
            // the precision: with "10" for alternateName and size "5", the scale is min(5, 10) =
            // 5.
            int fixedScale = 6;
            if (alternateName != null && alternateName.Length > 0)
            {
                fixedScale = DataTypeHelper.ParseInteger(alternateName);
            }
            fixedScale = Math.Min(intColumnSize, fixedScale);

            // A string key column has its raw size capped by the MaxPrimaryKeyColumnSize setting,
            // or by 255 when that setting is not positive. With size "2000" and the setting at 0,
            // intColumnSizeBase becomes 255. This runs after intColumnSize is computed, so it only
            // changes ColumnSize in the default branch below.
            if (isPrimaryKey && NameMatcher.Matches("string", sqlType))
            {
                int maxPriKeyColSize = ExcelAdoDefaults.Settings.GetInt32("MaxPrimaryKeyColumnSize");
                if (maxPriKeyColSize > 0)
                {
                    intColumnSizeBase = Math.Min(maxPriKeyColSize, intColumnSizeBase);
                }
                else
                {
                    intColumnSizeBase = Math.Min(255, intColumnSizeBase);
                }
            }

            // An explicit isNullable string wins. Without one, a non-key column is nullable and a
            // key column is nullable only if it is read-only. For example, key=true and
            // readOnly=false gives false.
            bool bIsNullable = (isNullable != null) ? DortaRo.GetAsBool(isNullable) : (!isPrimaryKey) ? true : isReadOnly;

            newElement.SetAttr(IsKeyAttr, Utility.BoolToString(isPrimaryKey));
            newElement.SetAttr(IsReadOnlyAttr, Utility.BoolToString(isReadOnly));

            DbType objDbType = DataTypeHelper.ToDbType(DataTypeHelper.ResolveType(sqlType));
            String strBIsNullable = (bIsNullable) ? "true" : "false";

            // The Id combines table and column in brackets. Table "Sheet1" with column "Name"
            // gives "[Sheet1][Name]".
            newElement.SetAttr(IdAttr, String.Format("[{0}][{1}]", tableName, columnDataName));
            newElement.SetAttr(ColumnNameAttr, columnDataName);
            newElement.SetAttr(ColumnOrdinalAttr, ordinal.ToString());
            newElement.SetAttr(OrdinalAttr, ordinal.ToString());
            newElement.SetAttr(TableNameAttr, tableName);
            newElement.SetAttr(BaseServerNameAttr, "");
            newElement.SetAttr(BaseSchemaNameAttr, "Excel");
            newElement.SetAttr(BaseCatalogNameAttr, "MelmeTro");
            newElement.SetAttr(BaseTableNameAttr, tableName);
            newElement.SetAttr(BaseColumnNameAttr, columnDataName);
            // IsDBGenerated and IsUnique follow the primary-key flag, so every key column is
            // reported as generated and unique.
            newElement.SetAttr(IsDBGeneratedAttr, Utility.BoolToString(isPrimaryKey));
            newElement.SetAttr(IsLongAttr, "false");
            newElement.SetAttr(IsRowVersionAttr, "false");
            newElement.SetAttr(SystemDataTypeAttr, sqlType);
            newElement.SetAttr(DataTypeAttr, sqlType);
            newElement.SetAttr(IsNullableAttr, strBIsNullable);
            newElement.SetAttr(IsExpressionAttr, "false");
            newElement.SetAttr(IsHiddenAttr, "false");
            newElement.SetAttr(DescriptionAttr, description);
            newElement.SetAttr(IsAutoIncrementAttr, "false");
            newElement.SetAttr(IsUniqueAttr, Utility.BoolToString(isPrimaryKey));
            // NonVersionedProviderType and ProviderType both store the DbType as its integer
            // value, resolved from sqlType the same way as objDbType.
            newElement.SetAttr(NonVersionedProviderTypeAttr, ((int)DataTypeHelper.ToDbType(DataTypeHelper.ResolveType(sqlType))).ToString());
            newElement.SetAttr(AllowDBNullAttr, strBIsNullable);
            newElement.SetAttr(ProviderTypeAttr, ((int)DataTypeHelper.ToDbType(DataTypeHelper.ResolveType(sqlType))).ToString());
            newElement.SetAttr(PropertiesAttr, attributesXml);
            // ORDINAL_POSITION is 1-based while Ordinal and ColumnOrdinal stay 0-based. Ordinal 0
            // gives position "1".
            newElement.SetAttr(OrdinalPositionKey, (ordinal + 1).ToString());

            // Numeric types get a fixed byte size plus the clamped precision and scale. All other
            // types take the raw size, after any key cap, with precision and scale set to "255".
            switch (objDbType)
            {
                case DbType.Int32:
                    newElement.SetAttr(ColumnSizeAttr, "4");
                    newElement.SetAttr(NumericPrecisionAttr, (intColumnSize).ToString());
                    newElement.SetAttr(NumericScaleAttr, (fixedScale).ToString());
                    break;
                case DbType.Int64:
                case DbType.Double:
                    newElement.SetAttr(ColumnSizeAttr, "8");
                    newElement.SetAttr(NumericPrecisionAttr, (intColumnSize).ToString());
                    newElement.SetAttr(NumericScaleAttr, (fixedScale).ToString());
                    break;
                case DbType.Decimal:
                    newElement.SetAttr(ColumnSizeAttr, "17");
                    newElement.SetAttr(NumericPrecisionAttr, (intColumnSize).ToString());
                    newElement.SetAttr(NumericScaleAttr, (fixedScale).ToString());
                    break;
                default:
                    newElement.SetAttr(ColumnSizeAttr, intColumnSizeBase.ToString());
                    newElement.SetAttr(NumericPrecisionAttr, "255");
                    newElement.SetAttr(NumericScaleAttr, "255");
                    break;
            }

            return newElement;
        }

        /// <summary>
        /// The test is a case-insensitive suffix match, so "Orders#CACHE" counts. A null tableName
        /// throws NullReferenceException here and in the two checks below.
        /// </summary>
        public static bool IsCacheName(string tableName)
        {
            return tableName.ToLower().EndsWith(MetadataHelper.CacheSuffix.ToLower());
        }

        public static bool IsTempName(string tableName)
        {
            return tableName.ToLower().EndsWith(MetadataHelper.TempSuffix.ToLower());
        }

        public static bool IsDeletedName(string tableName)
        {
            return tableName.ToLower().EndsWith(MetadataHelper.DeletedSuffix.ToLower());
        }

        /// <summary>
        /// Adds the suffix only when it is not already there. "Orders" becomes "Orders#Cache", and
        /// "Orders#cache" is returned unchanged.
        /// </summary>
        public static string ToCacheName(string tableName)
        {
            string res;
            if (IsCacheName(tableName))
            {
                res = tableName;
            }
            else
            {
                res = tableName + MetadataHelper.CacheSuffix;
            }
            return res;
        }

        /// <summary>
        /// The checks run in order Cache, Deleted, Temp, and only the first match is removed.
        /// "Orders#Temp#Cache" gives "Orders#Temp", and a name with no suffix is returned as is.
        /// </summary>
        public static string StripCacheSuffix(string qtablenmae)
        {
            string res;

            if (IsCacheName(qtablenmae))
            {
                res = qtablenmae.Substring(0, qtablenmae.Length - MetadataHelper.CacheSuffix.Length);
            }
            else
            {
                if (IsDeletedName(qtablenmae))
                {
                    res = qtablenmae.Substring(0, qtablenmae.Length - MetadataHelper.DeletedSuffix.Length);
                }
                else
                {
                    if (IsTempName(qtablenmae))
                    {
                        res = qtablenmae.Substring(0, qtablenmae.Length - MetadataHelper.TempSuffix.Length);
                    }
                    else
                    {
                        res = qtablenmae;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Parses the whole spec and keeps the entries whose Source matches tableName, plus any
        /// entry whose Source is "*". A null or empty spec gives an empty list.
        /// </summary>
        public static ItemList<ColumnSpec> FilterColumns(string meta, string tableName)
        {
            ItemList<ColumnSpec> metas = ParseColumnSpec(meta);
            ItemList<ColumnSpec> result = new ItemList<ColumnSpec>();

            foreach (ColumnSpec tm in metas)
            {
                if (NameMatcher.Matches(tableName, tm.Source) || tm.Source.Equals("*"))
                {
                    result.Add(tm);
                }
            }

            return result;
        }

        /// <summary>
        /// The spec has the form "table=col,col;table=col". For example, "Sheet1=A,-B" yields A as
        /// showing and B as flt, both with Source "Sheet1".
        /// </summary>
        public static ItemList<ColumnSpec> ParseColumnSpec(string meta)
        {
            ItemList<ColumnSpec> metas = new ItemList<ColumnSpec>();
            
            if (Utility.IsNullOrEmpty(meta))
            {
                return metas;
            }

            string[] tables = Utility.SplitTrimmedBy(meta, true, new string(MetadataHelper.PathSeparators));

            foreach (string strtable in tables)
            {
                string[] parts = StringHelper.Split(strtable, "=");
                // An entry whose table part is "*" adds a single all-columns spec and returns at
                // once. Earlier entries stay in the list and later entries are never parsed.
                if (parts[0].Equals("*"))
                {
                    ColumnSpec tm = new ColumnSpec();
                    tm.Name = "*";
                    tm.Kind = MatchKind.all;
                    tm.Source = "*";
                    metas.Add(tm);
                    return metas;
                }
                // A column given as "*" becomes all and a name containing '-' becomes flt. Every
                // '-' is then removed from Name, so "-B" is stored as "B".
                string[] cols = Utility.SplitTrimmed(parts[1], ",");
                foreach (string col in cols)
                {
                    MatchKind c;
                    if (col.Equals("*"))
                    {
                        c = MatchKind.all;
                    }
                    else if (col.Contains("-"))
                    {
                        c = MatchKind.flt;
                    }
                    else
                    {
                        c = MatchKind.showing;
                    }
                    ColumnSpec tm = new ColumnSpec();
                    tm.Name = (col.IndexOf('-') > -1 ? col.Replace("-", "") : col);
                    tm.Kind = c;
                    tm.Source = parts[0];
                    metas.Add(tm);
                }
            }
            return metas;
        }

        /// <summary>
        /// A virtual builder passes without checking. Otherwise each column name is put into a map
        /// as a key, and the map's size is compared with the number of default columns.
        /// </summary>
        public static bool AllColumnsMatch(SchemaBuilder builder)
        {
            DatePartMap names = new DatePartMap();
            if (builder.IsVirtual)
            {
                return true;
            }

            foreach (ColumnInfo column in builder.Columns)
            {
                names.Put(column.GetName(), 0);
            }
            return names.Size() == builder.GetDefaultColumns().Count;
        }

        /// <summary>
        /// Returns true when "*" is the only selected column and false when no "*" is present. If
        /// "*" appears alongside other columns, it throws with code 400.
        /// </summary>
        public static bool ValidateStarColumn(SelectStatement query)
        {
            foreach (ColumnAssignment column in query.Columns)
            {
                if (column.Name.Equals("*"))
                {
                    if (query.Columns.Count > 1)
                    {
                        throw ErrorFactory.CreateWithDetail(400, "'*' must be the only column in the query when used.");
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Describes a result set using only the attribute names of its first item. Each name
        /// becomes a non-key, read-only "string" column with ordinals 0, 1, 2 in the order
        /// ListAttrs returns them. An empty input gives an empty list.
        /// </summary>
        public static ItemList<RSBItem> CreateColumnItems(ItemList<RSBItem> ob, QueryBase operateQuery)
        {
            ItemList<RSBItem> newElements = new ItemList<RSBItem>();

            if (ob.Count < 1)
            {
                return newElements;
            }

            string[] atts = ob[0].ListAttrs();
            int ordinal = 0;
            foreach (string attname in atts)
            {
                newElements.Add(BuildColumnItem(operateQuery.TableName, attname, ordinal++, "string", false, true));
            }

            return newElements;
        }

        /// <summary>
        /// Checks happen in a fixed order. An api ending in '#Deleted' means Data. Next, an api
        /// script found as a file under tableName or as a resource means Procedure. Next,
        /// sys_tablecolumns.rsd means Table and sys_data.rsd means Data. Anything else falls back
        /// to Procedure.
        /// </summary>
        public static SourceKind ResolveSourceKind(string tableName, string api)
        {
            if (api != null && api.Length > 0 && IsDeletedName(api))
            {
                return SourceKind.Data;
            }

            string tables = MetadataHelper.SysTableColumnsName + "." + MetadataHelper.RsdExtension;
            string tablePath = Utility.CombinePath(tableName, tables);
            if (api != null && api.Length > 0)
            {
                string proc = api + "." + MetadataHelper.RsdExtension;
                string procPath = "";
                // If combining the procedure path throws, procPath stays empty, and only the
                // resource lookup can then select Procedure.
                try
                {
                    procPath = Utility.CombinePath(tableName, proc);
                }
                catch (System.Exception) { }

                if ((procPath.Length > 0 && new FileEntry2(procPath).Exists())
                    || ResourceExists(proc))
                {
                    return SourceKind.Procedure;
                }
            }

            // With a non-empty tableName, both the file under that path and the resource are
            // tried. With an empty tableName, only the resource is tried.
            if (!Utility.IsNullOrEmpty(tableName))
            {
                if (new FileEntry2(tablePath).Exists()
                    || ResourceExists(tables))
                {
                    return SourceKind.Table;
                }
                if (IsDataSource(tableName))
                {
                    return SourceKind.Data;
                }
            }
            else
            {
                if (ResourceExists(tables.ToUpper()))
                {
                    return SourceKind.Table;
                }
                if (IsDataSource(tableName))
                {
                    return SourceKind.Data;
                }
            }
            return SourceKind.Procedure;
        }

        /// <summary>
        /// True when sys_data.rsd exists as a file under tableName (skipped if tableName is empty)
        /// or as a stored script resource.
        /// </summary>
        public static bool IsDataSource(string tableName)
        {
            string proc = MetadataHelper.SysDataName + "." + MetadataHelper.RsdExtension;
            string procPath = Utility.CombinePath(tableName, proc);
            if (!Utility.IsNullOrEmpty(tableName))
            {
                if (new FileEntry2(procPath).Exists())
                {
                    return true;
                }
            }
            return ResourceExists(proc.ToUpper());
        }

        /// <summary>
        /// A null or empty name is never found. Lookups use the upper-cased name, so callers may
        /// pass either case.
        /// </summary>
        public static bool ResourceExists(string fileName)
        {
            if (fileName == null || fileName.Length == 0)
            {
                return false;
            }

            return (ScriptStore.GetScript(fileName.ToUpper()) != null);
        }

        /// <summary>
        /// Prefers the SystemDataType column, then DataType. A cell that is not a System.Type, a
        /// missing column, or any exception during lookup all yield typeof(string).
        /// </summary>
        public static Type GetColumnType(DataRow row)
        {
            Type type = null;
            try
            {
                if (row.Table.Columns.Contains(MetadataHelper.SystemDataTypeAttr))
                {
                    type = row[MetadataHelper.SystemDataTypeAttr] as Type;
                }
                else if (row.Table.Columns.Contains(MetadataHelper.DataTypeAttr))
                {
                    type = row[MetadataHelper.DataTypeAttr] as Type;
                }
            }
            catch (System.Exception) { type = typeof(string); }
            if (type != null) return type;
            return typeof(string);
        }

		/// <summary>
		/// Gets the name of the <paramref cref="RSBItem">RBSItem</paramref> table.
		/// </summary>
		/// <param name="item">Item whose "table name" will be returned.</param>
		/// <returns>Name of <paramref cref="RSBItem">RBSItem</paramref> table.</returns>
		internal static string GetTableName(RSBItem item)
		{
			string name = item.GetAttr(MetadataHelper.TableNameAttr);
			return name;
		}
		/// <summary>
		/// Gets the id of the <paramref cref="RSBItem">RBSItem</paramref> column.
		/// </summary>
		/// <param name="item">Item whose "id" will be returned.</param>
		/// <returns>Id of <paramref cref="RSBItem">RBSItem</paramref> column.</returns>
		internal static string GetId(RSBItem item)
		{
			string id = item.GetAttr(MetadataHelper.IdAttr);
			return id;
		}
		/// <summary>
		/// Gets the name of the <paramref cref="RSBItem">RBSItem</paramref> column.
		/// </summary>
		/// <param name="item">Item whose "column name" will be returned.</param>
		/// <returns>Name of <paramref cref="RSBItem">RBSItem</paramref> column.</returns>
		internal static string GetColumnName(RSBItem item)
		{
			string name = item.GetAttr(MetadataHelper.ColumnNameAttr);
			return name;
		}
		/// <summary>
		/// Gets the ordinal of the <paramref cref="RSBItem">RBSItem</paramref> column.
		/// </summary>
		/// <param name="item">Item whose "ordinal" will be returned.</param>
		/// <returns>Ordinal of <paramref cref="RSBItem">RBSItem</paramref> column.</returns>
		internal static int GetOrdinal(RSBItem item)
		{
			// The Ordinal attribute is 0-based, unlike ORDINAL_POSITION.
			int ordinal = Utility.ParseInt(item.GetAttr(MetadataHelper.OrdinalAttr));
			return ordinal;
		}		
		/// <summary>
		/// Gets the nullability of the <paramref cref="RSBItem">RBSItem</paramref> column.
		/// </summary>
		/// <param name="item">Item whose "nullability" will be returned.</param>
		/// <returns>Nullability of <paramref cref="RSBItem">RBSItem</paramref> column.</returns>
		internal static bool GetIsNullable(RSBItem item)
		{
			object obj = DataTypeHelper.ConvertValue(item.GetAttr(IsNullableAttr), typeof(bool), "");
			// The value is first converted to bool, then parsed from its invariant string, so
			// anything that does not parse gives false.
			bool nullable = Utility.ParseBoolOrDefault(Utility.ToInvariantString(obj), false);
			return nullable;
		}
		/// <summary>
		/// Gets the size of the <paramref cref="RSBItem">RBSItem</paramref> column.
		/// </summary>
		/// <param name="item">Item whose "column size" will be returned.</param>
		/// <returns>Size of <paramref cref="RSBItem">RBSItem</paramref> column.</returns>
		internal static int GetColumnSize(RSBItem item)
		{
			int size = Utility.ParseInt(item.GetAttr(ColumnSizeAttr));
			return size;
		}
		/// <summary>
		/// Gets the SQL name of the <paramref cref="RSBItem">RBSItem</paramref> column type.
		/// </summary>
		/// <param name="item">Item whose "data type name" will be returned.</param>
		/// <returns>SQL name of <paramref cref="RSBItem">RBSItem</paramref> column type.</returns>
		internal static string GetDataTypeName(RSBItem item)
		{
			string value = item.GetAttr(SystemDataTypeAttr);
			return value;
		}
		/// <summary>
		/// Gets the ADO.NET <see cref="Type">type</see> of the <paramref cref="RSBItem">RBSItem</paramref> column type.
		/// </summary>
		/// <param name="item">Item whose "data type" will be returned.</param>
		/// <returns>ADO.NET type of <paramref cref="RSBItem">RBSItem</paramref> column.</returns>
		internal static Type GetSystemDataType(RSBItem item)
		{
			object obj = DataTypeHelper.ConvertValue(item.GetAttr(SystemDataTypeAttr), typeof(Type), "");
			// A converted value that is not a Type makes this cast throw InvalidCastException,
			// while null passes through as null.
			System.Type type = (Type)obj;
			return type;
		}
		/// <summary>
        /// Gets the flag that reports whether an <paramref cref="RSBItem">RBSItem</paramref> column is generated by the data source.
		/// </summary>
		/// <param name="item">Item whose "generated" flag will be returned.</param>
		/// <returns>Flag indicting if <paramref cref="RSBItem">RBSItem</paramref> column is generated.</returns>
		internal static bool GetIsDBGenerated(RSBItem item)
		{
			object obj = DataTypeHelper.ConvertValue(item.GetAttr(IsDBGeneratedAttr), typeof(bool), "");
			bool nullable = Utility.ParseBoolOrDefault(Utility.ToInvariantString(obj), false);
			return nullable;
		}
		/// <summary>
		/// Gets the flag that reports whether an <paramref cref="RSBItem">RBSItem</paramref> column is a key.
		/// </summary>
		/// <param name="item">Item whose "key" flag will be returned.</param>
		/// <returns>Flag indicting if <paramref cref="RSBItem">RBSItem</paramref> column is a key.</returns>
		internal static bool GetIsKey(RSBItem item)
		{
			string value = item.GetAttr(IsKeyAttr);
			// The raw string is parsed directly, with no ConvertValue step first, and defaults to
			// false.
			bool key = Utility.ParseBoolOrDefault(value, false);
			return key;
		}
		
		/// <summary>
		/// Gets the flag that reports whether an <paramref cref="RSBItem">RBSItem</paramref> column is a read-only key.
		/// </summary>
		/// <param name="item">Item whose flag will be returned.</param>
		/// <returns>Flag indicting if <paramref cref="RSBItem">RBSItem</paramref> column is a read-only key.</returns>
		internal static bool IsKeyReadOnly(RSBItem item)
		{
			// True only when the column is both a key and read-only. BuildColumnItemFull's default
			// nullability also makes such a key column nullable.
			bool pri = GetIsKey(item) && GetIsReadOnly(item);
			return pri;
		}
		/// <summary>
		/// Gets the server name of the <paramref cref="RSBItem">RBSItem</paramref> column.
		/// </summary>
		/// <param name="item">Item whose "server name" will be returned.</param>
		/// <returns>Server name of <paramref cref="RSBItem">RBSItem</paramref> column.</returns>
		internal static string GetBaseServerName(RSBItem item)
		{
			string name = item.GetAttr(BaseServerNameAttr);
			return name;
		}
		/// <summary>
		/// Gets the name of the <paramref cref="RSBItem">RBSItem</paramref> column schema.
		/// </summary>
		/// <param name="item">Item whose "schema name" will be returned.</param>
		/// <returns>Name of <paramref cref="RSBItem">RBSItem</paramref> column schema.</returns>
		internal static string GetBaseSchemaName(RSBItem item)
		{
			string name = item.GetAttr(BaseSchemaNameAttr);
			return name;
		}
		/// <summary>
		/// Gets the name of the <paramref cref="RSBItem">RBSItem</paramref> column catalog.
		/// </summary>
		/// <param name="item">Item whose "catalog name" will be returned.</param>
		/// <returns>Name of <paramref cref="RSBItem">RBSItem</paramref> column catalog.</returns>
		internal static string GetBaseCatalogName(RSBItem item)
		{
			string name = item.GetAttr(BaseCatalogNameAttr);
			return name;
		}
		/// <summary>
		/// Gets the base table name of the <paramref cref="RSBItem">RBSItem</paramref> column.
		/// </summary>
		/// <param name="item">Item whose "base table name" will be returned.</param>
		/// <returns>Base table name of <paramref cref="RSBItem">RBSItem</paramref> column.</returns>
		internal static string GetBaseTableName(RSBItem item)
		{
			string name = item.GetAttr(BaseTableNameAttr);
			return name;
		}
		/// <summary>
		/// Gets the base column name of the <paramref cref="RSBItem">RBSItem</paramref> column.
		/// </summary>
		/// <param name="item">Item whose "base column name" will be returned.</param>
		/// <returns>Base column name of <paramref cref="RSBItem">RBSItem</paramref> column.</returns>
		internal static string GetBaseColumnName(RSBItem item)
		{
			string name = item.GetAttr(BaseColumnNameAttr);
			return name;
		}
		
		/// <summary>
		/// Gets the description of the <paramref cref="RSBItem">RBSItem</paramref> column.
		/// </summary>
		/// <param name="item">Item whose "description" will be returned.</param>
		/// <returns>Description of <paramref cref="RSBItem">RBSItem</paramref> column.</returns>
		internal static string GetDescription(RSBItem item)
		{
			string name = item.GetAttr(DescriptionAttr);
			return name;
		}
		
		/// <summary>
		/// Gets the flag that reports whether an <paramref cref="RSBItem">RBSItem</paramref> column is an expression.
		/// </summary>
		/// <param name="item">Item whose "expression" flag will be returned.</param>
		/// <returns>Flag indicting if <paramref cref="RSBItem">RBSItem</paramref> column is a expression.</returns>
		internal static bool GetIsExpression(RSBItem item)
		{
			object value = DataTypeHelper.ConvertValue(item.GetAttr(IsExpressionAttr), typeof(bool), "");
			bool exp = Utility.ParseBoolOrDefault(Utility.ToInvariantString(value), false);
			return exp;
		}
		/// <summary>
		/// Gets the flag that reports whether an <paramref cref="RSBItem">RBSItem</paramref> column is read only.
		/// </summary>
		/// <param name="item">Item whose "read only" flag will be returned.</param>
		/// <returns>Flag indicting if <paramref cref="RSBItem">RBSItem</paramref> column is a read only.</returns>
		internal static bool GetIsReadOnly(RSBItem item)
		{
			object value = DataTypeHelper.ConvertValue(item.GetAttr(IsReadOnlyAttr), typeof(bool), "");
			bool ro = Utility.ParseBoolOrDefault(Utility.ToInvariantString(value), false);
			return ro;
		}
		/// <summary>
		/// Gets the flag that reports whether an <paramref cref="RSBItem">RBSItem</paramref> column is unique.
		/// </summary>
		/// <param name="item">Item whose "unique" flag will be returned.</param>
		/// <returns>Flag indicting if <paramref cref="RSBItem">RBSItem</paramref> column is a unique.</returns>
		internal static bool GetIsUnique(RSBItem item)
		{
			object value = DataTypeHelper.ConvertValue(item.GetAttr(IsUniqueAttr), typeof(bool), "");
			bool ro = Utility.ParseBoolOrDefault(Utility.ToInvariantString(value), false);
			return ro;
		}
        /// <summary>
        /// Reads the "info:name" attribute and returns true when any showing spec's name matches
        /// it. Specs of kind flt or all never select an item here.
        /// </summary>
        public static bool MatchesInfoRule(ItemList<ColumnSpec> metas, RSBItem item)
        {
            string colName = item.GetAttr("info:name");
            foreach (ColumnSpec tm in metas)
            {
                if (NameMatcher.Matches(tm.Name, colName)
                    && tm.Kind == MatchKind.showing
                    && !tm.Kind.Equals(MatchKind.flt) && !tm.Kind.Equals(MatchKind.all))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive "decimal" or "double" gives 6, and every other type name gives 0.
        /// This is the same 6 that BuildColumnItemFull uses as its default scale.
        /// </summary>
        internal static int GetPrecisionDigits(RSBItem item)
        {
            int scale;
            if (!GetDataTypeName(item).Equals("decimal") &&
                !GetDataTypeName(item).Equals("double"))
            {
                scale = 0;
            }
            else
            {
                scale = 6;
            }

            return scale;
        }

        /// <summary>
        /// Both each input and each new item are cast to ItemWrapper, so any other RSBItem
        /// implementation throws InvalidCastException. Items are copied by handing the input's
        /// attribute map to SetAttributes on the new item.
        /// </summary>
        internal static ItemList<RSBItem> CloneItems(ICollection<RSBItem> inputs)
        {
            ItemList<RSBItem> outs = new ItemList<RSBItem>();
            foreach (RSBItem token in inputs)
            {
                RSBItem copy = ItemFactory.CreateEmptyItem();
                DatePartMap attributes = ((ItemWrapper)token).GetItemData().GetAttributes();
                ((ItemWrapper)copy).GetItemData().SetAttributes(attributes);
                outs.Add(copy);
            }
            return outs;
        }

        /// <summary>
        /// Converts the rows of a <see cref="System.Data.IDataReader"/> into a list of items and closes the reader.
        /// </summary>
        /// <param name="reader">The <see cref="System.Data.IDataReader"/></param>
        /// <returns>A list of items, one per row.</returns> 
        public static ItemList<RSBItem> ReadItems(System.Data.IDataReader reader)
        {
            try
            {
                ItemList<RSBItem> rows = new ItemList<RSBItem>();

                // Each row becomes one writable item with one attribute per field. Null and DBNull
                // become "", and every other value is stored through ToString.
                while (reader.Read())
                {
                    RsbItem data = new RsbItem();
                    ItemWrapper node = new ItemWrapper(data);
                    node.SetWritable(true);

                    RSBItem private_item = node;

                    for (int counter = 0; counter < reader.FieldCount; counter++)
                    {
                        string name = reader.GetName(counter);

                        object value = reader.GetValue(counter);
                        if (value == null || value == System.DBNull.Value)
                            value = "";

                        // The field name is passed through ToSafeIdentifier before it is used as
                        // the attribute key.
                        string original_name = Utility.ToSafeIdentifier(name);

                        // Save the column original name
                        private_item.SetAttr(original_name, value.ToString());
                    }

                    rows.Add(private_item);
                }

                return rows;
            }
            finally
            {
                // The reader is closed whether reading succeeds or throws. Any exception from
                // Close is swallowed, so it cannot replace an earlier error.
                try
                {
                    reader.Close();
                }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// A null or empty name is accepted without checks. Otherwise the name, after its suffix or
        /// qualifier is removed, must match a column in secCol or in firCol, or firCol must contain
        /// "*". If none of these hold, it throws.
        /// </summary>
        public static void ValidateColumnNames(string col_name, ItemList<RSBItem> secCol, ItemList<RSBItem> firCol)
        {
            if (col_name == null || col_name.Length <= 0)
            {
                return;
            }

            string name = supportRemovingServerSign(col_name);

            foreach (RSBItem token in secCol)
            {
                string iname = MetadataHelper.GetColumnName(token);
                if (NameMatcher.Matches(name, iname))
                {
                    return;
                }
            }

            foreach (RSBItem token in firCol)
            {
                String curName = MetadataHelper.GetColumnName(token);
                // To process '*'.
                if ("*".Equals(curName) || NameMatcher.Matches(name, curName))
                {
                    return;
                }
            }

            throw new System.Exception("Unrecognized column [" + name + "], please check your query.");
        }


        /// <summary>
        /// Cuts at the last '#' if there is one, so "Name#srv" gives "Name". Otherwise it keeps the
        /// text after the last '.', so "Sheet1.Name" gives "Name". A name with both characters,
        /// like "Sheet1.Name#x", becomes "Sheet1.Name".
        /// </summary>
        private static string supportRemovingServerSign(string name)
        {
            int sverSignExp = name.LastIndexOf("#");
            if (sverSignExp > -1)
            {
                name = name.Substring(0, sverSignExp);
            }
            else
            {
                int dotIndex = name.LastIndexOf(".");
                if (dotIndex > -1)
                {
                    name = name.Substring(dotIndex + 1);
                }
            }

            return name;
        }

    }


    /// <summary>
    /// Holds one parsed filter entry. Name is the column pattern with '-' removed, Source is the
    /// table pattern or "*", and Kind is showing, flt or all.
    /// </summary>
    internal class ColumnSpec
    {
        public string Name;
        public string Source;
        public MatchKind Kind;
    }
}
