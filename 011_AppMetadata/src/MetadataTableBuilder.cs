/*
 * Answers SELECT queries against a set of sys_ metadata tables (procedures, procedure parameters,
 * tables, views, table and view columns, key columns) by building both the result rows and the
 * column description a result reader needs. ExecuteMetadataQuery reads a name filter from the
 * WHERE clause, either a literal or a bound parameter, through GetFilterValue. GetMetadataRows
 * then fetches the matching rows from the CacheConnection. When no name is given, the per-name
 * loaders list every table, view or procedure and concatenate the results for each one. The column
 * description comes from the static schema builders, or, for any other table name, from a
 * sys_tablecolumns query for that table, and is passed with the rows and connection to
 * ResultTableReader; FillRows and CreateTable separately turn column-description items into a
 * SchemaTable.
 */
using MelmeTro;
using System;
using System.Collections.Generic;
using System.Data;

namespace App.Metadata
{
	public partial class MetadataTableBuilder
	{
		/// <summary>
		/// Shared by all instance methods; every row lookup in GetMetadataRows and in the per-name
		/// loaders goes through this connection.
		/// </summary>
		private CacheConnection connection;

		public MetadataTableBuilder(CacheConnection connection)
		{
			this.connection = connection;
		}

		/// <summary>
		/// Writes one DataRow per item, in list order, mapping each item's column properties into
		/// the SchemaTable's standard columns through MetadataHelper; an empty list adds no rows.
		/// </summary>
		internal static void FillRows(SchemaTable table, List<RSBItem> items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				RSBItem item = items[i];
				DataRow row = table.NewRow();
				// The system type is computed once and reused for the DataType, ProviderType and
				// NonVersionedProviderType cells, so those three always agree within a row.
				Type type = MetadataHelper.GetSystemDataType(item);
				row[SchemaTable.ColumnNameColumn] = MetadataHelper.GetColumnName(item);
				row[SchemaTable.IsKeyColumn] = MetadataHelper.GetIsKey(item);
				row[SchemaTable.IsUniqueColumn] = MetadataHelper.GetIsUnique(item);
				row[SchemaTable.ColumnOrdinalColumn] = MetadataHelper.GetOrdinal(item);
				row[SchemaTable.DataTypeColumn] = type;
				row[SchemaTable.TableNameColumn] = MetadataHelper.GetTableName(item);
				row[SchemaTable.BaseServerNameColumn] = MetadataHelper.GetBaseServerName(item);
				row[SchemaTable.BaseSchemaNameColumn] = MetadataHelper.GetBaseSchemaName(item);
				row[SchemaTable.BaseCatalogNameColumn] = MetadataHelper.GetBaseCatalogName(item);
				row[SchemaTable.BaseTableNameColumn] = MetadataHelper.GetBaseTableName(item);
				row[SchemaTable.BaseColumnNameColumn] = MetadataHelper.GetBaseColumnName(item);
				row[SchemaTable.DescriptionColumn] = MetadataHelper.GetDescription(item);
				row[SchemaTable.ProviderTypeColumn] = type;
				row[SchemaTable.NonVersionedProviderTypeColumn] = type;
				row[SchemaTable.IsReadOnlyColumn] = MetadataHelper.GetIsReadOnly(item);
				// IsAutoIncrement is filled from the item's database-generated flag; there is no
				// separate auto-increment lookup.
				row[SchemaTable.IsAutoIncrementColumn] = MetadataHelper.GetIsDBGenerated(item);
				row[SchemaTable.IsExpressionColumn] = MetadataHelper.GetIsExpression(item);
				row[SchemaTable.AllowDBNullColumn] = MetadataHelper.GetIsNullable(item);
				row[SchemaTable.ColumnSizeColumn] = MetadataHelper.GetColumnSize(item);
				// NewRow only creates a detached row with the table's columns; it becomes part of
				// the table when it is added here.
				table.Rows.Add(row);
			}
		}

		/// <summary>
		/// Creates an empty SchemaTable and fills it from items, so the result has exactly
		/// items.Count rows.
		/// </summary>
		internal static SchemaTable CreateTable(List<RSBItem> items)
		{
			SchemaTable table = new SchemaTable();
			MetadataTableBuilder.FillRows(table, items);
			return table;
		}

		/// <summary>
		/// Rows come from GetMetadataRows and the column description from the branch chain below;
		/// both are chosen by matching select.TableName with NameMatcher, so a table name added to
		/// one chain needs a matching entry in the other.
		/// </summary>
		public ResultSource ExecuteMetadataQuery(CacheDefinition query, ItemList<NamedValue> parameters)
		{
			// Anything without a SELECT statement fails with a 400 error before the connection is
			// touched.
			if (query.GetSelectStatement() == null)
			{
				throw ErrorFactory.CreateWithDetail(400, "Only SELECT queries can be executed on metadata tables.");
			}
			SelectStatement select = query.GetSelectStatement();
			ItemList<RSBItem> rows = new ItemList<RSBItem>();
			// A WHERE clause that Evaluate reports as false skips the connection call, and the
			// reader gets an empty row list; a missing WHERE clause or any other result fetches
			// rows.
			if (!(select.Where != null && select.Where.Evaluate().Equals(false)))
			{
				rows = this.GetMetadataRows(select, parameters);
			}
			// list ends up holding the column description for the queried table, and tables maps
			// the table name to it for the reader.
			ItemList<RSBItem> list = null;
			ItemMap<string, ItemList<RSBItem>> tables = new ItemMap<string, ItemList<RSBItem>>();
			if (NameMatcher.Matches("sys_procedures", select.TableName))
			{
				list = new ItemList<RSBItem>();
				int num = 0;
				// Procedure columns are built inline with ordinals counted from 0, because num++
				// passes the value before incrementing; only the first column is built with the
				// first boolean argument set to true.
				list.Add(MetadataHelper.BuildColumnItem("sys_procedures", MetadataHelper.ProcedureIdKey, num++, "string", true, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedures", MetadataHelper.ProcedureNameKey, num++, "string", false, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedures", MetadataHelper.ProcedureSchemaKey, num++, "string", false, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedures", MetadataHelper.ProcedureCatalogKey, num++, "string", false, true));
			}
			else if (NameMatcher.Matches("sys_procedureparameters", select.TableName))
			{
				list = new ItemList<RSBItem>();
				int num = 0;
				list.Add(MetadataHelper.BuildColumnItem("sys_procedureparameters", MetadataHelper.ParameterIdKey, num++, "string", true, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedureparameters", MetadataHelper.ParameterProcedureNameKey, num++, "string", false, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedureparameters", MetadataHelper.ParameterNameKey, num++, "string", false, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedureparameters", MetadataHelper.ParameterOrdinalKey, num++, "int", false, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedureparameters", MetadataHelper.ParameterDataTypeKey, num++, "string", false, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedureparameters", MetadataHelper.ParameterSystemDataTypeKey, num++, "Type", false, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedureparameters", MetadataHelper.ParameterDescriptionKey, num++, "string", false, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedureparameters", MetadataHelper.ParameterDirectionKey, num++, "string", false, true));
				list.Add(MetadataHelper.BuildColumnItem("sys_procedureparameters", MetadataHelper.ParameterScaleKey, num++, "int", false, true));
			}
			else if (NameMatcher.Matches("sys_tables", select.TableName))
			{
				list = MetadataTableBuilder.GetTableColumns();
			}
			else if (NameMatcher.Matches("sys_views", select.TableName))
			{
				list = MetadataTableBuilder.GetViewColumns();
			}
			else if (NameMatcher.Matches("sys_tablecolumns", select.TableName) || NameMatcher.Matches("sys_viewcolumns", select.TableName))
			{
				list = MetadataTableBuilder.GetTableColumnSchema();
			}
			else if (NameMatcher.Matches("sys_keycolumns", select.TableName))
			{
				list = MetadataTableBuilder.GetKeyColumnSchema();
			}
			else
			{
				// Any other name is treated as an ordinary table: its column description is the
				// result of a sys_tablecolumns query restricted to that table, evaluated by
				// GetMetadataRows with no parameter collection.
				string value = string.Concat("Select * from sys_tablecolumns WHERE TableName=", select.TableName);
				CacheDefinition columnQuery = CacheDefinition.Parse(value);
				list = this.GetMetadataRows(columnQuery.GetSelectStatement(), null);
			}
			// The key is lowercased with the invariant culture, so it does not depend on the
			// casing of the query text or on the current culture.
			tables.Put(select.TableName.ToLowerInvariant(), list);
			ResultSource result = new ResultTableReader(rows, tables, select, this.connection);
			return result;
		}

		/// <summary>
		/// Fixed five-column layout for sys_tables; ordinals run 0 to 4 because num++ passes the
		/// value before incrementing, and only the first column gets true as the first flag.
		/// </summary>
		public static ItemList<RSBItem> GetTableColumns()
		{
			ItemList<RSBItem> items = new ItemList<RSBItem>();
			int num = 0;
			items.Add(MetadataHelper.BuildColumnItem("sys_tables", MetadataHelper.IdKey, num++, "string", true, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tables", MetadataHelper.SchemaNameKey, num++, "string", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tables", MetadataHelper.ItemTableNameKey, num++, "string", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tables", MetadataHelper.CatalogNameKey, num++, "string", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tables", MetadataHelper.TypeKey, num++, "string", false, true));
			ItemList<RSBItem> result = items;
			return result;
		}

		/// <summary>
		/// Same five columns in the same order as GetTableColumns; only the table name passed to
		/// each item differs.
		/// </summary>
		public static ItemList<RSBItem> GetViewColumns()
		{
			ItemList<RSBItem> items = new ItemList<RSBItem>();
			int num = 0;
			items.Add(MetadataHelper.BuildColumnItem("sys_views", MetadataHelper.IdKey, num++, "string", true, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_views", MetadataHelper.SchemaNameKey, num++, "string", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_views", MetadataHelper.ItemTableNameKey, num++, "string", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_views", MetadataHelper.CatalogNameKey, num++, "string", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_views", MetadataHelper.TypeKey, num++, "string", false, true));
			ItemList<RSBItem> result = items;
			return result;
		}

		/// <summary>
		/// Builds 30 column items whose types are read in order from MetadataHelper.ColumnTypes
		/// rather than written as literals.
		/// </summary>
		public static ItemList<RSBItem> GetTableColumnSchema()
		{
			ItemList<RSBItem> items = new ItemList<RSBItem>();
			int num = 0;
			// C# evaluates arguments left to right, so num + 1 is computed before
			// ColumnTypes[num++]. The first item therefore gets ordinal 1 and type ColumnTypes[0],
			// the second gets ordinal 2 and ColumnTypes[1], and so on. These ordinals are 1-based,
			// unlike the 0-based ones in the other builders, and ColumnTypes must hold a type for
			// each of the 30 columns in exactly this order.
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IdAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), true, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.ColumnNameAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.ColumnOrdinalAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.OrdinalAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.TableNameAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.BaseServerNameAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.BaseSchemaNameAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.BaseCatalogNameAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.BaseTableNameAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.BaseColumnNameAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IsDBGeneratedAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.ColumnSizeAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IsLongAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IsKeyAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IsRowVersionAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.SystemDataTypeAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.DataTypeAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IsNullableAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IsExpressionAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IsHiddenAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IsReadOnlyAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.DescriptionAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IsAutoIncrementAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.IsUniqueAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.NonVersionedProviderTypeAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.AllowDBNullAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.ProviderTypeAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.NumericScaleAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.NumericPrecisionAttr, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_tablecolumns", MetadataHelper.OrdinalPositionKey, num + 1, DataTypeHelper.GetTypeName(MetadataHelper.ColumnTypes[num++]), false, true));
			ItemList<RSBItem> result = items;
			return result;
		}

		/// <summary>
		/// Six columns for sys_keycolumns with 0-based ordinals; here no column sets the first
		/// flag, and the two key-flag columns are typed boolean.
		/// </summary>
		public static ItemList<RSBItem> GetKeyColumnSchema()
		{
			ItemList<RSBItem> items = new ItemList<RSBItem>();
			int num = 0;
			items.Add(MetadataHelper.BuildColumnItem("sys_keycolumns", MetadataHelper.TableNameAttr, num++, "string", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_keycolumns", MetadataHelper.ColumnNameAttr, num++, "string", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_keycolumns", MetadataHelper.IsKeyAttr, num++, "boolean", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_keycolumns", MetadataHelper.IsForeignKeyAttr, num++, "boolean", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_keycolumns", MetadataHelper.ReferencedTableNameAttr, num++, "string", false, true));
			items.Add(MetadataHelper.BuildColumnItem("sys_keycolumns", MetadataHelper.ReferencedColumnNameAttr, num++, "string", false, true));
			ItemList<RSBItem> result = items;
			return result;
		}

		/// <summary>
		/// Chooses a name filter and a loader by table name. Procedure tables filter on the
		/// procedure-name key. Every other table tries the item table-name key first and falls back
		/// to the meta table-name key when that is missing or empty. A null or empty filter is
		/// passed on unchanged; the per-name loaders treat it as all names, and an unknown table
		/// name yields an empty list rather than an error.
		/// </summary>
		private ItemList<RSBItem> GetMetadataRows(SelectStatement select, ItemList<NamedValue> parameters)
		{
			string tableName = null;
			ItemList<RSBItem> rows = null;
			if (NameMatcher.Matches(select.TableName, "sys_procedures") || NameMatcher.Matches(select.TableName, "sys_procedureparameters"))
			{
				tableName = this.GetFilterValue(select, MetadataHelper.ParameterProcedureNameKey, parameters);
			}
			else
			{
				tableName = this.GetFilterValue(select, MetadataHelper.ItemTableNameKey, parameters);
				if (tableName == null || tableName.Length <= 0)
				{
					tableName = this.GetFilterValue(select, MetadataHelper.MetaTableNameKey, parameters);
				}
			}
			// sys_procedures rows come from connection.GetTableNames, called with the
			// procedure-name filter.
			if (NameMatcher.Matches("sys_procedures", select.TableName))
			{
				rows = this.connection.GetTableNames(tableName);
			}
			else if (NameMatcher.Matches("sys_procedureparameters", select.TableName))
			{
				rows = this.GetProcedureParameterRows(tableName);
			}
			else if (NameMatcher.Matches("sys_tables", select.TableName))
			{
				rows = this.connection.GetTablesOnly(tableName);
			}
			else if (NameMatcher.Matches("sys_views", select.TableName))
			{
				rows = this.connection.GetViews(tableName);
			}
			else if (NameMatcher.Matches("sys_tablecolumns", select.TableName))
			{
				rows = this.GetTableColumnRows(tableName);
			}
			else if (NameMatcher.Matches("sys_viewcolumns", select.TableName))
			{
				rows = this.GetViewColumnRows(tableName);
			}
			else if (NameMatcher.Matches("sys_keycolumns", select.TableName))
			{
				rows = this.GetKeyColumnRows(tableName);
			}
			else
			{
				rows = new ItemList<RSBItem>();
			}
			ItemList<RSBItem> result = rows;
			return result;
		}

		/// <summary>
		/// Finds the named column in the WHERE clause and returns its compared value. It returns
		/// null when the column is absent, the literal text for a constant, or the bound
		/// parameter's value converted with the invariant culture for a parameter reference. A
		/// parameter reference with no matching entry in parameters fails with a 400 error instead
		/// of counting as no filter.
		/// </summary>
		private string GetFilterValue(SelectStatement select, string name, ItemList<NamedValue> parameters)
		{
			ColumnValueSpec value = DataTypeHelper.FindItemNode(select.Where, name);
			if (value == null)
			{
				return null;
			}
			if (value.IsParameter())
			{
				NamedValue parameter = DataTypeHelper.FindNamedItem(parameters, value.Text);
				if (parameter == null)
				{
					throw ErrorFactory.CreateWithDetail(400, "Parameter " + value.Text + " was not found in the parameter collection.");
				}
				return Utility.ToInvariantString(parameter.Value);
			}
			else
			{
				return value.Text;
			}
		}

		/// <summary>
		/// Given a name, strips it with MetadataHelper.StripCacheSuffix and loads that table's
		/// columns directly. With no usable name, it lists tables through GetTablesOnly and
		/// recurses once per table, using each item's TableName attribute, then concatenates the
		/// column rows in table order. For example, an empty filter with tables A and B returns the
		/// columns of A followed by the columns of B.
		/// </summary>
		private ItemList<RSBItem> GetTableColumnRows(string tableName)
		{
			// Null becomes an empty string, so StripCacheSuffix and the emptiness test below
			// always receive a string.
			tableName = (tableName != null) ? tableName : "";
			string text = MetadataHelper.StripCacheSuffix(tableName);
			ItemList<RSBItem> result;
			if (text != null && !text.Equals(""))
			{
				result = this.connection.LoadColumns(text, SearchMode.Default);
			}
			else
			{
				ItemList<RSBItem> list = this.connection.GetTablesOnly(tableName);
				ItemList<RSBItem> list2 = new ItemList<RSBItem>();
				for (int item = 0; item < list.GetCount(); item++)
				{
					string attr = list.GetItem(item).GetAttr("TableName");
					ItemList<RSBItem> items = this.GetTableColumnRows(attr);
					this.AddAll(items, list2);
				}
				result = list2;
			}
			return result;
		}

		/// <summary>
		/// Follows the same pattern for views: a named view loads its columns with LoadColumns, and
		/// otherwise every view from GetViews is expanded recursively by its TableName attribute.
		/// </summary>
		private ItemList<RSBItem> GetViewColumnRows(string viewName)
		{
			string text = MetadataHelper.StripCacheSuffix((viewName != null) ? viewName : "");
			ItemList<RSBItem> result;
			// Utility.IsNullOrEmpty covers both the null and the empty case that the table and key
			// loaders test separately.
			if (!Utility.IsNullOrEmpty(text))
			{
				result = this.connection.LoadColumns(text, SearchMode.Default);
			}
			else
			{
				ItemList<RSBItem> list = this.connection.GetViews(viewName);
				ItemList<RSBItem> list2 = new ItemList<RSBItem>();
				for (int item = 0; item < list.GetCount(); item++)
				{
					string attr = list.GetItem(item).GetAttr("TableName");
					ItemList<RSBItem> items = this.GetViewColumnRows(attr);
					this.AddAll(items, list2);
				}
				result = list2;
			}
			return result;
		}

		/// <summary>
		/// Key columns follow the same name-or-all pattern as table columns, but each table is
		/// loaded through GetColumnItems instead of LoadColumns.
		/// </summary>
		private ItemList<RSBItem> GetKeyColumnRows(string tableName)
		{
			tableName = ((tableName != null) ? tableName : "");
			string text = MetadataHelper.StripCacheSuffix(tableName);
			ItemList<RSBItem> result;
			if (text != null && !text.Equals(""))
			{
				result = this.connection.GetColumnItems(text, SearchMode.Default);
			}
			else
			{
				ItemList<RSBItem> list = this.connection.GetTablesOnly(tableName);
				ItemList<RSBItem> list2 = new ItemList<RSBItem>();
				for (int item = 0; item < list.GetCount(); item++)
				{
					string attr = list.GetItem(item).GetAttr("TableName");
					ItemList<RSBItem> items = this.GetKeyColumnRows(attr);
					this.AddAll(items, list2);
				}
				result = list2;
			}
			return result;
		}

		/// <summary>
		/// Procedure names are used as given, without suffix stripping. Without a name, each
		/// procedure row from GetTableNames is expanded by reading its procedure-name attribute and
		/// fetching that procedure's parameters directly, with no recursion.
		/// </summary>
		private ItemList<RSBItem> GetProcedureParameterRows(string procedureName)
		{
			ItemList<RSBItem> result;
			if (procedureName != null && !procedureName.Equals(""))
			{
				result = this.connection.GetProcedureParameters(procedureName);
			}
			else
			{
				ItemList<RSBItem> list = this.connection.GetTableNames(procedureName);
				ItemList<RSBItem> list2 = new ItemList<RSBItem>();
				for (int item = 0; item < list.GetCount(); item++)
				{
					ItemList<RSBItem> items = this.connection.GetProcedureParameters(list.GetItem(item).GetAttr(MetadataHelper.ParameterProcedureNameKey));
					this.AddAll(items, list2);
				}
				result = list2;
			}
			return result;
		}

		/// <summary>
		/// Appends every item of source to target in order; source is left as it was, and
		/// duplicates are kept.
		/// </summary>
		private void AddAll(ItemList<RSBItem> source, ItemList<RSBItem> target)
		{
			for (int i = 0; i < source.GetCount(); i++)
			{
				target.Add(source.GetItem(i));
			}
		}
	}
}
