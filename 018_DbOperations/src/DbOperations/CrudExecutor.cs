using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using MelmeTro;

namespace DbOperations
{
	/// <summary>
	/// Runs the statements of the DbOps operations on one session and pushes what they give:
	/// rows, affected counts, stored procedure output parameters and named transactions. Named
	/// transactions are static, so a later operation can carry on the one an earlier one began.
	/// </summary>
	public abstract class CrudExecutor
	{
		private static Hashtable transactions = new Hashtable();

		private IDbSession connection;
		protected DbCommandBase Command;
		public string Delimiter = "@";

		private long fromRow = 0;
		private long maxRows = -1;
		private int returnRows = 2;
		private bool returnParam = true;
		private string blobOutPath = null;
		private bool autoCommit = true;
		private string transactionId = null;
		private int transactionTimeout = 60;

		protected internal abstract IDbSession CreateConnection();
		public abstract string GetPrefixDb();
		public abstract string GetPrefixDbBlob();

		protected CrudExecutor(int dbType)
		{
			connection = CreateConnection();
			Command = connection.CreateCommand();
		}

		public IDbSession GetConnection()
		{
			return connection;
		}

		/// <summary>
		/// The session keeps the provider as its connection string, the connection string as its
		/// database, and the user and password as its data source and user name.
		/// </summary>
		public void SetConnection(string provider, string connectionString, string user, string password)
		{
			connection.SetConnectionString(provider);
			connection.SetDatabase(connectionString);
			connection.SetDataSource(user);
			connection.SetUserName(password);
		}

		public void SetFromRow(long value)
		{
			fromRow = value;
		}

		public void SetMaxRows(long value)
		{
			maxRows = value;
		}

		/// <summary>
		/// 0 always reads rows, 1 never does, and any other mode reads rows for a statement that
		/// starts with SELECT.
		/// </summary>
		public void SetReturnRows(int mode)
		{
			returnRows = mode;
		}

		public void SetReturnRows(bool value)
		{
			returnRows = value ? 0 : 1;
		}

		public void SetBlobOutPath(string path)
		{
			blobOutPath = path;
		}

		public void SetReturnParam(bool value)
		{
			returnParam = value;
		}

		public void SetAutoCommit(bool value)
		{
			autoCommit = value;
		}

		public void SetTransactionId(string id)
		{
			transactionId = id;
		}

		public void SetTransactionTimeout(int seconds)
		{
			transactionTimeout = seconds;
		}

		public int GetParamType()
		{
			return 1;
		}

		public int GetOutputParamType()
		{
			return 1;
		}

		public int GetParamSize()
		{
			return -1;
		}

		/// <summary>
		/// Values stay text here; the provider converts them to the parameter's type as it binds
		/// them.
		/// </summary>
		public object GetParamValue(RSBContext context, string value, int type)
		{
			return value;
		}

		public void AddParameter(string name, object value)
		{
			AddParameter(name, value, GetParamType(), GetParamSize());
		}

		public void AddParameter(string name, object value, int type)
		{
			AddParameter(name, value, type, GetParamSize());
		}

		public void AddParameter(string name, object value, int type, int size)
		{
			Command.AppendParam(new QueryParameter(1, name, value, type, size));
		}

		public void AppendOutput(string name, int type, int size)
		{
			Command.AppendParam(new QueryParameter(2, name, null, type, size));
		}

		/// <summary>
		/// Runs the statement and pushes its rows, or one item with the affected count when it
		/// gives no rows.
		/// </summary>
		public void Execute(RSBContext context, string query)
		{
			bool isQuery = returnRows == 0 || (returnRows != 1 && query.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase));
			if (!isQuery)
			{
				int affected = ExecuteNonQuery(context, query);
				context.SetOutput("affectedrows", affected.ToString());
				context.PushItem("Executed the query successfully.", "Affected records: " + affected);
				return;
			}
			Run(context, query, (int)CommandType.Text);
		}

		public int ExecuteNonQuery(RSBContext context, string query)
		{
			PrepareCommand(query, (int)CommandType.Text);
			try
			{
				return Command.ExecuteNonQuery2();
			}
			finally
			{
				Release();
			}
		}

		public void ExecStoredProc(RSBContext context, string name)
		{
			Run(context, name, (int)CommandType.StoredProcedure);
		}

		/// <summary>
		/// A dynamic procedure is sent as text of the given command type.
		/// </summary>
		public void ExecDynamic(RSBContext context, string name, int commandType)
		{
			Run(context, name, commandType);
		}

		/// <summary>
		/// Begins a transaction on a session of its own and keeps it under the given id, or a new
		/// one when none is given; the id is pushed.
		/// </summary>
		public void SetTransaction(RSBContext context, string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				id = Guid.NewGuid().ToString();
			}
			connection.Open();
			IDbTransaction transaction = connection.GetUnderlyingConnection().BeginTransaction();
			lock (transactions)
			{
				RemoveExpiredTransactions();
				transactions[id] = new TransactionEntry(connection, transaction, transactionTimeout);
			}
			context.SetOutput("transactionid", id);
			context.PushItem("Began the transaction successfully.", "The transaction id is " + id);
		}

		public void SetTransaction(string id)
		{
			transactionId = id;
		}

		public void CommitRollback(RSBContext context, bool commit)
		{
			TransactionEntry entry = GetTransaction();
			if (entry == null)
			{
				throw new RSBException("db", "The transaction [" + transactionId + "] does not exist.");
			}
			lock (transactions)
			{
				transactions.Remove(transactionId);
			}
			try
			{
				if (commit)
				{
					entry.Transaction.Commit();
				}
				else
				{
					entry.Transaction.Rollback();
				}
			}
			finally
			{
				entry.Session.Close();
			}
			context.SetOutput("transactionid", transactionId);
			context.PushItem("Ended the transaction successfully.", (commit ? "Committed" : "Rolled back") + " the transaction " + transactionId);
		}

		public void Disconnect(bool close)
		{
			if (close)
			{
				connection.Close();
			}
		}

		public void Exit()
		{
			Command.DisposeCommand();
		}

		private void Run(RSBContext context, string text, int commandType)
		{
			PrepareCommand(text, commandType);
			try
			{
				RecordCursor cursor = Command.ExecuteReader2();
				try
				{
					do
					{
						int count = cursor.GetFieldCount();
						for (long skipped = 0; skipped < fromRow && cursor.Advance(); skipped++)
						{
						}
						for (long row = 0; (maxRows < 0 || row < maxRows) && cursor.Advance(); row++)
						{
							string title = null;
							for (int c = 0; c < count; c++)
							{
								object value = cursor.GetFieldValue(c);
								string name = cursor.GetFieldName(c);
								if (value is byte[] && !string.IsNullOrEmpty(blobOutPath))
								{
									string path = Path.Combine(blobOutPath, Guid.NewGuid().ToString());
									File.WriteAllBytes(path, (byte[])value);
									context.SetOutput(GetPrefixDbBlob() + ":" + name, path);
									continue;
								}
								string formatted = FormatValue(value);
								if (c == 0)
								{
									title = formatted;
								}
								context.SetOutput(name, formatted);
							}
							context.PushItem(title, null);
						}
					} while (cursor.MoveNext());
				}
				finally
				{
					cursor.Close();
				}
				if (commandType == (int)CommandType.StoredProcedure && returnParam && Command.GetParamCount() > 0)
				{
					Command.ReadOutputParameters(Command.Command, cursor);
					for (int n = 0; n < cursor.GetCount(); n++)
					{
						object value = cursor.GetParameterValue(n);
						context.SetOutput(cursor.GetParameterName(n), value == null ? "" : value.ToString());
					}
					context.SetOutput("sp:isresultitem", "true");
					context.PushItem("Stored procedure call.", "Executed the stored procedure " + text);
				}
			}
			finally
			{
				Release();
			}
		}

		/// <summary>
		/// Under a transaction id the statement runs on that transaction's session; otherwise the
		/// executor's own session is opened.
		/// </summary>
		private void PrepareCommand(string text, int commandType)
		{
			TransactionEntry entry = autoCommit ? null : GetTransaction();
			if (!autoCommit && entry == null)
			{
				throw new RSBException("db", "The transaction [" + transactionId + "] does not exist.");
			}
			if (entry != null)
			{
				Command.owner = entry.Session;
				Command.SetTransaction(entry.Transaction);
			}
			else
			{
				connection.Open();
			}
			Command.SetSqlText(text);
			Command.SetCommandType(commandType);
		}

		/// <summary>
		/// A database null is empty text, a date is written as yyyy-MM-dd HH:mm:ss.fff and binary
		/// data as base64.
		/// </summary>
		private static string FormatValue(object value)
		{
			if (value == null || value is DBNull)
			{
				return "";
			}
			if (value is DateTime)
			{
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
			}
			if (value is byte[])
			{
				return Convert.ToBase64String((byte[])value);
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private void Release()
		{
			if (autoCommit)
			{
				connection.Close();
			}
		}

		private TransactionEntry GetTransaction()
		{
			if (transactionId == null)
			{
				return null;
			}
			lock (transactions)
			{
				return (TransactionEntry)transactions[transactionId];
			}
		}

		/// <summary>
		/// A transaction left open past its timeout (zero means none) is rolled back and dropped
		/// when the next one begins.
		/// </summary>
		private static void RemoveExpiredTransactions()
		{
			foreach (object key in new ArrayList(transactions.Keys))
			{
				TransactionEntry entry = (TransactionEntry)transactions[key];
				if (entry.Expires < DateTime.Now)
				{
					transactions.Remove(key);
					entry.Transaction.Rollback();
					entry.Session.Close();
				}
			}
		}

		private sealed class TransactionEntry
		{
			internal IDbSession Session;
			internal IDbTransaction Transaction;
			internal DateTime Expires;

			internal TransactionEntry(IDbSession session, IDbTransaction transaction, int timeout)
			{
				Session = session;
				Transaction = transaction;
				Expires = timeout > 0 ? DateTime.Now.AddSeconds(timeout) : DateTime.MaxValue;
			}
		}
	}
}
