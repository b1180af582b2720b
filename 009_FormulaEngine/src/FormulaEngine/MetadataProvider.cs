/*
 * Answers read-only SELECT queries against a fixed set of metadata tables by turning the query's
 * table name and WHERE filter into lookups on one CacheConnection. ExecuteQuery rejects non-SELECT
 * statements and gets the matching rows from GetMetadataItems. GetMetadataItems reads the filter
 * value through ResolveFilterValue, either literal text or a bound parameter, and dispatches on
 * the table name. The column layout comes from the inline lists or the Sys*Items methods, and rows
 * and layout reach the returned reader together. When the filter is empty, the column, key-column
 * and parameter helpers enumerate every object and merge the results through AppendAll.
 */
using System;
using System.Collections.Generic;
using System.Data;

using MelmeTro;

namespace FormulaEngine
{
    /**
     * Answers SELECT queries against the metadata tables
     * (tables, views, columns, key columns, procedures and procedure parameters).
	 */
public partial class MetadataProvider {
	/// <summary>
	/// Set once in the constructor and never replaced; every lookup in this class goes through it,
	/// and ExecuteQuery hands it on to the reader it returns.
	/// </summary>
	private CacheConnection connection;
	public MetadataProvider(CacheConnection connection) {
		this.connection = connection;
	}
	/**
	 * Convert generic items into rows in a schema table
	 * @param items The items that we are converting.
     */
	internal static void FillRows(SchemaTable table, List<RSBItem> items)
	{
		// Adds one row per item, in list order. An empty list leaves the table without rows, and
		// rows already in the table are kept because it is only appended to.
		for (int i = 0; i < items.Count; i++) {
			RSBItem item = items[i];
			DataRow row = table.NewRow();
    
			// The system type is computed once and written to DataType, ProviderType and
			// NonVersionedProviderType, so those three columns always hold the same value for a
			// row.
			Type type = SchemaHelper.GetSystemDataType(item);
			
            row[SchemaTable.ColumnName] = SchemaHelper.GetColumnName(item);
            row[SchemaTable.IsKey] = SchemaHelper.GetIsKey(item);
            row[SchemaTable.IsUnique] = SchemaHelper.GetIsUnique(item);
            row[SchemaTable.ColumnOrdinal] = SchemaHelper.GetOrdinal(item);
            row[SchemaTable.DataType] = type;
            row[SchemaTable.TableName] = SchemaHelper.GetTableName(item);
            row[SchemaTable.BaseServerName] = SchemaHelper.GetBaseServerName(item);
            row[SchemaTable.BaseSchemaName] = SchemaHelper.GetBaseSchemaName(item);
            row[SchemaTable.BaseCatalogName] = SchemaHelper.GetBaseCatalogName(item);
            row[SchemaTable.BaseTableName] = SchemaHelper.GetBaseTableName(item);
            row[SchemaTable.BaseColumnName] = SchemaHelper.GetBaseColumnName(item);
            row[SchemaTable.Description] = SchemaHelper.GetDescription(item);
            row[SchemaTable.ProviderType] = type;
            row[SchemaTable.NonVersionedProviderType] = type;
            row[SchemaTable.IsReadOnly] = SchemaHelper.GetIsReadOnly(item);
            // IsAutoIncrement is filled from the item's db-generated flag; no separate
            // auto-increment value is read.
            row[SchemaTable.IsAutoIncrement] = SchemaHelper.GetIsDbGenerated(item);
            row[SchemaTable.IsExpression] = SchemaHelper.GetIsExpression(item);
            row[SchemaTable.AllowDBNull] = SchemaHelper.GetIsNullable(item);
            row[SchemaTable.ColumnSize] = SchemaHelper.GetColumnSize(item);
			table.Rows.Add(row);
		}
	}
    
	/// <summary>
	/// Creates an empty SchemaTable and fills it through FillRows, one row per item.
	/// </summary>
	internal static SchemaTable BuildTable(List<RSBItem> items) {
		SchemaTable table = new SchemaTable();
        FillRows(table, items);
		return table;
	}

	/// <summary>
	/// Builds the reader for one metadata query. The matching rows come from GetMetadataItems and
	/// the column layout from the table-name dispatch below, and both are passed to the reader with
	/// the select and the connection. A statement that is not a SELECT throws a 400 error before
	/// any lookup.
	/// </summary>
	public RecordSource ExecuteQuery(NameResolver query, ListWrapper<QueryParameter2> parameters) {
		bool isSelect = query.GetSelect() != null;
		if (isSelect == false)
		{
			//if we aren't doing a select, throw an error
			//this means insert/update/delete statements will fail on these meta-tables
			throw ProviderErrors.CreateErrorWithDetail(400, "Only SELECT queries can be executed on metadata tables.");
		}
		
		QueryResult select = query.GetSelect();
		
		ListWrapper<RSBItem> results = new ListWrapper<RSBItem>();
		// When a WHERE clause exists and folds to the constant false, for example WHERE 1=0, the
		// lookup is skipped. results then stays the empty list, but the column list below is still
		// built, so the caller gets an empty result that still has the full schema.
		if (!(select.Where != null && select.Where.EvaluateConstant().Equals(false)))
		{
			results = this.GetMetadataItems(select, parameters);
		}
		
		GenericTable<string, ListWrapper<RSBItem>> schema = new GenericTable<string, ListWrapper<RSBItem>>();
		
		int ordinal = 0;
		//items to return as columns;
		ListWrapper<RSBItem> columns = null;
		
		//get the collection of items
		if(TextConverter.EqualsIgnoreCase("sys_procedures", select.TableName)) {
			// The procedure tables build their column lists inline, with ordinals counted from 0.
			// Only the id column is passed true for the first flag, matching the id column in
			// sys_tables and sys_views. Here sys_procedures gets four string columns with ordinals
			// 0 to 3.
			columns = new ListWrapper<RSBItem>();
			ordinal = 0;
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedures", SchemaHelper.ProcIdAttr, (ordinal++), "string", true, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedures", SchemaHelper.ProcedureNameAttr, (ordinal++), "string", false, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedures", SchemaHelper.ProcSchemaNameAttr, (ordinal++), "string", false, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedures", SchemaHelper.ProcCatalogNameAttr, (ordinal++), "string", false, true));
		}
		else if (TextConverter.EqualsIgnoreCase("sys_procedureparameters", select.TableName))
		{
			columns = new ListWrapper<RSBItem>();
			ordinal = 0;
			// Nine columns with ordinals 0 to 8. ParamOrdinalAttr and ParamScaleAttr are declared
			// int and ParamSystemDataTypeAttr is declared Type; the rest are strings.
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedureparameters", SchemaHelper.ParamIdAttr, (ordinal++), "string", true, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedureparameters", SchemaHelper.ParamProcedureNameAttr, (ordinal++), "string", false, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedureparameters", SchemaHelper.ParameterNameAttr, (ordinal++), "string", false, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedureparameters", SchemaHelper.ParamOrdinalAttr, (ordinal++), "int", false, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedureparameters", SchemaHelper.ParamDataTypeAttr, (ordinal++), "string", false, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedureparameters", SchemaHelper.ParamSystemDataTypeAttr, (ordinal++), "Type", false, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedureparameters", SchemaHelper.ParamDescriptionAttr, (ordinal++), "string", false, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedureparameters", SchemaHelper.ParamDirectionAttr, (ordinal++), "string", false, true));
			columns.Add(SchemaHelper.CreateColumnItem("sys_procedureparameters", SchemaHelper.ParamScaleAttr, (ordinal++), "int", false, true));
		}
		else if (TextConverter.EqualsIgnoreCase("sys_tables", select.TableName))
		{
			columns = SysTablesItems();
		}
		else if (TextConverter.EqualsIgnoreCase("sys_views", select.TableName))
		{
			columns = SysViewsItems();
		}
		else if (TextConverter.EqualsIgnoreCase("sys_tablecolumns", select.TableName) || TextConverter.EqualsIgnoreCase("sys_viewcolumns", select.TableName))
		{
			// sys_tablecolumns and sys_viewcolumns share one column layout, although
			// GetMetadataItems fetches their rows through different helpers.
			columns = SysTableColumnsItems();
		}
		else if (TextConverter.EqualsIgnoreCase("sys_keycolumns", select.TableName))
		{
			columns = SysKeyColumnsItems();
		}
		else
		{	//oddball, has our table name with a where clause, we'll need to enumerate tablecolumns
			// Any other name is treated as an ordinary table. Its column list is whatever
			// GetMetadataItems returns for a parsed sys_tablecolumns query filtered on TableName,
			// run with no parameter collection.
			NameResolver columnsQuery = NameResolver.Parse("Select * from sys_tablecolumns WHERE TableName=" + select.TableName);
			columns = GetMetadataItems(columnsQuery.GetSelect(), null);
		}
		
		// The column list is keyed by the table name lowered with the invariant culture, so
		// SYS_Tables and sys_tables produce the same key.
		schema.Exchange(select.TableName.ToLowerInvariant(), columns);
		
		// results is cast to List<RSBItem> and the select to ColumnsRequest before both are handed
		// to the reader.
		RecordSource reader = new TortaBexataReader((List<RSBItem>)results, schema, (ColumnsRequest)select, connection);
		return(reader);
	}

	/// <summary>
	/// Column list for sys_tables: five string columns with ordinals 0 to 4, the id column first
	/// and the only one passed true for the first flag.
	/// </summary>
	public static ListWrapper<RSBItem> SysTablesItems()  {
		ListWrapper<RSBItem> items = new ListWrapper<RSBItem>();
		int ordinal = 0;
		items.Add(SchemaHelper.CreateColumnItem("sys_tables", SchemaHelper.ItemIdAttr, (ordinal++), "string", true, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tables", SchemaHelper.ItemSchemaNameAttr, (ordinal++), "string", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tables", SchemaHelper.ItemTableNameAttr, (ordinal++), "string", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tables", SchemaHelper.ItemCatalogNameAttr, (ordinal++), "string", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tables", SchemaHelper.ItemTypeAttr, (ordinal++), "string", false, true));
		ListWrapper<RSBItem> result =  items;
		return(result);
	}

	/// <summary>
	/// Same five columns and ordinals as SysTablesItems, tagged with sys_views instead.
	/// </summary>
	public static ListWrapper<RSBItem> SysViewsItems()  {
		ListWrapper<RSBItem> items = new ListWrapper<RSBItem>();
		int ordinal = 0;
		items.Add(SchemaHelper.CreateColumnItem("sys_views", SchemaHelper.ItemIdAttr, (ordinal++), "string", true, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_views", SchemaHelper.ItemSchemaNameAttr, (ordinal++), "string", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_views", SchemaHelper.ItemTableNameAttr, (ordinal++), "string", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_views", SchemaHelper.ItemCatalogNameAttr, (ordinal++), "string", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_views", SchemaHelper.ItemTypeAttr, (ordinal++), "string", false, true));
		ListWrapper<RSBItem> result =  items;
		return(result);
	}

	/// <summary>
	/// In each call, ordinal+1 is evaluated before ordinal++ in the same argument list, so the
	/// stored ordinal is 1-based while the type index is 0-based. The first call stores ordinal 1
	/// and reads ColumnAttrTypes[0]; the thirtieth stores 30 and reads ColumnAttrTypes[29]. The
	/// order of these calls must therefore match the order of ColumnAttrTypes, which needs at least
	/// thirty entries or the indexing throws.
	/// </summary>
	public static ListWrapper<RSBItem> SysTableColumnsItems()  {
		ListWrapper<RSBItem> items = new ListWrapper<RSBItem>();
		int ordinal = 0;
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.RowIdAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), true, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.ColumnNameAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.ColumnOrdinalAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.OrdinalAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.TableNameAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.BaseServerNameAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.BaseSchemaNameAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.BaseCatalogNameAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.BaseTableNameAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.BaseColumnNameAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.IsDbGeneratedAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.ColumnSizeAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.IsLongAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.IsKeyAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.IsRowVersionAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.SystemDataTypeAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.DataTypeAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.IsNullableAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.IsExpressionAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.IsHiddenAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.IsReadOnlyAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.DescriptionAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.IsAutoIncrementAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.IsUniqueAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.NonVersionedProviderTypeAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.AllowDbNullAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.ProviderTypeAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.NumericScaleAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.NumericPrecisionAttr, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_tablecolumns", SchemaHelper.OrdinalPositionKey, (ordinal+1), DataTypes.GetTypeName(SchemaHelper.ColumnAttrTypes[ordinal++]), false, true));
		ListWrapper<RSBItem> result =  items;
		return(result);
	}

	/// <summary>
	/// Six columns with ordinals 0 to 5. Unlike the other lists, none is passed true for the first
	/// flag, and IsKeyAttr and IsForeignKeyAttr are declared boolean.
	/// </summary>
	public static ListWrapper<RSBItem> SysKeyColumnsItems()  {
		ListWrapper<RSBItem> items = new ListWrapper<RSBItem>();
		int ordinal = 0;
		items.Add(SchemaHelper.CreateColumnItem("sys_keycolumns", SchemaHelper.TableNameAttr, (ordinal++), "string", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_keycolumns", SchemaHelper.ColumnNameAttr, (ordinal++), "string", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_keycolumns", SchemaHelper.IsKeyAttr, (ordinal++), "boolean", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_keycolumns", SchemaHelper.IsForeignKeyAttr, (ordinal++), "boolean", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_keycolumns", SchemaHelper.ReferencedTableNameAttr, (ordinal++), "string", false, true));
		items.Add(SchemaHelper.CreateColumnItem("sys_keycolumns", SchemaHelper.ReferencedColumnNameAttr, (ordinal++), "string", false, true));
		ListWrapper<RSBItem> result =  items;
		return(result);
	}
	/* Collects the metadata items that answer a query against one of the metadata tables */
	private ListWrapper<RSBItem> GetMetadataItems(QueryResult query, ListWrapper<QueryParameter2> parameters) {
		string name = null;
		ListWrapper<RSBItem> items = null;
		//if the query is against sys_tables or sys_tablecolumns, they need their tablename
		//and if it is against sys_procedures or sys_procedureparameters, they need their procedure name.
		bool isProcedure = (TextConverter.EqualsIgnoreCase(query.TableName, "sys_procedures") || TextConverter.EqualsIgnoreCase(query.TableName, "sys_procedureparameters"));
		if (isProcedure)
		{
			name = this.ResolveFilterValue(query, SchemaHelper.ParamProcedureNameAttr, parameters);
		}
		else
		{
			name = this.ResolveFilterValue(query, SchemaHelper.ItemTableNameAttr, parameters);
			// A missing or empty table-name filter falls back to MetaTableNameKey. If that is
			// absent too, name stays null and the helpers below enumerate every object.
			if (name == null || name.Length == 0)
			{
				name = this.ResolveFilterValue(query, SchemaHelper.MetaTableNameKey, parameters);
			}
		}

		// Each metadata table maps to one call. sys_procedures uses GetUnmatchedTables, sys_tables
		// uses GetViews and sys_views uses GetProcedures, all passed the possibly null name. The
		// column, key-column and parameter tables go through the local helpers, which expand an
		// empty name. An unrecognised table name yields an empty list rather than an error.
		if(TextConverter.EqualsIgnoreCase("sys_procedures", query.TableName)) {
			items = this.connection.GetUnmatchedTables(name);
		}
		else if (TextConverter.EqualsIgnoreCase("sys_procedureparameters", query.TableName))
		{
			items = this.GetProcedureParameters(name); //get parameters for named sproc
		}
		else if (TextConverter.EqualsIgnoreCase("sys_tables", query.TableName))
		{
			items = this.connection.GetViews(name);
		}
		else if (TextConverter.EqualsIgnoreCase("sys_views", query.TableName))
		{
			items = this.connection.GetProcedures(name);
		}
		else if (TextConverter.EqualsIgnoreCase("sys_tablecolumns", query.TableName))
		{
			items = GetTableColumns(name); //get columns for the named table
		} else if (TextConverter.EqualsIgnoreCase("sys_viewcolumns", query.TableName))
		{
			items = GetViewColumns(name); //get columns for the named view
		}
		else if (TextConverter.EqualsIgnoreCase("sys_keycolumns", query.TableName))
		{
			items = GetTableKeyColumns(name); //get key columns for the named table
		}
		else
		{
			items = new ListWrapper<RSBItem>();
		}
		
		return(items);
	}
	
	
	private string ResolveFilterValue(QueryResult query, string attribute, ListWrapper<QueryParameter2> parameters) {
		string value = null;
		
		//find item for passed in value
		ColumnSpec spec = DataTypes.FindNodeByName(query.Where, attribute);
		if (spec == null)
		{
			value = null;
			return(value);
		}
		else if (spec.IsParameter())
		{	//the item is a parameter, resolve its value from the parameter collection.
			// The parameter is looked up by the node's text. A name written in the query with no
			// matching entry in parameters ends in a 400 error rather than a null result.
			QueryParameter2 parameter = DataTypes.FindFieldByName(parameters, spec.Text);
			if (parameter == null)
			{
	            throw ProviderErrors.CreateErrorWithDetail(400, "Parameter " + spec.Text + " was not found in the parameter collection.");
	        }
	        else
	        {	//parameter found, take its value
	        	value = GeneralHelper.ToInvariantString(parameter.Value);
	        }
		}
		else
		{	//return the literal returned from the query
			value = spec.Text;
		}
		return value;
	}

	/// <summary>
	/// Returns the columns of one table. When the name is null, or empty after StripCacheSuffix, it
	/// returns the columns of every table the connection lists.
	/// </summary>
	private ListWrapper<RSBItem> GetTableColumns(string tableName)  {
		// Null becomes an empty string before the suffix is stripped, so StripCacheSuffix always
		// receives a string.
		tableName = (tableName == null ? "" : tableName);
		string name = SchemaHelper.StripCacheSuffix(tableName);
		if (name != null && !name.Equals(""))
		{
			ListWrapper<RSBItem> columns = this.connection.GetColumns(name, LookupMode.Default);
			return(columns);
		}
		else
		{
			//recurse through all tables.
			ListWrapper<RSBItem> tables = this.connection.GetViews(tableName);
			// The table list comes from GetViews on the unstripped name. Each entry's TableName
			// attribute is fed back into this method, and that table's columns are appended in
			// enumeration order.
			ListWrapper<RSBItem> allColumns = new ListWrapper<RSBItem>();
			for (int i = 0; i < tables.GetCount(); i++)
			{
				string table = tables.ElementAt(i).GetAttr("TableName");
				ListWrapper<RSBItem> tableColumns = GetTableColumns(table);
				AppendAll(tableColumns, allColumns);
			}
			ListWrapper<RSBItem> result = allColumns;
			return(result);
		}
	}

	/// <summary>
	/// Mirrors GetTableColumns for views. When the stripped name is null or empty, it enumerates
	/// with GetProcedures and recurses on each entry's TableName attribute.
	/// </summary>
	private ListWrapper<RSBItem> GetViewColumns(string viewName)  {
		string name = SchemaHelper.StripCacheSuffix(viewName == null ? "" : viewName);
		if (!GeneralHelper.IsNullOrEmpty(name))
		{
			ListWrapper<RSBItem> columns = this.connection.GetColumns(name, LookupMode.Default);
			return(columns);
		}
		else
		{
			//recurse through all views.
			ListWrapper<RSBItem> views = this.connection.GetProcedures(viewName);
			ListWrapper<RSBItem> allColumns = new ListWrapper<RSBItem>();
			for (int i = 0; i < views.GetCount(); i++)
			{
				string view = views.ElementAt(i).GetAttr("TableName");
				ListWrapper<RSBItem> viewColumns = GetViewColumns(view);
				AppendAll(viewColumns, allColumns);
			}
			ListWrapper<RSBItem> result = allColumns;
			return(result);
		}
	}


	/// <summary>
	/// Mirrors GetTableColumns but asks the connection for key columns, so an empty name merges the
	/// key columns of every listed table.
	/// </summary>
	private ListWrapper<RSBItem> GetTableKeyColumns(string tableName)  {
		tableName = (tableName == null ? "" : tableName);
		string name = SchemaHelper.StripCacheSuffix(tableName);
		if (name != null && !name.Equals(""))
		{
			ListWrapper<RSBItem> columns = this.connection.GetKeyColumns(name, LookupMode.Default);
			return(columns);
		}
		else
		{
			//recurse through all tables.
			ListWrapper<RSBItem> tables = this.connection.GetViews(tableName);
			ListWrapper<RSBItem> allColumns = new ListWrapper<RSBItem>();
			for (int i = 0; i < tables.GetCount(); i++)
			{
				string table = tables.ElementAt(i).GetAttr("TableName");
				ListWrapper<RSBItem> keyColumns = GetTableKeyColumns(table);
				AppendAll(keyColumns, allColumns);
			}
			ListWrapper<RSBItem> result = allColumns;
			return(result);
		}
	}
	
	/// <summary>
	/// Returns the parameters of one procedure, or of every procedure from GetUnmatchedTables when
	/// the name is null or empty. Unlike the column helpers, the name is not passed through
	/// StripCacheSuffix.
	/// </summary>
	private ListWrapper<RSBItem> GetProcedureParameters(string procedureName)  {
		ListWrapper<RSBItem> procedures, procedureParameters;
		if (procedureName == null || procedureName.Equals(""))
		{
			//recurse through all stored procedures.
			procedures = this.connection.GetUnmatchedTables(procedureName);
			ListWrapper<RSBItem> allParameters = new ListWrapper<RSBItem>();
			for (int i = 0; i < procedures.GetCount(); i++)
			{
				// Each procedure's name is read from its ParamProcedureNameAttr attribute, the
				// same attribute the sys_procedureparameters filter resolves against.
				procedureParameters = this.connection.GetInputParameters(procedures.ElementAt(i).GetAttr(SchemaHelper.ParamProcedureNameAttr));
				AppendAll(procedureParameters, allParameters);
			}
			ListWrapper<RSBItem> result = allParameters;
			return(result);
		}
		else
		{
			ListWrapper<RSBItem> parameters = this.connection.GetInputParameters(procedureName);
			return(parameters);
		}
	}


	/// <summary>
	/// Adds each item of source to the end of target in order, so target grows by source's count.
	/// The helpers above use it to merge per-object results into one list.
	/// </summary>
	private void AppendAll(ListWrapper<RSBItem> source, ListWrapper<RSBItem> target)  {
		for (int i = 0; i < source.GetCount(); i++)
		{
			target.Add(source.ElementAt(i));
		}
	}
}

}
