/*
 * Adapts several row sources to the ResultSource interface so rows and column metadata can be read
 * the same way. SchemaDataReader wraps an ADO.NET IDataReader, builds RSBItem column items from
 * its schema table and converts each value as it is read. CallbackDataReader wraps another
 * ResultSource and fires callbacks when row advancement ends, fails or the source is reset.
 * ResultTableReader serves rows held as RSBItems: its constructor first builds a schema DataTable
 * from the query's requested columns and the known table items, then precomputes per-column read
 * settings that GetValue uses. ErrorFactory turns numeric codes into exceptions with fixed
 * messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using MelmeTro;

namespace App.Metadata
{
	//
	//	Container related classes. What are containers and what are they used for?
	//	A container is a collection of RSBItems. It is used as a data source for GETs
	//	or for a Cross join. It contains descriptive metadata (different from that
	//	embedded in it's underlying RSBItems). We need to keep that separated because
	//	there might be multiple container objects pointing and exposing the same
	//	rsbitems.
	//

	/// <summary>
	/// Presents an ado.net controlled rowset to our container. We take care of closing the 
	/// reader automatically and also provide a custom drop-in container for the other 
	/// already integrated collection (ssi/cached).
	/// </summary>
	/// <remarks>
	///	Note that the datareader object can be either one under a select statement OR
	///	one coming from any stored procedure that raises rowsets. We use the same
	///	abstraction for cross joins and for implementing GETSCHEMA.
	/// </remarks>

	internal sealed class SchemaDataReader : ResultSource
	{
		/// <summary>
		/// Underlying reader; CanEdit advances it and Reset closes it.
		/// </summary>
		private IDataReader reader;
		/// <summary>
		/// Column items are built once in the constructor, in schema row order, so GetValue can
		/// index them by the same ordinal it passes to the reader.
		/// </summary>
		private List<RSBItem> columns;
		/// <summary>
		/// Its connection is released in Reset, after the reader has been closed.
		/// </summary>
		private TableCache cache;

		/// <summary>
		/// Passes a null schema, so the column items come from the reader's own schema table.
		/// </summary>
		internal SchemaDataReader( TableCache cache, IDataReader reader)
			: this( cache, reader, null )
		{
		}

		/// <summary>
		/// Holds the result of the last reader.Read call made by CanEdit, and HasNext returns it;
		/// it stays false until the first CanEdit call.
		/// </summary>
		bool hasRow=false;
		/// <summary>
		/// When false, ConvertValue returns values as read, apart from DBNull and the two boolean
		/// marker strings.
		/// </summary>
		bool convertValues=true;
		/// <summary>
		/// The constructor replaces this with either the given schema or the reader's own schema
		/// table, and ToTable returns it.
		/// </summary>
		DataTable schemaTable=new DataTable();

		/// <summary>
		/// A non-null schema is used as it is, instead of the reader's own schema table; either
		/// way, the column items are built from the chosen table.
		/// </summary>
		internal SchemaDataReader(TableCache cache, IDataReader reader, DataTable schema)
		{
			this.reader=reader;
			this.cache=cache;

			if(schema==null)
			{
				schemaTable=reader.GetSchemaTable();
			}
			else
			{
				schemaTable=schema;
			}

			columns=BuildItems(schemaTable);
		}

		private List<RSBItem> BuildItems(DataTable table)
		{
			// A null schema gives an empty column list rather than an error.
			if(table == null)
			{
				return new List<RSBItem>();
			}

			List<RSBItem> items=new List<RSBItem>();

			foreach(DataRow row in table.Rows)
			{
				// Each schema row describes one column, so the item order follows the schema
				// table's row order.
				items.Add(BuildItem(row));
			}

			return items;
		}

		private RSBItem BuildItem(DataRow row)
		{
			// ColumnName and ColumnOrdinal are cast directly, so a schema that lacks them or holds
			// DBNull there throws; BaseTableName and IsKey accept DBNull, which becomes an empty
			// name and false.
			string columnName=(string)row["ColumnName"];			
			string tableName=row["BaseTableName"]==DBNull.Value ? "" : (string)row["BaseTableName"];
			bool isKey=(row["IsKey"] != DBNull.Value && (bool)row["IsKey"]);
			int ordinal=(int)row["ColumnOrdinal"];

			// DataType must hold a System.Type, as standard ADO.NET schema tables do.
			string dataType=DataTypeHelper.GetTypeName( (Type)row["DataType"] );
			// IsReadOnly is optional and a missing column means writable; when present, its value
			// is turned into lowercase text before DortaRo.GetAsBool reads it.
			bool isReadOnly=row.Table.Columns.Contains("IsReadOnly") && DortaRo.GetAsBool( Convert.ToString(row["IsReadOnly"]).ToLowerInvariant() );
			string description="";

			RSBItem item=MetadataHelper.BuildColumnItemWithProperties(tableName, columnName, ordinal, dataType, isKey, isReadOnly, description);
			// IsExpression is copied as lowercase text and defaults to "false" when the schema has
			// no such column.
			item.SetAttr(MetadataHelper.IsExpressionAttr, row.Table.Columns.Contains("IsExpression") ? Convert.ToString(row["IsExpression"]).ToLowerInvariant() : "false" );
			return item;
		}

		/// <summary>
		/// Returns the field itself, so any change a caller makes to the list is also seen by
		/// GetValue.
		/// </summary>
		public override List<RSBItem> GetItems()
		{
			return columns;
		}

		//
		// Similar to the function found on the actual cache container object.
		//
		public void SetConvertValues( bool convert )
		{
			convertValues=convert;
		}

		public override object GetValue(int index)
		{
			//
			// Note. If the value is null, it needs to stay null.
			// Unless the driver is configured to do otherwise. This is PBI 18697.
			//
			object value=reader.GetValue(index);
			// Uses the same index as the reader, which relies on the schema rows being in the
			// reader's column order.
			RSBItem column=columns[index];

			value=ConvertValue(value, column);
			return value;
		}

		//
		//	NO_OVERRIDE
		//
		private object ConvertValue(object value, RSBItem column)
		{
			// DBNull becomes null before any other check, so it stays null even when conversion is
			// off.
			if(value==DBNull.Value)
			{
				return null;
			}

			// The two marker strings become booleans whatever the column type and whatever
			// convertValues is set to.
			string text=value as string;
			if(text!=null && text=="__0_false__")
			{
				return false;
			}
			if(text!=null && text=="__1_true__")
			{
				return true;
			}

			if(convertValues==false)
			{
				return value;
			}

			if(value==null)
			{
				return value;
			}

			// The column's SystemDataTypeAttr text is resolved to a Type, and that Type picks the
			// conversion.
			string typeName=column.GetAttr(MetadataHelper.SystemDataTypeAttr);

			// For boolean columns, text counts as true only for "true" (in any casing), "1" or the true marker.
			// Any other text becomes false.
			if(typeof(bool) == DataTypeHelper.ResolveType(typeName))
			{
				if (text != null)
				{
					if (string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || text == "1" || text == "__1_true__")
					{
						value = true;
					}
					else
					{
						value = false;
					}
				}
				else
				{
					// Non-text values go through Convert.ToBoolean, so a numeric 0 becomes false
					// and any other number becomes true.
					value=Convert.ToBoolean(value);
				}
			}
			else if(value is IConvertible)
			{
				// Any other IConvertible is changed to the resolved type, and text that cannot be
				// converted throws here, for example "abc" in an int column; values that are not
				// IConvertible are returned unchanged.
				value = Convert.ChangeType(value, DataTypeHelper.ResolveType(typeName));
			}
			return value;
		}

		/// <summary>
		/// Reports the state recorded by the last CanEdit call and does not move the reader.
		/// </summary>
		public override bool HasNext()
		{
			return hasRow;
		}
		public override bool CanEdit()
		{
			// This call advances the reader by one row and records whether a row is current, so it
			// must be called before the first GetValue.
			hasRow=reader.Read();
			return hasRow;
		}
		public override void Reset()
		{
			// The reader is closed first, and only then does the cache release its connection.
			reader.Close();
			cache.ReleaseConnection();
		}
		public override bool IsValid()
		{
			// Only DbDataReader exposes HasRows, so any other IDataReader is reported as invalid
			// even when it holds rows.
			if(reader is System.Data.Common.DbDataReader)
			{
				return ((System.Data.Common.DbDataReader)reader).HasRows;
			}
			return false;
		}

		public override DataTable ToTable()
		{
			// Returns the column schema, not the row data.
			return schemaTable;
		}
	}
	//
	//	Interface container that would allow listening for Eof. This is used on read-ahead
	//	approach.
	//

	internal sealed class CallbackDataReader : ResultSource
	{
		/// <summary>
		/// The wrapped source does the actual reading; every member except CanEdit and Reset
		/// forwards to it unchanged.
		/// </summary>
		private ResultSource inner;
		/// <summary>
		/// Runs each time CanEdit reports no row, and receives the inner source cast to
		/// ProviderBase, so the inner source must be a ProviderBase whenever this callback is set.
		/// </summary>
		private Action<ProviderBase> onEnd;
		/// <summary>
		/// onError shares the onClose delegate: errors pass false and Reset passes true, so one
		/// handler can tell the two cases apart.
		/// </summary>
		private Action<bool> onClose, onError;
		
		internal CallbackDataReader(ResultSource inner, Action<ProviderBase> onEnd, Action<bool> onClose)
		{
			this.inner=inner;
			this.onEnd=onEnd;
			onError=this.onClose=onClose;
		}
		public override List<RSBItem> GetItems()
		{
			return inner.GetItems();
		}
		public override object GetValue(int index)
		{
			return inner.GetValue(index);
		}
		public override bool HasNext()
		{
			return inner.HasNext();
		}

		public override bool CanEdit()
		{
			try
			{
				// The end callback runs before false is returned, so the listener sees the end of
				// the rows before the caller does.
				bool hasRow=inner.CanEdit();

				if(!hasRow)
				{
					if(onEnd!=null)
					{
						onEnd((ProviderBase)inner);
					}
				}
				return hasRow;
			}
			catch(Exception ex)
			{
				// The error callback runs first, and the same exception is then thrown again from
				// here.
				if(onError!=null)
				{
					onError(false);
				}
				throw ex;
			}
		}

		public override void Reset()
		{
			// The close callback fires before the inner source is reset.
			if(onClose!=null)
			{
				onClose(true);
			}
			inner.Reset();
		}
		public override DataTable ToTable()
		{
			return inner.ToTable();
		}
		public override bool IsValid()
		{
			return inner.IsValid();
		}
	}

	/// <summary>
	/// Pairs an upper-cased reference (Key) with the name (Value) that BuildSchemaTable looks up in
	/// the connection's caches and uses as the output column name; CollectColumnMappings builds
	/// these pairs.
	/// </summary>
	internal class ColumnMapping
	{
		internal string Key, Value;
	}
	
	/// <summary>
	/// Reads rows held as RSBItems using a schema table shaped by the query, and asks the
	/// connection for further pages when a page runs out.
	/// </summary>
	internal class ResultTableReader : ResultSource
	{
		private CacheConnection connection;
		/// <summary>
		/// Holds the current page of rows; CanEdit replaces it when it fetches another page, and
		/// Reset clears it.
		/// </summary>
		private List<RSBItem> rows;
		private DataTable schemaTable;

		/// <summary>
		/// Index into the current page; -1 means no row has been read yet, which HasNext reports as
		/// false.
		/// </summary>
		private int position = -1;
		/// <summary>
		/// Counts rows read across all pages; GetValue compares it with connection.MaxRowsPerPage
		/// to decide on truncation.
		/// </summary>
		private int absolutePosition=0;
		/// <summary>
		/// The next ordinal that AddColumnRow hands out while the schema is built; it is set back
		/// to 0 when building ends.
		/// </summary>
		private int ordinal=0;
		private List<ColumnMapping> columnMappings = new List<ColumnMapping>();
		/// <summary>
		/// Upper-cased base names of the columns added to the schema, checked at the end of
		/// BuildSchemaTable to reject requested columns that were never added.
		/// </summary>
		private List<string> consumedColumns = new List<string>();
		/// <summary>
		/// Maps each lowercased unique output name to its qualified source; GetUniqueName fills it
		/// and BuildColumnInfos uses it to restore base names.
		/// </summary>
		private Dictionary<string, string> aliases = new Dictionary<string, string>();

		internal QueryBase queryContext;
		private string culture = "";
		/// <summary>
		/// When true, every column info reads values by its output name and has identity handling
		/// turned off.
		/// </summary>
		private bool useColumnNames = false;

		/// <summary>
		/// One entry per schema row, computed once after the schema is built so that GetValue needs
		/// no lookups for each value.
		/// </summary>
		private ColumnInfo[] columnInfos;

		/// <summary>
		/// Returns name, or name followed by 1, 2 and so on while the lowercased candidate is
		/// taken, and records the chosen name with its source; for example, "id" with "id" and
		/// "id1" taken tries "id1" and then returns "id2".
		/// </summary>
		private string GetUniqueName(string name, string source)
		{
			string unique=name;
			bool found=false;
			int suffix=1;
			
			while(found == false)
			{
				string result;
				if(aliases.ContainsKey(unique.ToLowerInvariant()))
				{
					unique = name + suffix;
					suffix++;
				}
				else
				{
					aliases[unique.ToLowerInvariant()] = source;
					result = unique;
					found = true;
					return result;
				}
			}
			return unique;
		}

		/// <summary>
		/// Keeps useColumnNames false.
		/// </summary>
		public ResultTableReader(List<RSBItem> rows, ItemMap<string, ItemList<RSBItem>> tables, QueryBase query, CacheConnection connection)
			: this(rows, tables, query, connection, false)
		{
		}

		public ResultTableReader(List<RSBItem> rows, ItemMap<string, ItemList<RSBItem>> tables, QueryBase query, CacheConnection connection, bool useColumnNames)
		{
			this.rows=rows;
			queryContext=query;
			this.connection=connection;
			this.useColumnNames=useColumnNames;
			// The connection must not be null, since its culture setting is read here; that
			// culture is later used to convert schema attributes and row values.
			culture = connection.GetSetting(CacheConnection.CultureKey);

			//
			// Make sure we consume all columns I need for the query. If we need
			// more than what is supplied, add the rest.
			//

			if(query is SelectStatement)
			{
				// Only select statements collect column mappings, and they do so before the schema
				// is built, because BuildSchemaTable reads them.
				CollectColumnMappings((SelectStatement)query, tables);
			}

			// Without table metadata, column items are derived from the rows and the query and
			// stored through tables.ue under the lowercased query.aee, so schema building always
			// has a table entry.
			if(tables == null || tables.Count==0)
			{
				ItemList<RSBItem> items=MetadataHelper.CreateColumnItems( (ItemList<RSBItem>)rows, query);
				tables=new ItemMap<string, ItemList<RSBItem>>();
				tables.ue(query.aee.ToLowerInvariant(), items);
			}

			// The schema must be built first: BuildColumnInfos reads schemaTable and the aliases
			// that GetUniqueName recorded while the schema was built.
			schemaTable=BuildSchemaTable(tables, query);
			columnInfos=BuildColumnInfos();
		}

		public override DataTable ToTable()
		{
			return schemaTable;
		}

		private void CollectColumnMappings(SelectStatement select, ItemMap<string, ItemList<RSBItem>> tables)
		{
			// When ValidateStarColumn accepts the statement, no mappings are collected at all.
			if(MetadataHelper.ValidateStarColumn(select))
			{
				return;
			}

			//
			// We just need to consolidate the two lists. Late evaluation will take
			// care of the rest.
			//
			//	Schema of the mapping list is:
			//
			//		[Table.Column] - ColumnRef represented.
			//		[ColumnName] - rsbcol column name equivalent 	
			//

			Dictionary<string, int> expanded=new Dictionary<string, int>();

			// Each reference is split at its last dot into table and column, and without a dot the
			// table defaults to select.aee; for example, "a.b.c" gives table "a.b" and column "c".
			for(int i=0;i < select.aed.Count;i++)
			{
				ColumnAssignment column=select.aed[i];
				string tableName=select.aee;
				string columnName=column.u;
				int dot=column.u.LastIndexOf(".");
				if(dot > -1)
				{
					tableName=column.u.Substring(0, dot);
					columnName=column.u.Substring( dot+1);
				}

				if(columnName.Equals("*"))
				{
					//
					// Lookup all columns that reference this table and add them here.
					//
					string key=DataTypeHelper.FindKeyByName(select, tableName);
					// The expanded set stops a repeated star for the same table from adding that
					// table's columns twice, so "t.*, t.*" expands t only once.
					if(expanded.ContainsKey(key.ToLower())==false)
					{
						expanded.Add(key.ToLower(), 1);

						// The lookup key is lowercased, so the keys in tables must be lowercase
						// for the table to be found.
						ItemList<RSBItem> items=tables.uk(key.ToLower());
						if(items == null)
						{
							throw new Exception("Unknown table ["+tableName+"encountered.");
						}

						foreach(RSBItem item in items)
						{
							string name=MetadataHelper.GetColumnName(item);
							ColumnMapping mapping=new ColumnMapping();
							// The key takes the form TABLE.COLUMN in upper case, and the value
							// keeps the column name as the item reports it.
							mapping.Key = tableName.ToUpper()+"."+name.ToUpper();
							mapping.Value = name;
							columnMappings.Add(mapping);
						}
					}
				}
				else
				{
					//
					// Consume one column only.
					// 
					ColumnMapping mapping= new ColumnMapping();
					// The key keeps the whole unsplit reference in upper case, and the value is
					// column.N.
					mapping.Key = column.u.ToUpper();
					mapping.Value = column.N;
					columnMappings.Add(mapping);
				}
			}
		}

		//
		//	NO_OVERRIDE
		//
		private void AddColumnRow(string name, string baseName, DataTable table, RSBItem item)
		{
			// The base name is recorded in upper case for the final check in BuildSchemaTable and
			// is not added twice.
			if(!consumedColumns.Contains(baseName.ToUpper()))
			{
				consumedColumns.Add(baseName.ToUpper());
			}
			DataRow row = table.NewRow();
			// Identity and name columns get the output name, ordinal columns get the current
			// ordinal, OrdinalPositionKey gets the ordinal plus one (ordinal 0 gives position 1),
			// and every other column gets the item's attribute of the same name, converted to the
			// column's type with the connection culture.
			foreach (DataColumn column in table.Columns)
			{
				string columnName=column.ColumnName;
				if(columnName.Equals(MetadataHelper.ColumnNameAttr) || columnName.Equals(MetadataHelper.IdAttr))
				{
					row[columnName] = name;
				}
				else if(columnName.Equals(MetadataHelper.OrdinalAttr) || columnName.Equals(MetadataHelper.ColumnOrdinalAttr))
				{
					row[columnName] = ordinal;
				}
				else if (columnName.Equals(MetadataHelper.OrdinalPositionKey))
				{
					row[columnName] = ordinal+1;
				}
				else
				{
					row[columnName] = DataTypeHelper.ConvertValue( item.GetAttr(columnName), column.DataType, culture);
				}
			}
			// A row whose Id equals an existing one breaks the primary key set in
			// BuildSchemaTable, and DataTable throws.
			table.Rows.Add(row);
			// The ordinal advances once per added row, so ordinals follow the order in which rows
			// are added.
			ordinal++;
		}

		private DataTable BuildSchemaTable(ItemMap<string, ItemList<RSBItem>> tables, QueryBase query)
		{
			DataTable table = new DataTable();
			// Columns come from the parallel arrays MetadataHelper.ColumnNames and ColumnTypes,
			// matched by index.
			for (int i=0; i < MetadataHelper.ColumnNames.Length;i++)
			{
				DataColumn column = new DataColumn(MetadataHelper.ColumnNames[i], MetadataHelper.ColumnTypes[i]);
				table.Columns.Add(column);
			}
			// The Id column is the primary key, so every added row needs a distinct output name.
			table.PrimaryKey = new DataColumn[1] {table.Columns[MetadataHelper.IdAttr]};
			// For an insert, listed columns are matched by name, ignoring case, in list order;
			// when no columns are listed, only key columns are added.
			if(query is InsertStatement)
			{
				List<RSBItem> items=(List<RSBItem>)tables.uk(query.aee.ToLower());
				if(query.aed.Nu() > 0)
				{
					foreach(ColumnAssignment column in query.aed)
					{
						foreach(RSBItem item in items)
						{
							string name=item.GetAttr(MetadataHelper.ColumnNameAttr);
							if( string.Compare(name, column.u, true)==0 )
							{
								AddColumnRow(name, name, table, item);
								break;
							}
						}
					}
				}
				else
				{
					foreach(RSBItem item in items)
					{
						bool isKey=DataTypeHelper.ParseBool(item.GetAttr(MetadataHelper.IsKeyAttr));
						if(isKey)
						{
							string name=item.GetAttr(MetadataHelper.ColumnNameAttr);
							AddColumnRow(name, name, table, item);
						}
					}
				}
			}
			else
			{
				// A lone "*" takes every column: from the single table when query.aei is null or
				// empty, and otherwise from every table in tables, under unique names.
				if(query.aed.Count== 1 && query.aed[0].u.Equals("*") )
				{
					RSBItem item=null;
					if(query.aei==null || query.aei.Nu() < 1)
					{
						List<RSBItem> items=(List<RSBItem>)tables.uk(query.aee.ToLowerInvariant());
						for(int i=0;i < items.Count;i++)
						{
							item=items[i];
							string name=item.GetAttr(MetadataHelper.ColumnNameAttr);
							AddColumnRow(name, name, table, item);
						}
					}
					else
					{
						foreach(DictionaryEntry entry in tables)
						{
							string tableName=(string)entry.Key;
							string alias=tableName;
							ItemList<RSBItem> tableItems=(ItemList<RSBItem>)entry.Value;

							// The alias is the last non-empty value in query.q whose key matches
							// the table name, ignoring case; otherwise the table name is used.
							foreach(DictionaryEntry aliasEntry in query.q)
							{
								if(((string)aliasEntry.Key).Equals(tableName, StringComparison.InvariantCultureIgnoreCase))
								{
									if(aliasEntry.Value != null && ((string)aliasEntry.Value).Equals("")==false)
									{
										alias=(string)aliasEntry.Value;
									}
								}
							}

							for(int i=0;i<tableItems.Count;i++)
							{
								// The item is rebuilt from RsbItem.Duplicate and set writable
								// before its name attributes are changed.
								item=new ItemWrapper(RsbItem.Duplicate(((ItemWrapper)tableItems[i]).GetItemData(), false));
								((ItemWrapper)item).SetWritable(true);

								string columnName=item.GetAttr(MetadataHelper.ColumnNameAttr);
								// Clashing names across tables get a numeric suffix: if two tables
								// both have "id", the second becomes "id1", while its base column
								// and base table attributes still name the source.
								string uniqueName=GetUniqueName(columnName, alias+"." + columnName);
								item.SetAttr(MetadataHelper.ColumnNameAttr, uniqueName);
								item.SetAttr( MetadataHelper.BaseColumnNameAttr, columnName);
								item.SetAttr(MetadataHelper.BaseTableNameAttr, tableName);
								AddColumnRow(uniqueName, columnName, table, item);
							}
						}
					}
				}
				else
				{
					// Each mapping is resolved in this order: a function call found under its
					// value, then a constant, then a matching table column.
					foreach(ColumnMapping mapping in columnMappings)
					{
						SqlFunctionCall call=null;
						if(connection != null)
						{
							call=connection.GetTableCache(mapping.Value);
						}
						if(call != null)
						{
							SqlFunction function=call.GetFunction();
							string length=MetadataHelper.DefaultLength;
							// The default scale is the text "6"; a CastFunction overrides the
							// length when it is positive and the scale when it is zero or more.
							string scale=6+"";
							bool isKey=false;
							if(function is CastFunction)
							{
								CastFunction cast=(CastFunction)function;
								if(cast.Length > 0)
								{
									length=cast.Length+"";
								}
								if(cast.Scale >= 0)
								{
									scale=cast.Scale+"";
								}
								List<RSBItem> items=(List<RSBItem>)tables.uk(query.aee.ToLowerInvariant());
								// The generated column is marked as a key when the call's first
								// argument names a key column of the table stored under the
								// lowercased query.aee.
								ColumnAssignment argument=call.Call.S().uk(0); //the function can only take one argument, make sure it only
															// has the one argument.
								foreach(RSBItem candidate in items)
								{
									if(string.Compare(candidate.GetAttr(MetadataHelper.ColumnNameAttr), argument.u, true)==0)
									{
										isKey=DortaRo.GetAsBool(candidate.GetAttr(MetadataHelper.IsKeyAttr));
									}
								}
							}
							// The generated item is named after mapping.Key and takes the
							// function's return type and the current ordinal, while the schema row
							// is added under mapping.Value.
							RSBItem generated=MetadataHelper.BuildColumnItemFull(query.aee, mapping.Key, length, ordinal, function.ReturnType, isKey, false, null, "This column is automatically generated and maps to the formula "+function.Name, null, scale);
							AddColumnRow(mapping.Value, mapping.Key, table, generated);
						}
						else
						{
							ColumnValueSpec constant=null;
							if(connection!=null)
							{
								constant=connection.GetProcedureCache(mapping.Value);
							}
							if(constant!=null)
							{
								string dataType="string";
								// Numeric constants become int when int.TryParse accepts the text
								// and double otherwise, so "42" gives int and "4.2" gives double;
								// boolean constants become bool and all others string.
								if(constant.q == TokenKind.Number)
								{
									int parsed=-1;
									if(int.TryParse(constant.afo, out parsed))
									{
										dataType="int";
									}
									else
									{
										dataType="double";
									}
								}
								else if(constant.q ==TokenKind.Boolean)
								{
									dataType="bool";
								}
								RSBItem generated=MetadataHelper.BuildColumnItemWithProperties(query.aee, mapping.Value, ordinal, dataType, false, false, "This column ia automatically generated and maps to a constant.");
								AddColumnRow(mapping.Value, mapping.Key, table, generated);
							}
							else
							{
								// With no entries in query.aei, the mapping key is compared,
								// ignoring case, with the bare column names of the table under
								// query.aee, and the first match is added.
								if(query.aei==null || query.aei.Nu() < 1)
								{
									//
									// This is only applicable for expanded columns. Resolve the entityset
									// and add whatever column I am currently interested in.
									//
									List<RSBItem> items=(List<RSBItem>)tables.uk(query.aee.ToLowerInvariant());
									for(int i=0;i < items.Count;i++)
									{
										RSBItem match;
										if(string.Compare( items[i].GetAttr(MetadataHelper.ColumnNameAttr), mapping.Key, true)==0)
										{
											match=items[i];
											AddColumnRow(mapping.Value, mapping.Key, table, match);
											break;
										}
									}
								}
								else
								{
									// Otherwise the key is compared with alias.column for each
									// table, and a match is added under a unique form of
									// mapping.Value.
									foreach(DictionaryEntry entry in tables)
									{
										string tableName=(string)entry.Key;
										string alias=tableName;
										ItemList<RSBItem> tableItems=(ItemList<RSBItem>)entry.Value;

										foreach(DictionaryEntry aliasEntry in query.q)
										{
											if(((string)aliasEntry.Key).Equals(tableName, StringComparison.InvariantCultureIgnoreCase))
											{
												if(aliasEntry.Value != null && ((string)aliasEntry.Value).Equals("")==false)
												{
													alias=(string)aliasEntry.Value;
												}
											}
										}
										for(int i=0;i<tableItems.Count;i++)
										{
											RSBItem item=new ItemWrapper(RsbItem.Duplicate(((ItemWrapper)tableItems[i]).GetItemData(), false));
											((ItemWrapper)item).SetWritable(true);

											string columnName=item.GetAttr(MetadataHelper.ColumnNameAttr);
											if(string.Compare(alias+"."+columnName, mapping.Key, true)==0)
											{
												// Here the recorded alias source uses the table name
												// rather than the alias.
												string uniqueName=GetUniqueName(mapping.Value, tableName+"." + columnName);
												item.SetAttr(MetadataHelper.ColumnNameAttr, uniqueName);
												item.SetAttr( MetadataHelper.BaseColumnNameAttr, columnName);
												item.SetAttr(MetadataHelper.BaseTableNameAttr, tableName);
												AddColumnRow(uniqueName, columnName, table, item);
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			//
			// When we finish consuming (successfully), check the consumed columns to make sure
			// we were able to build all the columns they were asking for.
			//
			foreach(ColumnAssignment requested in query.aed)
			{
				// Each requested reference is checked by the part after its last dot against the
				// consumed base names, and a miss throws through CreateWithDetail; "*" entries are
				// exempt.
				string name=(requested.u.LastIndexOf(".") != -1 ? requested.u.Substring(requested.u.LastIndexOf(".")+1) : requested.u);
				if(consumedColumns.Contains(name.ToUpper()) == false && name.Equals("*")==false)
				{
					throw ErrorFactory.CreateWithDetail(400, "Column \""+requested.u+"\" doesn't exist.");
				}
			}

			// The ordinal counter goes back to 0 once the schema is complete.
			ordinal=0;
			return table;
		}

		public override bool HasNext()
		{
			// True only while position points at a row of the current page, so it is false before
			// the first CanEdit and after the last row.
			if(rows == null)
				return false;

			if(position < 0)
				return false;

			if(position >= rows.Count)
				return false;

			return true;
		}

		public override bool CanEdit()
		{
			if(rows == null)
				return false;

			// Both counters advance before the bounds check, and absolutePosition keeps counting
			// across pages.
			position++;
			absolutePosition++;			// Absolute position.
			
			// At the end of a page, when Owner is set, the connection supplies the next page and
			// reading restarts at its first row; an empty page ends the reading.
			if (position>=rows.Count && Owner != null)
			{
				rows = (List<RSBItem>)connection.ExecutePagedQuery(this);
				position = 0;
			}

			return position < rows.Count;
		}

		public override void Reset()
		{
			// Discards the rows and the schema, so HasNext then reports false and ToTable returns
			// null.
			rows=null;
			schemaTable=null;
			position=-1;
		}

		public override List<RSBItem> GetItems()
		{
			// This source exposes its columns only through ToTable.
			throw new NotSupportedException();
		}

		private ColumnInfo[] BuildColumnInfos()
		{
			ColumnInfo[] infos=new ColumnInfo[schemaTable.Rows.Count];
			for(int i=0;i < schemaTable.Rows.Count;i++)
			{
				ColumnInfo info=new ColumnInfo();
				DataRow row=schemaTable.Rows[i];

				// Schema columns are read by lowercase names, which works because DataTable column
				// lookup falls back to a case-insensitive match.
				info.BaseColumnName=row["basecolumnname"] as string;
				info.ColumnName=row["columnname"] as string;
				info.useIdentity=!useColumnNames;

				if(string.IsNullOrEmpty(info.BaseColumnName))
				{
					info.BaseColumnName=string.Empty;
				}
				if(string.IsNullOrEmpty(info.ColumnName))
				{
					info.ColumnName=string.Empty;
				}
				// Output names are lowercased so they match the keys GetUniqueName stored in
				// aliases.
				info.ColumnName=info.ColumnName.ToLowerInvariant();

				// A renamed output column takes back its qualified source, so for example "id1"
				// maps to "b.id".
				if(aliases.Count > 0 && aliases.ContainsKey(info.ColumnName))
				{
					info.BaseColumnName=aliases[info.ColumnName];
				}

				// When ExcelAdoDefaults is initialized and queryContext.aee does not start with
				// "sys_", values are read by output name, and useColumnNames forces the same.
				if(ExcelAdoDefaults.IsInitialized && queryContext != null && queryContext.aee.StartsWith("sys_")==false)
				{
					info.BaseColumnName=info.ColumnName;
				}
				if(useColumnNames)
				{
					info.BaseColumnName=info.ColumnName;
				}

				if(connection != null)
				{
					info.expression=connection.GetTableCache(info.ColumnName);
				}

				// Identity handling stays on only when ExcelAdoDefaults is not initialized, when
				// queryContext.aee starts with "sys_", or when the column's expression is
				// SCOPE_IDENTITY.
				if(info.useIdentity)
				{
					info.useIdentity=ExcelAdoDefaults.IsInitialized == false || queryContext.aee.ToLower().StartsWith("sys_");
					if(info.expression != null)
					{
						info.useIdentity|=info.expression.GetFunction().Name.Equals("SCOPE_IDENTITY");
					}
				}

				// A base name that does not parse as a qualified name is passed through
				// Utility.ToSafeIdentifier and parsed again; GetValue uses the parsed result to
				// find the value in each row.
				if((info.definition=WebUtils.ParseQualifiedName(info.BaseColumnName))==null)
				{
					info.BaseColumnName=Utility.ToSafeIdentifier(info.BaseColumnName);
					info.definition=WebUtils.ParseQualifiedName(info.BaseColumnName);
				}
				// The type comes from SystemDataTypeAttr, or else from DataTypeAttr; a value that
				// is missing or not a Type falls back to "string".
				Type type=typeof(string);
				if(row.Table.Columns.Contains(MetadataHelper.SystemDataTypeAttr))
				{
					type= row[ MetadataHelper.SystemDataTypeAttr ] as Type;
				}
				else if(row.Table.Columns.Contains(MetadataHelper.DataTypeAttr))
				{
					type= row[ MetadataHelper.DataTypeAttr ] as Type;
				}
				if(type != null)
				{
					info.TypeName=DataTypeHelper.GetTypeName(type);
				}
				else 
				{
					info.TypeName="string";
				}

				// ColumnSize and numericscale are cast straight to int, so DBNull in either of
				// them throws.
				int size=(int)row["ColumnSize"];
				bool isKey=DortaRo.GetAsBool( row[ MetadataHelper.IsKeyAttr ].ToString() );
				// A column is marked for truncation only when the connection's page is full, the
				// column is a non-key string column, and its size is at least the length of
				// MetadataHelper.TrialLabel.
				if(connection != null && connection.IsPageFull && isKey==false && info.TypeName.ToLower().Equals("string") && size >= MetadataHelper.TrialLabel.Length)
				{
					info.needsTruncation=true;
				}

				if(connection != null)
				{
					info.constant=connection.GetProcedureCache(info.ColumnName);
				}
				// Uses the same test as the identity condition and controls whether GetValue may
				// use a constant.
				info.isSysTable=ExcelAdoDefaults.IsInitialized==false || queryContext.aee.ToLower().StartsWith("sys_");
				info.scale=(int)row["numericscale"];

				// Columns whose type name is "type" return Type objects instead of converted
				// values.
				info.isTypeColumn=info.TypeName.Equals("type");
				infos[i]=info;
			}
			return infos;
		}
		public override object GetValue(int index)
		{
			ColumnInfo info=columnInfos[index];
			// Truncated columns return TrialLabel for every row past connection.MaxRowsPerPage,
			// counted across pages; with a limit of 100, rows 101 onward show the label.
			if(info.needsTruncation && absolutePosition > connection.MaxRowsPerPage)
			{
				return MetadataHelper.TrialLabel;
			}
			RSBItem row=rows[position];
			object value=null;
			// The raw text is read from the current row by its parsed qualified name.
			string text = ((ItemWrapper)row).GetItemData().GetAttrByName(info.definition, true);

			// An expression column renders its value from the row, replacing the stored text; a
			// constant fills in only when nothing was rendered and the column counts as a sys
			// table column.
			if(info.expression != null && info.useIdentity)
			{
				value=text=info.expression.Render(row);
			}
			if(value == null && info.constant != null && info.isSysTable)
			{
				value=text=info.constant.afo;
			}

			if(info.isTypeColumn)
			{
				// Empty text gives typeof(string) at once and skips the scale step.
				if(string.IsNullOrEmpty(text))
				{
					return typeof(string);
				}
				value=DataTypeHelper.ResolveType( text );
			}
			else
			{
				value=DataTypeHelper.ConvertOrNull(text, info.TypeName, culture);
			}

			// For any scale other than 255, doubles round to the scale clamped to 0–15 and
			// decimals to 0–28, the ranges Math.Round accepts; so scale 2 turns 3.14159 into 3.14,
			// and scale -1 rounds to 0 digits.
			if(info.scale != 255)
			{
				if(value is double)
				{
					double number=(double)value;
					value=System.Math.Round(number, System.Math.Min( System.Math.Max(0, info.scale), 15));
				}
				else if(value is decimal)
				{
					decimal amount=(decimal)value;
					value=System.Math.Round(amount, System.Math.Min( System.Math.Max(0, info.scale),28));
				}
			}
			return value;
		}
		public override bool IsValid()
		{
			// Needs rows to be set, and after Reset rows is null.
			return rows.Count > 0;
		}
		/// <summary>
		/// Per-column settings that BuildColumnInfos precomputes and GetValue reads.
		/// </summary>
		private sealed class ColumnInfo
		{
			public string BaseColumnName="";
			public string ColumnName="";
			public string TypeName;
			public ParseState definition=null;
			public bool needsTruncation;
			/// <summary>
			/// BuildColumnInfos always overwrites these defaults.
			/// </summary>
			public bool useIdentity=true, isSysTable=true;
			public SqlFunctionCall expression;
			public bool isTypeColumn;
			public ColumnValueSpec constant;
			public int scale;
		}
	}

	//
	//	Various miscellaneous functions.
	//
	internal sealed class ErrorFactory
	{
		internal static Exception Create(int code)
		{
			// The exception carries only the message text, not the code.
			Exception error=new Exception( GetMessage(code) );
			return error;
		}
		internal static Exception CreateWithDetail(int code, string detail)
		{
			// The detail follows the code's message after a colon, so an unlisted code gives text
			// that starts with the colon.
			Exception error=new Exception( GetMessage(code)+":"+detail);
			return error;
		}
		internal static string GetMessage(int code)
		{
			// Any code not listed here returns an empty string.
			switch(code)
			{
				case 240:
					return "You must specify a connection object before executing the command.";
				
				case 200:
					return "The connection is already open.";

				case 201:
					return "Cannot execute a command on a closed connection.";

				case 101:
					return "The command could not be executed within the specified timeout.";

				case 300:
					return "Cannot read a closed data reader.";

				case 301:
					return "Cannot access values on result set without calling Read() at least once.";

				case 302:
					return "Cannot read past the last record in the result set.";

				case 450:
					return "The specified command cannot be executed when offline.";

				case 401:
					return "Unable to resolve the function name.";

				case 402:
					return "Cannot execute the command. SQL join is not supported.";

				case 403:
					return "SQL Server requires OrderBy clause to be set when Limit is used.";

				case 404:
					return "The cache database selected does not support for renaming a table.";

                case 405:
                    return "The Primary Key must be specified to make changes.";

				default:
					return "";
			}
		}
		internal static Exception Passthrough(Exception error)
		{
			// Returns the given exception unchanged.
			return error;
		}
	}
}
