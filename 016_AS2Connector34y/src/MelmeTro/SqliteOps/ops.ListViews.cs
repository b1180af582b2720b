/*
 * Defines four SQLite operations that each implement RSBOperation: Info concatenates text pieces
 * that describe the operation, and Exec does the work. Every Exec reads the database URL, driver,
 * user and password from the context and builds a NativeDal with them. It then applies whatever
 * settings that operation needs and finishes with one data call: Select, SelectRows or Update.
 * Init is always called straight after construction, before any setter or data call, and the data
 * call always comes last.
 */
namespace MelmeTro.SqliteOps
{
	using MelmeTro;
	using AS2Connector30K;
	

	public class ListViews : SqliteDbBase, RSBOperation
	{
		public string Info()
		{
			// The pieces are joined in a fixed order: description, common header, connection,
			// attribute and output text, then footer. The other Info methods follow the same
			// pattern with more input and result pieces in between.
			return string.Concat(OpText.ListViewsDesc, OpText.CommonHeader, DescribeConnection(AttrKind.First, AttrKind.Second, false, false), DescribeAttribute(AttrKind.Text, AttrKind.Number, ""), DescribeOutput(AttrKind.Text, OpText.ViewNameOutput, OpText.ViewNameOutputDesc),  OpText.InfoFooter);
		}


		public void Exec(RSBContext ctx)
		{
			

			string sqliteDbUrl = GetSqliteDbUrl(ctx);


			INativeDal nativeDal = new NativeDal(4);
			nativeDal.Init(GetDriver(ctx), sqliteDbUrl, GetUser(ctx), GetPassword(ctx));

			// Unlike the other operations, no settings are applied before this call. A named
			// query, "QueryViews", is run with a five-element argument array: three nulls, a
			// one-element string array holding "VIEW", and the string "View".
			nativeDal.Select(ctx, "QueryViews", new object[] { null, null, null, new string[] { "VIEW" }, "View" });
		}
	}
	

    public class Query : SqliteDbBase, RSBOperation
	{
		public string Info()
		{
			return string.Concat(OpText.QueryDesc, OpText.CommonHeader, DescribeConnection(AttrKind.First, AttrKind.Second, false, false), OpText.QueryInput, OpText.CommandTimeoutInput, OpText.MaxRowsInput, OpText.ParamNameInput, OpText.ParamValueInput, OpText.ParamTypeInput, OpText.OffsetInput, DescribeParams(AttrKind.Input, AttrKind.Optional), DescribeAttribute(AttrKind.Text, AttrKind.Number, ""), DescribeResult(AttrKind.Text, OpText.ColumnNameOutput), DescribeResult(AttrKind.Third, OpText.ColumnValueOutput),  OpText.InfoFooter);
		}


		public void Exec(RSBContext ctx)
		{
			string sqliteDbUrl = GetSqliteDbUrl(ctx);

			INativeDal nativeDal = new NativeDal(4);
			nativeDal.Init(GetDriver(ctx), sqliteDbUrl, GetUser(ctx), GetPassword(ctx));
			// These setters all run after Init and before the parameters are bound.
			nativeDal.SetListenActive(GetListenActive(ctx));
			nativeDal.SetMaxRows(GetMaxRows(ctx));
			nativeDal.SetOffset(GetOffset(ctx));
			nativeDal.SetPageSize(GetPageSize(ctx));
			nativeDal.SetDb(GetDb(ctx));


			// optional param name /value paire
			string[] parameterNames = GetParamNames(ctx);
			string[] parameterValues = GetParamValues(ctx);

			// check param
			if (parameterNames.Length != parameterValues.Length)
			{
				throw new OpException("The number of param name and values are not match.");
			}

			// The types array may be shorter than the values. Values beyond its end are bound
			// without a type.
			int[] iTypes = GetParamTypes(ctx, 4);

			// set params with/out type
			for (int i = 0; i < parameterValues.Length; i++)
			{
				string name = null;
				if (i < parameterNames.Length)
				{
					name = parameterNames[i];
				}

				string val = parameterValues[i];

				// Suppose there are three values and two types. Values 0 and 1 are converted
				// through convertParamValue with their type and bound with it, while value 2 is
				// bound as its raw string.
				if (i < iTypes.Length)
				{
					int type =  iTypes[i];
					object tObj = nativeDal.convertParamValue(ctx, val, type);
					nativeDal.SetParam(name, tObj, type);
				}
				else
				{
					nativeDal.SetParam(name, val);
				}

			}

			// The query text runs only after every parameter has been bound.
			nativeDal.SelectRows(ctx, GetQuery(ctx));
		}
	}



	public class SelectRow : SqliteDbBase, RSBOperation
	{
		public string Info()
		{
			return string.Concat(OpText.SelectRowDesc, OpText.CommonHeader, DescribeConnection(AttrKind.First, AttrKind.Second, false, false), OpText.TableInput, OpText.ColumnsInput, OpText.CommandTimeoutInput, OpText.KeyColumnInput, OpText.MaxRowsInput, OpText.KeyValueInput, OpText.OrderByInput, OpText.WhereInput, OpText.OffsetInput, DescribeAttribute(AttrKind.Text, AttrKind.Number, ""), DescribeResult(AttrKind.Text, OpText.ColumnNameOutput), DescribeResult(AttrKind.Third, OpText.ColumnValueOutput),  OpText.InfoFooter);
		}



		public void Exec(RSBContext ctx)
		{
			string sqliteDbUrl = GetSqliteDbUrl(ctx);


			INativeDal nativeDal = new NativeDal(4);
			nativeDal.Init(GetDriver(ctx), sqliteDbUrl, GetUser(ctx), GetPassword(ctx));
			nativeDal.SetListenActive(GetListenActive(ctx));
			nativeDal.SetCommandTimeout(GetCommandTimeout(ctx));
			nativeDal.SetMaxRows(GetMaxRows(ctx));
			nativeDal.SetOffset(GetOffset(ctx));

			// The table and column list are set here, with null passed as the third argument.
			nativeDal.SetTable(GetTable(ctx), GetColumns(ctx), null);
			nativeDal.SetDb(GetDb(ctx));
			nativeDal.SetPageSize(0);

			// Key columns, key values and output columns are read from the context and passed to
			// the select.
			nativeDal.Select(ctx, GetKeyColumns(ctx), GetKeyValues(ctx), GetOutputColumns(ctx));

		}
	}

	public class UpdateRow : SqliteDbBase, RSBOperation
	{
		public string Info()
		{
			return string.Concat(OpText.UpdateRowDesc, OpText.CommonHeader, DescribeConnection(AttrKind.First, AttrKind.Second, false, false), OpText.TableInput, OpText.ColumnValueInput, OpText.CommandTimeoutInput, OpText.KeyColumnInput, OpText.KeyValueInput, DescribeColumns(AttrKind.Input, AttrKind.Optional), DescribeAttribute(AttrKind.Text, AttrKind.Number, ""), DescribeOutput(AttrKind.Text, OpText.AffectedRowsOutput, OpText.AffectedRowsOutputDesc), DescribeOutput(AttrKind.Text, OpText.KeyOutput, OpText.KeyOutputDesc),  OpText.InfoFooter);
		}

		

		public void Exec(RSBContext ctx)
		{
			string sqliteDbUrl = GetSqliteDbUrl(ctx);


			INativeDal nativeDal = new NativeDal(4);
			nativeDal.Init(GetDriver(ctx), sqliteDbUrl, GetUser(ctx), GetPassword(ctx));
			nativeDal.SetListenActive(GetListenActive(ctx));
			nativeDal.SetCommandTimeout(GetCommandTimeout(ctx));

			// The update table and the column types are set before Update is called.
			nativeDal.SetUpdateTable(GetTable(ctx), GetColumnTypes(4, ctx));

			// Key columns, new column values and the flag read at index 0 of the context are
			// passed together.
			nativeDal.Update(ctx, GetKeyColumns(ctx), GetColumnValues(ctx), GetFlag(0, ctx));

		}
	}
}
