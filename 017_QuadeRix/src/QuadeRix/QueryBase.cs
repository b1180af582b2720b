/*
 * Builds and runs SQL on a connection supplied by a subclass and turns the results into output
 * items and attributes on an RSBContext. The execution methods copy the stored connection values
 * onto the connection and call PrepareCommand to set text, kind and transaction on the shared
 * command. They then execute and usually release the connection afterwards through
 * ReleaseConnection or CloseConnection. The table helpers generate INSERT, UPDATE, DELETE and
 * SELECT text from the input, where and output records and queue one parameter per value.
 * Transactions live in a static table keyed by id and shared by every instance, and setting a
 * transaction id makes later commands run on that transaction's connection.
 */
using System;
using System.Data;
using System.Data.Common;
using MelmeTro.DatabaseOps;
using MelmeTro.help.mft;
using MelmeTro.RnifportOps;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Subclasses supply the connection through CreateConnection and the output tag and prefix.
	/// They may override the execution methods, the default parameter type and size values and
	/// ExecuteProcedureCore.
	/// </summary>
	abstract public class QueryBase
	{
		public const int Unspecified = -1;

		public const int None = 0;

		public const int Enabled = 1;

		public const int Pending = 2;

		/// <summary>
		/// Operators accepted by IsAllowedOperator for where conditions taken from the default
		/// record; input is trimmed and upper-cased before the exact comparison against this list.
		/// </summary>
		private static readonly string[] AllowedOperators = new string[] { "=", "<>", "!=", "<", ">", "<=", ">=", "LIKE", "NOT LIKE", "IN", "NOT IN", "IS", "IS NOT" };

		/// <summary>
		/// Despite its name, ParameterPlaceholder uses this as the prefix put before generated
		/// parameter names; when it is null or empty every placeholder is '?'. The constructor
		/// leaves it null.
		/// </summary>
		protected string QueryText;

		/// <summary>
		/// Created in the constructor; CommitOrRollback replaces it with the connection stored for
		/// the transaction being ended.
		/// </summary>
		private IConnectionSettings connection;

		/// <summary>
		/// Shared by all executions. Parameters accumulate on it until ReleaseConnection replaces
		/// it, and PrepareCommand swaps it for a command on the transaction's connection when a
		/// transaction id is set.
		/// </summary>
		protected internal DbCommandBase command;

		/// <summary>
		/// Holds the value stored as server by SetConnectionInfo and returned by GetServer.
		/// </summary>
		private string database;

		private string password;

		/// <summary>
		/// Starts at -1; PrepareCommand passes this value to command.SetTimeout.
		/// </summary>
		private int maxRows;

		/// <summary>
		/// Number of rows ReadResults skips at the start of each result set; it is read and written
		/// through GetTimestamp and SetTimestamp.
		/// </summary>
		private long skipCount;

		private bool outputEnabled;

		private ObjectTable inputRecord;

		private ObjectTable outputRecord;

		private ObjectTable whereRecord;

		/// <summary>
		/// Supplies the numbers in generated parameter names. It starts at 1 and is never reset, so
		/// names keep rising across calls on the same instance.
		/// </summary>
		private int parameterCounter;

		/// <summary>
		/// Defaults to 60 and is handed to each PendingTransaction to compute its expiry.
		/// </summary>
		private int timeout;

		/// <summary>
		/// Shared by every instance in the process and maps a transaction id to its
		/// PendingTransaction. An id begun on one instance can therefore be ended on another
		/// instance that has the same transaction id set.
		/// </summary>
		private static ObjectTable transactions = new ObjectTable();

		/// <summary>
		/// Checked before each new transaction is stored. Because the test is count greater than
		/// this value, a table holding 100 entries still accepts one more, and a begin at 101
		/// entries is rejected.
		/// </summary>
		private static int maxTransactions = 100;

		/// <summary>
		/// Holds most settings under field names that differ from their accessors. batchSize is the
		/// command type, maxBytes the row limit, isCompressed the first-only flag, isValidated the
		/// log flag, isEnabled auto-commit and headerInfo the default record. footerInfo is the
		/// quoter, receiverId the output path, fileName the transaction id, interchangeId the
		/// catalog and senderId the user.
		/// </summary>
		private EdiConnection2.ConnectionState2 state;

		abstract public string GetTag();

		abstract public string GetPrefix();

		abstract protected internal IConnectionSettings CreateConnection();

		/// <summary>
		/// Sets defaults, then creates the connection through GetConnection and the command from
		/// that connection. CreateConnection is abstract, so the subclass override runs before the
		/// subclass constructor body and must not rely on fields that body sets. mode is stored in
		/// state.retryCount.
		/// </summary>
		public QueryBase(int mode)
		{
			state = new EdiConnection2.ConnectionState2();
			QueryText = null;
			connection = null;
			command = null;
			state.batchSize = 0;
			maxRows = -1;
			skipCount = 0L;
			// With a row limit of 0, ReadResults pushes no rows when it is given a context; -1
			// removes the limit.
			state.maxBytes = 0;
			state.isCompressed = false;
			state.isValidated = false;
			outputEnabled = true;
			inputRecord = null;
			state.headerInfo = null;
			outputRecord = null;
			whereRecord = null;
			state.footerInfo = null;
			state.receiverId = null;
			parameterCounter = 1;
			state.fileName = null;
			timeout = 60;
			state.retryCount = mode;
			// Auto-commit starts on, so executions release the connection afterwards until
			// BeginTransaction2 turns it off.
			state.isEnabled = true;
			QueryText = null;
			// Every generated table and column name passes through this quoter, which starts with
			// quoting on.
			state.footerInfo = new NameEscaper();
			state.footerInfo.SetQuoting(true);
			connection = GetConnection();
			command = connection.CreateCommand();
		}

		public bool GetAutoCommit()
		{
			return state.isEnabled;
		}

		public void SetAutoCommit(bool value)
		{
			state.isEnabled = value;
		}

		public NameEscaper GetQuoter()
		{
			return state.footerInfo;
		}

		public void SetQuoter(NameEscaper quoter)
		{
			state.footerInfo = quoter;
		}

		public string GetQueryText()
		{
			return QueryText;
		}

		public string GetOutputPath()
		{
			return state.receiverId;
		}

		public void SetOutputPath(string path)
		{
			state.receiverId = path;
		}

		public ObjectTable GetInputRecord()
		{
			return inputRecord;
		}

		public ObjectTable GetOutputRecord()
		{
			return outputRecord;
		}

		public ObjectTable GetDefaultRecord()
		{
			return state.headerInfo;
		}

		public bool IsReady()
		{
			if (command != null) 
			{
				return command.HasReturnValue();
			}
			return false;
		}

		public void SetBufferedMode(bool value)
		{
			if (command != null) 
			{
				command.SetHasReturnValue(value);
			}
		}

		/// <summary>
		/// Returns 2 when no command exists, otherwise the command's GetValueSize().
		/// </summary>
		public int GetCommandState()
		{
			if (command != null) 
			{
				return command.GetValueSize();
			}
			return 2;
		}

		/// <summary>
		/// Forwards to command.SetValueSize and stores nothing when there is no command;
		/// PrepareCommand separately sets the command timeout from the maxRows field.
		/// </summary>
		public void SetCommandTimeout(int value)
		{
			if (command != null) 
			{
				command.SetValueSize(value);
			}
		}

		/// <summary>
		/// The defaults record is the operator table, which only SelectFromTable's where clause
		/// reads. The output record is the per-column type table read by BuildWhereClause.
		/// </summary>
		public void SetRecords(ObjectTable input, ObjectTable defaults, ObjectTable output)
		{
			inputRecord = input;
			outputRecord = output;
			state.headerInfo = defaults;
		}

		public void SetInputAndOutput(ObjectTable input, ObjectTable output)
		{
			SetRecords(input, null, output);
		}

		public ObjectTable GetWhereRecord()
		{
			return whereRecord;
		}

		public void SetWhereRecord(ObjectTable record)
		{
			whereRecord = record;
		}

		public string GetCatalog()
		{
			return state.interchangeId;
		}

		public string GetServer()
		{
			return database;
		}

		public string GetUser()
		{
			return state.senderId;
		}

		public string GetPassword()
		{
			return password;
		}

		/// <summary>
		/// Stores four values that ApplyConnectionInfo pushes onto the connection before each
		/// execution.
		/// </summary>
		public void SetConnectionInfo(string catalog, string server, string user, string userPassword)
		{
			state.interchangeId = catalog;
			database = server;
			state.senderId = user;
			password = userPassword;
		}

		public int GetCommandType()
		{
			return state.batchSize;
		}

		public void SetCommandType(int commandType)
		{
			state.batchSize = commandType;
		}

		public int GetMaxRows()
		{
			return maxRows;
		}

		public void SetMaxRows(int value)
		{
			maxRows = value;
		}

		public long GetTimestamp()
		{
			return skipCount;
		}

		public void SetTimestamp(long value)
		{
			skipCount = value;
		}

		public long GetStartRow()
		{
			return state.maxBytes;
		}

		public void SetStartRow(long value)
		{
			state.maxBytes = value;
		}

		public bool GetFirstOnly()
		{
			return state.isCompressed;
		}

		public void SetFirstOnly(bool value)
		{
			state.isCompressed = value;
		}

		public bool GetLogEnabled()
		{
			return state.isValidated;
		}

		public void SetLogEnabled(bool value)
		{
			state.isValidated = value;
		}

		public bool GetOutputEnabled()
		{
			return outputEnabled;
		}

		public void SetOutputEnabled(bool value)
		{
			outputEnabled = value;
		}

		public string GetTransactionId()
		{
			return state.fileName;
		}

		public void SetTransactionId(string transactionId)
		{
			state.fileName = transactionId;
		}

		public int GetTimeout()
		{
			return timeout;
		}

		public void SetTimeout(int value)
		{
			timeout = value;
		}

		/// <summary>
		/// Clears the parameters queued on the current command so that the next statement starts
		/// without them.
		/// </summary>
		public void ResetCommand()
		{
			command.ClearParameters();
		}

		/// <summary>
		/// Adds an input parameter with direction 1. Its type and size come from GetInputDirection
		/// and GetReturnDirection, which return 1 and -1 in this class.
		/// </summary>
		public void AddInputParameter(string name, object value)
		{
			AddParameterEntry(1, name, value, GetInputDirection(), GetReturnDirection());
		}

		public void AddTypedParameter(string name, object value, int type)
		{
			AddParameterEntry(1, name, value, type, GetReturnDirection());
		}

		public void AddParameter(string name, object value, int type, int size)
		{
			AddParameterEntry(1, name, value, type, size);
		}

		/// <summary>
		/// Output parameters go through AddOutParameter with direction 2 and a null value. Their
		/// type and size defaults come from GetOutputDirection and GetReturnDirection.
		/// </summary>
		public void AddOutputParameter(string name)
		{
			AddOutParameter(name, GetOutputDirection(), GetReturnDirection());
		}

		public void AddSizedParameter(string name, int type)
		{
			AddOutParameter(name, type, GetReturnDirection());
		}

		public void AddOutParameter(string name, int type, int size)
		{
			AddParameterEntry(2, name, null, type, size);
		}

		/// <summary>
		/// Wraps the arguments in a TypedValue and queues it on the current command; nothing is
		/// sent until a later execution call.
		/// </summary>
		public void AddParameterEntry(int direction, string name, object value, int type, int size)
		{
			TypedValue parameter = new TypedValue(direction, name, value, type, size);
			command.AddParameter(parameter);
		}

		public int GetParameterCount()
		{
			return command.GetParameterCount();
		}

		public TypedValue GetParameter(int index)
		{
			return command.GetParameter(index);
		}

		/// <summary>
		/// Runs the SQL with no parameters and pushes each result row as a numbered item.
		/// </summary>
		public void ExecuteStatement(RSBContext context, string itemName, string sql)
		{
			ExecuteSchemaQuery(context, itemName, sql, null, null);
		}

		/// <summary>
		/// Replaces a value that matches the marker text with the connection's schema; every other
		/// value passes through unchanged.
		/// </summary>
		private string ResolveCatalog(string value)
		{
			string result;
			if (TextHelper2.Matches(value, "@SolviTiaion.getConnectionCatalog()", 932, 915))
			{
				result = connection.GetSchema();
			}
			else
			{
				result = value;
			}
			return result;
		}

		/// <summary>
		/// Runs sql and turns each row into one context item named itemName plus ' #' and the
		/// 1-based row number, so the third row for 'tables' becomes 'tables #3'. Parameters are
		/// added only when both arrays are non-null and of equal length. Otherwise the statement
		/// runs without them and no error is raised.
		/// </summary>
		public void ExecuteSchemaQuery(RSBContext context, string itemName, string sql, string[] parameterNames, string[] parameterValues)
		{
			DataResult sp_Run = null;
			// GetConnection returns the existing connection; when the field is null it creates a
			// new connection without storing it.
			IConnectionSettings connectionSettings = GetConnection();
			try
			{
				ApplyConnectionInfo();
				PrepareCommand(connectionSettings, sql, 1);
				if (parameterNames != null && parameterValues != null && parameterNames.Length == parameterValues.Length)
				{
					for (int i = 0; i < parameterNames.Length; i++)
					{
						string text = ResolveCatalog(parameterValues[i]);
						AddTypedParameter(parameterNames[i], text, 1);
					}
				}
				sp_Run = command.ExecuteReader2();
				for (int rowNumber = 0; sp_Run.Read(); rowNumber++)
				{
					for (int j = 0; j < sp_Run.GetFieldCount(); j++)
					{
						// A failure while reading or outputting one column is swallowed, so the
						// remaining columns still reach the row's item.
						try
						{
							string text2;
							// Output names come from GetStringValue(j); a value matching
							// 'fakeschema' is renamed 'schema', and anything else is turned into a
							// safe identifier.
							if (TextHelper2.Matches(sp_Run.GetStringValue(j), "fakeschema", 171, 156))
							{
								text2 = "schema";
							}
							else
							{
								text2 = FileUtils.ToSafeIdentifier(sp_Run.GetStringValue(j));
							}
							string name = text2;
							string value = FormatValue(sp_Run.GetValue(j));
							context.SetOutput(name, value);
						}
						catch (Exception)
						{
						}
					}
					context.PushItem(itemName + " #" + (rowNumber + 1), null);
				}
				return;
			}
			catch (RSBException x)
			{
				// RSBException passes through unchanged. Database errors are rethrown as
				// BusException with their message, and other errors also gain the 'schemaquery: '
				// prefix.
				throw x;
			}
			catch (DbException x2)
			{
				throw new BusException(GetErrorMessage(x2));
			}
			catch (Exception x3)
			{
				throw new BusException("schemaquery: " + GetErrorMessage(x3));
			}
			finally
			{
				// Cleanup disposes the command without creating a new one. It then closes the
				// reader and, when auto-commit is on, the connection; errors in those last two
				// steps are swallowed.
				command.DisposeCommand();
				try
				{
					if (sp_Run != null)
					{
						sp_Run.Close();
					}
					if (state.isEnabled)
					{
						CloseConnection();
					}
				}
				catch (Exception)
				{
				}
			}
		}

		public DataResult QueryRecords(string sql)
		{
			return ExecuteAndOutput(null, sql);
		}

		/// <summary>
		/// Command type 0 always reads, type 2 reads when the encoded SQL matches 'select', and any
		/// other type runs ExecuteNonQuery. The non-query path returns a CompositeRecordSet that
		/// carries the affected-row count as its 'affectedrows' parameter. With a context and
		/// output enabled, it also reports that count as an item.
		/// </summary>
		public DataResult ExecuteAndOutput(RSBContext context, string sql)
		{
			if (GetCommandType() == 0 || (GetCommandType() == 2 && TextHelper2.Matches(TransferEventsBase.EncodeValue(sql, 'ǀ', 475), "select", 468, 492)))
			{
				return ExecuteReader(context, sql);
			}
			int rowCount = ExecuteNonQuery(context, sql);
			if (context != null && outputEnabled)
			{
				context.GetOutputItem().ClearAttrs(GetTag());
				context.SetOutput("affectedrows", MelmeTro.BeldeVio.Profile.ToStringOf(rowCount, "", 194, 207));
				context.PushItem("Excecuted the query successfully. ", MelmeTro.BeldeVio.Profile.ToStringOf("Affected records: ", rowCount, 452, 457));
			}
			DataResult opfQueryResults = new CompositeRecordSet();
			opfQueryResults.SetParameter("affectedrows", rowCount);
			return opfQueryResults;
		}

		public virtual DataResult Query(string sql)
		{
			return ExecuteReader(null, sql);
		}

		/// <summary>
		/// Verifies the SQL first when the context enforces parameterized queries. Database and RSB
		/// exceptions propagate unchanged; any other error becomes a BusException whose message
		/// includes the SQL text.
		/// </summary>
		public virtual DataResult ExecuteReader(RSBContext context, string sql)
		{
			if (IsParameterizedQueryEnforced(context))
			{
				VerifyParameterized(sql);
			}
			try
			{
				ApplyConnectionInfo();
				PrepareCommand(connection, sql, 1);
				// With a context, the rows are pushed to it and the reader is closed; without one,
				// the open reader is returned to the caller.
				return ReadResults(command, context);
			}
			catch (DbException x)
			{
				throw x;
			}
			catch (RSBException x2)
			{
				throw x2;
			}
			catch (Exception x3)
			{
				throw new BusException("query: " + sql + ": " + GetErrorMessage(x3));
			}
			finally
			{
				// Without a context the open reader goes back to the caller, so its connection
				// stays open until the next call on this instance releases it.
				if (context != null)
				{
					ReleaseConnection();
				}
			}
		}

		public virtual int ExecuteNonQueryOnly(string sql)
		{
			return ExecuteNonQuery(null, sql);
		}

		/// <summary>
		/// Uses the same checks and error handling as ExecuteReader and returns the count from
		/// ExecuteNonQuery2. The connection is released in every case because no reader outlives
		/// the call.
		/// </summary>
		public virtual int ExecuteNonQuery(RSBContext context, string sql)
		{
			if (IsParameterizedQueryEnforced(context))
			{
				VerifyParameterized(sql);
			}
			try
			{
				ApplyConnectionInfo();
				PrepareCommand(connection, sql, 1);
				return command.ExecuteNonQuery2();
			}
			catch (DbException x)
			{
				throw x;
			}
			catch (RSBException x2)
			{
				throw x2;
			}
			catch (Exception x3)
			{
				throw new BusException("query: " + sql + ": " + GetErrorMessage(x3));
			}
			finally
			{
				ReleaseConnection();
			}
		}

		public virtual void StartTransaction(string transactionId)
		{
			BeginTransaction2(null, transactionId);
		}

		/// <summary>
		/// Starts a transaction on this instance's connection and stores it in the shared table
		/// under the given id, or under an id from NewId when none is given. The id then becomes
		/// this instance's transaction id, and an id already in the table is rejected. Every
		/// failure, including the BusExceptions raised here, is rethrown with a 'beginTransaction:
		/// ' prefix.
		/// </summary>
		public virtual void BeginTransaction2(RSBContext context, string transactionId)
		{
			try
			{
				// Expired entries are rolled back and dropped first, so they do not count against
				// the limit.
				RemoveExpiredTransactions();
				string id = "";
				if (FileUtils.IsNullOrEmpty(transactionId))
				{
					id = NewId();
				}
				else
				{
					PendingTransaction existing = (PendingTransaction)transactions.Get(transactionId);
					if (existing != null)
					{
						throw new BusException("The transaction " + transactionId + " is exsited.");
					}
					id = transactionId;
				}
				// Auto-commit is turned off before the limit check, so a begin that fails at the
				// limit or later still leaves it off. While it is off, ReleaseConnection no longer
				// closes the connection after each statement.
				SetAutoCommit(false);
				if (transactions.CountEntries() > maxTransactions)
				{
					throw new BusException("db: the size of transactions has matched the max size (" + maxTransactions + "), please end some transactions and try again.");
				}
				// GetPort() acts as the open state here. A value of 0 causes the connection to be
				// opened, and the entry is stored only when the value is non-zero after
				// BeginTransaction.
				if (connection.GetPort() == 0)
				{
					ApplyConnectionInfo();
					connection.Open();
				}
				IDbTransaction val = connection.GetConnection().BeginTransaction();
				if (connection.GetPort() != 0)
				{
					transactions.Set(id, new PendingTransaction(connection, timeout, val));
					state.fileName = id;
					if (context != null && outputEnabled)
					{
						context.GetOutputItem().ClearAttrs(GetTag());
						context.SetOutput("transactionid", id);
						context.PushItem("Save the transaction successfully.", "The transaction id is " + id);
					}
					return;
				}
				// Reached when the connection reports GetPort() 0 after BeginTransaction; in that
				// case the transaction is not stored.
				throw new BusException("db: the connection has been closed before save the transaction status.");
			}
			catch (Exception x)
			{
				throw new BusException("beginTransaction: " + FileUtils.ExceptionMessage(x));
			}
		}

		public virtual void EndTransaction(bool commit)
		{
			CommitOrRollback(null, commit);
		}

		/// <summary>
		/// Ends the transaction named by this instance's transaction id. It takes the stored
		/// connection back, commits or rolls back, releases the connection, removes the entry and
		/// clears the id. If Commit or Rollback throws, the entry stays in the table and the id
		/// stays set until the entry expires. A missing entry raises an error without clearing the
		/// id.
		/// </summary>
		public virtual void CommitOrRollback(RSBContext context, bool commit)
		{
			PendingTransaction pending = (PendingTransaction)transactions.Get(state.fileName);
			if (pending != null)
			{
				connection = pending.GetConnectionHandle();
				try
				{
					if (commit)
					{
						pending.GetDbTransaction().Commit();
					}
					else
					{
						pending.GetDbTransaction().Rollback();
					}
				}
				catch (Exception x)
				{
					throw new BusException(FileUtils.ExceptionMessage(x));
				}
				finally
				{
					// ReleaseConnection closes only when auto-commit is on; after a begin on this
					// instance it is off, so the connection is not closed here.
					ReleaseConnection();
				}
				transactions.RemoveKey(state.fileName);
				if (context != null && outputEnabled)
				{
					context.GetOutputItem().ClearAttrs(GetTag());
					context.SetOutput("transactionid", state.fileName);
					context.PushItem("End the transaction successfully.", "The transaction id is " + state.fileName);
				}
			}
			else
			{
				throw new BusException("The connection in transaction " + state.fileName + " was not found.");
			}
			state.fileName = null;
			RemoveExpiredTransactions();
		}

		public DataResult RunCommand(string sql)
		{
			return ExecuteCommand(null, sql, 4);
		}

		public DataResult RunCommandWithType(string sql, int commandKind)
		{
			return ExecuteCommand(null, sql, commandKind);
		}

		public void ExecuteCommandNoResult(RSBContext context, string sql)
		{
			ExecuteCommand(context, sql, 4);
		}

		/// <summary>
		/// Works like ExecuteReader but takes the command kind from the caller and skips the
		/// parameterized-query check. RunCommand and ExecuteCommandNoResult use kind 4, which
		/// ReadResults handles with the 'sp:' outputs. The connection is released in every case,
		/// even when the reader is returned without a context.
		/// </summary>
		public DataResult ExecuteCommand(RSBContext context, string sql, int commandKind)
		{
			try
			{
				ApplyConnectionInfo();
				PrepareCommand(connection, sql, commandKind);
				return ReadResults(command, context);
			}
			catch (DbException x)
			{
				throw x;
			}
			catch (RSBException x2)
			{
				throw x2;
			}
			catch (Exception x3)
			{
				throw new BusException("query: " + sql + ": " + GetErrorMessage(x3));
			}
			finally
			{
				ReleaseConnection();
			}
		}

		/// <summary>
		/// Builds 'UPDATE table set col = placeholder, ...' from the values table, with a WHERE
		/// clause built from the input record. The where clause is built first, so its parameters
		/// take the lower numbers, but the SET parameters are queued first, which matches their
		/// position in the text when '?' placeholders are used. For example, input {id} and values
		/// {name, age}, with keys in that order, number id 1, name 2 and age 3. Before quoting,
		/// that gives 'set name = ?, age = ? WHERE id = ? ' and queue order 2, 3, 1.
		/// </summary>
		public int UpdateTable(RSBContext context, string tableName, ObjectTable values, ObjectTable types)
		{
			string whereClause = null;
			string parameterName = null;
			if (tableName == null)
			{
				throw new BusException("tableName can't be null.");
			}
			if (TextHelper2.Matches(tableName, "", 35, 20))
			{
				throw new BusException("tableName can't be empty.");
			}
			if (values == null)
			{
				throw new BusException("new:* can't be null.");
			}
			tableName = state.footerInfo.FormatIdentifier(tableName);
			UntypedList whereParameters = new UntypedList();
			whereClause = BuildWhereClause(inputRecord, whereRecord, null, whereParameters);
			TextBuilder assignments = new TextBuilder();
			ListCursor keys = (ListCursor)values.KeyList();
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				string column = key;
				// whereRecord doubles as a column alias table here: a key found in it is replaced
				// by the mapped column name, while the type lookup still uses the original key.
				if (whereRecord != null && SumXMinusY2Function.HashtableContainsKey(whereRecord, column, 89, '\u0002'))
				{
					column = (string)whereRecord.Get(column);
				}
				parameterName = NextParameterName();
				column = state.footerInfo.FormatValue(column);
				if (assignments.Length > 0)
				{
					assignments.Append(", ");
				}
				assignments.Append(column).Append(" = ").Append(ParameterPlaceholder(parameterName));
				// The type defaults to GetInputDirection() and can be overridden by an entry in
				// types. It decides whether ConvertValue turns the string into a date, file bytes
				// or plain text.
				int type = GetInputDirection();
				if (types != null && SumXMinusY2Function.HashtableContainsKey(types, key, 359, 'ļ'))
				{
					type = (int)pg_advintro_rst.LookupHashtableItem(types, key, '\u0017', 124);
				}
				AddTypedParameter(parameterName, ConvertField(context, values, key, type), type);
			}
			for (int i = 0; i < whereParameters.CountItems(); i++)
			{
				TypedValue parameter = (TypedValue)whereParameters.PeekAt(i);
				AddParameter(parameter.GetName(), parameter.GetValue(), parameter.GetSize(), parameter.GetOrdinal());
			}
			TextBuilder sql = new TextBuilder();
			sql.Append("UPDATE ").Append(tableName).Append(" set ");
			sql.Append(assignments);
			if (EncodeStream.GetStringLength(whereClause, 933, 914) > 0)
			{
				sql.Append(" WHERE ").Append(whereClause).Append(" ");
			}
			int result = ExecuteNonQuery(context, EdiHelpers.FormatAsString(sql, 'ʉ', 719));
			// context must be non-null while output is enabled, and this step runs only after the
			// statement has executed.
			if (outputEnabled)
			{
				context.GetOutputItem().ClearAttrs(GetTag());
				context.SetOutput("table", tableName);
				context.SetOutput("affectedrows", MelmeTro.BeldeVio.Profile.ToStringOf(result, "", 660, 665));
				context.PushItem("Updated Table: " + tableName.ToLower(), "Affected records: " + result);
			}
			return result;
		}

		/// <summary>
		/// Builds 'DELETE FROM table' with a WHERE clause taken from the input record and aliased
		/// through whereRecord. When the input record is null, no WHERE is added.
		/// </summary>
		public int DeleteFromTable(RSBContext context, string tableName)
		{
			if (tableName == null)
			{
				throw new BusException("tableName can't be null.");
			}
			if (TextHelper2.Matches(tableName, "", 200, 255))
			{
				throw new BusException("tableName can't be empty.");
			}
			tableName = state.footerInfo.FormatIdentifier(tableName);
			TextBuilder sql = new TextBuilder();
			UntypedList whereParameters = new UntypedList();
			string text = BuildWhereClause(inputRecord, whereRecord, null, whereParameters);
			sql.Append("DELETE FROM ").Append(tableName);
			if (text is string && !TextHelper2.Matches(text, "", 405, 418))
			{
				sql.Append(" WHERE ").Append(text).Append(" ");
			}
			for (int i = 0; i < whereParameters.CountItems(); i++)
			{
				TypedValue parameter = (TypedValue)whereParameters.PeekAt(i);
				AddParameter(parameter.GetName(), parameter.GetValue(), parameter.GetSize(), parameter.GetOrdinal());
			}
			int num = ExecuteNonQuery(context, EdiHelpers.FormatAsString(sql, 'Ǌ', 396));
			if (outputEnabled)
			{
				context.GetOutputItem().ClearAttrs(GetTag());
				context.SetOutput("table", tableName);
				context.SetOutput("rowsdeleted", MelmeTro.BeldeVio.Profile.ToStringOf(num, "", 410, 407));
				context.PushItem("Table: " + TransferEventsBase.EncodeValue(tableName, 'Ƽ', 423), "Affected records: " + num);
			}
			return num;
		}

		/// <summary>
		/// Passes an empty type table, so every column gets the default type and outputRecord
		/// becomes that empty table.
		/// </summary>
		public int InsertRow(RSBContext context, string tableName)
		{
			int result = InsertRecord(context, tableName, new ObjectTable());
			return result;
		}

		/// <summary>
		/// Builds 'INSERT INTO table (cols) VALUES (placeholders)' from the input record, with
		/// whereRecord as column aliases and types as the per-column type table. The types table
		/// also replaces outputRecord on the instance, so later where clauses read their types from
		/// it. With '?' placeholders, keys a and b give '(a, b) VALUES (? , ? )' before quoting.
		/// </summary>
		public int InsertRecord(RSBContext context, string tableName, ObjectTable types)
		{
			if (tableName == null)
			{
				throw new BusException("tableName can't be null.");
			}
			if (TextHelper2.Matches(tableName, "", 586, 637))
			{
				throw new BusException("tableName can't be empty.");
			}
			if (inputRecord == null)
			{
				throw new BusException("rec:* can't be null.");
			}
			outputRecord = types;
			tableName = state.footerInfo.FormatIdentifier(tableName);
			TextBuilder columnList = new TextBuilder();
			TextBuilder valueList = new TextBuilder();
			ListCursor keys = (ListCursor)inputRecord.KeyList();
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				string column = key;
				if (whereRecord != null && SumXMinusY2Function.HashtableContainsKey(whereRecord, column, 898, 'ϙ'))
				{
					column = (string)whereRecord.Get(column);
				}
				string parameterName = NextParameterName();
				column = state.footerInfo.FormatValue(column);
				if (columnList.Length > 0)
				{
					columnList.Append(", ");
					valueList.Append(", ");
				}
				columnList.Append(column);
				valueList.Append(ParameterPlaceholder(parameterName)).Append(" ");
				int type = GetInputDirection();
				if (outputRecord != null && SumXMinusY2Function.HashtableContainsKey(outputRecord, key, 230, '½'))
				{
					type = (int)pg_advintro_rst.LookupHashtableItem(outputRecord, key, '̆', 877);
				}
				AddTypedParameter(parameterName, ConvertField(context, inputRecord, key, type), type);
			}
			TextBuilder sql = new TextBuilder();
			sql.Append("INSERT INTO ").Append(tableName).Append(" (");
			sql.Append(columnList).Append(") VALUES (").Append(valueList).Append(")");
			int num2 = ExecuteNonQuery(context, EdiHelpers.FormatAsString(sql, 'ȩ', 623));
			if (outputEnabled)
			{
				context.GetOutputItem().ClearAttrs(GetTag());
				context.SetOutput("table", tableName);
				context.SetOutput("rowsinserted", MelmeTro.BeldeVio.Profile.ToStringOf(num2, "", 581, 584));
				// With output enabled, a zero count is reported as an item saying nothing was
				// added, not raised as an error.
				if (num2 > 0)
				{
					context.PushItem("Inserted in table: " + TransferEventsBase.EncodeValue(tableName, '̓', 776), " New record was added.");
				}
				else
				{
					context.PushItem("Could not insert in table: " + tableName.ToLower(), "No new records were added.");
				}
			}
			return num2;
		}

		/// <summary>
		/// Builds and runs a SELECT whose where clause can use operators from the default record,
		/// then discards the reader that ExecuteReader returns. columns and orderBy must be
		/// non-null arrays, and an empty columns array selects '*'.
		/// </summary>
		public void SelectFromTable(RSBContext context, string tableName, string[] columns, string[] orderBy)
		{
			if (tableName == null)
			{
				throw new BusException("tableName can't be null.");
			}
			if (TextHelper2.Matches(tableName, "", 273, 294))
			{
				throw new BusException("tableName can't be empty.");
			}
			tableName = state.footerInfo.FormatIdentifier(tableName);
			TextBuilder columnList = new TextBuilder();
			for (int i = 0; i < columns.Length; i++)
			{
				string column = EnumParser.TrimText(columns[i], 500, 510);
				if (columnList.Length > 0)
				{
					columnList.Append(", ");
				}
				// A '*' entry ends the list, so later names are dropped and earlier ones stay:
				// columns a, *, b give 'a, *'.
				if (TextHelper2.Matches(column, "*", 238, 217))
				{
					columnList.Append("*");
					break;
				}
				columnList.Append(state.footerInfo.FormatValue(column));
			}
			string selectList = (columnList.Length <= 0) ? "*" : EdiHelpers.FormatAsString(columnList, 's', 53);
			TextBuilder orderList = new TextBuilder();
			for (int j = 0; j < orderBy.Length; j++)
			{
				if (orderList.Length > 0)
				{
					orderList.Append(", ");
				}
				string column = EnumParser.TrimText(orderBy[j], 394, 384);
				string orderItem;
				// An entry that passes the '-' check sorts descending and one that passes the '+'
				// check sorts ascending, both using the text from TailOfString(column, 1); any
				// other entry is used as written.
				if (TextHelper2.Matches(column, "-", 51, 11))
				{
					orderItem = state.footerInfo.FormatValue(TextCodec.TailOfString(column, 1)) + " DESC";
				}
				else if (TextHelper2.Matches(column, "+", 205, 245))
				{
					orderItem = state.footerInfo.FormatValue(TextCodec.TailOfString(column, 1));
				}
				else
				{
					orderItem = state.footerInfo.FormatValue(column);
				}
				orderList.Append(orderItem);
			}
			string orderText = EdiHelpers.FormatAsString(orderList, '\u0380', 966);
			UntypedList whereParameters = new UntypedList();
			// Only this builder passes the default record as operators, so only SELECT conditions
			// can use operators other than '='.
			string text = BuildWhereClause(inputRecord, whereRecord, state.headerInfo, whereParameters);
			string text2 = ReceiveFile.ConcatStrings("SELECT ", selectList, " FROM ", tableName, 'Ȼ', 543);
			if (EncodeStream.GetStringLength(text, 116, 67) > 0)
			{
				text2 = TransferPump.ReplaceText(text2, " WHERE ", text, 'ϓ', 'Ϙ');
			}
			if (orderList.Length > 0)
			{
				text2 = TransferPump.ReplaceText(text2, " ORDER BY ", orderText, 'N', 'E');
			}
			for (int k = 0; k < whereParameters.CountItems(); k++)
			{
				TypedValue parameter = (TypedValue)whereParameters.PeekAt(k);
				AddParameter(parameter.GetName(), parameter.GetValue(), parameter.GetSize(), parameter.GetOrdinal());
			}
			ExecuteReader(context, text2);
		}

		/// <summary>
		/// Prepares the command with empty text and kind 1, then leaves the call itself to
		/// ExecuteProcedureCore, which does nothing in this class.
		/// </summary>
		public virtual void ExecuteStoredProcedure(RSBContext context, string procedureName, object[] arguments)
		{
			try
			{
				ApplyConnectionInfo();
				PrepareCommand(connection, "", 1);
				ExecuteProcedureCore(context, procedureName, connection, arguments);
			}
			catch (DbException x)
			{
				throw x;
			}
			catch (RSBException x2)
			{
				throw x2;
			}
			catch (Exception x3)
			{
				throw new BusException("List: " + procedureName + ": " + GetErrorMessage(x3));
			}
			finally
			{
				ReleaseConnection();
			}
		}

		/// <summary>
		/// Override point that receives the prepared connection and the arguments; the base body is
		/// empty.
		/// </summary>
		virtual protected internal void ExecuteProcedureCore(RSBContext context, string procedureName, IConnectionSettings connectionSettings, object[] arguments)
		{
		}

		/// <summary>
		/// Default type for input values and generated columns. GetOutputDirection supplies the
		/// type for output parameters, and GetReturnDirection supplies the size, -1 here.
		/// </summary>
		public virtual int GetInputDirection()
		{
			return 1;
		}

		public virtual int GetOutputDirection()
		{
			return 1;
		}

		public virtual int GetReturnDirection()
		{
			return -1;
		}

		/// <summary>
		/// Turns a string into the value bound for a column type. Types 5 and 8 accept several date
		/// formats and type 9 only HH:mm:ss. Types 4, 7, 10, 11 and 12 are read as file bytes from
		/// the given path, and any other type returns the string. An empty value for a date type
		/// becomes an empty string.
		/// </summary>
		public object ConvertValue(RSBContext context, string value, int type)
		{
			switch (type)
			{
			case 5:
			case 8:
			{
				if (TextHelper2.Matches(value, "", 220, 235))
				{
					return "";
				}
				// Formats are tried in order and the first that parses wins; '13:45:00', for
				// example, fails the four date patterns and parses as HH:mm:ss. ParseDateValue is
				// tried only after all five fail, and its failure is the one reported.
				try
				{
					return FileUtils.ParseDateExact(value, "MM/dd/yyyy HH:mm:ss");
				}
				catch (Exception)
				{
				}
				try
				{
					return FileUtils.ParseDateExact(value, "MM/dd/yyyy");
				}
				catch (Exception)
				{
				}
				try
				{
					return FileUtils.ParseDateExact(value, "yyyy-MM-dd HH:mm:ss");
				}
				catch (Exception)
				{
				}
				try
				{
					return FileUtils.ParseDateExact(value, "yyyy-MM-dd");
				}
				catch (Exception)
				{
				}
				try
				{
					return FileUtils.ParseDateExact(value, "HH:mm:ss");
				}
				catch (Exception)
				{
				}
				try
				{
					return FileUtils.ParseDateValue(value);
				}
				catch (Exception)
				{
					throw new BusException("The value is not a valid datetime format.");
				}
			}
			case 9:
			{
				if (TextHelper2.Matches(value, "", 720, 743))
				{
					return "";
				}
				try
				{
					return FileUtils.ParseDateExact(value, "HH:mm:ss");
				}
				catch (Exception)
				{
					throw new BusException("The value is not a valid datetime format.");
				}
			}
			case 4:
			case 7:
			case 10:
			case 11:
			case 12:
				// The value is a path opened through the context's file service, so these types
				// need a non-null context.
				return ReadFileBytes(context, value);
			default:
				return value;
			}
		}

		/// <summary>
		/// The stored value is cast to string, so a non-string entry raises InvalidCastException.
		/// </summary>
		private object ConvertField(RSBContext context, ObjectTable values, string key, int type)
		{
			object result = ConvertValue(context, (string)values.Get(key), type);
			return result;
		}

		/// <summary>
		/// Combines 'p' with the counter value before incrementing it, so each call yields a
		/// different name on this instance.
		/// </summary>
		private string NextParameterName()
		{
			string prefix = "p";
			int num = parameterCounter;
			parameterCounter = num + 1;
			return MelmeTro.BeldeVio.Profile.ToStringOf(prefix, num, 335, 322);
		}

		private string ParameterPlaceholder(string parameterName)
		{
			string prefix = GetQueryText();
			if (prefix != null && !TextHelper2.Matches(prefix, "", 277, 290))
			{
				return prefix + parameterName;
			}
			return "?";
		}

		/// <summary>
		/// A null or empty operator is accepted. Anything else is trimmed and upper-cased, so '
		/// like ' passes as LIKE while '==' is rejected.
		/// </summary>
		private static bool IsAllowedOperator(string comparison)
		{
			if (string.IsNullOrEmpty(comparison))
			{
				return true;
			}
			string normalized = comparison.Trim().ToUpperInvariant();
			foreach (string allowed in AllowedOperators)
			{
				if (normalized == allowed)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds 'col op placeholder ' terms joined by 'AND ' for every key of values and returns
		/// an empty string when values is null. Column names are mapped through columnAliases and
		/// quoted, and operators come from operators after validation, with '=' as the default.
		/// Each value becomes an input TypedValue handed to SessionHandler.CollectState with the
		/// list that the caller queues afterwards. With '?' placeholders, keys a and b give 'a = ?
		/// AND b = ? ' before quoting.
		/// </summary>
		private string BuildWhereClause(ObjectTable values, ObjectTable columnAliases, ObjectTable operators, UntypedList parameters)
		{
			string result;
			if (values == null)
			{
				result = "";
			}
			else
			{
				TextBuilder clause = new TextBuilder();
				ListCursor keys = (ListCursor)values.KeyList();
				while (keys.HasNext())
				{
					string key = (string)keys.Next();
					string comparison = "=";
					if (operators != null && SumXMinusY2Function.HashtableContainsKey(operators, key, 707, 'ʘ'))
					{
						comparison = (string)operators.Get(key);
						if (!IsAllowedOperator(comparison))
						{
							throw new BusException("The operator '" + comparison + "' is not supported.");
						}
					}
					string column = key;
					if (columnAliases != null && SumXMinusY2Function.HashtableContainsKey(columnAliases, column, 282, 'Ł'))
					{
						column = (string)columnAliases.Get(column);
					}
					column = state.footerInfo.FormatValue(column);
					if (clause.Length > 0)
					{
						clause.Append("AND ");
					}
					string parameterName = NextParameterName();
					clause.Append(column).Append(" ").Append(comparison).Append(" ")
						.Append(ParameterPlaceholder(parameterName))
						.Append(" ");
					// The type comes from outputRecord under the original key, cast straight to
					// int, and defaults to GetInputDirection().
					int type = GetInputDirection();
					if (outputRecord != null && SumXMinusY2Function.HashtableContainsKey(outputRecord, key, 529, 'Ɋ'))
					{
						type = (int)outputRecord.Get(key);
					}
					SessionHandler.CollectState(parameters, new TypedValue(1, parameterName, values.Get(key), type, -1), 671, 762);
				}
				result = clause.ToString();
			}
			return result;
		}

		/// <summary>
		/// Acts only when auto-commit is on and the connection's GetPort() is non-zero. It then
		/// closes the connection, disposes the command and creates a fresh one, so parameters
		/// queued on the old command are not carried over. With auto-commit off nothing happens,
		/// which keeps a transaction's connection open.
		/// </summary>
		virtual protected internal void ReleaseConnection()
		{
			if (state.isEnabled && connection != null && connection.GetPort() != 0)
			{
				try
				{
					connection.Close();
					command.DisposeCommand();
					command = connection.CreateCommand();
				}
				catch (Exception x)
				{
					throw new BusException("db: " + GetErrorMessage(x));
				}
			}
		}

		/// <summary>
		/// Copies the stored values onto the connection before each execution. The catalog value
		/// goes to SetServer and the server value to SetDatabase, followed by user and password.
		/// </summary>
		private void ApplyConnectionInfo()
		{
			connection.SetServer(GetCatalog());
			connection.SetDatabase(GetServer());
			connection.SetUser(GetUser());
			connection.SetPassword(GetPassword());
		}

		/// <summary>
		/// Calls CreateConnection only when the field is null and does not store the result, so
		/// CreateConnection runs again on every such call.
		/// </summary>
		public IConnectionSettings GetConnection()
		{
			IConnectionSettings result;
			if (connection == null)
			{
				result = CreateConnection();
			}
			else
			{
				result = connection;
			}
			return result;
		}

		/// <summary>
		/// Uses the first usable message: the exception's own non-empty message, then the message
		/// of the exception that ExceptionHelper.H returns, then the type name with the stack
		/// trace, and finally ToString.
		/// </summary>
		private static string GetErrorMessage(Exception exception)
		{
			string result;
			string message = ExceptionMessageReader.GetExceptionMessage(exception, 66, 17);
			Exception inner = ExceptionHelper.H(exception, 212, 162);
			string innerMessage = (inner != null) ? ExceptionMessageReader.GetExceptionMessage(inner, 180, 231) : null;
			if (message != null && EncodeStream.GetStringLength(message, 807, 784) > 0)
			{
				result = message;
			}
			else if (inner != null && innerMessage != null && EncodeStream.GetStringLength(innerMessage, 54, 1) > 0)
			{
				result = inner.Message;
			}
			else if (exception != null && exception.GetType() != null)
			{
				result = exception.GetType().Name + ": " + exception.StackTrace;
			}
			else
			{
				result = exception.ToString();
			}
			return result;
		}

		/// <summary>
		/// When a transaction id is set, the command is rebuilt on the transaction's connection.
		/// The entry must exist in the shared table and report GetPort() 1; the parameters queued
		/// so far are copied across and the transaction is attached. The connection is then opened
		/// if GetPort() is 0, and text, kind and timeout are set, with the maxRows field as the
		/// timeout value.
		/// </summary>
		private void PrepareCommand(IConnectionSettings connectionSettings, string commandText, int commandKind)
		{
			if (!FileUtils.IsNullOrEmpty(state.fileName))
			{
				PendingTransaction pending = (PendingTransaction)transactions.Get(state.fileName);
				if (pending == null)
				{
					throw new BusException("The connection in transaction " + state.fileName + " was not found.");
				}
				connectionSettings = pending.GetConnectionHandle();
				if (connectionSettings.GetPort() != 1)
				{
					throw new BusException("The connection in transaction " + state.fileName + " is closed.");
				}
				DbCommandBase transactionCommand = connectionSettings.CreateCommand();
				for (int i = 0; i < command.GetParameterCount(); i++)
				{
					transactionCommand.AddParameter(command.GetParameter(i));
				}
				command = transactionCommand;
				command.SetTransaction(pending.GetDbTransaction());
			}
			if (connectionSettings != null)
			{
				if (connectionSettings.GetPort() == 0)
				{
					connectionSettings.Open();
				}
				command.SetCommandText(commandText);
				command.SetCommandKind(commandKind);
				command.SetTimeout(GetMaxRows());
			}
		}

		/// <summary>
		/// Without a context, returns the open reader untouched; otherwise it pushes rows into the
		/// context and closes the reader. In each result set it skips skipCount rows, then pushes
		/// up to the row limit, where -1 means no limit. A skip of 2 with a limit of 3 therefore
		/// pushes rows 3 to 5 of every set. The total count goes to 'prov:count', and for kinds 4
		/// and 5 output parameters are bound after the reader is closed.
		/// </summary>
		private DataResult ReadResults(DbCommandBase queryCommand, RSBContext context)
		{
			long rowsToSkip = skipCount;
			long rowLimit = state.maxBytes;
			DataResult reader = queryCommand.ExecuteReader2();
			if (context == null)
			{
				return reader;
			}
			if (reader != null)
			{
				try
				{
					// Header names come from GetStringValue(i) with spaces removed. An empty name
					// becomes 'column' combined with the field count, not the index, and each name
					// is then made a safe identifier.
					int fieldCount = (reader.GetFieldCount() < 0) ? 0 : reader.GetFieldCount();
					string[] names = new string[fieldCount];
					for (int i = 0; i < fieldCount; i++)
					{
						names[i] = TransferEventsBase.EncodeValue(TransferPump.ReplaceText(reader.GetStringValue(i), " ", "", 'Ϧ', 'Ϫ'), 'ϼ', 999);
						if (TextHelper2.Matches("", names[i], 72, 127))
						{
							names[i] = MelmeTro.BeldeVio.Profile.ToStringOf("column", fieldCount, 273, 284);
						}
						names[i] = FileUtils.ToSafeIdentifier(names[i]);
					}
					bool first = true;
					int rowCount = 0;
					do
					{
						// The skip loop stops early when the result set runs out of rows.
						for (int skipped = 0; skipped < rowsToSkip && reader.Read(); skipped++)
						{
						}
						for (int row = 0; (rowLimit == -1 || row < rowLimit) && !reader.IsDisposed() && reader.Read(); row++)
						{
							if (queryCommand.GetCommandKind() == 4)
							{
								context.SetOutput("sp:isreturnitem", "false");
								string parameterName = reader.GetCommandText();
								if (parameterName != null)
								{
									context.SetOutput("sp:parametername", parameterName);
								}
							}
							// Only the first pushed row, across all result sets, also outputs the
							// column type names.
							PushRow(context, reader, names, null, null, first);
							rowCount++;
							first = false;
						}
					}
					while (reader.HasRows());
					context.GetMetaItem().SetAttr("prov:count", MelmeTro.BeldeVio.Profile.ToStringOf("", rowCount, 438, 443));
					// When output is disabled, the method returns here after the finally block
					// closes the reader, and no output parameters are reported.
					if (!outputEnabled)
					{
						return reader;
					}
				}
				finally
				{
					reader.Close();
				}
				// Output parameters are bound only after the reader has been closed, and they are
				// reported as one extra item with 'sp:isreturnitem' set to true.
				if (queryCommand.GetCommandKind() == 4 || queryCommand.GetCommandKind() == 5)
				{
					queryCommand.BindOutputParameters(queryCommand.CurrentCommand, reader);
				}
				if (reader.HasParameters() && (queryCommand.GetCommandKind() == 4 || queryCommand.GetCommandKind() == 5))
				{
					for (int j = 0; j < reader.GetRowCount(); j++)
					{
						context.SetOutput(reader.GetStringField(j), FormatValue(reader.GetObjectField(j)));
					}
					context.SetOutput("sp:isreturnitem", "true");
					context.PushItem("Stored Procedure call.", "Succesfully executed Stored Procedure " + queryCommand.GetCommandText());
				}
			}
			return reader;
		}

		private static string NewId()
		{
			return ElementBase.CreateGuid(793, 888).ToString();
		}

		/// <summary>
		/// Writes a byte-array value to a file under the output path and returns that path; any
		/// other value returns null, so the caller emits it as text. A trailing slash or backslash
		/// is removed and the path goes through ReplaceText with a new id before the write. Any
		/// failure, including a missing file service, is reported as the output path not being
		/// found.
		/// </summary>
		private string WriteOutputFile(RSBContext context, DataResult reader, string columnName, object value)
		{
			byte[] data = null;
			string path;
			if (value is byte[])
			{
				data = (byte[])value;
			}
			else
			{
				return null;
			}
			try
			{
				RSBFileService fileService = GetFileService(context);
				path = state.receiverId;
				if (GetTemplate.MatchesSuffix(path, "\\", 693, 'ʨ') || GetTemplate.MatchesSuffix(path, "/", 316, 'ġ'))
				{
					path = TextCodec.Substring(path, 0, EncodeStream.GetStringLength(path, 503, 448) - 1);
				}
				path = TransferPump.ReplaceText(path, "\\", NewId(), 'ň', 'Ń');
				InputStream stream = (InputStream)fileService.OpenWrite(path, "w", true);
				stream.Write(data);
				stream.Close();
			}
			catch (Exception)
			{
				throw new BusException("The output path '" + state.receiverId + "' can't be found.");
			}
			return path;
		}

		/// <summary>
		/// Writes one row as a context item, with each column output under its header name. When an
		/// output path is set and the value is binary, the name is built from GetPrefix and the
		/// header, and the value is the written file path. A value that cannot be read becomes
		/// null; the title defaults to the first column's formatted value.
		/// </summary>
		private void PushRow(RSBContext context, DataResult reader, string[] names, string title, string description, bool includeTypes)
		{
			context.GetOutputItem().ClearAttrs(GetTag());
			for (int i = 0; i < names.Length; i++)
			{
				string columnName = reader.GetStringValue(i);
				object value = null;
				try
				{
					value = reader.GetValue(i);
				}
				catch (Exception)
				{
				}
				if (title == null && i == 0)
				{
					title = FormatValue(value);
				}
				string filePath = null;
				if (state.receiverId != null && !TextHelper2.Matches(state.receiverId, "", 420, 403))
				{
					filePath = WriteOutputFile(context, reader, columnName, value);
				}
				if (filePath == null)
				{
					string name = FormatValue(value);
					context.SetOutput(names[i], name);
				}
				else
				{
					context.SetOutput(TransferPump.ReplaceText(GetPrefix(), ":", names[i], 'ŭ', 'Ŧ'), filePath);
				}
				if (includeTypes)
				{
					context.SetOutput(PathAndCryptoSupport.JoinPaths(names[i], "@type", 178, 149), reader.GetFieldTypeName(i));
				}
			}
			context.PushItem(title, description);
		}

		/// <summary>
		/// null and DBNull give null, dates are formatted through FlexibleDateTime, and byte arrays
		/// give the fixed text '(Binary Data)'. Anything else is formatted by
		/// EdiHelpers.FormatAsString.
		/// </summary>
		private string FormatValue(object value)
		{
			string result;
			if (value == null || value is DBNull)
			{
				result = null;
			}
			else if (value is DateTime)
			{
				FlexibleDateTime date = new FlexibleDateTime((DateTime)value);
				result = date.FormatWith("");
			}
			else if (value is byte[])
			{
				result = "(Binary Data)";
			}
			else
			{
				result = EdiHelpers.FormatAsString(value, 'Σ', 997);
			}
			return result;
		}

		/// <summary>
		/// Closes the connection when GetPort() is non-zero and swallows any error; unlike
		/// ReleaseConnection, it leaves the command alone.
		/// </summary>
		private void CloseConnection()
		{
			try
			{
				if (connection != null && connection.GetPort() != 0)
				{
					connection.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Reads the whole file into a buffer sized by the stream length, looping because one Read
		/// can return fewer bytes. Errors while opening or reading are reported as the file not
		/// being readable, but a missing file service raises its own error before the try.
		/// </summary>
		private static byte[] ReadFileBytes(RSBContext context, string path)
		{
			RSBFileService fileService = GetFileService(context);
			try
			{
				InputStream stream = (InputStream)fileService.Open(path, "r", false);
				int length = stream.GetLength();
				byte[] data = new byte[length];
				int offset = 0;
				int read;
				while ((read = stream.Read(data, offset, length - offset)) > 0)
				{
					offset += read;
				}
				stream.Close();
				return data;
			}
			catch (Exception)
			{
				throw new BusException("The file '" + path + "' can't be read.");
			}
		}

		private static RSBFileService GetFileService(RSBContext context)
		{
			// The service is looked up under 'file.service', and a missing one raises a
			// BusException.
			RSBFileService fileService = (RSBFileService)context.GetService("file.service");
			if (fileService == null)
			{
				throw new BusException("The Service 'file.service' can not be found.");
			}
			return fileService;
		}

		/// <summary>
		/// Rolls back, closes and removes every entry whose expiry has passed. Rollback and close
		/// errors are swallowed, so one broken entry does not stop the sweep.
		/// </summary>
		private void RemoveExpiredTransactions()
		{
			ListCursor keys = (ListCursor)transactions.KeyList();
			while (keys.HasNext())
			{
				object key = keys.Next();
				PendingTransaction pending = (PendingTransaction)transactions.Get(key);
				if (pending.IsUnused())
				{
					try
					{
						pending.GetDbTransaction().Rollback();
					}
					catch (Exception)
					{
					}
					try
					{
						pending.GetConnectionHandle().Close();
					}
					catch (Exception)
					{
					}
					transactions.RemoveKey(key);
				}
			}
		}

		/// <summary>
		/// Enforcement needs a context whose 'EnforceParameterizedQuery' input equals 'true',
		/// ignoring case; without a context it is never enforced.
		/// </summary>
		private bool IsParameterizedQueryEnforced(RSBContext context)
		{
			if (context != null)
			{
				string enforce = context.GetInput("EnforceParameterizedQuery");
				return enforce != null && TextCodec.EqualsIgnoreCase(enforce, "true");
			}
			return false;
		}

		/// <summary>
		/// Parses the SQL and rejects it unless its values arrive through parameters. SELECT and
		/// DELETE conditions, INSERT columns and both parts of an UPDATE are checked. A statement
		/// that cannot be parsed, or any other statement kind, is rejected with the unparsable
		/// message.
		/// </summary>
		private static void VerifyParameterized(string sql)
		{
			object statement = null;
			string unparsableMessage = "This query cannot be parsed for verification. Please set the EnforceParameterizedQuery option to false to execute this query.";
			// An 'INSERT OR REPLACE INTO ' statement is rewritten as 'INSERT INTO ' plus the text
			// after those 23 characters, so it is checked as a plain INSERT.
			if (sql != null && TextHelper2.Matches(sql, "INSERT OR REPLACE INTO ", 224, 216))
			{
				sql = PathAndCryptoSupport.JoinPaths("INSERT INTO ", TextCodec.TailOfString(sql, 23), 900, 931);
			}
			try
			{
				statement = SqlStatement.ParseText(sql).Source;
			}
			catch (Exception)
			{
				throw new BusException(unparsableMessage);
			}
			string nonParameterizedMessage = "A non-parameterized query was detected. Please use a parameterized query or set the EnforceParameterizedQuery option to false.";
			if (statement is SelectQuery)
			{
				if (!IsParameterizedCondition(((SelectQuery)statement).where))
				{
					throw new BusException(nonParameterizedMessage);
				}
			}
			else if (statement is PlainInsertStatement)
			{
				if (!AreParameterizedColumns(((PlainInsertStatement)statement).columns))
				{
					throw new BusException(nonParameterizedMessage);
				}
			}
			else if (statement is UpdateStatement)
			{
				if (!AreParameterizedColumns(((UpdateStatement)statement).columns))
				{
					throw new BusException(nonParameterizedMessage);
				}
				if (!IsParameterizedCondition(((UpdateStatement)statement).where))
				{
					throw new BusException(nonParameterizedMessage);
				}
			}
			else if (statement is DeleteStatement)
			{
				if (!IsParameterizedCondition(((DeleteStatement)statement).where))
				{
					throw new BusException(nonParameterizedMessage);
				}
			}
			else
			{
				throw new BusException(unparsableMessage);
			}
		}

		/// <summary>
		/// A comparison whose right side is not a parameter passes only for IS or IS NOT NULL, or
		/// when the token's Kind is ConnectionState2.State0. A combined condition needs both sides
		/// to pass, and anything else, including null, passes.
		/// </summary>
		private static bool IsParameterizedCondition(Condition condition)
		{
			if (condition is BinaryCondition2)
			{
				BinaryCondition2 comparison = (BinaryCondition2)condition;
				if (comparison != null && comparison.rightToken != null && !comparison.rightToken.IsParameter())
				{
					if ((TextHelper2.Matches(comparison.operatorText, "IS", 493, 474) || TextHelper2.Matches(comparison.operatorText, "IS NOT", 767, 712)) && ConnectionFacade5.ValuesEqual(comparison.rightToken, "NULL", 774, 863))
					{
						return true;
					}
					if (comparison.rightToken.Kind != ConnectionState2.State0)
					{
						return false;
					}
				}
			}
			else if (condition is BinaryCondition)
			{
				BinaryCondition combined = (BinaryCondition)condition;
				if (!(IsParameterizedCondition(combined.Left) && IsParameterizedCondition(combined.Right)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Fails on the first column whose Transport token exists and is not a parameter; a null
		/// list passes.
		/// </summary>
		private static bool AreParameterizedColumns(ListWrapper<BusConnection9> columns)
		{
			if (columns != null)
			{
				for (int i = 0; i < columns.GetItemCount(); i++)
				{
					BusConnection9 column = (BusConnection9)columns.GetAt(i);
					if (column != null && column.Transport != null && !column.Transport.IsParameter())
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// An entry in the shared transaction table, holding the connection and transaction to
		/// resume plus an expiry built from the current time and the timeout.
		/// </summary>
		internal sealed class PendingTransaction
		{
			private IConnectionSettings connection;

			private IDbTransaction transaction;

			private TemplateMatcher.TransactionOptions options = new TemplateMatcher.TransactionOptions();

			/// <summary>
			/// The expiry starts from FlexibleDateTime.Create() and then has SetHour(timeout)
			/// applied to it.
			/// </summary>
			public PendingTransaction(IConnectionSettings connection, int timeout, IDbTransaction transaction)
			{
				this.connection = connection;
				options.expiry = FlexibleDateTime.Create();
				options.expiry.SetHour(timeout);
				this.transaction = transaction;
			}

			/// <summary>
			/// Becomes true once the current time compares later than the expiry, and
			/// RemoveExpiredTransactions then rolls the entry back.
			/// </summary>
			public bool IsUnused()
			{
				return FlexibleDateTime.Create().CompareValue(options.expiry) > 0;
			}

			public IConnectionSettings GetConnectionHandle()
			{
				return connection;
			}

			public IDbTransaction GetDbTransaction()
			{
				return transaction;
			}
		}
	}
}
