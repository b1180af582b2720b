/*
 * Wraps the provider session as an ADO.NET connection. The connection string lives in a string
 * builder, the open or closed state is read from the session, and Close goes through the session
 * and raises StateChange only when the state actually moves. The license is checked in the
 * constructor and, if not settled there, once more on the first call to ApplyRuntimeSettings,
 * which commands make before each execution and which also caps rows per page during a short
 * trial. Schema requests need an initialized session and turn other errors into provider
 * exceptions.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Transactions;
using System.ComponentModel;
using System.Drawing.Design;
using App.Metadata;

namespace System.Data.RSSBus.Excel
{
  /// <summary>
  /// Represents a connection to the data source.
  /// </summary>
	[LicenseProvider(typeof(ExcelLicenseProvider))]
	[Designer("System.Data.RSSBus.Excel.ExcelConnectionDesigner, System.Data.RSSBus.Excel.Designer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
	[ToolboxItem("System.Data.RSSBus.Excel.ExcelConnectionToolboxItem, System.Data.RSSBus.Excel.Designer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")]
	public class ExcelConnection : SchemaConnection, IDbConnection, IDisposable, ICloneable
	{
		#region AboutDialog
		[DefaultValue("RSSBus ADO.NET Provider for Excel - www.rssbus.com")]
		[Description("Information about the component. Click to visit the product web page.")]
		[ParenthesizePropertyName(true)]
		[Editor(typeof(AboutExcelConnectionTypeEditor), typeof(UITypeEditor))]
		public string ProviderDescription
		{
			get { return "RSSBus ADO.NET Provider for Excel [Build 5144]"; }
			set {}
		}
		#endregion AboutDialog


		#region Implements DbInteractable

		internal override DataTable GetDataSourceInformation()
		{
			// Builds the single-row table returned for the DataSourceInformation schema
			// collection, one typed column per metadata key.
			DataTable result = new DataTable();

			result.Columns.Add(SchemaConnection.Ansi92SqlSupportKey, typeof(bool));
			result.Columns.Add(SchemaConnection.QuotedIdentifierPartsKey, typeof(bool));
			result.Columns.Add(SchemaConnection.IdentifierOpenQuoteKey, typeof(string));
			result.Columns.Add(SchemaConnection.IdentifierCloseQuoteKey, typeof(string));
			result.Columns.Add(SchemaConnection.ParameterPrefixKey, typeof(string));
				
			result.Columns.Add(SchemaConnection.ParameterPrefixInNameKey, typeof(bool));
			result.Columns.Add(SchemaConnection.VerifySqlSupportKey, typeof(bool));
			result.Columns.Add(SchemaConnection.ColumnAliasSupportKey, typeof(bool));
			result.Columns.Add(SchemaConnection.TableAliasSupportKey, typeof(bool));

			result.Columns.Add(SchemaConnection.TableSupportKey, typeof(bool));
			result.Columns.Add(SchemaConnection.UserSupportKey, typeof(bool));
			result.Columns.Add(SchemaConnection.SchemaSupportKey, typeof(bool));
			result.Columns.Add(SchemaConnection.CatalogSupportKey, typeof(bool));

			result.Columns.Add(SchemaConnection.SupportedJoinOperatorsKey, typeof(int));
			result.Columns.Add(SchemaConnection.ParameterNamePatternKey, typeof(string));
			result.Columns.Add(SchemaConnection.ParameterMarkerFormatKey, typeof(string));

			result.Columns.Add(SchemaConnection.ParameterNameMaxLengthKey, typeof(int));

			result.Columns.Add(SchemaConnection.DataSourceProductNameKey, typeof(string));
			result.Columns.Add(SchemaConnection.DataSourceProductVersionKey, typeof(string));
			result.Columns.Add(DbMetaDataColumnNames.NumberOfIdentifierParts, typeof(int));

			DataRow metaDataRow = result.NewRow();

			metaDataRow[SchemaConnection.Ansi92SqlSupportKey] = false;
			metaDataRow[SchemaConnection.QuotedIdentifierPartsKey] = true;
			// Identifiers are quoted with square brackets, and NumberOfIdentifierParts of 1 below
			// means names are never multipart.
			metaDataRow[SchemaConnection.IdentifierOpenQuoteKey] = "[";
			metaDataRow[SchemaConnection.IdentifierCloseQuoteKey] = "]";
			metaDataRow[SchemaConnection.ParameterPrefixKey] = "@";
				
			// The @ prefix is part of the parameter name, and with a marker format of "{0}" the
			// marker is the name itself, for example "@id".
			metaDataRow[SchemaConnection.ParameterPrefixInNameKey] = true;
			metaDataRow[SchemaConnection.VerifySqlSupportKey] = false;
			metaDataRow[SchemaConnection.ColumnAliasSupportKey] = false;
			metaDataRow[SchemaConnection.TableAliasSupportKey] = false;

			metaDataRow[SchemaConnection.TableSupportKey] = false;
			metaDataRow[SchemaConnection.UserSupportKey] = false;
			metaDataRow[SchemaConnection.SchemaSupportKey] = false;
			metaDataRow[SchemaConnection.CatalogSupportKey] = false;

			// 0 equals SupportedJoinOperators.None, so no join operators are reported.
			metaDataRow[SchemaConnection.SupportedJoinOperatorsKey] = 0;
			// The first character must be a letter, _, @ or #, and later characters may also be
			// digits, the fullwidth low line or $; the name must be followed by whitespace or the
			// end, so "@id" matches and "@id," does not.
			metaDataRow[SchemaConnection.ParameterNamePatternKey] = @"^[\p{Lo}\p{Lu}\p{Ll}\p{Lm}_@#][\p{Lo}\p{Lu}\p{Ll}\p{Lm}\p{Nd}\uFF3F_@#\$]*(?=\s+|$)";
			metaDataRow[SchemaConnection.ParameterMarkerFormatKey] = "{0}";

			metaDataRow[SchemaConnection.ParameterNameMaxLengthKey] = 180;

			metaDataRow[SchemaConnection.DataSourceProductNameKey] = "RSSBus ADO.NET Provider for Excel";
			metaDataRow[SchemaConnection.DataSourceProductVersionKey] = "1.0.5144.0";
			metaDataRow[DbMetaDataColumnNames.NumberOfIdentifierParts] = 1;

			result.Rows.Add(metaDataRow);
			return result;
		}

		#endregion Implements DbInteractable

		#region Constructors/Destructor

		private static object GetDesignHost()
		{
			return null;
		}

		private static object TryGetDesignHost()
		{
			try
			{
				return GetDesignHost();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExcelConnection"/> class.
		/// </summary>
		public ExcelConnection() : this("") {}

		~ExcelConnection() 
		{
			// Runs during garbage collection, so the provider is released even when Dispose was
			// never called.
			Session.ReleaseProvider();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExcelConnection"/> class
		/// when given a string containing the connection string.
		/// </summary>
		/// <param name="connectionString">
		/// The connection properties used to open the connection.
		/// </param>
		public ExcelConnection(string connectionString) : this(connectionString, null) {}

		/// <summary>
		/// Constructor to use if you are passing the licKey from code to initialize a
		/// project created instance of the connection object.
		/// </summary>
		public ExcelConnection(string connectionString, string licKey)
		{
			// The builder must exist before the ConnectionString assignment below, because that
			// setter writes into it.
			this.connectionBuilder = new ExcelConnectionStringBuilder();
			this.m_blnLicenseConfirmed = false;
			// -1 marks trial days as unknown until a license check fills the value in.
			this.m_intTrialDays = -1;

			this.ConnectionString = connectionString;
			// Under the Mono runtime the license is marked confirmed here, so no check runs in the
			// constructor or in ApplyRuntimeSettings.
			if (Type.GetType("Mono.Runtime") != null)
			{
				this.m_blnLicenseConfirmed = true;
			}
			else if(licKey != null)
			{
				// A key was passed in from code, so check that key.
				this.licKey = licKey;
				// The key's trial days are written back through the ref argument, which later sets
				// the row cap in ApplyRuntimeSettings.
				LicenseKeys.p(14, typeof(ExcelConnection), licKey, ref this.m_intTrialDays);
				this.m_blnLicenseConfirmed = true;
			}
			else if (TryGetDesignHost() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)
			{
				lock (typeof(LicenseManager))
				{
				    LicenseContext licenseContext = LicenseManager.CurrentContext;
					try 
					{
						LicenseManager.CurrentContext = new RuntimeLicenseContext();
						LicenseManager.LockContext(licenseContextSyncObject);
						LicenseManager.Validate(typeof(ExcelConnection), this);
					}
					catch (Exception){}
					finally
					{
						LicenseManager.UnlockContext(licenseContextSyncObject);
						LicenseManager.CurrentContext = licenseContext;
					}
				}
			}
			else
			{
				// LicenseManager.Validate throws a LicenseException when no valid license is
				// found, so construction fails instead of returning a connection.
				this.license = LicenseManager.Validate(typeof(ExcelConnection), this);
			}
		}

		#endregion //Constructors/Destructors

		#region Run Time License

		[Browsable(false)]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Excel")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicenseKey
		{
			get 
			{
				// A key already held, passed in or set earlier, wins over deriving one.
				if (licKey != null && licKey.Length > 0) 
					return licKey;

				try
				{
					int trialDays = 0;
					// The derived key is cached in licKey; the trial days obtained here are
					// discarded.
					licKey = LicenseKeys.D(14, typeof(ExcelConnection), ref trialDays);
				}
				catch (Exception){}

				// A failure to derive a key is swallowed, so the getter returns "" instead of
				// throwing.
				return licKey == null ? "" : licKey;
			}
			set
			{ 
				// Null and "" are ignored; "-" is first stored like any key and then cleared by
				// the next check, leaving licKey null.
				if (value != null && value.Length > 0)
					licKey = value; 
				if (value == "-")
					licKey = null; 
			}
		}
		#endregion

		#region PrivateMemberVariables

		ExcelConnectionStringBuilder connectionBuilder;
		private object license = null;
		private string licKey;

		private bool m_blnLicenseConfirmed;
		private int m_intTrialDays;

		private static object licenseContextSyncObject = new object();
		#endregion

		#region Implements DbConnection

		public override string ConnectionString
		{
			// The builder is the only store for the string, so getting it back reflects whatever
			// the builder keeps.
			get { return connectionBuilder.GetConnectionString(); }
			set
			{
				// EnsureNotOpen runs before the builder is changed.
				EnsureNotOpen();
				connectionBuilder.SetConnectionString(value);
			}
		}

		public override int ConnectionTimeout
		{
			// Read live from the session on each call rather than from the connection string.
			get { return Session.GetTimeoutSeconds(); }
		}

		public override string Database
		{
			get { return ""; }
		}

		public override string DataSource
		{
			get { return "RSSBus ADO.NET Provider for Excel"; }
		}

		protected override DbProviderFactory DbProviderFactory
		{
			get { return GetProviderFactory(); }
		}

		public ExcelProviderFactory GetProviderFactory()
		{
			return ExcelProviderFactory.Instance;
		}

		public override string ServerVersion
		{
			get { return "1.0.5144.0"; }
		}

		public override ConnectionState State
		{
			// There is no state field: Open or Closed is derived from the session each time, and
			// no other state is reported.
			get { return (Session.IsInitialized() ? ConnectionState.Open : ConnectionState.Closed); }
		}

		protected override System.Data.Common.DbTransaction BeginDbTransaction(IsolationLevel il)
		{
			return BeginExcelTransaction(il);
		}

		public ExcelTransaction BeginExcelTransaction(IsolationLevel il)
		{
			// The isolation level is ignored and every transaction is created the same way.
			return new ExcelTransaction(this);
		}

		/// <summary>
		/// Does nothing, so ambient System.Transactions transactions are not joined.
		/// </summary>
		public override void EnlistTransaction(System.Transactions.Transaction transaction)
		{
		}

		public override void ChangeDatabase(string databaseName)
		{
		}

		public override void Close()
		{
			try
			{
				// State is captured before closing, so StateChange is raised only when closing
				// moved it, not when closing an already closed connection.
				ConnectionState prevState = State;
				Session.CloseConnection();
				if (prevState != State)
				{
					OnStateChange(new StateChangeEventArgs(prevState, State));
				}
			}
			catch (Exception e)
			{
				// Any failure, including one thrown by a StateChange handler, is converted into a
				// provider exception.
				throw (ExcelErrors.FromException(e));
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Close runs only on explicit disposal; during finalization the destructor releases
			// the provider instead.
			if (disposing) Close();
			base.Dispose(disposing);
		}

		protected override System.Data.Common.DbCommand CreateDbCommand()
		{
			return new ExcelCommand("", this);
		}

		public ExcelCommand CreateExcelCommand()
		{
			return new ExcelCommand("", this);
		}

		internal void ApplyRuntimeSettings()
		{
			//Only initialize once, consecutively good to go.
			if (!m_blnLicenseConfirmed)
			{
				//We would have gotten the license key via connection string so just store it
				//allowing for validating it later.
				if (String.IsNullOrEmpty(licKey) && !String.IsNullOrEmpty(connectionBuilder.Rtk)) licKey = connectionBuilder.Rtk;
				LicenseKeys.p(14, typeof(ExcelConnection), licKey, ref m_intTrialDays);
				m_blnLicenseConfirmed = true;
			}

			// Only 1 to 30 trial days apply the cap: 12 days sets 20 rows per page, while 0, -1 or
			// 45 leave the session unchanged.
			if ((m_intTrialDays > 0) && (m_intTrialDays <= 30))
			{
				Session.MaxRowsPerPage = 20;
			}
		}

		#endregion Implements DbConnection

		#region Schema Retrieval
	
		public override DataTable GetSchema()
		{
			// With no collection name, the list of metadata collections is returned.
			return GetSchema(DbMetaDataCollectionNames.MetaDataCollections);
		}

		public override DataTable GetSchema(string collectionName)
		{
 			return GetSchema(collectionName, null);
		}

		public override DataTable GetSchema(string collectionName, string[] restrictionValues)
		{
			// Error 201 is raised before any lookup when the session is not initialized.
			if (!Session.IsInitialized()) throw(ExcelErrors.CreateFromCode(201));
			try
			{
				return GetSchema2(collectionName, restrictionValues);
			}
			catch (DbException)
			{
                // Provider exceptions are rethrown as they are, so only other exceptions are
                // converted below.
                throw;
			}
			catch (Exception e)
			{
				throw(ExcelErrors.FromException(e));
			}
		}

		internal override DataTable ReadRows(string sharedCommandText, string restrictionColumn, string restrictionValue, DataTable table)
		{
			ExcelCommand cmd = new ExcelCommand(sharedCommandText, this);
			// The restriction value is bound as one parameter whose name is the restriction
			// column, so the shared text must refer to that name.
			cmd.GetParameters().Add(restrictionColumn, restrictionValue);
			using (ExcelDataAdapter da = new ExcelDataAdapter(cmd))
			{
				// Rows are added to the caller's table, and the same instance is returned.
				da.Fill(table);
				return table;
			}
		}

		#endregion

		#region Designer Support
		/// <summary>
		/// Empty virtual hooks that subclasses can override.
		/// </summary>
		public virtual void OnOpening()
		{
		}

		public virtual void OnClosing()
		{
		}
		#endregion

		public object Clone()
		{
			// Only the connection string and license key are copied, and a non-null key takes the
			// constructor's key-check path.
			return new ExcelConnection(ConnectionString, licKey);
		}
	}

}
