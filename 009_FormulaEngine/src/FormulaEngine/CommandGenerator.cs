/*
 * Builds and caches parameterized INSERT, UPDATE, DELETE and SELECT statements for the cache's
 * table from a result schema, and supplies the values to bind on each call. Each Get*Command
 * method builds its SQL and column list once, from the first schema it receives, and creates the
 * command through DatabaseAccess. On later calls it only clears the command's parameters and
 * rebinds values from the new schema, in the stored column order. All four statements share one
 * bindings list, so each Get*Command call replaces the values left by the previous one.
 * ReleaseCommands disposes the commands so the next calls rebuild everything.
 */
using System;
using System.Data.Common;

namespace FormulaEngine
{
	internal sealed class CommandGenerator
	{
		private String insertSql;
		private String updateSql;
		private String deleteSql;
		private String selectSql;

		private DbCommand insertCommand;
		private DbCommand updateCommand;
		private DbCommand deleteCommand;
		private DbCommand selectCommand;

		/// <summary>
		/// Each list holds 1-based schema column numbers in the order their placeholders appear in
		/// the matching SQL. BindParameters walks the list in that order.
		/// </summary>
		private ListWrapper<int> insertColumns;
		private ListWrapper<int> updateColumns;
		private ListWrapper<int> deleteColumns;
		private ListWrapper<int> selectColumns;

		private ListWrapper<QueryParameter> bindings;
		private DatabaseCache cache;
		private DatabaseAccess database;
		/// <summary>
		/// A one-element array, so BuildUpdateSql can set the flag through a parameter. It is true
		/// when the update statement was turned into a SELECT because there was no non-key column
		/// left to set.
		/// </summary>
		private bool[] changeFlag;

		public CommandGenerator(DatabaseCache m)
		{
			cache = m;
			database = m.GetDatabase();
			this.bindings = new ListWrapper<QueryParameter>();
			changeFlag = new bool[1];
		}

		public void ReleaseCommands()
		{
			if (insertCommand != null)
				insertCommand.Dispose();

			if (updateCommand != null)
				updateCommand.Dispose();

			if (deleteCommand != null)
				deleteCommand.Dispose();

			if (selectCommand != null)
				selectCommand.Dispose();

			// Nulling the fields after disposal makes the next Get*Command call rebuild its SQL
			// and column list from the schema it is given.
			insertCommand = null;
			updateCommand = null;
			deleteCommand = null;
			selectCommand = null;
		}

		public bool GetChangeFlag()
		{
			return changeFlag[0];
		}

		/// <summary>
		/// Rebuilds the shared bindings from scratch. It adds one QueryParameter per listed column,
		/// taking the type from the schema's DataType and the value from the current row, in list
		/// order.
		/// </summary>
		private void BindParameters(ResultSchema schema, ListWrapper<int> columns)
		{
			bindings.Clear();
			for (int i = 0; i < columns.GetCount(); i++)
			{
				int column = columns.ElementAt(i);				
				bindings.Add(new QueryParameter(SchemaColumnHelper.GetColumnDbType(schema,column), SchemaColumnHelper.GetColumnValue(schema,column)));
			}
		}

		public String GetInsertSql()
		{
			return this.insertSql;
		}

		public String GetUpdateSql()
		{
			return updateSql;
		}

		public String GetDeleteSql()
		{
			return this.deleteSql;
		}

		public String GetSelectSql()
		{
			return selectSql;
		}


		public DbCommand GetInsertCommand(ResultSchema schema)
		{
			if (insertCommand == null)
			{
				insertColumns = new ListWrapper<int>();
				insertSql = BuildInsertSql(schema,insertColumns);
				insertCommand = database.CreateCommand(insertSql,true);
			}

            // The cached command keeps its SQL and only its values are refreshed. The schema must
            // therefore keep the column layout it had when the SQL was built.
            insertCommand.Parameters.Clear();
			this.BindParameters(schema, insertColumns);
			return insertCommand;
		}

		public DbCommand GetUpdateCommand(ResultSchema schema)
		{	
			if (updateCommand == null)
			{
				updateColumns = new ListWrapper<int>();
				updateSql = BuildUpdateSql(schema,updateColumns,changeFlag);			
				updateCommand = database.CreateCommand(updateSql, true);
			}

			updateCommand.Parameters.Clear();			
			this.BindParameters(schema,updateColumns);
			return updateCommand;
		}

		public DbCommand GetDeleteCommand(ResultSchema schema)
		{	
			if (deleteCommand == null)
			{
				deleteColumns = new ListWrapper<int>();
				this.deleteSql = BuildDeleteSql(schema,deleteColumns);			
				deleteCommand = database.CreateCommand(this.deleteSql, true);			
			}

			deleteCommand.Parameters.Clear();			
			this.BindParameters(schema,deleteColumns);
			return deleteCommand;
		}

		public DbCommand GetSelectCommand(ResultSchema schema)
		{	
			if (selectCommand == null)
			{
				selectColumns = new ListWrapper<int>();
				selectSql = BuildSelectSql(schema, selectColumns);
				// With no key columns, no WHERE clause can be formed, so null is returned. Because
				// selectCommand stays null, the build is retried on every call, and the bindings
				// are left as they were.
				if (selectSql != null)
				{
					selectCommand = database.CreateCommand(selectSql, true);
				}
			}

			if (selectCommand != null)
			{
				selectCommand.Parameters.Clear();			
				this.BindParameters(schema, selectColumns);
			}
			return selectCommand;
		}

		public ListWrapper<QueryParameter> GetBindings()
		{
			return bindings;
		}


		private String BuildSelectSql(ResultSchema schema, ListWrapper<int> columns)
		{
			int count = SchemaColumnHelper.GetColumnCount(schema);
			for (int column = 1; column <= count; column++)
			{				
				if (SchemaColumnHelper.IsKeyColumn(cache, schema, column))
					columns.Add(column);
			}

			if (columns.GetCount() > 0)
			{
				TextBuilder rc = new TextBuilder();
				String prefix = database.GetParameterPrefix();
				rc.Append("SELECT * FROM ").Append(database.FormatIdentifier(cache.GetTableName())).Append(" WHERE ");
				int index = 1;
				for (int m = 0; m < columns.GetCount(); m++)
				{
					if (m > 0)
						rc.Append(" AND ");
						
					int column = columns.ElementAt(m);
					String name = SchemaColumnHelper.GetColumnName(schema,column);
					rc.Append(database.FormatIdentifier(name)).Append("=").Append(prefix + "p" + index++);
				}

				return rc.Text();
			}
			else
			{
				return null;
			}
		}



		private String BuildUpdateSql(ResultSchema schema, ListWrapper<int> columns, bool[] changed)
		{		
			System.Text.StringBuilder sql = new System.Text.StringBuilder();
			changed[0] = false;
			String prefix = database.GetParameterPrefix();	
			int index = 1;

			sql.Append("UPDATE ").Append(database.FormatIdentifier(cache.GetTableName())).Append(" SET ");
			Boolean first = true;

			ListWrapper<int> keys = new ListWrapper<int>();
			int count = SchemaColumnHelper.GetColumnCount(schema);
			for (int g = 1; g <= count; g++)
			{
				if (SchemaColumnHelper.IsExpressionColumn(schema, g))
					continue;

				bool isKey = SchemaColumnHelper.IsKeyColumn(cache, schema, g);

				if (isKey)
				{
					keys.Add(g);
					continue;
				}

				if (!first)
					sql.Append(", ");

				sql.Append(database.FormatIdentifier(SchemaColumnHelper.GetColumnName(schema, g))).Append(" = " + prefix + "p" + index++);
				columns.Add(g);
				first = false;
			}

			// This check runs before the SELECT fallback, so a schema without keys throws even
			// when there is nothing to set.
			if (keys.GetCount() == 0)
				throw new Exception("Primary keys are required to update cached rows.");

			// Every non-expression column was a key, so SET would be empty. The text is replaced
			// by a SELECT that keeps the same WHERE; because no SET placeholder was used, the keys
			// are numbered from p1.
			if (first)
			{
				changed[0] = true;
				sql.Length = 0;
				sql.Append("SELECT * FROM ");
				sql.Append(database.FormatIdentifier(cache.GetTableName()));
			}

			first = true;
			sql.Append(" WHERE ");
			for (int g = 0; g < keys.GetCount(); g++)
			{
				if (!first)
					sql.Append(" AND ");

				int key = keys.ElementAt(g);
				sql.Append(database.FormatIdentifier(SchemaColumnHelper.GetColumnName(schema, key))).Append(" = " + prefix + "p" + index++);
				columns.Add(key);
				first = false;
			}

			return sql.ToString();
		}

		private String BuildInsertSql(ResultSchema schema, ListWrapper<int> columns)
		{
			int count = SchemaColumnHelper.GetColumnCount(schema);
			System.Text.StringBuilder sql = new System.Text.StringBuilder();
			String prefix = database.GetParameterPrefix();
			sql.Append("INSERT INTO ").Append(database.FormatIdentifier(cache.GetTableName())).Append(" (");
			Boolean first = true;
			for (int r = 1; r <= count; r++)
			{
				if (SchemaColumnHelper.IsExpressionColumn(schema, r))
					continue;

				// The separator depends on a column already written, so a skipped first column
				// yields no leading comma.
				if (!first)
					sql.Append(", ");

				sql.Append(database.FormatIdentifier(SchemaColumnHelper.GetColumnName(schema,r)));
				first = false;
			}
			sql.Append(") VALUES (");

			for (int r = 1; r <= count; r++)
			{
				if (SchemaColumnHelper.IsExpressionColumn(schema,r))
					continue;

				// columns arrives empty from GetInsertCommand, so its count doubles as the marker
				// for the first value.
				if (columns.GetCount() > 0)
					sql.Append(", ");

				sql.Append(prefix + "p" + r);
				columns.Add(r);
			}

			sql.Append(")");	
			return sql.ToString();	
		}


		private String BuildDeleteSql(ResultSchema schema, ListWrapper<int> columns)
		{
			int count = SchemaColumnHelper.GetColumnCount(schema);			
			System.Text.StringBuilder sql = new System.Text.StringBuilder();
			String prefix = database.GetParameterPrefix();
			sql.Append("DELETE FROM ").Append(database.FormatIdentifier(cache.GetTableName())).Append(" WHERE ");

			Boolean first = true;

			TableSchemaBuilder table = cache.CurrentTable;
			// When the current table has a data source whose O() result is non-null, every column
			// is matched in WHERE, not just the keys.
			bool hasSource = table != null && table.GetDataSource() != null && table.GetDataSource().O() != null;

			for (int p = 1; p <= count; p++)
			{					
				bool isKey = SchemaColumnHelper.IsKeyColumn(cache, schema, p);

				if (!(isKey || hasSource))
					continue;

				if (!first)
					sql.Append(" AND ");

				// Placeholders here also use the schema column number, so they skip numbers
				// wherever columns are left out.
				sql.Append(database.FormatIdentifier(SchemaColumnHelper.GetColumnName(schema,p))).Append(" = ").Append(prefix + "p" + p);
				columns.Add(p);
				first = false;
			}

			// Reached when no column entered WHERE: either there is no key and no data source, or
			// the schema has no columns at all.
			if (first)
				throw new Exception("Primary keys are required to update cache.");

			return sql.ToString();
		}

	}
}
