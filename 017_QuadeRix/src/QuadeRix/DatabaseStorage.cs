/*
 * Provides a database-backed IJobScheduler and the abstract DataResult that its queries return.
 * DatabaseStorage keeps a connection value and a provider name, opens a BusDbConnector in Pause
 * and drops it in Resume. ScheduleTask and ScheduleJob reset the command, bind named parameters
 * and run the SQL on that connector, so they must be called between Pause and Resume or
 * GetConnection throws "Storage is not opened." DataResult keeps parallel lists of parameter names
 * and values alongside its reader, schema and disposed flag.
 */
using System;
using System.Data;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class DatabaseStorage : IJobScheduler
	{
		private BusDbConnector connection;

		private string providerName;

		private CDataMySqlProvider.ProviderInfo connectionInfo;

		/// <summary>
		/// a_0 is kept as the connection value and a_1 as the provider name; no connector exists
		/// until Pause.
		/// </summary>
		public DatabaseStorage(string a_0, string a_1)
		{
			connectionInfo = new CDataMySqlProvider.ProviderInfo();
			connection = null;
			providerName = null;
			connectionInfo.Value = a_0;
			providerName = a_1;
		}
		
		/// <summary>
		/// Wraps an existing connector, taking the connection value from its server and the
		/// provider name from its catalog. Because connection is already set, Pause keeps this
		/// connector; after Resume, the next Pause builds a new one from the stored values.
		/// </summary>
		public DatabaseStorage(BusDbConnector a_0)
		{
			connectionInfo = new CDataMySqlProvider.ProviderInfo();
			providerName = null;
			connection = a_0;
			connectionInfo.Value = a_0.GetServer();
			providerName = a_0.GetCatalog();
		}
		
		public long GetTimeout()
		{
			// The timeout is -1 in every case.
			long result = -1L;
			return result;
		}
		
		public void Pause()
		{
			// While a connector is held, Pause does nothing, so repeated calls reuse the same
			// connector.
			if (connection == null)
			{
				try
				{
					connection = new BusDbConnector(8);
					connection.SetAutoCommit(false);
					connection.SetConnectionInfo(providerName, connectionInfo.Value, null, null);
					connection.SetEnabled(true);
				}
				catch (Exception ex)
				{
					Exception value = ex;
					throw new MelmeTro.RSBException("DatabaseStorage", ProtocolException.GetMessage((Exception)value));
				}
			}
		}
		
		public void Resume()
		{
			if (connection != null)
			{
				// Clearing the field makes later ScheduleTask and ScheduleJob calls throw until
				// Pause runs again.
				connection.GetAutoCommit();
				connection = null;
			}
		}
		
		public void ScheduleTask(string a_0, ListWrapper<ScriptParameter> a_1)
		{
			BusDbConnector val = GetConnection();
			// Each call resets the command, binds a_1 and then executes a_0 without reading any
			// result.
			val.ResetCommand();
			DatabaseStorage.AddParameters(val, a_1);
			val.ExecuteNonQueryOnly(a_0);
		}
		
		public DataResult ScheduleJob(string a_0, ListWrapper<ScriptParameter> a_1)
		{
			object obj = GetConnection();
			(obj as BusDbConnector).ResetCommand();
			DatabaseStorage.AddParameters(obj as BusDbConnector, a_1);
			object obj2 = (obj as BusDbConnector).Query(a_0);
			return (DataResult)obj2;
		}
		
		private static void AddParameters(BusDbConnector a_0, ListWrapper<ScriptParameter> a_1)
		{
			// A null or empty list binds nothing; otherwise each ScriptParameter is bound by its
			// Name with its Value.
			if (a_1 != null && a_1.GetItemCount() > 0)
			{
				for (int i = 0; i < a_1.GetItemCount(); i++)
				{
					object obj = a_1.GetAt(i);
					a_0.AddInputParameter(((ScriptParameter)obj).Name, (obj as ScriptParameter).Value);
				}
			}
		}
		
		private BusDbConnector GetConnection()
		{
			if (connection == null)
			{
				throw new MelmeTro.RSBException("DatabaseStorage", "Storage is not opened.");
			}
			object result = connection;
			return (BusDbConnector)result;
		}
	}
	
	public abstract class DataResult
	{
		internal InsertionSortList schema;
		
		internal IDataReader reader;
		
		public abstract bool Read();
		
		public abstract int GetFieldCount();
		
		public abstract string GetStringValue(int p0);
		
		public abstract object GetValue(int p0);
		
		public abstract string GetFieldName(int p0);
		
		public abstract string GetFieldTypeName(int p0);
		
		/// <summary>
		/// The base implementation always reports no rows.
		/// </summary>
		public virtual bool HasRows()
		{
			bool result = false;
			return result;
		}
		
		public virtual bool IsDisposed()
		{
			bool result = disposed;
			return result;
		}
		
		/// <summary>
		/// The base Close only sets the flag that IsDisposed reports.
		/// </summary>
		public virtual void Close()
		{
			disposed = true;
		}
		
		public bool HasParameters()
		{
			bool result = hasParameters;
			return result;
		}
		
		public virtual void SetCommandText(string str)
		{
			commandText = str;
		}
		
		public virtual string GetCommandText()
		{
			string result = commandText;
			return result;
		}
		
		/// <summary>
		/// Counts the parameter names added through SetParameter, not rows from the reader.
		/// </summary>
		public int GetRowCount()
		{
			int result = names.CountItems();
			return result;
		}
		
		public string GetStringField(int num)
		{
			return (string)names.PeekAt(num);
		}
		
		public object GetObjectField(int num)
		{
			object result = this.values.PeekAt(num);
			return result;
		}
		
		/// <summary>
		/// Names and values are appended to parallel lists, so index i in GetStringField and
		/// GetObjectField refers to the same parameter.
		/// </summary>
		public void SetParameter(string str, object obj)
		{
			SessionHandler.CollectState<ArrayList, object>(names, str, 974, 939);
			SessionHandler.CollectState<ArrayList, object>(this.values, obj, 645, 736);
			hasParameters = true;
		}
		
		protected DataResult()
		{
		}
		
		private string commandText = null;
		
		protected bool hasParameters = false;
		
		protected UntypedList names = new UntypedList();
		
		protected UntypedList values = new UntypedList();
		
		protected internal bool disposed = false;
	}
}
