/*
 * ADO.NET connection whose open, close, state and schema calls go to the inherited nativeSession,
 * while an ExcelConnectionStringBuilder holds every setting. Construction decides how licensing is
 * handled. A supplied runtime key is applied at once; otherwise LicenseManager validates the type,
 * and ValidateLicenseState later applies any key still pending. Open copies the builder's settings
 * onto the session as string properties before opening it, then sets up LogState. BeginTransaction
 * returns an ExcelTransaction whose commit and rollback reach the empty virtual methods here.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing.Design;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using App.Archiving;

using System.ComponentModel;
using System.Transactions;


namespace System.Data.RSSBus.Excel {
	/// <summary>
	/// Represents a connection to an Excel data source.
	/// </summary>
  [Designer(typeof(ExcelConnectionDesigner))]
	[ToolboxItem(typeof(ExcelConnectionToolboxItem))]
  [LicenseProvider (typeof(ExcelLicenseProvider))]
  public class ExcelConnection : SchemaConnectionBase, IDbConnection, ICloneable {
    /// <summary>
    /// Cached runtime key. It is filled by the rtk constructor, by ExcelLicenseProvider through the
    /// RuntimeLicense setter, by the RuntimeLicense getter, or from the connection string's RTK in
    /// ValidateLicenseState.
    /// </summary>
    string runtimeLicense;
		/// <summary>
		/// Set only where LicenseManager.Validate runs under the current context; the
		/// SavedLicenseContext path discards the result.
		/// </summary>
		License license = null;

    [System.ComponentModel.ParenthesizePropertyName(true)]
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("RSSBus ADO.NET Provider for Excel - www.rssbus.com")]
    [Editor(typeof(AboutExcelConnectionTypeEditor), typeof(UITypeEditor))]
    public string About {
      get { return "RSSBus ADO.NET Provider for Excel [Build 5144]"; }
      set { }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Excel")]
    [DefaultValue("")]
    [Browsable(false)]    	  
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      // Returns the cached key when it is non-empty. Otherwise it asks LicenseHelper for one, with
      // errors swallowed, and caches the result. A null result is returned as an empty string, so
      // callers never see null.
      get  {
        if (this.runtimeLicense!=null && this.runtimeLicense.Length>0)
        	return this.runtimeLicense;
        try{
          int status = 0;
        	this.runtimeLicense = LicenseHelper.GetLicenseKey(14, typeof(ExcelConnection), ref status);
        }
        catch(Exception ){}
				
				return this.runtimeLicense == null ? "" : this.runtimeLicense;
      }
      // Null or empty values are ignored and the current key is kept. The value "-" clears the
      // key: it passes the length check and is stored, then the second test resets the field to
      // null, so the next get looks the key up again.
      set {
        if (value!=null && value.Length>0)
        	this.runtimeLicense = value;
        if (value == "-")
        	this.runtimeLicense = null;
        
      }
    }

    /// <summary>
    /// True once a key has been applied (or on Mono). ValidateLicenseState checks it so that the
    /// key is applied only once per connection.
    /// </summary>
    private bool connecting = false;
    /// <summary>
    /// Filled by LicenseHelper.ApplyRuntimeKey through ref and stays -1 until a key is applied.
    /// </summary>
    private int days = -1;
    public ExcelConnection() : this("") { }
    
    /// <summary>
    /// Holds every connection setting. ConnectionString reads and writes through it, and Open
    /// copies its values to the session.
    /// </summary>
    internal ExcelConnectionStringBuilder connectionStringBuilder = new ExcelConnectionStringBuilder();
    public ExcelConnectionStringBuilder Settings { get { return connectionStringBuilder; } }
		
    /// <summary>
    /// Initializes a new instance of the <see cref="ExcelConnection"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string for the connection.</param>
    public ExcelConnection(string connectionString) : this(connectionString, null) { }
    
    /// <summary>
    /// The connection string is stored before any license step, so it is set on every path,
    /// including the early Mono return.
    /// </summary>
    public ExcelConnection(string connectionString, string rtk) {
			
     	this.ConnectionString = connectionString;
      // On the Mono runtime, the connection is marked as connecting and all license handling below
      // is skipped.
      if (Type.GetType("Mono.Runtime")!=null){
        this.connecting = true;
        return;
      }
			
			// An explicit key, such as the one passed by Clone, is stored and applied immediately;
			// this also fills days.
			if(null != rtk){
				runtimeLicense = rtk;
				LicenseHelper.ApplyRuntimeKey(14, typeof(ExcelConnection), rtk, ref days);
				connecting = true;
			}
			else{
				// This path swaps the process-wide LicenseManager.CurrentContext, so it runs under
				// a monitor on typeof(LicenseManager) and restores the previous context in
				// finally. SavedLicenseContext supplies the stored keys, and LockContext stops
				// other code from replacing the context until UnlockContext is called with the
				// same key. Any exception from Validate is swallowed.
				if((null != TryGetHostContext()) && LicenseUsageMode.Runtime == LicenseManager.CurrentContext.UsageMode ){
					Type type = typeof(LicenseManager);
					bool lockWasTaken = false;
					try{
						System.Threading.Monitor.Enter(type, ref lockWasTaken);
						LicenseContext context = LicenseManager.CurrentContext;
						try{
							LicenseManager.CurrentContext = new SavedLicenseContext();
							LicenseManager.LockContext(ExcelConnection.contextLockKey);
							LicenseManager.Validate(typeof(ExcelConnection), this);
						}catch(Exception){}
						finally {
							LicenseManager.UnlockContext(ExcelConnection.contextLockKey);
							LicenseManager.CurrentContext = context;
						}
					}
					finally {
						if (lockWasTaken) {
							System.Threading.Monitor.Exit(type);
						}
					}
				}//if context
				else{
					// Validation here uses the current context. A failure propagates out of the
					// constructor; on success, the License is kept in the license field.
					license = LicenseManager.Validate(typeof(ExcelConnection), this);
				}
			}
    }
		
		~ExcelConnection(){
			nativeSession.Release();
		}

		private static object GetHostContext() {
			return null;
		}

		/// <summary>
		/// Turns any exception from GetHostContext into null, so the constructor's check never
		/// fails there.
		/// </summary>
		private static object TryGetHostContext() {
			try {
				return GetHostContext();
			} catch {
				return null;
			}
		}
		
    /// <summary>
    /// Builds the one-row DataSourceInformation table. It reports no ANSI-92 SQL, square-bracket
    /// identifier quoting, @-prefixed parameter names of up to 180 characters, and no aliases,
    /// catalogs, schemas or joins (join operators 0). Each name has one identifier part.
    /// </summary>
    internal override DataTable BuildDataSourceInformation() { 
      DataTable dataTable = new DataTable();
      dataTable.Columns.Add(SchemaConnectionBase.SupportsAnsi92SqlName, typeof(System.Boolean));
      dataTable.Columns.Add(SchemaConnectionBase.SupportsQuotedIdentifierPartsName, typeof(System.Boolean));
      dataTable.Columns.Add(SchemaConnectionBase.IdentifierOpenQuoteName, typeof(string));
      dataTable.Columns.Add(SchemaConnectionBase.IdentifierCloseQuoteName, typeof(string));
      dataTable.Columns.Add(SchemaConnectionBase.ParameterPrefixName, typeof(string));
      dataTable.Columns.Add(SchemaConnectionBase.ParameterPrefixInNameName, typeof(System.Boolean));
      dataTable.Columns.Add(SchemaConnectionBase.SupportsVerifySqlName, typeof(System.Boolean));
      dataTable.Columns.Add(SchemaConnectionBase.ColumnAliasSupportedName, typeof(System.Boolean));
      dataTable.Columns.Add(SchemaConnectionBase.TableAliasSupportedName, typeof(System.Boolean));
      dataTable.Columns.Add(SchemaConnectionBase.TableSupportedName, typeof(System.Boolean));
      dataTable.Columns.Add(SchemaConnectionBase.UserSupportedName, typeof(System.Boolean));
      dataTable.Columns.Add(SchemaConnectionBase.SchemaSupportedName, typeof(System.Boolean));
      dataTable.Columns.Add(SchemaConnectionBase.CatalogSupportedName, typeof(System.Boolean));
      dataTable.Columns.Add(SchemaConnectionBase.SupportedJoinOperatorsKey, typeof(Int32));
      dataTable.Columns.Add(SchemaConnectionBase.ParameterNamePatternKey, typeof(string));
      dataTable.Columns.Add(SchemaConnectionBase.ParameterMarkerFormatKey, typeof(string));
      dataTable.Columns.Add(SchemaConnectionBase.ParameterNameMaxLengthKey, typeof(Int32));
      dataTable.Columns.Add(SchemaConnectionBase.DataSourceProductNameKey, typeof(string));
      dataTable.Columns.Add(SchemaConnectionBase.DataSourceProductVersionKey, typeof(string));
      dataTable.Columns.Add(DbMetaDataColumnNames.NumberOfIdentifierParts, typeof(Int32));

     	DataRow row = dataTable.NewRow();
      row[SchemaConnectionBase.SupportsAnsi92SqlName] = false;
      row[SchemaConnectionBase.SupportsQuotedIdentifierPartsName] = true;
      row[SchemaConnectionBase.IdentifierOpenQuoteName] = "[";
      row[SchemaConnectionBase.IdentifierCloseQuoteName] = "]";
      row[SchemaConnectionBase.ParameterPrefixName] = "@";
      row[SchemaConnectionBase.ParameterPrefixInNameName] = true;
      row[SchemaConnectionBase.SupportsVerifySqlName] = false;
      row[SchemaConnectionBase.ColumnAliasSupportedName] = false;
      row[SchemaConnectionBase.TableAliasSupportedName] = false;
      row[SchemaConnectionBase.TableSupportedName] = false;
      row[SchemaConnectionBase.UserSupportedName] = false;
      row[SchemaConnectionBase.SchemaSupportedName] = false;
      row[SchemaConnectionBase.CatalogSupportedName] = false;
			row[SchemaConnectionBase.SupportedJoinOperatorsKey] = 0;
      row[SchemaConnectionBase.ParameterNamePatternKey] = "^[\\p{Lo}\\p{Lu}\\p{Ll}\\p{Lm}_@#][\\p{Lo}\\p{Lu}\\p{Ll}\\p{Lm}\\p{Nd}\\uff3f_@#\\$]*(?=\\s+|$)";
      row[SchemaConnectionBase.ParameterMarkerFormatKey] = "{0}";
      row[SchemaConnectionBase.ParameterNameMaxLengthKey] = 180;
			row[SchemaConnectionBase.DataSourceProductNameKey] = "RSSBus ADO.NET Provider for Excel";
			row[SchemaConnectionBase.DataSourceProductVersionKey] = "1.0.5144.0";
      row[DbMetaDataColumnNames.NumberOfIdentifierParts] = 1;
      dataTable.Rows.Add(row);
      return dataTable;
    }    


				         /*
				          * this.ConnectionString
				          *
				          * Return the connection string.    
				          */
		public override string ConnectionString {
			get {
				return connectionStringBuilder.ConnectionString;
			}
			set {
				CheckStateForProperties();
				connectionStringBuilder.ConnectionString = value;
			}
		}
		
		/// <summary>
		/// Gets the reported time in seconds to wait while trying 
		/// to establish a connection before terminating the attempt.
		/// </summary>
		public override int ConnectionTimeout {
			get { return this.nativeSession.GetConnectionTimeout(); }
		}

						/*
					 * this.Database	
					 *
					 * Return the current database.
					 *
					 */
		public override string Database {
			get { return ""; }
		}

						/*
					 * this.DataSource	
					 *
					 * Return the data source.
					 *
					 */
		/// <summary>
		/// Gets the name of the data source to which to connect.
		/// </summary>
		public override string DataSource {
			get { return "RSSBus ADO.NET Provider for Excel"; }
		}

		protected override DbProviderFactory DbProviderFactory {
			get { return this.ProviderFactory; }
		}
		
		public ExcelProviderFactory ProviderFactory {
			get { return ExcelProviderFactory.Instance; }
		}

						/*
					 * this.ServerVersion	
					 *
					 * Return the server version.
					 *
					 */
    /// <summary>
		/// Gets the version of the database server to which to connect.
		/// </summary>
    public override string ServerVersion {
			get { return "1.0.5144.0"; }
    }

						/*
					 * this.State	
					 *
					 * Return the state of the connection.
					 *
					 */
    public override ConnectionState State {
			get { 
				// State is read from the session on every call rather than cached, and only Open
				// or Closed is ever reported.
				return this.nativeSession.IsOpen() ? ConnectionState.Open : ConnectionState.Closed; 
			}
    }

						/*
					 * this.BeginDbTransaction(isolationLevel)	
					 *
					 * Begin a database transaction with the specified level.
					 *
					 */
		/// <summary>Begins a transaction with the given isolation level.</summary>
		/// <param name="isolationLevel">One of the <see cref="IsolationLevel"/>	values.</param>
		/// <returns>A <see cref="ExcelTransaction"/> object representing the new transaction.</returns>
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { 	
			return this.BeginTransaction(isolationLevel); 
		}

    /// <summary>
    /// The isolation level is ignored; the returned transaction always reports ReadCommitted.
    /// </summary>
    public new ExcelTransaction BeginTransaction(IsolationLevel isolationLevel) { 	
			return new ExcelTransaction(this); 
		}

		public override void EnlistTransaction(Transaction transaction) {
		}

						/*
					 * this.ChangeDatabase(databaseName)	
					 *
					 * Change the current database.
					 *
					 */
		public override void ChangeDatabase(string databaseName) {}

						/*
					 * this.Close()	
					 *
					 * Close the connection.
					 *
					 */
		public override void Close() {
			try {
				// State is captured before the session call and compared after it, so StateChange
				// is raised only when closing changed it; closing an already closed connection
				// raises nothing. Any error, including one from an event handler, is rethrown
				// through ErrorFactory.
				ConnectionState currstate = State;
				
				nativeSession.Close();
				
				if( currstate != State )
					this.OnStateChange(new StateChangeEventArgs(currstate, State));
			} catch(Exception e) { 
				throw ErrorFactory.FromException(e);
			}
		}

		/// <summary>
		/// Releases all resources used by the <see cref="T:System.Data.Common.DbConnection"></see>.
		/// </summary>
		/// <param name="disposing"><b>true</b> to release managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing ) {
			if (disposing) {
				Close();
			}
			base.Dispose(disposing);
		}

				    /*
					 * this.CreateDbCommand()	
					 *
					 * Create a database command.
					 *
					 */
		protected override DbCommand CreateDbCommand() {
		  	return new ExcelCommand("", this);
		}
		
    public new ExcelCommand CreateCommand() {
		  	return new ExcelCommand("", this);
		}
    public ExcelCommand CreateExcelCommand() { return CreateCommand(); }

						    /*
					 * this.Open()	
					 *
					 * Open the database connection.
					 *
					 */
		public override void Open() {
			// Opening an already open connection is an error (code 200), not a no-op.
			if ( nativeSession.IsOpen() )
				throw ErrorFactory.CreateError(200);
				 
			try {
				// Every value is passed as a string; typed settings go through ToString, so true
				// becomes "True".
				nativeSession.SetProperty("AllowFormula", connectionStringBuilder.AllowFormula.ToString());
				nativeSession.SetProperty("AutoCache", connectionStringBuilder.AutoCache.ToString());
				nativeSession.SetProperty("AutoDiscoverColumnType", connectionStringBuilder.AutoDiscoverColumnType.ToString());
				nativeSession.SetProperty("CacheConnection", connectionStringBuilder.CacheConnection);
				nativeSession.SetProperty("CacheLocation", connectionStringBuilder.CacheLocation);
				nativeSession.SetProperty("CacheMetadata", connectionStringBuilder.CacheMetadata.ToString());
				nativeSession.SetProperty("CacheProvider", connectionStringBuilder.CacheProvider);
				nativeSession.SetProperty("EmptyValueMode", connectionStringBuilder.EmptyValueMode);
				nativeSession.SetProperty("ExcelFile", connectionStringBuilder.ExcelFile);
				nativeSession.SetProperty("Header", connectionStringBuilder.Header.ToString());
				nativeSession.SetProperty("IgnoreCalcError", connectionStringBuilder.IgnoreCalcError.ToString());
				nativeSession.SetProperty("Location", connectionStringBuilder.Location);
				nativeSession.SetProperty("Logfile", connectionStringBuilder.Logfile);
				nativeSession.SetProperty("NullValueMode", connectionStringBuilder.NullValueMode);
				nativeSession.SetProperty("Offline", connectionStringBuilder.Offline.ToString());
				nativeSession.SetProperty("Orientation", connectionStringBuilder.Orientation);
				nativeSession.SetProperty("Other", connectionStringBuilder.Other);
				nativeSession.SetProperty("PseudoColumns", connectionStringBuilder.PseudoColumns);
				nativeSession.SetProperty("QueryCache", connectionStringBuilder.QueryCache);
				nativeSession.SetProperty("Recalculate", connectionStringBuilder.Recalculate.ToString());
				nativeSession.SetProperty("RTK", connectionStringBuilder.RTK);
				nativeSession.SetProperty("Tables", connectionStringBuilder.Tables);
				nativeSession.SetProperty("Verbosity", connectionStringBuilder.Verbosity);
				nativeSession.SetProperty("Version", connectionStringBuilder.Version);
				
				// additional properties
        foreach(KeyValuePair<string, string> pair in connectionStringBuilder.GetExtraProperties()){
            nativeSession.SetProperty(pair.Key, pair.Value);
        }
        
        ConnectionState currstate = State;
				
				nativeSession.Open();
				
				if( currstate != State )
					this.OnStateChange(new StateChangeEventArgs(currstate, State));
					
				// Logging is set up only after the session has opened successfully.
				LogState.Writer = nativeSession.GetLogWriter();
				LogState.LogFile = connectionStringBuilder.Logfile;
				int verbosity = 1;
				// Verbosity falls back to 1 when the setting is not an integer: "3" gives 3, while
				// "" or "high" gives 1.
				bool success = int.TryParse(connectionStringBuilder.Verbosity, out verbosity);
				LogState.Verbosity = success ? verbosity : 1;

			}
			catch(ArgumentException ){
				// ArgumentException and DbException pass through unchanged; only other exceptions
				// are wrapped by ErrorFactory.
				throw ;
			}
			catch(DbException){
				throw ;
			}
			catch(Exception e) { 
				throw ErrorFactory.FromException(e);
			}
		}

		/// <summary>
		/// Applies the runtime key at most once. If no key is cached, the connection string's RTK
		/// is used, and ApplyRuntimeKey fills days. The days check runs on every call: a value from
		/// 1 to 30 sets LicenseWarningLevel to 20, so days 12 sets it, while 0 or 45 leave it
		/// unchanged.
		/// </summary>
		internal void ValidateLicenseState() {
			if (!connecting) {
				if (!string.IsNullOrEmpty(connectionStringBuilder.RTK) && string.IsNullOrEmpty(runtimeLicense))
					runtimeLicense = connectionStringBuilder.RTK;
				LicenseHelper.ApplyRuntimeKey(14, typeof(ExcelConnection), runtimeLicense, ref days);
				connecting = true;
			}
			if (days > 0 && days <= 30)
				nativeSession.LicenseWarningLevel = 20;
		}

		public Hashtable GetLastResult() {
			return GetAttributeMap();
		}

		public void TestConnection() {
			base.TestConnection();
		}

		public override DataTable GetSchema() {
			return GetSchema("MetaDataCollections");
		}

		public override DataTable GetSchema(string collection) {
			return GetSchema(collection, null);
		}

		public override DataTable GetSchema(string collection, string[] restrictions) {
			// Schema queries need an open session (error 201 otherwise). DbException passes
			// through and other failures are wrapped.
			if (!nativeSession.IsOpen())
				throw ErrorFactory.CreateError(201);
			try {
				return GetSchema2(collection, restrictions);
			}
			catch(DbException){
				throw ;
			}
			catch(Exception e) {
				throw ErrorFactory.FromException(e);
			}
		}

		/// <summary>
		/// Runs a single-parameter query through ExcelCommand and ExcelDataAdapter and fills and
		/// returns the caller's own table. The adapter is disposed after the fill.
		/// </summary>
		internal override DataTable QueryTable(string query, string parameterName, string parameterValue, DataTable table) {
			ExcelCommand command = new ExcelCommand(query, this);
			command.Parameters.AddWithValue(parameterName, parameterValue);
			using (ExcelDataAdapter adapter = new ExcelDataAdapter(command)) {
				adapter.Fill(table);
				return table;
			}
		}

		/// <summary>
		/// Commit and rollback do nothing here. ExcelTransaction calls them, and subclasses may
		/// override them.
		/// </summary>
		public virtual void CommitTransaction() {
		}

		public virtual void RollbackTransaction() {
		}

		public string Config(string config) {
			ConnectionConfig connectionConfig = new ConnectionConfig(config);
			return nativeSession.ApplyConfig(connectionConfig);
		}

		/// <summary>
		/// The copy gets the same connection string and cached key. It takes the constructor's rtk
		/// path when a key is cached, and the LicenseManager path when runtimeLicense is null.
		/// </summary>
		public object Clone() {
			return new ExcelConnection(ConnectionString, runtimeLicense);
		}
		
  /// <summary>
  /// The same object is passed to LockContext and UnlockContext; only the instance that locked the
  /// context can unlock it.
  /// </summary>
  private static readonly Object contextLockKey = new Object();
		
  }
}
