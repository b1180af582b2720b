using System;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Globalization;

namespace QuadeRix
{
	/// <exclude />
[ToolboxItem(false)]
internal class SqliteCommand : DbCommand,ICloneable
{
	private RowKeyword.RowUpdateInfo commandParameters;
	private Boolean prepared;
	private int _commandTimeout;
	private CommandType _commandType;
	private FallbackConnection _connection;

	#region Constructor

	public SqliteCommand()
	{
		commandParameters = new RowKeyword.RowUpdateInfo();
		prepared = false;
        commandParameters.IsDirty = true;
        commandParameters.Text = "";
	}
	
	public SqliteCommand(String query)
    {
        commandParameters = new RowKeyword.RowUpdateInfo();
		prepared = false;
        commandParameters.IsDirty = true;
        commandParameters.Text = query;
	}
      
	public SqliteCommand(String v0, FallbackConnection connection)
	{
        commandParameters = new RowKeyword.RowUpdateInfo();
		prepared = false;
        commandParameters.IsDirty = true;
        commandParameters.Text = v0;
		_connection = connection;
	}

	public SqliteCommand(String v1, FallbackConnection connection, WJM transaction)
	{
        commandParameters = new RowKeyword.RowUpdateInfo();
		prepared = false;
        commandParameters.IsDirty = true;
        commandParameters.Text = v1;
		_connection = connection;
		commandParameters.N = transaction;
	}

	#endregion

	#region Properties
	 
	public override String CommandText 
	{
		get { return commandParameters.Text; } 
		// Changing the text clears the prepared flag, so Prepare sets it again on the next call.
		set { commandParameters.Text = value; prepared = false; }
	}
	
	public override int CommandTimeout 
	{
		get { return _commandTimeout; } 
		set { _commandTimeout = value; }
	}
	
	public override CommandType CommandType 
	{
		get { return _commandType; } 
		set { _commandType = value; }
	}

	protected override DbConnection DbConnection 
	{
		get { return _connection; } 
		set { _connection = (FallbackConnection) value; }
	}

	public new FallbackConnection Connection 
	{
		get { return _connection; } 
		set { _connection = value; }
	}

	/// <summary>
	/// The collection is created on first access, so BindParameters can treat a null collection as
	/// having no parameters.
	/// </summary>
	public new RegistryValueGetter Parameters 
	{
		get { if (commandParameters.y == null) { commandParameters.y = new RegistryValueGetter(); } return (RegistryValueGetter) commandParameters.y; }
	}
		
	protected override System.Data.Common.DbParameterCollection DbParameterCollection 
	{
		get { return Parameters; }
	}

	protected override DbTransaction DbTransaction 
	{
		get { return commandParameters.N; } 
		set { commandParameters.N = (WJM) value; }
	}

	/// <summary>
	/// DesignTimeVisible is stored in the same IsDirty field that the constructors set to true.
	/// </summary>
	public override Boolean DesignTimeVisible 
	{
		get { return commandParameters.IsDirty; } 
		set { commandParameters.IsDirty = value; }
	}

	public override UpdateRowSource UpdatedRowSource 
	{
		get { return commandParameters.Source; } 
		set { commandParameters.Source = value; }
	}
	#endregion

	#region Methods

	internal int GetChangeCount()
      {
		return WHC.Ug(_connection.G);
      }

	/// <summary>
	/// Native parameter indexes start at 1, so positional lookup uses i - 1. When parameters exist,
	/// each placeholder must have a matching entry; a missing one throws here. A null Value and
	/// DBNull both bind as NULL. Enums are reduced to their underlying type first, so the later
	/// IsEnum branch only catches what was not already matched.
	/// </summary>
	private void BindParameters(WHC.aqh stmt)
      {
		Int32 nParms;
		String parameterName;
      PlaceholderParameter parameter;
      Type type;
      ErrorCode res;
      String v0;
      DateTime v3;
		if (commandParameters.y == null) { return; }

		if (commandParameters.y.Count == 0) { return; }

		nParms = WHC.ox(stmt);
		for (Int32 i = 1; i <= nParms; i ++)
		{
			parameterName = WHC.Qw(stmt, i);
         parameter = null;
         if (!ReadOnlyItemException.ParseBool<String>(parameterName, 398, 472))
            parameter = commandParameters.y[parameterName] as PlaceholderParameter;
         else
            parameter = commandParameters.y[i - 1] as PlaceholderParameter;

         if (parameter.Value == null)
         {
            WHC.Qc(stmt, i);
            continue;
         }

         type = parameter.Value.GetType();
         if (type.IsEnum)
            type = Enum.GetUnderlyingType(type);

         if (type == typeof(String))
            res = (ErrorCode)WHC.It(stmt, i, (String)parameter.Value, -1, null);
         else if (type == typeof(DBNull))
            res = (ErrorCode)WHC.Qc(stmt, i);
         else if (type == typeof(Boolean))
            res = (ErrorCode)WHC.nB(stmt, i, ((Boolean)parameter.Value) ? 1 : 0);
         else if (type == typeof(Byte))
            res = (ErrorCode)WHC.nB(stmt, i, (Int32)(Byte)parameter.Value);
         else if (type == typeof(Char))
            res = (ErrorCode)WHC.nB(stmt, i, (Int32)(Char)parameter.Value);
         else if (type.IsEnum)
            res = (ErrorCode)WHC.nB(stmt, i, (Int32)parameter.Value);
         else if (type == typeof(Int16))
            res = (ErrorCode)WHC.nB(stmt, i, (Int32)(Int16)parameter.Value);
         else if (type == typeof(Int32))
            res = (ErrorCode)WHC.nB(stmt, i, (Int32)parameter.Value);
         else if (type == typeof(SByte))
            res = (ErrorCode)WHC.nB(stmt, i, (Int32)(SByte)parameter.Value);
         else if (type == typeof(UInt16))
            res = (ErrorCode)WHC.nB(stmt, i, (Int32)(UInt16)parameter.Value);
         else if (type == typeof(DateTime))
         {
            v3 = (DateTime)parameter.Value;
            // DateTime is stored as invariant text with milliseconds, for example 2001-02-03
            // 04:05:06.007, so values sort as strings; the kind and any sub-millisecond ticks are
            // lost.
            res = (ErrorCode)WHC.It(stmt, i, v3.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), -1, null);
         }
         else if (type == typeof(Decimal))
         {
            // Decimal goes as invariant text to keep its full precision, which a double would not.
            v0 = ((Decimal)parameter.Value).ToString(CultureInfo.InvariantCulture);
            res = (ErrorCode)WHC.It(stmt, i, v0, v0.Length, null);
         }
         else if (type == typeof(Double))
            res = (ErrorCode)WHC.nr(stmt, i, (Double)parameter.Value);
         else if (type == typeof(Single))
            res = (ErrorCode)WHC.nr(stmt, i, (Double)(Single)parameter.Value);
         else if (type.Equals(typeof(UInt32)))
            res = (ErrorCode)WHC.nt(stmt, i, (Int64)(UInt32)parameter.Value);
         else if (type.Equals(typeof(Int64)))
            res = (ErrorCode)WHC.nt(stmt, i, (Int64)parameter.Value);
         else if (type.Equals(typeof(Byte[])))
            res = (ErrorCode)WHC.II(stmt, i, (Byte[])parameter.Value, ((Byte[])parameter.Value).Length, null);
         else if (type.Equals(typeof(Guid)))
            res = (ErrorCode)WHC.It(stmt, i, parameter.Value.ToString(), parameter.Value.ToString().Length, null);
         else
            throw new ApplicationException("Unkown Parameter Type");

         if (res != ErrorCode.Code0)
            throw new ApplicationException("Sqlite error in bind " + res);
		}
	}

	/// <summary>
	/// PrepareSql compiles the first statement of query and sets tail to the text that is left
	/// over, which drives the loop in ExecuteStatement.
	/// </summary>
	private void PrepareSql(String query, ref String tail, ref WHC.aqh stmt)
      {
        ErrorCode rc = (ErrorCode)WHC.tf(_connection.G, query, query.Length, ref stmt, ref tail);
         if (rc != ErrorCode.Code0)
            throw new BusConnection8(_connection.G.mau, GetLastError());
	}

	private void StepStatement(WHC.aqh stmt)
	{
		Int32 columnCount;
		IntPtr first, second;
		Step(stmt, out columnCount, out first, out second);
	}

	/// <summary>
	/// Returns true only for Code27. Code1 and Code19 throw with the last error text; Code5 and
	/// Code21 throw after the column count has been read.
	/// </summary>
	internal Boolean Step(WHC.aqh stmt, out Int32 columnCount, out IntPtr first, out IntPtr second)
	{
		ErrorCode rc = (ErrorCode)WHC.of(stmt);
		if (rc == ErrorCode.Code1 || rc == ErrorCode.Code19)
			throw new DefaultBusConnection(_connection.G.mau, TransferPump.ReplaceText<String, String, String>(GetLastError(), "\n", stmt.k, '\u01F0', '\u01FB'));
		first = IntPtr.Zero;
		second = IntPtr.Zero;
		columnCount = WHC.os(stmt);
		if (rc == ErrorCode.Code5)
			throw new WJd();
		if (rc == ErrorCode.Code21)
			throw new DefaultBusConnection();
		return rc == ErrorCode.Code27;
	}

	object System.ICloneable.Clone()
	{
		return new SqliteCommand(commandParameters.Text, _connection, commandParameters.N);
	}

	public override void Cancel()
	{
	}

	public override void Prepare()
	{
	if(prepared)return;
	prepared = true;
	}

	protected override DbParameter CreateDbParameter()
	{
        return new PlaceholderParameter();
	}

	public override Int32 ExecuteNonQuery()
	{
		Int32 n;
		ExecuteStatement(CommandBehavior.Default, false, out n);
		return n;
	}

	public override Object ExecuteScalar()
	{
		WHY rdr = ExecuteDefaultReader();
		if (rdr != null && rdr.Read())
		{
			Object v = rdr[0];
         rdr.Close();
			return v;
		}
		else
			return null;
	}

	/// <summary>
	/// the returned data reader must be disposed of
	/// </summary>
	public WHY ExecuteRecordReader(CommandBehavior behavior)
	{
		Int32 n; // dummy variable, value not used;

		return ExecuteStatement(behavior, true, out n);
	}

	public WHY ExecuteDefaultReader()
	{
		return ExecuteRecordReader(CommandBehavior.Default);
	}

	protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
	{
		return ExecuteRecordReader(behavior);
	}

	/// <summary>
	/// Runs each statement in the text in turn. Only the last one can return a reader, and n holds
	/// the change count of the last statement only. When results are wanted, the reader is returned
	/// from inside the loop and takes over the last statement, yet the finally block still
	/// finalizes that statement and releases the connection. In every other case the method returns
	/// null.
	/// </summary>
	public WHY ExecuteStatement(CommandBehavior behavior, Boolean want_results, out Int32 n)
      {
		RoutingFileService.PrepareCommand<DbCommand>(this, 992, 957);

		// trim any whitespaces from the query
		String q = commandParameters.Text.Trim();
		String tail = commandParameters.Text.Trim();
		WHC.aqh stmt;
		Boolean last;
		WHY reader;

		// F and m pair up around the whole run; m is in a finally block so that a failing
		// statement still releases the connection.
		_connection.F();
		n = 0;
		
		try
		{
			// Loop until we reach the last query in the query string
			while (true)
			{
				stmt = null;
				q = tail;

				PrepareSql(q, ref tail, ref stmt);
				if (stmt == null)
					throw new Exception();

				// An empty tail marks the last statement, which ends the loop after this pass.
				last = tail.Length == 0;

				try
				{
					// Parameters are bound only in connection state 3; in any other state the
					// statements run unbound.
					if (_connection.s == 3)
					{
						BindParameters(stmt);
					}

					if (last && want_results)
					{
						return new WHY(this, stmt, _connection.s);
					}

					StepStatement(stmt);

					if (last)
						n = GetChangeCount();
				}
				finally
				{
					// Each statement is finalized even if binding or stepping throws, so native
					// handles do not build up across the loop.
					WHC.To(stmt);
				}

				if (last)
					break;
			}

			reader = null;
		}
		finally
		{
			_connection.m();
		}

		return reader;
		}

		public int GetPendingCount()
		{
			return this._connection.M;
		}

		public string GetExpandedSql()
		{
			return (string)WHC.wk(_connection.G);
		}

		private String GetLastError()
		{
			return (String)WHC.wk(_connection.G);
		}

		internal static Boolean TryParseDateTime<T0, T1>(T0 myString, String[] myDateTimeFormats, T1 myIFormatProvider, DateTimeStyles myDateTimeStyles, ref DateTime myDateTimeRef, short key1, short key2) where T0 : class where T1 : System.IFormatProvider
		{
			return DateTime.TryParseExact((String)(Object)myString, myDateTimeFormats, myIFormatProvider, myDateTimeStyles, out myDateTimeRef);
		}
		#endregion
	}
}
