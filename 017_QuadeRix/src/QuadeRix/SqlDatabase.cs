/*
 * Wraps one Community.CsharpSqlite connection with a single current command and reader kept in a
 * shared state object. Callers run PrepareCommand, which closes the previous reader and command
 * and drops pending values, then add values with AddParameter, then execute; Execute binds them as
 * @p1, @p2 and so on and clears them. After ExecuteQuery, HasRows steps the reader and the getters
 * read the current row; after ExecuteNonQuery, RowsAffected gives the count.
 */
using System;
using System.Data;

using System.Data.Common;
using System.Text;


namespace QuadeRix
{
	internal partial class SqlDatabase
	{
		/// <summary>The count of characters an encoding decodes from a byte range; the last two arguments are not used.</summary>
		internal static int Q<T0>(T0 encoding, byte[] bytes, int index, int count, int key1, int key2) where T0 : System.Text.Encoding
		{
			return encoding.GetCharCount(bytes, index, count);
		}

		/// <summary>
		/// Casts text to string and parses it as uint, so a non-string T0 throws on the cast and
		/// text such as -1 or 4294967296 throws OverflowException; the last two arguments are
		/// unused.
		/// </summary>
		internal static uint d<T0>(T0 text, int key1, int key2) where T0 : class { return uint.Parse((string)(object)text); }

		private UntypedList parameters;
		/// <summary>
		/// Holds the connection string, the current command and reader, and Position, which is the
		/// affected-row count or -1.
		/// </summary>
		private IsTextFunction.TextReadState state;
		private Community.CsharpSqlite.SQLiteClient.SqliteConnection connection;

		/// <summary>
		/// Only builds the connection; it stays closed until OpenConnection or
		/// DatabaseHelper.ExecuteStatement opens it.
		/// </summary>
		public SqlDatabase(string path)
		{
			state = new IsTextFunction.TextReadState();
			parameters = new UntypedList();
			state.Text = "data source=file:" + path;
			connection = new Community.CsharpSqlite.SQLiteClient.SqliteConnection(state.Text);
		}

		public bool IsClosed()
		{
			bool result;
			if (connection == null)
			{
				result = true;
			}
			else
			{
				result = connection.State == ConnectionState.Closed;
			}
			return result;
		}

		public void OpenConnection()
		{
			// Any state other than Closed counts as open, so this call then does nothing.
			if (!IsClosed())
			{
				return;
			}
			connection.Open();
		}

		public void ReleaseResources()
		{
			if (state.Reader != null)
			{
				state.Reader.Close();
			}
			if (state.Command != null)
			{
				state.Command.Dispose();
			}
			if (connection != null)
			{
				connection.Close();
				connection.Dispose();
			}
		}

		public void PrepareCommand(string sql)
		{
			if (state.Reader != null)
			{
				state.Reader.Close();
			}
			if (state.Command != null)
			{
				state.Command.Dispose();
			}
			// Pending values are dropped here, so AddParameter must come after PrepareCommand.
			parameters.Clear();
			state.Position = -1;
			state.Command = connection.CreateCommand();
			state.Command.CommandText = sql;
		}

		public void ExecuteNonQuery()
		{
			this.Execute(false);
		}

		public void ExecuteQuery()
		{
			this.Execute(true);
		}

		public void AddParameter(object value)
		{
			parameters.Add(value);
		}

		public void AddParameters(UntypedList values)
		{
			parameters.AppendAll(values);
		}

		private void Execute(bool query)
		{
			if (state.Command == null)
			{
				return;
			}
			// Bindings from an earlier run are removed, so running the same command again binds
			// only values added since that run.
			state.Command.Parameters.Clear();
			if (state.Reader != null)
			{
				state.Reader.Close();
				state.Reader = null;
			}
			state.Position = -1;
			int num = 1;
			for (int i = 0; i < parameters.CountItems(); i++)
			{
				object obj = parameters.PeekAt(i);
				IDataParameter dataParameter = state.Command.CreateParameter();
				dataParameter.ParameterName = "@p" + num++;
				dataParameter.DbType = DbType.Object;
				// A null value is sent as DBNull.Value, that is, SQL NULL.
				dataParameter.Value = ((obj == null) ? DBNull.Value : obj);
				state.Command.Parameters.Add(dataParameter);
			}
			if (query)
			{
				state.Reader = state.Command.ExecuteReader();
			}
			else
			{
				state.Position = state.Command.ExecuteNonQuery();
			}
			parameters.Clear();
		}

		/// <summary>
		/// Each call moves the reader one row forward, so the getters read the row that the last
		/// true result reached.
		/// </summary>
		public bool HasRows()
		{
			bool result;
			if (state.Reader == null)
			{
				result = false;
			}
			else
			{
				result = state.Reader.Read();
			}
			return result;
		}

		public int FieldCount()
		{
			int result;
			if (state.Reader == null)
			{
				throw new InvalidOperationException("No result set is currently available.");
			}
			result = state.Reader.FieldCount;
			return result;
		}

		public string GetString(int index)
		{
			object result;
			if (state.Reader == null)
			{
				throw new InvalidOperationException("No result set is currently available.");
			}
			result = state.Reader.GetName(index);
			return (string)result;
		}

		/// <summary>
		/// -1 after PrepareCommand or a query; the row count after ExecuteNonQuery.
		/// </summary>
		public int RowsAffected()
		{
			int position = state.Position;
			return position;
		}

		public object GetObject(int index)
		{
			object result;
			if (state.Reader == null)
			{
				throw new InvalidOperationException("No result set is currently available.");
			}
			result = state.Reader.GetValue(index);
			return result;
		}

		public string GetText(int index)
		{
			object result;
			if (state.Reader == null)
			{
				throw new InvalidOperationException("No result set is currently available.");
			}
			result = state.Reader.GetString(index);
			return (string)result;
		}

		public int GetInt32(int index)
		{
			int result;
			if (state.Reader == null)
			{
				throw new InvalidOperationException("No result set is currently available.");
			}
			result = state.Reader.GetInt32(index);
			return result;
		}

		public double GetDouble(int index)
		{
			double result;
			if (state.Reader == null)
			{
				throw new InvalidOperationException("No result set is currently available.");
			}
			result = state.Reader.GetDouble(index);
			return result;
		}
	}
}
