/*
 * Runs one parsed statement against a CacheConnection and wraps the outcome in a ResultSource. A
 * caller sets the connection, the command type and then the statement, because SetCommandType
 * clears the statement, and then calls Execute. Execute routes create and drop to the system
 * table, statements with afm and no call part to ExecuteStatement, and everything else to RunQuery
 * plus a RowReader. RunQuery builds an argument map either from the statement through
 * ApplyStatement, ApplyCondition, ApplyValue and AddValue, or from the caller's parameters through
 * BuildParameterMap, and then runs ExecuteQuery. The tableName field is shared state that Execute
 * sets before RunQuery or ExecuteStatement read it.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

using MelmeTro;

namespace App.Metadata
{
	class CommandRunner
	{
		/// <summary>
		/// Read by every Execute path and cleared by SetCommandType, so it must be set again after
		/// the command type changes.
		/// </summary>
		private CacheDefinition statement;
		private CacheConnection connection = null;
		/// <summary>
		/// Only stored and returned here; no shown execution path reads it.
		/// </summary>
		private int timeout = 60;
		/// <summary>
		/// Values 1 and 4 pick different paths in RunQuery, GetColumnNames and GetTableName.
		/// </summary>
		private int commandType = 1;
		/// <summary>
		/// Set by each Execute call and read as a field, not a parameter, by RunQuery and
		/// ExecuteStatement.
		/// </summary>
		private string tableName = null;

		public static string NextRowsToken = "rows@next";

		public CommandRunner()
		{
		}

		public void SetStatement(CacheDefinition value)
		{
			this.statement = value;
		}

		public int GetCommandType()
		{
			return this.commandType;
		}

		public void SetCommandType(int value)
		{
			this.commandType = value;
			// Clearing here means the order must be SetCommandType, then SetStatement; the reverse
			// leaves Execute with a null statement.
			this.statement = null;
		}

		public int GetTimeout()
		{
			return this.timeout;
		}
		public void SetTimeout(int value)
		{
			this.timeout = value;
		}

		public void SetConnection(CacheConnection value)
		{
			this.connection = value;
		}

		/// <summary>
		/// rowCount is a one-element array used as an out value: 0 after create or drop, 1 after
		/// ExecuteStatement's non-select path, and -1 when a full RowReader is returned.
		/// </summary>
		public ResultSource Execute(int flags, ItemList<NamedValue> parameters, int[] rowCount)
		{
			// Runs first so a missing or uninitialized connection fails with its own error before
			// any statement member is touched.
			CheckConnection();

			// Must precede the dispatch below because the later methods read the field.
			tableName = GetTableName();
			rowCount[0] = 0;

			// If WITH(READONLY) is specified, will not write back the SELECT result set.
			//
			bool readOnly = false;
			// Only the bit with value 8 matters; for example, flags 10 (8 plus 2) still sets
			// readOnly.
			if((flags & 8) != 0)
			{
				readOnly = true;
			}

			// A statement with Z() or uq() set counts as a call and skips ExecuteStatement below,
			// even when afm is set.
			bool isCall = ((statement.Z() != null) || (statement.uq() != null));
			// Create and drop are checked before anything else and return an empty
			// ListResultSource with rowCount left at 0.
			if(statement.S() != null)
			{
				CreateTable();

				return new ListResultSource();
			}
			if(statement.t() != null)
			{
				DropTable();

				return new ListResultSource();
			}

			if((statement.afm != null) && (!isCall))
			{
				return ExecuteStatement(readOnly, flags, parameters, rowCount);
			}

			// GetColumnNames gives either the select list or a single "*", and RowReader receives
			// those names together with the rows.
			ItemList<string> columns = GetColumnNames();
			ItemList<MelmeTro.RSBItem> items = RunQuery(readOnly, parameters);

			// Normal case, returns always a full result set.
			//
			rowCount[0] = -1;
			return new RowReader(tableName, columns, items, connection);
		}

		// Description: Create Table.
		// 
		private void CreateTable()
		{
			// CreateTable and DropTable both read the first schema item of the same system table,
			// and its info:methods text must contain "post" here or "delete" there, compared after
			// ToLower.
			string sysTable = MetadataHelper.SysTablesName + "." + MetadataHelper.RsdExtension;
			RSBItem info = connection.QueryTableSchema(sysTable, true).uk(0);
			string methods = info.GetAttr("info:methods");		// check if Connector allow POST (insert) methods
			if((methods == null) || (methods.ToLower().Contains("post") == false))
			{
				throw new Exception("The query cannot be executed: [CREATE TABLE] is not supported.");
			}

			CreateTableStatement create;
			ItemList<RSBItem> existing;
			DatePartMap args;

			create = statement.S();

			// NOTE: check if the table exists in the DataSource
			//
			existing = connection.GetTableSchema(TableKind.Table, create.aee);
			// When the table already exists, afc decides the outcome: false throws, and true
			// returns without running anything.
			if(existing.Nu() > 0)
			{
				if(!create.afc)
				{
					throw new Exception("The table [" + create.aee + "] already exists.");
				}
			}
			else
			{
				args = new DatePartMap();
				args.ue("table", create.aee);

				// Creation is a query on the system table with a single "table" argument and
				// method 1; DropTable does the same with method 3.
				connection.ExecuteQuery(sysTable, args, 1, ExecuteMode.Cached);
			}
		}

		// Description: Drop Table.
		// 
		private void DropTable()
		{
			string sysTable = MetadataHelper.SysTablesName + "." + MetadataHelper.RsdExtension;
			RSBItem info = connection.QueryTableSchema(sysTable, true).uk(0);
			string methods = info.GetAttr("info:methods");		// check if Connector allow DELETE (drop) methods
			if ((methods == null) || (methods.ToLower().Contains("delete") == false))
			{
				throw new Exception("The query cannot be executed: [DROP TABLE] is not supported.");
			}

			DropTableStatement drop;
			ItemList<RSBItem> existing;
			DatePartMap args;

			drop = statement.t();

			// NOTE: check if the table exists in the DataSource
			//
			existing = connection.GetTableSchema(TableKind.Table, drop.aee);
			// Mirrors CreateTable: a missing table throws unless q is true, in which case nothing
			// runs.
			if (existing.Nu() <= 0)
			{
				if (!drop.q)
				{
					throw new Exception("The table [" + drop.aee + "] does not exist.");
				}
			}
			else
			{
				args = new DatePartMap();
				args.ue("table", drop.aee);

				connection.ExecuteQuery(sysTable, args, 3, ExecuteMode.Cached);
			}
		}


		/// <summary>
		/// Returns the rows for the current statement after choosing cached or Direct mode and
		/// building the argument map.
		/// </summary>
		private ItemList<MelmeTro.RSBItem> RunQuery(bool readOnly, ItemList<NamedValue> parameters)
		{
			CacheConnection conn = connection;

			// Cleared up front, so only a run that meets the RememberPage condition further down
			// leaves a remembered page.
			conn.ClearLastPage();

			ExecuteMode mode = ExecuteMode.Cached;

			string table = tableName;

			// A name accepted by IsDeletedName is queried under its stripped form.
			table = MetadataHelper.IsDeletedName(table) ? MetadataHelper.StripCacheSuffix(table) : table;

			string source = table;

			bool isSelect = (this.commandType == 1) && (statement.Z() == null);

			// A one-element array lets ResolveCacheTableName report back; when it sets true, a
			// "Table" argument is added below.
			bool[] created = new bool[] { false };

			// For command type 4 or a Z() statement, each listed table name is tested against the
			// table with StringHelper.ut; if none passes, the query goes Direct instead of through
			// the cache.
			if(this.commandType == 4 || statement.Z() != null)
			{
				ItemList<RSBItem> tables = conn.GetTableList(TableKind.All);
				bool notFound = true;
				foreach(RSBItem item in tables)
				{
					string name = item.GetAttr(MetadataHelper.ItemTableNameKey);
					if(name != null && StringHelper.ut(name, table))
					{
						notFound = false;
						break;
					}
				}

				if(notFound)
				{
					mode = ExecuteMode.Direct;
				}
			}

			// Only cached mode resolves a cache table name; in Direct mode, source stays equal to
			// the table name.
			if(mode != ExecuteMode.Direct)
			{
				source = conn.ResolveCacheTableName(table, isSelect, created);
			}

			ObjectList result = null;
			DatePartMap args = null;
			int method = 0;

			// The statement path needs afm and picks method from the first non-null of r(), D(),
			// I() and b(); the other path maps the caller's parameters.
			if(this.commandType != 4 && statement.Z() == null)
			{
				args = new DatePartMap();

				if(statement.afm == null)
				{
					throw new RSBException("", "Invalid statement for the command type specified.");
				}

				if(created[0])
				{
					args.ue("Table", table);
				}

				// method stays 0 when none of the four is set, and 0 is the only value for which
				// ApplyStatement skips the assignment list and RememberPage can run.
				if(statement.r() != null)
				{
					method = 2;
				}
				else if(statement.D() != null)
				{
					method = 1;
				}
				else if(statement.I() != null)
				{
					method = 3;
				}
				else if(statement.b() != null)
				{
					method = 4;
				}

				ApplyStatement(args, statement.afm, parameters, method);
			}
			else
			{
				if(statement.Z() != null)
				{
					ItemList<NamedValue> bound = new ItemList<NamedValue>();

					// A leading "@" is cut from each name; when aew.S() is true, afo names a
					// caller parameter that must exist, and otherwise afo itself is the value.
					foreach(ColumnAssignment assignment in statement.Z().aed)
				    {
				    	string name = assignment.u;
				    	object value = assignment.aew.afo;
				    	if(name.StartsWith("@"))
				    	{
				    		name = StringHelper.uS(name, 1);
				    	}

				    	if(assignment.aew.S())
				    	{
				    		NamedValue parameter = DataTypeHelper.FindNamedItem(parameters, (string) assignment.aew.afo);

				    		if(parameter == null)
				    		{
				    			throw new Exception("Unable to bind the parameter: " + assignment.aew.afo + ".");
				    		}
				    		
				    		value = parameter.Value;
				    	}
				    	
				    	bound.Add(new NamedValue(name, value));
				    }
				    
				    // The bound list replaces the caller's parameters for the renaming and map
				    // building below.
				    parameters = bound;
				}
				
				ItemList<RSBItem> tableItems = connection.GetTableItems(tableName);

				// Matches names like "@3" or "3" and captures the digits, so "@10" captures "10";
				// a leading 0 is not matched.
				string pattern = "^@*([1-9][0-9]*)";
				
				Regex regex = new Regex(pattern);

				// Replaces positional parameter names "@N" with the matching column names.
				foreach(NamedValue parameter in parameters)
				{
					string name = parameter.Name;
					if (name != null && name.Length > 0)
				    {
						Match match = regex.Match(name);
						if (match.Success)
						{
							// Example: with five table items, "@2" is renamed to the info:name of
							// item 2, the third item, since indexes start at zero; "@5" and above
							// keep their names. Renaming changes the NamedValue objects
							// themselves.
							int index = Int32.Parse(match.Groups[1].Value);

							if (index < tableItems.Nu())
							{
								parameter.Name = tableItems.uk(index).GetAttr("info:name");
							}
						}
					}
				}

				args = BuildParameterMap(parameters);				
			}

			// method is still 0 on the parameter path, so the connection receives only the mapped
			// names and values.
			result = conn.ExecuteQuery(source, args, method, mode);

			// Only a non-empty, cached, method-0 result remembers its last row together with the
			// args, source and PrimaryCache.
			if(result.GetCount() > 0 && mode != ExecuteMode.Direct && method == 0)
			{
				RSBItem last = (RSBItem) result.GetItem(result.GetCount() - 1);

				conn.RememberPage(last, args, source, conn.PrimaryCache);
			}


			// A read-only result of two or more items is cut down to its first item alone.
			if (readOnly && (result.GetCount() > 1))
			{
				ObjectList first = new ObjectList();
				first.Add(result.GetItem(0));		// copy the first statement (title)

				result = first;
			}

			ItemList<RSBItem> items = ItemFactory.ToItemList(result);
			return items;
		}


		/// <summary>
		/// Parameters with a null name or a null value are skipped; every other value is turned
		/// into text with the connection's culture.
		/// </summary>
		private DatePartMap BuildParameterMap(ItemList<NamedValue> parameters)
		{
			DatePartMap args = new DatePartMap();

			for(int i = 0; i < parameters.Nu(); i++)
		    {
		        NamedValue parameter = parameters.uk(i);
		        if(parameter.Name == null || parameter.Value == null)
		        {
		            continue;
		        }

		       	args.ue(parameter.Name, Utility.ToStringWithCulture(parameter.Value, connection.GetCulture()));
			}
			
			return args;
		}

		/// <summary>
		/// Collects column and pseudo-column lists for the main table and each alias, keyed by
		/// lower-case name, then adds assignment and where-clause values to args and enforces the
		/// key rules.
		/// </summary>
		private void ApplyStatement(DatePartMap args, QueryBase query, ItemList<NamedValue> parameters, int method)
		{
			bool literalSource = (query is LiteralValue) && (((LiteralValue) query).e() != null);
			bool updateSource = (query is UpdateStatement) && (((UpdateStatement) query).GetSelectSource() != null);
			bool parameterSource = (query is ParameterReference) && (((ParameterReference) query).e() != null);

			// These three source kinds return at once and leave args empty.
			if(literalSource || updateSource || parameterSource)
   			{
 				return;
   			}

   			ItemMap<string, ItemList<RSBItem>> columns, pseudoColumns;
			columns = new ItemMap<string, ItemList<RSBItem>>();
			pseudoColumns = new ItemMap<string, ItemList<RSBItem>>();
            
			columns.ue(query.aee.ToLower(), connection.GetColumnList(query.aee));
			pseudoColumns.ue(query.aee.ToLower(), connection.GetPseudoOrTableColumns(query.aee));

			if(query.aei.Nu() > 0)
			{
				foreach(TableAlias alias in query.aei)
				{
					columns.ue(alias.u.ToLower(), connection.GetColumnList(alias.u));
					pseudoColumns.ue(alias.u.ToLower(), connection.GetPseudoOrTableColumns(alias.u));
				}
			}

			// Assignments count only when method is non-zero, and only those with a non-null afo
			// and an Input direction; append is true, so a repeated column gathers into a list.
			if(query.aed != null && method != 0)
			{
				foreach(ColumnAssignment assignment in query.aed)
				{
			        if(assignment.aew.afo == null || assignment.q != ParameterDirection2.Input)
			        {
			            continue;
			        }

			        ApplyValue(args, assignment.u, assignment.aew, parameters, columns, pseudoColumns, true);
				}
			}

			ParameterRegistry settings = ExcelAdoDefaults.Settings;
			string allowWithoutKeyName = "AllowUpdateWithoutKey";
			bool allowWithoutKey = settings.IsNullable(allowWithoutKeyName);

			// Apply/insert where clause.
			//
			if(query.aef != null)
			{
				// For method 2 or 3, keyColumnsOnly is false only when
				// AllowNonKeyColumnInWhereClause has a non-empty value and IsNullable is true for
				// it.
				if (method == 2 || method == 3)
				{
					string allowNonKeyName = "AllowNonKeyColumnInWhereClause";

					bool keyColumnsOnly = settings.GetValue(allowNonKeyName).Equals("") || !settings.IsNullable(allowNonKeyName);

					ItemMap<string, int> usedKeys = new ItemMap<string, int>();

					ApplyCondition(args, query.aef, parameters, columns, pseudoColumns, keyColumnsOnly, usedKeys);

					ItemList<RSBItem> tableColumns;
					int keyCount;
					tableColumns = columns.uk(query.aee.ToLower());
					keyCount = 0;
					foreach(RSBItem column in tableColumns)
					{
						if(Utility.ParseBoolOrDefault(column.GetAttr(MetadataHelper.IsKeyAttr), false))
						{
							keyCount++;
						}
					}

					// Example: with key columns Id and Region and only Id in the where clause,
					// usedKeys has 1 entry against keyCount 2, so this throws 405 unless
					// allowWithoutKey is true.
					if(!allowWithoutKey && ((usedKeys.ux() == 0) || (usedKeys.ux() != keyCount)))
					{
						throw ErrorFactory.Create(405);	// UPDATE or DELETE cannot be executed without keys unless
														// permitted by the "AllowUpdateWithoutKey" setting.
					}
				}
				else
				{
					ApplyCondition(args, query.aef, parameters, columns, pseudoColumns);
				}
			}
			else
			{
				// Method 2 or 3 with no where clause throws the same error unless allowWithoutKey
				// is true.
				if(!allowWithoutKey && ((method == 2) || (method == 3)))
				{
					throw ErrorFactory.Create(405);
				}
			}
		}
		
		private void ApplyCondition(DatePartMap args, Condition condition, ItemList<NamedValue> parameters, ItemMap<string, ItemList<RSBItem>> columns, ItemMap<string, ItemList<RSBItem>> pseudoColumns)
		{
			ApplyCondition(args, condition, parameters, columns, pseudoColumns, false, null);
		}

		/// <summary>
		/// Walks the condition tree: any node that is not a comparison is cast to
		/// CompoundCondition, and afb and then u are visited; a comparison adds its value with
		/// append false.
		/// </summary>
		private void ApplyCondition(DatePartMap args, Condition condition, ItemList<NamedValue> parameters, ItemMap<string, ItemList<RSBItem>> columns, ItemMap<string, ItemList<RSBItem>> pseudoColumns, bool keyColumnsOnly, ItemMap<string, int> usedKeys)
		{
			if(!(condition is ComparisonCondition))
			{
				CompoundCondition compound = (CompoundCondition)condition;
				ApplyCondition(args, compound.afb, parameters, columns, pseudoColumns, keyColumnsOnly, usedKeys);
				ApplyCondition(args, compound.u, parameters, columns, pseudoColumns, keyColumnsOnly, usedKeys);

				return;
			}

			ComparisonCondition comparison = (ComparisonCondition)condition;

			// Comparisons with a non-zero afd.q or a non-null q add nothing.
			if(comparison.afd.q != 0 || comparison.q != null)
			{
				return;
			}

           	// On the key-checked path, the first matching column of the main table is recorded by
           	// lower-case name, so a key compared twice still counts once; with keyColumnsOnly, a
           	// non-key comparison adds nothing.
           	if(usedKeys != null)
           	{
           		ItemList<RSBItem> tableColumns = columns.uk(statement.afm.aee.ToLower());

				bool isKey = false;

				foreach(RSBItem column in tableColumns)
				{
	                string name = MetadataHelper.GetColumnName(column);

	                if(comparison.afd.Equals(name))
	                {
	                    isKey = MetadataHelper.GetIsKey(column);

						if(isKey)
						{
			                usedKeys.ue(name.ToLower(), 1);
						}

						break;
					}
				}

				if(keyColumnsOnly && !isKey)
				{
					return;
				}
			}

			ApplyValue(args, comparison.afd.afo, comparison.aff, parameters, columns, pseudoColumns, false);
		}

		/// <summary>
		/// Resolves which table's columns to validate against, then adds a parameter value or a
		/// literal value under the column name.
		/// </summary>
		private void ApplyValue(DatePartMap args, string column, ColumnValueSpec value, ItemList<NamedValue> parameters, ItemMap<string, ItemList<RSBItem>> columns, ItemMap<string, ItemList<RSBItem>> pseudoColumns, bool append)
		{
			string table = statement.afm.aee.ToLower();
			
			ItemList<RSBItem> tableColumns = columns.uk(table);
			ItemList<RSBItem> tablePseudoColumns = pseudoColumns.uk(table);

			// NOTE: TablePrefix.ColumnName or FormAlias.ColumnName scenarios
			//
			int dot = column.IndexOf('.');
			// For a prefixed name such as "t.Col", the prefix is checked against each alias value
			// in afm.q with ut; a match swaps in that entry's key, and otherwise the prefix itself
			// is used.
			if(dot > -1)
         	{
         		table = column.ToLower().Substring(0, dot);
				ObjectEnumerator aliases = statement.afm.q.uZ();
				while(aliases.HasNext())
				{
					string key = (string) aliases.NextItem();
	                string alias = statement.afm.q.uk(key);

					if(StringHelper.ut(alias, table))
					{
						table = key.ToLower();
						break;
					}
				}

				tableColumns = columns.uk(table);
				tablePseudoColumns = pseudoColumns.uk(table);
            }
            
            MetadataHelper.ValidateColumnNames(column, tableColumns, tablePseudoColumns);

			if(value.S())
			{
                NamedValue parameter = FindParameter(parameters, value.afo);
                
                // A parameter value is added only when the parameter exists, is non-null and its
                // column is not yet in args, which keeps an earlier value for the same column.
                if(parameter != null && parameter.Value != null && !args.ContainsKey(column))
                {
					AddValue(args, column, Utility.ToStringWithCulture(parameter.Value, connection.GetCulture()), append);
				}
			}
			else
			{
				// Null literals add nothing; other literals are normalized, written back into
				// value.afo and then added.
				if (value.q != TokenKind.Null)
				{
					value.afo = NormalizeValue(tableColumns, column, value.afo);
					this.AddValue(args, column, value.afo, append);
				}
			}
		}

		/// <summary>
		/// Reformats an invariant-culture number for double and decimal columns with the
		/// connection's culture; null, empty, unparseable or other-typed values are returned
		/// unchanged.
		/// </summary>
		private string NormalizeValue(ItemList<RSBItem> columns, string column, string value)
		{
			if (value == null || value.Length <= 0)
			{
				return value;
			}

			string dataType = GetColumnAttribute(columns, column, MetadataHelper.SystemDataTypeAttr);

			string result = value;

			if("double".Equals(dataType))
			{
				try
				{
					double number = Double.Parse(result, System.Globalization.CultureInfo.InvariantCulture);
					result = Utility.ToStringWithCulture((object) number, connection.GetCulture());
				}
				catch(Exception)
				{
				}
			}
			else if("decimal".Equals(dataType))
			{
				try
				{
					decimal number = Decimal.Parse(result, System.Globalization.CultureInfo.InvariantCulture);
					result = Utility.ToStringWithCulture((object) number, connection.GetCulture());
				}
				catch(Exception)
				{
				}
			}
			
			return result;
		}

		/// <summary>
		/// Removes any "prefix." part, then returns the attribute of the first column whose name
		/// passes ut; no match or any exception yields "", which NormalizeValue treats as neither
		/// number type.
		/// </summary>
		private string GetColumnAttribute(ItemList<RSBItem> columns, string column, string attribute)
		{
			int dot;
			string name; 

			try
			{
				dot = column.IndexOf('.');
				if(dot > -1)
				{
					column = StringHelper.uS(column, dot + 1);
				}

				foreach(RSBItem item in columns)
				{
					name = MetadataHelper.GetColumnName(item);
					if(StringHelper.ut(column, name))
					{
						return item.GetAttr(attribute);
					}
				}
			}
			catch(System.Exception){}
			
			return "";
		}

		/// <summary>
		/// Keys come from StripSuffix. With append, a second value for a key turns the single
		/// string into a list of both, and further values are appended; example: "x" then "y" for
		/// one key ends as the list ["x", "y"].
		/// </summary>
		private void AddValue(DatePartMap args, string column, string value, bool append)
		{
			string key = StripSuffix(column);
			
			object existing;

			if(args.ContainsKey(key) && append)
			{
				existing = args.uk(key);
				if(existing is ItemList<string>)
				{
					((ItemList<string>)existing).Add(value);	// append to the list
				} else {
					string first = (string) existing;
					args.ua(key);
					ItemList<string> values = new ItemList<string>();
					values.Add(first);
					values.Add(value);
					args.ue(key, values);
				}
			}
			else
			{
				args.ue(key, value);
			}
		}

		private string StripSuffix(string column)
		{
			// Text without '#' is returned unchanged; otherwise StringHelper.L receives the index
			// of the first '#'.
			if(column.Contains("#"))
      		{
      			return StringHelper.L(column, 0, column.IndexOf('#'));
      		}
      		else
      		{
      			return column;
      		}
		}

		private NamedValue FindParameter(ItemList<NamedValue> parameters, string name)
		{
			NamedValue parameter = DataTypeHelper.FindNamedItem(parameters, name);

			return parameter;
		}

		/// <summary>
		/// When M() or b() is set, returns a ResultTableReader over rows and per-table column
		/// lists; otherwise it runs the query, calls QueryCacheStore.c when a store exists, saves
		/// the items as current for the table and reports a count of 1.
		/// </summary>
		private ResultSource ExecuteStatement(bool readOnly, int flags, ItemList<NamedValue> parameters, int[] rowCount)
		{
			if(statement.M() != null || statement.b() != null)
			{
				ItemList<RSBItem> columns = new ItemList<RSBItem>();
                        
            	ItemList<RSBItem> rows = new ItemList<RSBItem>();

            	ItemMap<string, ItemList<RSBItem>> tables = new ItemMap<string, ItemList<RSBItem>>();
           
            	// Columns come from GetColumnsByMode with mode 0 for the main table and each of
            	// M()'s aliases, keyed by lower-case name.
            	if(tableName != null && tableName.Length > 0)
            	{
					columns = connection.GetColumnsByMode(tableName, 0);
					tables.ue(tableName.ToLower(), columns);

					if(statement.M() != null && statement.M().aei.Nu() > 0)
					{
						foreach(TableAlias alias in statement.M().aei)
						{
							tables.ue(alias.u.ToLower(), connection.GetColumnsByMode(alias.u, 0));
						}	
					}
				}

				// A select with an empty table name and a single IdentityFunction named
				// SCOPE_IDENTITY in any casing returns the items that SetCurrentItems stored on
				// the non-select path below.
				if (tableName.Equals("") && (statement.M() != null && statement.M().aed.Nu() == 1 && statement.M().aed.uk(0) is IdentityFunction) && statement.M().aed.uk(0).u.ToUpper().Equals("SCOPE_IDENTITY"))
				{
					rows = connection.GetCurrentItems();
				}
            	else if(statement.b() != null)
            	{
					rows = this.RunQuery(readOnly, parameters);

					InsertStatement insert = statement.b();

					if(rows.Nu() > 0)
					{
						// The first row's DELETEBY attribute, when present, is split on commas,
						// and each name becomes a new assignment on the insert statement.
						string deleteBy = rows.uk(0).GetAttr("DELETEBY");
						if(deleteBy != null && deleteBy.Length > 0)
						{
							string[] names = Utility.SplitTrimmedBy(deleteBy, true, ",");

							for(int i = 0; i < names.Length; i++)
							{
								string name = names[i];
								
								insert.aed.Add(new ColumnAssignment(name));
							}
						}
					}
            	}
            	else if(!(flags == 2 && columns.Nu() != 0))
				{
			    	if(statement.M().aek)
			    	{
			            rows = this.connection.GetSavedItems(this.tableName);
			        }
			        else
			        {
			       		rows = RunQuery(readOnly, parameters);
			        }
             	}

				ResultSource reader = new ResultTableReader(rows, tables, statement.afm, connection);
				// The reader's Owner is taken from PendingPage as it stands after any RunQuery
				// above.
				reader.Owner = connection.PendingPage;

				return reader;
			}

			// Executes the query via the DataSource.
			//
			ItemList<RSBItem> items = RunQuery(readOnly, parameters);

			if(connection.QueryCacheStore != null)
			{
				connection.QueryCacheStore.c(tableName);
			}

			connection.SetCurrentItems(tableName, items);
			rowCount[0] = 1;
			return new ListResultSource(rowCount[0]);
		}

		/// <summary>
		/// A type-1 statement without Z() lists its select items' u values, or nothing when M() is
		/// null; any other case returns a single "*".
		/// </summary>
		private ItemList<string> GetColumnNames()
		{
			ItemList<string> names = new ItemList<string>();

			if(commandType == 1 && statement.Z() == null)
			{
				SelectStatement select = statement.M();
				if(select != null)
				{
					foreach(ColumnAssignment column in select.aed)
					{
						names.Add(column.u);
					}
				}
			}
			else
			{
				names.Add("*");
			}

			return names;
		}

		/// <summary>
		/// Types 1, Z() and uq() statements take afm.aee; all other statements take e().
		/// </summary>
		private string GetTableName()
		{
			string name;

			if(commandType == 1 || statement.Z() != null)
			{
				name = statement.afm.aee;
			}
			else if (statement.uq() != null)
			{
				name = statement.afm.aee;
			}
			else
			{
				name = statement.e();
			}
			return name;
		}

		private void CheckConnection()
	    {
	    	// The missing-connection test must come before IsInitialized, which would otherwise be
	    	// called on null.
	    	if(connection == null)
	    	{
	    		throw ErrorFactory.Create(240);
	    	}

	    	if(connection.IsInitialized() == false)
	    	{
				throw ErrorFactory.Create(201);
	    	}
		}

	}
}
