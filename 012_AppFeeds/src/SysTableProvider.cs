/*
 * Answers SELECT queries against metadata tables by pairing rows fetched through the
 * DataConnection with a column schema for the requested table. ExecuteQuery checks the command,
 * fetches rows through FetchRows, picks a fixed schema for the known sys_ tables or queries
 * sys_tablecolumns for any other name, and wraps rows and schema in a CachedResult. FetchRows
 * resolves one filter value from the query's criteria or bound parameters and dispatches on the
 * table name. When no single name is given, the column, key and parameter helpers loop over every
 * listed table, view or procedure. FillRows and BuildTable separately copy metadata items into a
 * ColumnNames table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelmeTro;
using System.Data;

namespace App.Feeds
{
	/// <summary>
	/// Serves the metadata tables (sys_tables, sys_views, sys_tablecolumns, ...) as query results.
	/// </summary>
	public partial class SysTableProvider
	{
		/// <summary>
		/// The connection whose metadata is served.
		/// </summary>
		private DataConnection connector;

		/// <summary>
		///  Constructs a new SysTableProvider instance.
		/// </summary>
		/// <param name="connector">The <a>DataConnection</a> instance being used.</param>
		public SysTableProvider(DataConnection connector)
		{
			// Every instance lookup in FetchRows and its helpers goes through this connection, and
			// it is handed on to each CachedResult.
			this.connector = connector;
		}

		#region Public/Internal methods

		internal static void FillRows(ColumnNames table, List<MelmeTro.RSBItem> items)
		{
			// Adds one row per item in list order, so an empty list adds no rows.
			int index = 0;

			while (index < items.Count)
			{
				MelmeTro.RSBItem item = items[index];

				DataRow row = table.NewRow();
				// The value from D is computed once and written to three columns: l, x and y.
				Type type = ColumnHelpers.D(item);

				row[ColumnNames.G] = ColumnHelpers.V(item);
				row[ColumnNames.V] = ColumnHelpers.r(item);
				row[ColumnNames.u] = ColumnHelpers.cP(item);
				row[ColumnNames.n] = ColumnHelpers.u(item);

				row[ColumnNames.l] = type;
				row[ColumnNames.kj] = ColumnHelpers.w(item);
				row[ColumnNames.kp] = ColumnHelpers.k(item);
				row[ColumnNames.H] = ColumnHelpers.Z(item);
				row[ColumnNames.F] = ColumnHelpers.cb(item);
				row[ColumnNames.m] = ColumnHelpers.cc(item);
				row[ColumnNames.P] = ColumnHelpers.cH(item);
				row[ColumnNames.w] = ColumnHelpers.cF(item);
				row[ColumnNames.x] = type;
				row[ColumnNames.y] = type;
				row[ColumnNames.T] = ColumnHelpers.cG(item);
				row[ColumnNames.r] = ColumnHelpers.T(item);
				row[ColumnNames.o] = ColumnHelpers.cm(item);
				row[ColumnNames.D] = ColumnHelpers.S(item);
				row[ColumnNames.a] = ColumnHelpers.o(item);

				table.Rows.Add(row);
				index++;
			}
		}

		internal static ColumnNames BuildTable(List<MelmeTro.RSBItem> items)
		{
			// Starts from a new ColumnNames instance, so the result holds only the rows for these
			// items.
			ColumnNames table = new ColumnNames();
			FillRows(table, items);
			return table;
		}

		public QueryResult ExecuteQuery(QueryCommand command, ObjectList<QueryParameter> parameters)
		{
			// Commands for which o() returns null are rejected with a 400 error before any
			// metadata is read.
			if (command.o() == null)
				throw ErrorFactory.b(400, "Only SELECT queries can be executed on metadata tables.");

			SourceModel model = command.o();
			// Starts empty, so a query that skips the fetch below still returns a result with a
			// schema but no rows.
			ObjectList<MelmeTro.RSBItem> rows = new ObjectList<MelmeTro.RSBItem>();

			// Rows are fetched unless model.aei is present and its E() result equals false; only
			// in that case does rows stay empty.
			if (!(model.aei != null && model.aei.E().Equals(false)))
				rows = this.FetchRows(model, parameters);

			ObjectList<MelmeTro.RSBItem> schema = null;
			KeyedList<string, ObjectList<MelmeTro.RSBItem>> schemas = new KeyedList<string, ObjectList<MelmeTro.RSBItem>>();

			// The table-name checks run in the same order as in FetchRows, so each sys_ name gets
			// a schema that matches the rows fetched for it.
			if (ResponseFormatter.cZ("sys_procedures", model.aeh))
			{
				schema = new ObjectList<MelmeTro.RSBItem>();
				int ordinal = 0;
				// Ordinals start at 0 and go up by one per column; only the first column passes
				// true as the fifth argument.
				schema.Add(ColumnHelpers.b("sys_procedures", ColumnHelpers.FF, ordinal++, "string", true, true));
				schema.Add(ColumnHelpers.b("sys_procedures", ColumnHelpers.Fm, ordinal++, "string", false, true));
				schema.Add(ColumnHelpers.b("sys_procedures", ColumnHelpers.FP, ordinal++, "string", false, true));
				schema.Add(ColumnHelpers.b("sys_procedures", ColumnHelpers.FG, ordinal++, "string", false, true));
			}
			else if (ResponseFormatter.cZ("sys_procedureparameters", model.aeh))
			{
				schema = new ObjectList<MelmeTro.RSBItem>();
				int ordinal = 0;
				schema.Add(ColumnHelpers.b("sys_procedureparameters", ColumnHelpers.Fn, ordinal++, "string", true, true));
				schema.Add(ColumnHelpers.b("sys_procedureparameters", ColumnHelpers.Fl, ordinal++, "string", false, true));
				schema.Add(ColumnHelpers.b("sys_procedureparameters", ColumnHelpers.Fx, ordinal++, "string", false, true));
				schema.Add(ColumnHelpers.b("sys_procedureparameters", ColumnHelpers.Fy, ordinal++, "int", false, true));
				schema.Add(ColumnHelpers.b("sys_procedureparameters", ColumnHelpers.Fq, ordinal++, "string", false, true));
				schema.Add(ColumnHelpers.b("sys_procedureparameters", ColumnHelpers.Fa, ordinal++, "Type", false, true));
				schema.Add(ColumnHelpers.b("sys_procedureparameters", ColumnHelpers.Fw, ordinal++, "string", false, true));
				schema.Add(ColumnHelpers.b("sys_procedureparameters", ColumnHelpers.FE, ordinal++, "string", false, true));
				schema.Add(ColumnHelpers.b("sys_procedureparameters", ColumnHelpers.FV, ordinal++, "int", false, true));
			}
			else if (ResponseFormatter.cZ("sys_tables", model.aeh))
			{
				schema = TablesSchema();
			}
			else if (ResponseFormatter.cZ("sys_views", model.aeh))
			{
				schema = ViewsSchema();
			}
			else if (ResponseFormatter.cZ("sys_tablecolumns", model.aeh) || ResponseFormatter.cZ("sys_viewcolumns", model.aeh))
			{
				// Column listings for tables and for views share one schema.
				schema = TableColumnsSchema();
			}
			else if (ResponseFormatter.cZ("sys_keycolumns", model.aeh))
			{
				schema = KeyColumnsSchema();
			}
			else
			{
				// For any other table name, its columns are read back through FetchRows as a
				// sys_tablecolumns query; single quotes in the name are doubled so the whole name
				// stays inside one SQL string literal.
				QueryCommand columnsQuery = QueryCommand.q("Select * from sys_tablecolumns WHERE TableName='" + model.aeh.Replace("'", "''") + "'");
				schema = this.FetchRows(columnsQuery.o(), null);
			}

			// The schema is stored under the lower-cased table name, so a name such as "Orders" is
			// keyed as "orders".
			schemas.cV(model.aeh.ToLowerInvariant(), schema);

			return new CachedResult((List<MelmeTro.RSBItem>)rows, schemas, (QueryModel)model, this.connector);
		}

		public static ObjectList<MelmeTro.RSBItem> TablesSchema()
		{
			ObjectList<MelmeTro.RSBItem> columns = new ObjectList<MelmeTro.RSBItem>();
			int ordinal = 0;

			columns.Add(ColumnHelpers.b("sys_tables", ColumnHelpers.Hk, ordinal++, "string", true, true));
			columns.Add(ColumnHelpers.b("sys_tables", ColumnHelpers.Fb, ordinal++, "string", false, true));
			columns.Add(ColumnHelpers.b("sys_tables", ColumnHelpers.HZ, ordinal++, "string", false, true));
			columns.Add(ColumnHelpers.b("sys_tables", ColumnHelpers.Fc, ordinal++, "string", false, true));
			columns.Add(ColumnHelpers.b("sys_tables", ColumnHelpers.FH, ordinal++, "string", false, true));

			return columns;
		}

		public static ObjectList<MelmeTro.RSBItem> ViewsSchema()
		{
			ObjectList<MelmeTro.RSBItem> columns = new ObjectList<MelmeTro.RSBItem>();
			int ordinal = 0;

			columns.Add(ColumnHelpers.b("sys_views", ColumnHelpers.Hk, ordinal++, "string", true, true));
			columns.Add(ColumnHelpers.b("sys_views", ColumnHelpers.Fb, ordinal++, "string", false, true));
			columns.Add(ColumnHelpers.b("sys_views", ColumnHelpers.HZ, ordinal++, "string", false, true));
			columns.Add(ColumnHelpers.b("sys_views", ColumnHelpers.Fc, ordinal++, "string", false, true));
			columns.Add(ColumnHelpers.b("sys_views", ColumnHelpers.FH, ordinal++, "string", false, true));

			return columns;
		}

		public static ObjectList<MelmeTro.RSBItem> TableColumnsSchema()
		{
			// Each name is paired by position with the entry at the same index in
			// ColumnHelpers.acf, so acf needs at least as many entries as this 30-name array.
			string[] names = new string[]
			{
				ColumnHelpers.abx, ColumnHelpers.aby, ColumnHelpers.abz, ColumnHelpers.aca, ColumnHelpers.acb,
				ColumnHelpers.acc, ColumnHelpers.cq, ColumnHelpers.ca, ColumnHelpers.cw, ColumnHelpers.cE,
				ColumnHelpers.cV, ColumnHelpers.cu, ColumnHelpers.cS, ColumnHelpers.co, ColumnHelpers.cI,
				ColumnHelpers.cD, ColumnHelpers.cT, ColumnHelpers.cr, ColumnHelpers.cJ, ColumnHelpers.ck,
				ColumnHelpers.cZ, ColumnHelpers.Hb, ColumnHelpers.Hc, ColumnHelpers.HH, ColumnHelpers.HF,
				ColumnHelpers.Hm, ColumnHelpers.HG, ColumnHelpers.HP, ColumnHelpers.acd, ColumnHelpers.abo
			};

			ObjectList<MelmeTro.RSBItem> columns = new ObjectList<MelmeTro.RSBItem>();

			for (int index = 0; index < names.Length; index++)
			{
				string dataType = BehaviorMapper.m(ColumnHelpers.acf[index]);
				// Unlike the other schemas, ordinals here start at 1: index 0 gives ordinal 1 and
				// is the only column whose fifth argument is true.
				columns.Add(ColumnHelpers.b("sys_tablecolumns", names[index], index + 1, dataType, index == 0, true));
			}

			return columns;
		}

		public static ObjectList<MelmeTro.RSBItem> KeyColumnsSchema()
		{
			ObjectList<MelmeTro.RSBItem> columns = new ObjectList<MelmeTro.RSBItem>();
			int ordinal = 0;

			// No column in this schema passes true as the fifth argument.
			columns.Add(ColumnHelpers.b("sys_keycolumns", ColumnHelpers.acb, ordinal++, "string", false, true));
			columns.Add(ColumnHelpers.b("sys_keycolumns", ColumnHelpers.aby, ordinal++, "string", false, true));
			columns.Add(ColumnHelpers.b("sys_keycolumns", ColumnHelpers.co, ordinal++, "boolean", false, true));
			columns.Add(ColumnHelpers.b("sys_keycolumns", ColumnHelpers.Hy, ordinal++, "boolean", false, true));
			columns.Add(ColumnHelpers.b("sys_keycolumns", ColumnHelpers.Hq, ordinal++, "string", false, true));
			columns.Add(ColumnHelpers.b("sys_keycolumns", ColumnHelpers.Ha, ordinal++, "string", false, true));

			return columns;
		}

		#endregion

		#region Private methods

		private ObjectList<MelmeTro.RSBItem> FetchRows(SourceModel model, ObjectList<QueryParameter> parameters)
		{
			string filter = null;
			ObjectList<MelmeTro.RSBItem> result = null;

			// Procedure tables take their filter from the Fl column; all other tables try HZ
			// first.
			bool isProcedureTable = ResponseFormatter.cZ(model.aeh, "sys_procedures") || ResponseFormatter.cZ(model.aeh, "sys_procedureparameters");

			if (isProcedureTable == true) filter = this.ResolveFilterValue(model, ColumnHelpers.Fl, parameters);
			else
			{
				filter = this.ResolveFilterValue(model, ColumnHelpers.HZ, parameters);
				// An HZ filter that is null or empty falls back to the HV column, so a query that
				// filters only on HV still narrows the lookup.
				if (filter == null || filter.Length <= 0) filter = this.ResolveFilterValue(model, ColumnHelpers.HV, parameters);
			}

			if (ResponseFormatter.cZ("sys_procedures", model.aeh))
			{
				result = this.connector.cm(filter);
			}
			else if (ResponseFormatter.cZ("sys_procedureparameters", model.aeh))
			{
				result = this.GetProcedureParameters(filter);
			}
			else if (ResponseFormatter.cZ("sys_tables", model.aeh))
			{
				result = this.connector.u(filter);
			}
			else if (ResponseFormatter.cZ("sys_views", model.aeh))
			{
				result = this.connector.V(filter);
			}
			else if (ResponseFormatter.cZ("sys_tablecolumns", model.aeh))
			{
				result = this.GetTableColumns(filter);
			}
			else if (ResponseFormatter.cZ("sys_viewcolumns", model.aeh))
			{
				result = this.GetViewColumns(filter);
			}
			else if (ResponseFormatter.cZ("sys_keycolumns", model.aeh))
			{
				result = this.GetKeyColumns(filter);
			}
			else
			{
				// Names without a matching lookup get an empty list rather than null.
				result = new ObjectList<MelmeTro.RSBItem>();
			}

			return result;
		}

		private string ResolveFilterValue(SourceModel model, string column, ObjectList<QueryParameter> parameters)
		{
			ParameterDefinition criterion = BehaviorMapper.b(model.aei, column);
			string result;

			// With no criterion on this column the filter is null, and the callers then list every
			// table, view or procedure.
			if (criterion == null) result = null;
			else if (criterion.u() == true)
			{
				// When u() is true, afo is treated as a parameter name and its value is read from
				// the bound parameters.
				QueryParameter parameter = BehaviorMapper.c(parameters, criterion.afo);

				if (parameter == null)
					throw ErrorFactory.b(400, "Parameter " + criterion.afo + " was not found in the parameter collection.");

				result = StringUtil.cT(parameter.aap);
			}
			else
				result = criterion.afo;

			return result;
		}

		private ObjectList<MelmeTro.RSBItem> GetTableColumns(string tableName)
		{
			// A null name becomes an empty string before it is passed to ColumnHelpers.P and
			// connector.u.
			tableName = tableName == null ? "" : tableName;

			string name = ColumnHelpers.P(tableName);

			// A non-empty name from P is looked up directly; anything else takes the loop below,
			// which collects the columns of each listed table.
			if (name != null && name.Equals("") == false)
				return this.connector.I(name, LookupMode.Default);

			ObjectList<MelmeTro.RSBItem> tables = this.connector.u(tableName);
			ObjectList<MelmeTro.RSBItem> result = new ObjectList<MelmeTro.RSBItem>();

			for (int i = 0; i < tables.Hc(); i++)
			{
				string current = tables.cP(i).GetAttr("TableName");
				// Each listed table name is passed back into this method, and its columns are
				// added to the result in the order the tables are listed.
				ObjectList<MelmeTro.RSBItem> columns = this.GetTableColumns(current);
				this.AppendItems(columns, result);
			}

			return result;
		}

		private ObjectList<MelmeTro.RSBItem> GetViewColumns(string viewName)
		{
			string name = ColumnHelpers.P(viewName == null ? "" : viewName);

			// Same pattern as GetTableColumns: a non-empty name is looked up directly, otherwise
			// columns are gathered for every view that V returns.
			if (StringUtil.Hb(name) == false)
				return this.connector.I(name, LookupMode.Default);

			ObjectList<MelmeTro.RSBItem> views = this.connector.V(viewName);
			ObjectList<MelmeTro.RSBItem> result = new ObjectList<MelmeTro.RSBItem>();

			for (int i = 0; i < views.Hc(); i++)
			{
				string current = views.cP(i).GetAttr("TableName");
				ObjectList<MelmeTro.RSBItem> columns = this.GetViewColumns(current);
				this.AppendItems(columns, result);
			}

			return result;
		}

		private ObjectList<MelmeTro.RSBItem> GetKeyColumns(string tableName)
		{
			tableName = tableName == null ? "" : tableName;

			string name = ColumnHelpers.P(tableName);

			// A non-empty name reads its key columns directly through D; otherwise the keys of
			// every table returned by connector.u are gathered.
			if (name != null && name.Equals("") == false)
				return this.connector.D(name, LookupMode.Default);

			ObjectList<MelmeTro.RSBItem> tables = this.connector.u(tableName);
			ObjectList<MelmeTro.RSBItem> result = new ObjectList<MelmeTro.RSBItem>();

			for (int i = 0; i < tables.Hc(); i++)
			{
				string current = tables.cP(i).GetAttr("TableName");
				ObjectList<MelmeTro.RSBItem> columns = this.GetKeyColumns(current);
				this.AppendItems(columns, result);
			}

			return result;
		}

		private ObjectList<MelmeTro.RSBItem> GetProcedureParameters(string procedureName)
		{
			ObjectList<MelmeTro.RSBItem> result;
			int i;

			// A null or empty name means all procedures: they are listed first and their
			// parameters gathered one procedure at a time.
			if (procedureName != null && procedureName.Equals("") == false)
			{
				result = this.connector.cG(procedureName);
			}
			else
			{
				ObjectList<MelmeTro.RSBItem> procedures = this.connector.cm(procedureName);
				ObjectList<MelmeTro.RSBItem> collected = new ObjectList<MelmeTro.RSBItem>();

				for (i = 0; i < procedures.Hc(); i++)
				{
					// Each procedure's parameters are read using that procedure's Fl attribute as
					// the name.
					ObjectList<MelmeTro.RSBItem> procedureParameters = this.connector.cG(procedures.cP(i).GetAttr(ColumnHelpers.Fl));
					this.AppendItems(procedureParameters, collected);
				}

				result = collected;
			}

			return result;
		}

		private void AppendItems(ObjectList<MelmeTro.RSBItem> source, ObjectList<MelmeTro.RSBItem> target)
		{
			// Appends the source items to the end of target in order, leaving items already in
			// target untouched.
			for (int i = 0; i < source.Hc(); i++)
			{
				target.Add(source.cP(i));
			}
		}

		#endregion
	}
}
