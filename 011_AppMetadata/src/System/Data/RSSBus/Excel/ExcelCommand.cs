/*
 * Runs SQL text against the provider's session. The command holds its text, parameters and a
 * transaction reference, while timeout and command type live in a CommandRunner that is rebound to
 * the connection's session whenever the connection changes. Each execution first makes sure the
 * connection is open and its runtime settings applied. It then turns the text into cached
 * statement definitions, packs the parameters into NamedValue entries and passes both to a
 * QueryExecutor inside a data reader. Scalar and non-query calls are built on that reader, and
 * _queries stays cached until CommandText is reassigned.
 */
using System;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Transactions;
using System.Drawing.Design;
using App.Metadata;

namespace System.Data.RSSBus.Excel
{
	/// <summary>
	/// Represents an SQL command to be executed against the data source.
	/// </summary>
	[System.ComponentModel.Designer("System.Data.RSSBus.Excel.ExcelCommandDesigner, System.Data.RSSBus.Excel.Designer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
	public class ExcelCommand : DbCommand, IDbCommand, IDisposable, ICloneable
	{
		#region AboutDialog
		[ParenthesizePropertyName(true)]
		[DefaultValue("RSSBus ADO.NET Provider for Excel - www.rssbus.com")]
		[Description("Information about the component. Click to visit the product web page.")]
		[Editor(typeof(AboutExcelConnectionTypeEditor), typeof(UITypeEditor))]
		public string ProviderDescription
		{
			// The setter is empty, so assignments such as those from a designer have no effect and
			// the getter returns the same fixed text.
			get { return "RSSBus ADO.NET Provider for Excel [Build 5144]"; }
			set {}
		}
		#endregion AboutDialog
	
		#region Constructors/Destructor

		public ExcelCommand() : this(null, null)
		{}

		/// <summary>
		/// The chained constructor shares the source's connection object, while the settings below
		/// are copied one by one.
		/// </summary>
		public ExcelCommand(ExcelCommand cmd)
			: this(cmd.CommandText, cmd.GetConnection())
		{
			this.CommandTimeout     = cmd.CommandTimeout;
			this.CommandType        = cmd.CommandType;
			this.DesignTimeVisible  = cmd.DesignTimeVisible;
			// The transaction reference is shared, not duplicated.
			this.SetTransaction(cmd.GetTransaction());
			this.UpdatedRowSource   = cmd.UpdatedRowSource;

			// Each parameter is added as a clone, so editing the copy's parameters leaves the
			// original command untouched.
			foreach (ExcelParameter Param in cmd.GetParameters())
				this.GetParameters().Add(Param.Clone());
		}

		public ExcelCommand(string cmdText, ExcelConnection connection)
		{
			_transaction = null;
			_parameters = new ExcelParameterCollection();
			_updateRowSource = UpdateRowSource.None;
			_designTimeVisible = true;
			_commandText = "";
			_commandPlan = null;
			_queries = null;
			
			// This must come before SetConnection, because SetConnection passes the session to
			// _baseDataProcessor, which would still be null.
			SetPropertyDictionary();
			this.SetConnection(connection);
			// Assigned last and through the property, so a null cmdText becomes "" and any cached
			// statements are cleared.
			this.CommandText = cmdText;
		}
		#endregion Constructors/Destructor

		#region Implements DbCommand

		public override string CommandText
		{
			get { return _commandText; }
			set
			{
				_commandText = value ?? "";
				// Clearing the cache makes populateQueries parse the new text instead of reusing
				// statements from the old one.
				_queries = null;
			}
		}

		protected override DbConnection DbConnection
		{
			get { return _connection; }
			set
			{
				// The cast throws for any other DbConnection type; null is accepted and detaches
				// the runner from any session.
				_connection = (ExcelConnection) value;
				baseDataProcessor_updatePropertyDictionary();
			}
		}

		public ExcelConnection GetConnection()
		{
			return _connection;
		}

		public void SetConnection(ExcelConnection value)
		{
			_connection = value;
			baseDataProcessor_updatePropertyDictionary();
		}

		public override int CommandTimeout
		{
			// Timeout and command type live in the runner rather than in fields, so the copy
			// constructor reads them back from the source's runner.
			get { return _baseDataProcessor.GetTimeout(); }
			set { _baseDataProcessor.SetTimeout(value); }
		}

		public override CommandType CommandType
		{
			// An integer the runner holds that is not 1, 512 or 4 reads back as Text.
			get { return decodeCommandType(_baseDataProcessor.GetCommandType()); }
			set { _baseDataProcessor.SetCommandType(encodeCommandType(value)); }
		}

		protected override DbParameterCollection DbParameterCollection
		{	
			get { return GetParameters(); }
		}

		public ExcelParameterCollection GetParameters()
		{	
			return _parameters;
		}

		[DefaultValue(true)]
		[Browsable(false)]
		[DesignOnly(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool DesignTimeVisible
		{
			get { return _designTimeVisible; }
			set { _designTimeVisible = value; }
		}

		protected override System.Data.Common.DbTransaction DbTransaction
		{
			get { return GetTransaction(); }
			set { SetTransaction((ExcelTransaction) value); }
		}

		public ExcelTransaction GetTransaction()
		{
			return _transaction;
		}

		public void SetTransaction(ExcelTransaction value)
		{
			_transaction = value;
		}

		public override UpdateRowSource UpdatedRowSource
		{
			get { return _updateRowSource; }
			set { _updateRowSource = value; }
		}

		/// <summary>
		/// Does nothing, so a running command cannot be interrupted through this call.
		/// </summary>
		public override void Cancel()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return new ExcelParameter();
		}

		public override int ExecuteNonQuery()
		{
			int ret;
			// Non-query execution goes through the same reader path, and the count comes from
			// RecordsAffected before the reader is closed.
			DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default);
			ret = reader.RecordsAffected;
			reader.Close();
			return ret;
		}

		public override object ExecuteScalar()
		{
			object ret;
			checkConnectionState();
			using (IDataReader r = ExecuteExcelReader())
			{
				// Returns the first column of the first row, and plain null rather than DBNull
				// when there are no rows.
				if (r.Read()) ret = r.GetValue(0);
				else ret = null;
			}
			return ret;
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return internalExecuteDbDataReader(behavior);
		}

		private ExcelDataReader internalExecuteDbDataReader(CommandBehavior behavior)
		{
			checkConnectionState();

			try
			{
				ExcelDataReader reader = null;
				// Only with CloseConnection is a handler attached, so closing the reader also
				// closes the connection; otherwise adding null to the event changes nothing.
				EventHandler onClose = (behavior & CommandBehavior.CloseConnection) != 0 ? new EventHandler(onConnectionClose) : null;
				bool firstStatementQuery = isDescribeStatement();
				// If isDescribeStatement hit a parse error it cleared _queries, so this second
				// call repeats the parse and lets the error reach the catch below.
				populateQueries();
				_commandPlan = new App.Metadata.QueryExecutor();
				_commandPlan.Backend = _baseDataProcessor;
				_commandPlan.Context = _connection.Session;
				_commandPlan.Parameters = (App.Metadata.ItemList<App.Metadata.NamedValue>)this.paramToArray();
				// Command type and behaviour are turned into the executor's own flag values rather
				// than passed as ADO.NET enums.
				_commandPlan.Phase = App.Metadata.DataTypeHelper.ToCommandTypeFlag(this.CommandType);
				_commandPlan.Mode = App.Metadata.DataTypeHelper.FromCommandBehavior(behavior);
				reader = new ExcelDataReader(_queries, _commandPlan);

				reader.BaseReadClosed += onClose;

				return reader;
			}
			catch (Exception ex)
			{
				// Any failure, including a parse error, is rewrapped as code 500 with the inner
				// message appended, for example "Could not execute specified command: " followed
				// by that message.
				throw(App.Metadata.ExcelErrors.WrapException(500, "Could not execute specified command: " + ex.Message, ex));
			}
		}

		public ExcelDataReader ExecuteExcelReader()
		{
			return (ExcelDataReader) ExecuteReader();
		}

		public ExcelDataReader ExecuteExcelReaderBehavior(CommandBehavior behavior)
		{
			return (ExcelDataReader) ExecuteReader(behavior);
		}

		/// <summary>
		/// Creates a prepared (or compiled) version of the command on the data source.
		/// </summary>
		public override void Prepare() {}

		/// <summary>
		///Converts the paramaters to a list that we can use to execute against the
		///stack.
		/// </summary>
		/// <returns></returns>
		private System.Collections.Generic.List<App.Metadata.NamedValue> paramToArray() {
			System.Collections.Generic.List< App.Metadata.NamedValue > paramList = new System.Collections.Generic.List< App.Metadata.NamedValue >();

			foreach (ExcelParameter param in GetParameters()) {
				App.Metadata.NamedValue p = new App.Metadata.NamedValue();
				
				p.Name = param.ParameterName;
				// DBNull.Value becomes null, so the executor never sees DBNull.
				p.Value = param.Value == DBNull.Value ? null : param.Value;

				switch (param.Direction)
				{
					case ParameterDirection.Input:
						p.Index = 0;
						break;
					case ParameterDirection.InputOutput:
						p.Index = 2;
						break;
					case ParameterDirection.Output:
					// ReturnValue and any other direction fall here and are sent as 1, the same as
					// Output.
					default:
						p.Index = 1;
						break;
				}

				// Only the DbType's name goes along; Size, Precision and Scale are not passed.
				p.Text = App.Metadata.DataTypeHelper.DbTypeToName(param.DbType);
				paramList.Add(p);
			}

			return paramList;
		}

		#endregion Implements DbCommand


		#region Methods/Functions
		//Simple wrapper to update the connections on the command object to the proper
		//connection string values.
		private void baseDataProcessor_updatePropertyDictionary()
		{
			App.Metadata.CacheConnection propDictionary = null;
			// With no connection, a null session is passed and the runner ends up unbound.
			if (_connection != null) propDictionary = _connection.Session;
			_baseDataProcessor.SetConnection(propDictionary);
		}

		/// <summary>
		/// Needed for ICloneable
		/// </summary>
		object ICloneable.Clone()
		{
			return new ExcelCommand(this);
		}

		private void SetPropertyDictionary()
		{
			_baseDataProcessor = new App.Metadata.CommandRunner();
		}

		private void checkConnectionState()
		{
			// A missing connection is reported as error code 240 rather than as a null reference.
			if (GetConnection() == null) throw(App.Metadata.ExcelErrors.CreateFromCode(240));
			// Opens a closed connection on demand, so callers need not call Open first.
			if (GetConnection().State != ConnectionState.Open) GetConnection().Open();
			// Runs before every execution; the license part runs only once per connection, but the
			// trial row cap is applied on every call.
			GetConnection().ApplyRuntimeSettings();
		}


	private CommandType decodeCommandType(int commandType) {

			CommandType type;
			switch (commandType)
			{
				// The integers 1, 512 and 4 must stay in step with encodeCommandType below.
				case 1:
					type = CommandType.Text;
					break;
				case 512:
					type = CommandType.TableDirect;
					break;
				case 4:
					type = CommandType.StoredProcedure;
					break;
				default:
					type = CommandType.Text;
					break;
			}
			return type;

		}

		private int encodeCommandType(CommandType commandType) {

			int type;
			switch (commandType)
			{
				case CommandType.Text:
					type = 1;
					break;
				case CommandType.TableDirect:
					type = 512;
					break;
				case CommandType.StoredProcedure:
					type = 4;
					break;
				// Any CommandType value outside the three known ones is stored as 1, so it reads
				// back as Text.
				default:
					type = 1;
					break;
			}
			return type;

		}

		private void onConnectionClose(object sender, EventArgs args)
		{
			//Close the connection
			if (GetConnection() != null)
			{
				GetConnection().Close();
			}
		}

		#region fieldVariables
		private App.Metadata.CommandRunner _baseDataProcessor;
		private App.Metadata.QueryExecutor _commandPlan;

		private ExcelConnection _connection;
		private ExcelParameterCollection _parameters;
		private ExcelTransaction _transaction;
		private UpdateRowSource _updateRowSource;
		private bool _designTimeVisible = true;
		string _commandText = "";

		/// <summary>
		/// Parsed statements for _commandText; null means not yet parsed or invalidated by the
		/// CommandText setter.
		/// </summary>
		App.Metadata.CacheDefinition[] _queries = null;

		#endregion fieldVariables
		#endregion //Methods/Functions

		#region rewriteParserToEvaluateStatements
		/// <summary>
		/// Splits the command text into statements, or keeps it as a single statement
		/// when a query processor is configured, the connection is ready or the
		/// command is not plain text.
		/// </summary>
		private void populateQueries()
		{
			// Only a non-empty value for "QueryProcessor" from the shared defaults counts; null
			// and "" both leave it false.
			bool hasQueryProcessor = !String.IsNullOrEmpty(App.Metadata.ExcelAdoDefaults.Settings.o("QueryProcessor"));
			if (_connection.IsReady() || (this.CommandType != CommandType.Text) || hasQueryProcessor)
			{
				// This branch builds a fresh array on every call, while the split branch below is
				// reused until the text changes.
				_queries = new App.Metadata.CacheDefinition[] { App.Metadata.CacheDefinition.H(_commandText) };
			}
			else if (_queries == null) _queries = App.Metadata.CacheDefinition.S(_commandText);
		}

		private bool isDescribeStatement()
		{
			bool isDescribeStatement = false;
			try
			{
				populateQueries();
				// Only the first statement is checked; an empty array throws here and is caught,
				// giving false.
				isDescribeStatement = App.Metadata.QueryExecutor.IsSystemQuery(_queries[0]);
			}
			catch (Exception)
			{
				// Clearing the cache makes the next populateQueries call parse the text again
				// instead of keeping a partial result.
				_queries = null;
			}
			return isDescribeStatement;
		}
		#endregion
	}
}
