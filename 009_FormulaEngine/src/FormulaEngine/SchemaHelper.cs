/*
 * Builds and reads schema metadata items that describe tables, views, procedures and columns, each
 * item being a bag of text attributes keyed by the name constants declared here. The
 * CreateColumnItem overloads derive a column's size, precision, scale and nullability from a few
 * inputs, and the internal Get accessors read those attributes back, converting the text to bool,
 * int or Type. Other helpers handle table-name suffixes, parse column access rules from
 * "table=col,col;..." text, and choose which system column table applies by looking for .rsd files
 * on disk or built-in system scripts. ReadItems turns rows from an IDataReader into the same kind
 * of item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MelmeTro;

namespace FormulaEngine
{
	/// <summary>
	/// Holds only static members; every method works on items or strings passed in and shares no
	/// mutable state beyond the two arrays filled by the static constructor.
	/// </summary>
	class SchemaHelper
	{
		public static string TrialVersionLabel = "N/A-Trial Version";
		public static string CacheSuffix = "#Cache";
		public static string DeletedSuffix = "#Deleted";
		public static string TempSuffix = "#Temp";
		/// <summary>
		/// Kept as text because CreateColumnItem passes it through the same integer parsing as a
		/// caller-supplied size; it yields a column size of 2000 when no size is given.
		/// </summary>
		public static string DefaultColumnSize = "2000";
		public static string TableCatKey = "TABLE_CAT";
		public static string TableSchemKey = "TABLE_SCHEM";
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
		public static string SqlDatetimeSubKey = "SQL_DATETIME_SUB";
		public static string CharOctetLengthKey = "CHAR_OCTET_LENGTH";
		public static string OrdinalPositionKey = "ORDINAL_POSITION";
		public static string IsNullableKey = "IS_NULLABLE";
		public static string IsKeyFlagKey = "ISKEY";
		public static string ScopeCatalogKey = "SCOPE_CATLOG";
		public static string ScopeSchemaKey = "SCOPE_SCHEMA";
		public static string ScopeTableKey = "SCOPE_TABLE";
		public static string SourceDataTypeKey = "SOURCE_DATA_TYPE";
        public static string NumericPrecisionKey = "NUMERICPRECISION";
		public static string RowIdAttr = "Id";
        public static string ColumnNameAttr = "ColumnName";
		public static string ColumnOrdinalAttr = "ColumnOrdinal";
		public static string OrdinalAttr = "Ordinal";
		public static string TableNameAttr = "TableName";
		public static string BaseServerNameAttr = "BaseServerName";
		public static string BaseSchemaNameAttr = "BaseSchemaName";
		public static string BaseCatalogNameAttr = "BaseCatalogName";
		public static string BaseTableNameAttr = "BaseTableName";
		public static string BaseColumnNameAttr = "BaseColumnName";
		public static string IsDbGeneratedAttr = "IsDBGenerated";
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
		public static string AllowDbNullAttr = "AllowDBNull";
		public static string ProviderTypeAttr = "ProviderType";
		public static string NumericScaleAttr = "NumericScale";
		public static string NumericPrecisionAttr = "NumericPrecision";
		public static string PropertiesAttr = "Properties";
		public static string ReferenceAttr = "Reference";
		public static string IsForeignKeyAttr = "IsForeignKey";
		public static string ReferencedTableNameAttr = "ReferencedTableName";
		public static string ReferencedColumnNameAttr = "ReferencedColumnName";
		public static string MetaTableCatKey = "TABLE_CAT";
		public static string MetaTableSchemKey = "TABLE_SCHEM";
		public static string MetaTableNameKey = "TABLE_NAME";
		public static string TableTypeKey = "TABLE_TYPE";
		public static string MetaRemarksKey = "REMARKS";
		public static string TypeCatKey = "TYPE_CAT";
		public static string TypeSchemKey = "TYPE_SCHEM";
		public static string MetaTypeNameKey = "TYPE_NAME";
		public static string SelfReferencingColNameKey = "SELF_REFERENCING_COL_NAME";
		public static string RefGenerationKey = "REF_GENERATION";
		public static string PropertyListAttr = "Properties";
		public static string ItemIdAttr = "Id";
		public static string ItemTableNameAttr = "TableName";
		public static string ItemSchemaNameAttr = "SchemaName";
		public static string ItemCatalogNameAttr = "CatalogName";
		public static string ItemTypeAttr = "Type";
		public static string ProcIdAttr = "Id";
		public static string ProcedureNameAttr = "ProcedureName";
		public static string ProcCatalogNameAttr = "CatalogName";
		public static string ProcSchemaNameAttr = "SchemaName";
		public static string ParamIdAttr = "Id";
		public static string ParamProcedureNameAttr = "ProcedureName";
		public static string ParameterNameAttr = "ParameterName";
		public static string ParamOrdinalAttr = "Ordinal";
		public static string ParamDataTypeAttr = "DataType";
		public static string ParamSystemDataTypeAttr = "SystemDataType";
		public static string ParamDescriptionAttr = "Description";
		public static string ParamDirectionAttr = "Direction";
		public static string ParamScaleAttr = "Scale";
		/// <summary>
		/// Parallel to ColumnAttrTypes: the entry at each index gives the attribute name whose
		/// value type sits at the same index of that array, 30 entries in each.
		/// </summary>
		public static string[] ColumnAttrNames = null;
		/// <summary>
		/// Entries line up by index with ColumnAttrNames, so both arrays must be edited together
		/// when a column attribute is added or removed.
		/// </summary>
		public static Type[] ColumnAttrTypes = null;
		public static string TableColumnsView = "sys_tablecolumns";
		public static string ConnectProcedure = "sys_connect";
		public static string DisconnectProcedure = "sys_disconnect";
		public static string TablesView = "sys_tables";
		public static string ProceduresView = "sys_sps";
		public static string ViewsView = "sys_views";
		public static string SysDataTable = "sys_data";
		public static string SysPrefix = "sys_";
		/// <summary>
		/// Splits the rule text in ParseColumnRules into one entry per table, so
		/// "Orders=Id;Items=*" becomes two entries.
		/// </summary>
		public static char[] SqlSeparators = new char[] { ';' };
		/// <summary>
		/// Appended with a dot to table or view names to form file and script names, for example
		/// "sys_tablecolumns.rsd".
		/// </summary>
		public static string RsdExtension = "rsd";
		public static string InDirection = "IN";

		/// <summary>
		/// Static field initializers run before this body, so every attribute-name field referenced
		/// here already holds its value when the arrays are built.
		/// </summary>
		static SchemaHelper()
		{
            ColumnAttrNames = new string[] { RowIdAttr, ColumnNameAttr, ColumnOrdinalAttr, OrdinalAttr, TableNameAttr, BaseServerNameAttr, BaseSchemaNameAttr, BaseCatalogNameAttr, BaseTableNameAttr, BaseColumnNameAttr, IsDbGeneratedAttr, ColumnSizeAttr, IsLongAttr, IsKeyAttr, IsRowVersionAttr, SystemDataTypeAttr, DataTypeAttr, IsNullableAttr, IsExpressionAttr, IsHiddenAttr, IsReadOnlyAttr, DescriptionAttr, IsAutoIncrementAttr, IsUniqueAttr, NonVersionedProviderTypeAttr, AllowDbNullAttr, ProviderTypeAttr, NumericScaleAttr, NumericPrecisionAttr, OrdinalPositionKey };
            ColumnAttrTypes = new Type[] { typeof(string), typeof(string), typeof(int), typeof(int), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(int), typeof(bool), typeof(bool), typeof(bool), typeof(Type), typeof(Type), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(string), typeof(bool), typeof(bool), typeof(int), typeof(bool), typeof(int), typeof(int), typeof(int), typeof(int) };
		}

        /// <summary>
        /// Id and TableName both receive the given name, and catalog and schema are fixed. Table
        /// maps to "TABLE", View to "VIEW", and any other kind falls through to "STORED_PROCEDURE".
        /// </summary>
        public static MelmeTro.RSBItem MakeObjectItem(String name, CatalogObjectKind kind, string properties)
        {
            MelmeTro.RSBItem item = FormulaEngine.ItemFactory.CreateDefaultItem();
            item.SetAttr(ItemIdAttr, name);
            item.SetAttr(ItemTableNameAttr, name);
            item.SetAttr(ItemCatalogNameAttr, "MelmeTro");
            item.SetAttr(ItemSchemaNameAttr, "Excel");
            if (kind == CatalogObjectKind.Table)
            {
                item.SetAttr(ItemTypeAttr, "TABLE");
            }
            else
            {
                if (kind == CatalogObjectKind.View)
                {
                    item.SetAttr(ItemTypeAttr, "VIEW");
                }
                else
                {
                    item.SetAttr(ItemTypeAttr, "STORED_PROCEDURE");
                }
            }
            item.SetAttr(PropertyListAttr, properties);
            return item;
        }

		/// <summary>
		/// Same fixed catalog and schema as MakeObjectItem, but no type attribute is set, since the
		/// name alone identifies a procedure.
		/// </summary>
		public static MelmeTro.RSBItem CreateProcedureItem(String name)
		{
            MelmeTro.RSBItem item = FormulaEngine.ItemFactory.CreateDefaultItem();
            item.SetAttr(ProcIdAttr, name);
            item.SetAttr(ProcedureNameAttr, name);
            item.SetAttr(ProcCatalogNameAttr, "MelmeTro");
            item.SetAttr(ProcSchemaNameAttr, "Excel");
            return item;
		}

        /// <summary>
        /// Passes the default size, a null nullable flag (so nullability is derived from isKey and
        /// isReadOnly), an empty description and properties, and an empty scale, which leaves the
        /// scale at 6.
        /// </summary>
        public static MelmeTro.RSBItem CreateColumnItem(String tableName, String columnName, int ordinal, string dataType, bool isKey, bool isReadOnly)
        {
            MelmeTro.RSBItem item = SchemaHelper.CreateColumnItem(tableName, columnName, DefaultColumnSize, ordinal, dataType, isKey, isReadOnly, (String)null, "", "", "");
            return item;
        }

        /// <summary>
        /// Same defaults as the shorter overload, except that the description is stored as given.
        /// </summary>
        public static MelmeTro.RSBItem CreateColumnItem(String tableName, String columnName, int ordinal, string dataType, bool isKey, bool isReadOnly, string description)
        {
            MelmeTro.RSBItem item = SchemaHelper.CreateColumnItem(tableName, columnName, DefaultColumnSize, ordinal, dataType, isKey, isReadOnly, (String)null, description, "", "");
            return item;
        }

        /// <summary>
        /// Does all the work behind the overloads: it derives sizes and nullability, then writes
        /// every column attribute onto a fresh writable item.
        /// </summary>
        public static MelmeTro.RSBItem CreateColumnItem(String tableName, String columnName, string size, int ordinal, string dataType, bool isKey, bool isReadOnly, string nullable, string description, string properties, string scale)
        {
            FeedItem2 feedItem = new FeedItem2(new AttributeItem());
            feedItem.SetWritable(true);
            MelmeTro.RSBItem item = feedItem;
            // A null or empty size falls back to "2000" before parsing.
            if ((size == null) || (size.Length <= 0))
            {
                size = DefaultColumnSize;
            }
            int columnSize = FormulaEngine.DataTypes.ParseIntOrThrow(size);
            // Precision is the column size clamped to 1..38: size 2000 gives 38, size 10 gives 10,
            // and size 0 gives 1.
            int precision = Math.Max(1, Math.Min(columnSize, 38));
            int numericScale = 6;
            // Without a scale text the scale stays 6. It is then capped at the precision, so size
            // "10" with scale "12" gives scale 10, and size "0" gives scale 1.
            if ((scale != null) && (scale.Length > 0))
            {
                numericScale = FormulaEngine.DataTypes.ParseIntOrThrow(scale);
            }
            numericScale = Math.Min(precision, numericScale);
            // String key columns get a narrower size: the configured limit when it is positive,
            // otherwise 255. Size 2000 with no positive limit becomes 255. This narrowed size is
            // written only in the default branch of the switch below.
            if (isKey && TextConverter.EqualsIgnoreCase("string", dataType))
            {
                int maxKeySize = ExcelDriverSettings.Options.w("MaxPrimaryKeyColumnSize");
                if (maxKeySize > 0)
                {
                    columnSize = Math.Min(maxKeySize, columnSize);
                }
                else
                {
                    columnSize = Math.Min(255, columnSize);
                }
            }
            bool allowNull;
            // Explicit nullable text takes precedence; otherwise a key column is nullable only
            // when it is read-only, and a non-key column is always nullable.
            if (nullable != null)
            {
                allowNull = MelmeTro.DortaRo.GetAsBool(nullable);
            }
            else
            {
                if (isKey)
                {
                    allowNull = isReadOnly;
                }
                else
                {
                    allowNull = true;
                }
            }
            item.SetAttr(IsKeyAttr, GeneralHelper.BoolToString(isKey));
            item.SetAttr(IsReadOnlyAttr, GeneralHelper.BoolToString(isReadOnly));
            // The resolved DbType picks the switch branch below; the two provider-type attributes
            // store the integer value of the same resolution.
            DbType dbType = FormulaEngine.DataTypes.ToDbType(FormulaEngine.DataTypes.ResolveType(dataType));
            String allowNullText = allowNull ? "true" : "false";
            // Row ids combine both names in brackets, so table Orders and column Id give
            // "[Orders][Id]".
            item.SetAttr(RowIdAttr, String.Format("[{0}][{1}]", tableName, columnName));
            item.SetAttr(ColumnNameAttr, columnName);
            // ColumnOrdinal and Ordinal stay zero-based, while the ordinal-position attribute
            // written further down is one-based: ordinal 0 is stored as "1".
            item.SetAttr(ColumnOrdinalAttr, ordinal + "");
            item.SetAttr(OrdinalAttr, ordinal + "");
            item.SetAttr(TableNameAttr, tableName);
            item.SetAttr(BaseServerNameAttr, "");
            item.SetAttr(BaseSchemaNameAttr, "Excel");
            item.SetAttr(BaseCatalogNameAttr, "MelmeTro");
            item.SetAttr(BaseTableNameAttr, tableName);
            item.SetAttr(BaseColumnNameAttr, columnName);
            // Key columns are marked both as database-generated and as unique, mirroring isKey.
            item.SetAttr(IsDbGeneratedAttr, GeneralHelper.BoolToString(isKey));
            item.SetAttr(IsLongAttr, "false");
            item.SetAttr(IsRowVersionAttr, "false");
            item.SetAttr(SystemDataTypeAttr, dataType);
            item.SetAttr(DataTypeAttr, dataType);
            item.SetAttr(IsNullableAttr, allowNullText);
            item.SetAttr(IsExpressionAttr, "false");
            item.SetAttr(IsHiddenAttr, "false");
            item.SetAttr(DescriptionAttr, description);
            item.SetAttr(IsAutoIncrementAttr, "false");
            item.SetAttr(IsUniqueAttr, GeneralHelper.BoolToString(isKey));
            item.SetAttr(NonVersionedProviderTypeAttr, "" + (int)FormulaEngine.DataTypes.ToDbType(FormulaEngine.DataTypes.ResolveType(dataType)));
            item.SetAttr(AllowDbNullAttr, allowNullText);
            item.SetAttr(ProviderTypeAttr, "" + (int)FormulaEngine.DataTypes.ToDbType(FormulaEngine.DataTypes.ResolveType(dataType)));
            item.SetAttr(PropertiesAttr, properties);
            item.SetAttr(OrdinalPositionKey, (ordinal + 1) + "");
            // Numeric types get fixed byte sizes (4, 8 or 17) together with the derived precision
            // and scale. Every other type keeps the column size, including the key narrowing, and
            // stores 255 for both precision and scale.
            switch (dbType)
            {
                case DbType.Int32:
                    {
                        item.SetAttr(ColumnSizeAttr, "4");
                        item.SetAttr(NumericPrecisionAttr, "" + precision);
                        item.SetAttr(NumericScaleAttr, "" + numericScale);
                        break;
                    }
                case DbType.Double:
                case DbType.Int64:
                    {
                        item.SetAttr(ColumnSizeAttr, "8");
                        item.SetAttr(NumericPrecisionAttr, "" + precision);
                        item.SetAttr(NumericScaleAttr, "" + numericScale);
                        break;
                    }
                case DbType.Decimal:
                    {
                        item.SetAttr(ColumnSizeAttr, "17");
                        item.SetAttr(NumericPrecisionAttr, "" + precision);
                        item.SetAttr(NumericScaleAttr, "" + numericScale);
                        break;
                    }
                default:
                    {
                        item.SetAttr(ColumnSizeAttr, "" + columnSize);
                        item.SetAttr(NumericPrecisionAttr, "" + 255);
                        item.SetAttr(NumericScaleAttr, "" + 255);
                        break;
                    }
            }
            return item;
        }

		/// <summary>
		/// The name and the suffix are both lowered before comparing, so "Orders#CACHE" counts as a
		/// cache name.
		/// </summary>
		public static bool IsCacheName(String name)
		{
			bool result = name.ToLower().EndsWith(CacheSuffix.ToLower());
			return result;
		}

		public static bool IsTempName(String name)
		{
			bool result = name.ToLower().EndsWith(TempSuffix.ToLower());
			return result;
		}

		public static bool IsDeletedName(String name)
		{
			bool result = name.ToLower().EndsWith(DeletedSuffix.ToLower());
			return result;
		}

		/// <summary>
		/// Adding is idempotent: "Orders" becomes "Orders#Cache", while "Orders#cache" is returned
		/// unchanged in its own casing.
		/// </summary>
		public static string AddCacheSuffix(String name)
		{
			if (IsCacheName(name))
			{
				return name;
			}
			else
			{
				return name + CacheSuffix;
			}
		}

		/// <summary>
		/// Despite its name, strips whichever of the cache, deleted or temp suffixes matches first,
		/// in that order, and removes only one: "T#Temp#Cache" becomes "T#Temp". Cutting by suffix
		/// length makes the casing of the suffix in the name irrelevant.
		/// </summary>
		public static string StripCacheSuffix(String name)
		{
			if (IsCacheName(name))
			{
				return TextHelper.Slice(name, 0, name.Length - CacheSuffix.Length);
			}
			else
			{
				if (IsDeletedName(name))
				{
					return TextHelper.Slice(name, 0, name.Length - DeletedSuffix.Length);
				}
				else
				{
					if (IsTempName(name))
					{
						return TextHelper.Slice(name, 0, name.Length - TempSuffix.Length);
					}
					else
					{
						return name;
					}
				}
			}
		}

        /// <summary>
        /// Keeps a rule when its table matches the given name ignoring case, or when its table is
        /// exactly "*", which only the catch-all rule from ParseColumnRules has.
        /// </summary>
        public static ListWrapper<ColumnRule> FilterRulesByTable(string rulesText, string tableName)
        {
            ListWrapper<ColumnRule> rules = ParseColumnRules(rulesText);
            ListWrapper<ColumnRule> result = new ListWrapper<ColumnRule>();
            using (ListWrapperEnumerator<ColumnRule> enumerator = rules.CreateEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ColumnRule rule = enumerator.Current;
                    if (TextConverter.EqualsIgnoreCase(tableName, rule.TableName) || rule.TableName.Equals("*"))
                    {
                        result.Add(rule);
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// Expects entries like "Orders=Id,-Secret,*": the text before "=" is the table and the
		/// text after it is a comma list of columns. Null or empty text yields an empty list.
		/// </summary>
		public static ListWrapper<ColumnRule> ParseColumnRules(string rulesText)
		{
            ListWrapper<ColumnRule> rules = new ListWrapper<ColumnRule>();
			if (GeneralHelper.IsNullOrEmpty(rulesText))
			{
				return rules;
			}
			string[] entries = GeneralHelper.SplitTrimmedWith(rulesText, true, new String(SqlSeparators));
			foreach (string entry in entries)
			{
				string[] parts = TextHelper.Split(entry, "=");
				// A table part of "*" returns a list holding just the catch-all rule, dropping
				// rules already parsed from earlier entries and ignoring later ones.
				if (parts[0].Equals("*"))
				{
					ColumnRule allRule = new ColumnRule();
					allRule.ColumnName = "*";
					allRule.Access = AccessLevel.All;
					allRule.TableName = "*";
					rules.Add(allRule);
					return rules;
				}
				string[] columns = GeneralHelper.SplitTrimmed(parts[1], ",");
				foreach (string column in columns)
				{
					// "*" grants All access, a name containing "-" gets Partial, and any other
					// name gets None; for "Orders=Id,-Secret" that gives Id with None and Secret
					// with Partial.
					AccessLevel access;
					if (column.Equals("*"))
					{
						access = AccessLevel.All;
					}
					else
					{
						if (column.Contains("-"))
						{
							access = AccessLevel.Partial;
						}
						else
						{
							access = AccessLevel.None;
						}
					}
					ColumnRule rule = new ColumnRule();
					// Every "-" is removed from the stored name, so "-Secret" is kept as "Secret".
					rule.ColumnName = column.IndexOf('-') > -1 ? column.Replace("-", "") : column;
					rule.Access = access;
					rule.TableName = parts[0];
					rules.Add(rule);
				}
			}
			return rules;
		}

        /// <summary>
        /// Schemas that are not extended always pass. Otherwise each column name is entered into a
        /// table, and the result compares the number of entries with the count of the schema's
        /// default columns.
        /// </summary>
        public static bool HasAllKeyColumns(TableSchemaBuilder schema)
        {
            ObjectTable columns = new ObjectTable();
            if (!schema.IsExtendedSchema)
            {
                return true;
            }

            using (ListWrapperEnumerator<ColumnItem> enumerator = schema.Columns.CreateEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ColumnItem column = enumerator.Current;
                    columns.Exchange(column.GetName(), 0);
                }
            }

            return columns.CountEntries() == schema.GetDefaultColumns().GetCount();

        }

		/// <summary>
		/// Returns false when no selected column is "*". A "*" alone returns true, and a "*"
		/// alongside any other column raises error 400.
		/// </summary>
		public static bool ValidateStarColumn(QueryResult query)
		{
			using (ListWrapperEnumerator<ColumnMapping> enumerator = query.afo.CreateEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ColumnMapping column = enumerator.Current;
					if (column.M.Equals("*"))
					{
						if (query.afo.GetCount() > 1)
						{
							throw FormulaEngine.ProviderErrors.CreateErrorWithDetail(400, "'*' must be the only column in the query when used.");
						}
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Column names come only from the attributes of the first row, in the order that row lists
		/// them, so attributes present only in later rows get no column. Each becomes a non-key,
		/// read-only string column of size 2000 with zero-based ordinals; no rows gives an empty
		/// list.
		/// </summary>
		public static ListWrapper<MelmeTro.RSBItem> BuildColumnItems(ListWrapper<MelmeTro.RSBItem> rows, ColumnsRequest request)
		{
            ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();
			if (rows.GetCount() < 1)
			{
				return result;
			}
			string[] names = rows.ElementAt(0).ListAttrs();
			int ordinal = 0;
			foreach (string name in names)
			{
				result.Add(SchemaHelper.CreateColumnItem(request.afp, name, ordinal++, "string", false, true));
			}
			return result;
		}

		/// <summary>
		/// Decides in order: a name with the deleted suffix gives None; a per-table
		/// "&lt;table&gt;.rsd" file or script gives PerTable; a global sys_tablecolumns file or
		/// script gives Global; an existing sys_data table gives None; otherwise PerTable.
		/// </summary>
		public static SysTableKind GetAccessLevel(string directory, string tableName)
		{
			if ((tableName != null) && (tableName.Length > 0) && IsDeletedName(tableName))
			{
				return SysTableKind.None;
			}
			string globalFile = TableColumnsView + "." + RsdExtension;
			string globalPath = GeneralHelper.ResolvePath(directory, globalFile);
			if ((tableName != null) && (tableName.Length > 0))
			{
				string tableFile = tableName + "." + RsdExtension;
				// A failed path resolution is swallowed and leaves the path empty, so only the
				// script lookup can then find the per-table definition.
				string tablePath = "";
				try
				{
					tablePath = GeneralHelper.ResolvePath(directory, tableFile);
				}
				catch (Exception)
				{
				}
				// For table "Orders", either an "Orders.rsd" file in the directory or a script of
				// that name is enough for PerTable.
				if ((tablePath.Length > 0 && new FileEntry2(tablePath).ExistsOnDisk()) || TableExists(tableFile))
				{
					return SysTableKind.PerTable;
				}
			}
            // With a directory, the global definition may be a file on disk or a script; without
            // one, only the script lookup is possible.
            if (!GeneralHelper.IsNullOrEmpty(directory))
            {
                if (new FileEntry2(globalPath).ExistsOnDisk() || TableExists(globalFile))
                {
                    return SysTableKind.Global;
                }
                else
                {
                    if (HasSysDataTable(directory))
                    {
                        return SysTableKind.None;
                    }

                    return SysTableKind.PerTable;
                }
            }
            else
            {
                if (TableExists(globalFile.ToUpper()))
                {
                    return SysTableKind.Global;
                }
                else
                {
                    if (HasSysDataTable(directory))
                    {
                        return SysTableKind.None;
                    }

                    return SysTableKind.PerTable;
                }
            }
		}

		/// <summary>
		/// The disk check runs only when a directory is given; the script lookup is tried either
		/// way.
		/// </summary>
		public static bool HasSysDataTable(string directory)
		{
			string fileName = SysDataTable + "." + RsdExtension;
			string path = GeneralHelper.ResolvePath(directory, fileName);
			return ((!GeneralHelper.IsNullOrEmpty(directory) && new FileEntry2(path).ExistsOnDisk()) || TableExists(fileName.ToUpper()));
		}

		/// <summary>
		/// Null or empty names are never found. Names are upper-cased before the script lookup, so
		/// "sys_data.rsd" and "SYS_DATA.RSD" find the same script.
		/// </summary>
		public static bool TableExists(String name)
		{
			if ((name == null) || (name.Length == 0))
			{
				return false;
			}
			return (SystemScripts.GetScript(name.ToUpper()) != null);
		}

		internal static string GetTableName(MelmeTro.RSBItem item)
		{
			string result = item.GetAttr(TableNameAttr);
			return result;
		}

		internal static string GetRowId(MelmeTro.RSBItem item)
		{
			string result = item.GetAttr(RowIdAttr);
			return result;
		}

		internal static string GetColumnName(MelmeTro.RSBItem item)
		{
			string result = item.GetAttr(ColumnNameAttr);
			return result;
		}

		/// <summary>
		/// Reads the zero-based Ordinal attribute, not the one-based ordinal position.
		/// </summary>
		internal static int GetOrdinal(MelmeTro.RSBItem item)
		{
			int result = GeneralHelper.ParseIntOrThrow(item.GetAttr(OrdinalAttr));
			return result;
		}

		/// <summary>
		/// The stored text is converted to bool and back to invariant text before parsing, with
		/// false passed as the fallback value.
		/// </summary>
		internal static bool GetIsNullable(MelmeTro.RSBItem item)
		{
			Object value = FormulaEngine.DataTypes.ConvertValue(item.GetAttr(IsNullableAttr), typeof(bool), "");
		    bool result = GeneralHelper.ParseBoolOr(GeneralHelper.ToInvariantString(value), false);
			return result;
		}

		internal static int GetColumnSize(MelmeTro.RSBItem item)
		{
			int result = GeneralHelper.ParseIntOrThrow(item.GetAttr(ColumnSizeAttr));
			return result;
		}

		internal static string GetSystemDataTypeName(MelmeTro.RSBItem item)
		{
			string result = item.GetAttr(SystemDataTypeAttr);
			return result;
		}

		/// <summary>
		/// Converts the stored type name into a Type through the shared value conversion.
		/// </summary>
		internal static Type GetSystemDataType(MelmeTro.RSBItem item)
		{
			Object value = (Object)FormulaEngine.DataTypes.ConvertValue(item.GetAttr(SystemDataTypeAttr), typeof(Type), "");
			Type result = (Type)value;
			return result;
		}

		internal static bool GetIsDbGenerated(MelmeTro.RSBItem item)
		{
			Object value = FormulaEngine.DataTypes.ConvertValue(item.GetAttr(IsDbGeneratedAttr), typeof(bool), "");
			bool result = GeneralHelper.ParseBoolOr(GeneralHelper.ToInvariantString(value), false);
			return result;
		}

		/// <summary>
		/// Unlike the other flag readers, parses the raw text directly without the bool conversion
		/// step, again with false as the fallback.
		/// </summary>
		internal static bool GetIsKey(MelmeTro.RSBItem item)
		{
			String value = item.GetAttr(IsKeyAttr);
			bool result = GeneralHelper.ParseBoolOr(value, false);
			return result;
		}

		/// <summary>
		/// True only for columns flagged both as key and as read-only.
		/// </summary>
		internal static bool IsKeyReadOnly(MelmeTro.RSBItem item)
		{
			bool result = GetIsKey(item) && GetIsReadOnly(item);
			return result;
		}

		internal static string GetBaseServerName(MelmeTro.RSBItem item)
		{
			string result = item.GetAttr(BaseServerNameAttr);
			return result;
		}

		internal static string GetBaseSchemaName(MelmeTro.RSBItem item)
		{
			string result = item.GetAttr(BaseSchemaNameAttr);
			return result;
		}

		internal static string GetBaseCatalogName(MelmeTro.RSBItem item)
		{
			string result = item.GetAttr(BaseCatalogNameAttr);
			return result;
		}

		internal static string GetBaseTableName(MelmeTro.RSBItem item)
		{
			string result = item.GetAttr(BaseTableNameAttr);
			return result;
		}

		internal static string GetBaseColumnName(MelmeTro.RSBItem item)
		{
			string result = item.GetAttr(BaseColumnNameAttr);
			return result;
		}

		internal static string GetDescription(MelmeTro.RSBItem item)
		{
			string result = item.GetAttr(DescriptionAttr);
			return result;
		}

		internal static bool GetIsExpression(MelmeTro.RSBItem item)
		{
			Object value = FormulaEngine.DataTypes.ConvertValue(item.GetAttr(IsExpressionAttr), typeof(bool), "");
			bool result = GeneralHelper.ParseBoolOr(GeneralHelper.ToInvariantString(value), false);
			return result;
		}

		internal static bool GetIsReadOnly(MelmeTro.RSBItem item)
		{
			Object value = FormulaEngine.DataTypes.ConvertValue(item.GetAttr(IsReadOnlyAttr), typeof(bool), "");
			bool result = GeneralHelper.ParseBoolOr(GeneralHelper.ToInvariantString(value), false);
			return result;
		}

		internal static bool GetIsUnique(MelmeTro.RSBItem item)
		{
			Object value = FormulaEngine.DataTypes.ConvertValue(item.GetAttr(IsUniqueAttr), typeof(bool), "");
			bool result = GeneralHelper.ParseBoolOr(GeneralHelper.ToInvariantString(value), false);
			return result;
		}

        /// <summary>
        /// Matches on the "info:name" attribute rather than the column-name attribute used
        /// elsewhere. An empty rule list gives false, and a None or Partial rule counts as a match
        /// just like an All rule once its name matches.
        /// </summary>
        public static bool IsColumnRestricted(ListWrapper<ColumnRule> rules, MelmeTro.RSBItem item)
        {
            String name = item.GetAttr("info:name");
            using (ListWrapperEnumerator<ColumnRule> enumerator = rules.CreateEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ColumnRule rule = enumerator.Current;
                    // An All rule matches every column, whatever its name; any other rule
                    // matches only its own column name, ignoring case.
                    if (TextConverter.EqualsIgnoreCase(rule.ColumnName, name) || rule.Access == AccessLevel.All)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so "Decimal" gives 0. The 6 equals the
        /// default scale used by CreateColumnItem.
        /// </summary>
        internal static int GetScaleLimit(MelmeTro.RSBItem item)
        {
            if (GetSystemDataTypeName(item).Equals("decimal") || GetSystemDataTypeName(item).Equals("double"))
            {
                return 6;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Each source must be a FeedItem2, or the cast throws InvalidCastException. The new item
        /// receives the source's attribute table through SetAttributes.
        /// </summary>
        internal static ListWrapper<MelmeTro.RSBItem> CloneItems(ICollection<MelmeTro.RSBItem> items)
        {
            ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();
            foreach (MelmeTro.RSBItem source in items)
            {
                MelmeTro.RSBItem copy = FormulaEngine.ItemFactory.CreateDefaultItem();
                ObjectTable attributes = ((FeedItem2)source).GetItemData().GetAttributes();
                ((FeedItem2)copy).GetItemData().SetAttributes(attributes);
                result.Add(copy);
            }
            return result;
        }

        /// <summary>
        /// Each row becomes a writable item with one attribute per field, named by converting the
        /// field name to an identifier.
        /// </summary>
        public static ListWrapper<MelmeTro.RSBItem> ReadItems(System.Data.IDataReader reader)
        {
            ListWrapper<MelmeTro.RSBItem> result;
            try
            {
                result = new ListWrapper<MelmeTro.RSBItem>();
                while (reader.Read())
                {
                    FeedItem2 feedItem = new FeedItem2(new AttributeItem());
                    feedItem.SetWritable(true);
                    MelmeTro.RSBItem row = feedItem;
                    for (int index = 0; index < reader.FieldCount; index++)
                    {
                        String fieldName = reader.GetName(index);
                        Object value = reader.GetValue(index);
                        // Null and DBNull both become an empty string; any other value is stored
                        // through its ToString.
                        if ((value == null) || value.Equals(System.DBNull.Value))
                        {
                            value = "";
                        }
                        String attrName = GeneralHelper.ToIdentifier(fieldName);
                        row.SetAttr(attrName, value.ToString());
                    }
                    result.Add(row);
                }
            }
            finally
            {
                try
                {
                    reader.Close();
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// An empty name is accepted. The normalized name must match a table column ignoring case,
        /// or an extra column that has the same name or is named "*"; otherwise a general exception
        /// naming the column is thrown.
        /// </summary>
        public static void ValidateColumnNames(string columnName, ListWrapper<MelmeTro.RSBItem> columns, ListWrapper<MelmeTro.RSBItem> extraColumns)
        {
            if ((columnName == null) || (columnName.Length <= 0))
            {
                return;
            }
            columnName = NormalizeColumnName(columnName);
            using (ListWrapperEnumerator<MelmeTro.RSBItem> enumerator = columns.CreateEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    MelmeTro.RSBItem column = enumerator.Current;
                    if (TextConverter.EqualsIgnoreCase(columnName, GetColumnName(column)))
                    {
                        return;
                    }
                }
            }
            using (ListWrapperEnumerator<MelmeTro.RSBItem> enumerator = extraColumns.CreateEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string name = GetColumnName(enumerator.Current);
                    if ("*".Equals(name) || TextConverter.EqualsIgnoreCase(columnName, name))
                    {
                        return;
                    }
                }
            }
            throw new System.Exception("Unrecognized column [" + columnName + "], please check your query.");
        }

        /// <summary>
        /// A "#" is checked first and the name is cut at the last one, returning at once, so
        /// "t.Name#2" gives "t.Name". Only a name without "#" is reduced to the text after its last
        /// ".", so "Orders.Amount" gives "Amount".
        /// </summary>
        private static string NormalizeColumnName(string columnName)
        {
            int index = columnName.LastIndexOf("#");
            if (index > -1)
            {
                return TextHelper.Slice(columnName, 0, index);
            }
            index = columnName.LastIndexOf(".");
            if (index > -1)
            {
                return TextHelper.Tail(columnName, index + 1);
            }
            return columnName;
        }
	}

	/// <summary>
	/// Filled by ParseColumnRules: ColumnName has any "-" removed, and a TableName of "*" matches
	/// every table in FilterRulesByTable.
	/// </summary>
	class ColumnRule
	{
		public string ColumnName;
		public string TableName;
		public AccessLevel Access;
	}
}
