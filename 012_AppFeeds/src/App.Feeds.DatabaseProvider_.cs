using System;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;


using App.Feeds;


namespace App.Feeds
{
	/// <summary>
	/// Base class of the database providers: resolves connections and holds the SQL conventions of a data source.
	/// </summary>
	internal abstract class DatabaseProvider
	{
		//=========================================================================
		//		Static Data
		//=========================================================================
		private static KeyedList<string, DatabaseProvider>	registry			= new KeyedList<string, DatabaseProvider>();

		internal static OleDbProvider		OleDb		= new OleDbProvider();
		internal static InMemoryProvider		InMemory		= new InMemoryProvider();
		internal static MySqlProvider		MySql		= new MySqlProvider();
		internal static SqlServerProvider		SqlServer		=	new SqlServerProvider();
		internal static SqliteProvider		Sqlite		=	new SqliteProvider();
		internal static OracleProvider		Oracle		=	new OracleProvider();
		internal static PostgresProvider		Postgres		=	new PostgresProvider();
		internal static FirebirdProvider		Firebird		=	new FirebirdProvider();

		/// <summary>
		/// This provider is private, so it can be reached only through the registry, by name.
		/// </summary>
		private static SqlCeProvider		SqlCe		= new SqlCeProvider();

		//=========================================================================
		//		Attributes And Constructors
		//=========================================================================
		private SqlDialect	dialect		= null;
		private bool			quoteEnabled		= false;

		private string[]		fallbackProviders			= new string[0];

		private string			providerName			= null;

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructs the Static Area of the class.
		/// </summary>
		////////////////////////////////////////////////////////////////
		static DatabaseProvider()
		{
			// Names are stored in upper case, and FromName upper-cases its argument, so lookup
			// ignores case.
			registry.Set(OleDbProvider.ProviderName.ToUpper(), OleDb);			
			registry.Set(InMemoryProvider.ProviderName.ToUpper(), InMemory);
			registry.Set(MySqlProvider.ProviderName.ToUpper(), MySql);
			registry.Set(SqlServerProvider.ProviderName.ToUpper(), SqlServer);
			registry.Set(SqliteProvider.ProviderName.ToUpper(), Sqlite);
			registry.Set(OracleProvider.ProviderName.ToUpper(), Oracle);
			registry.Set(PostgresProvider.ProviderName.ToUpper(), Postgres);
			registry.Set(SqlCeProvider.ProviderName.ToUpper(), SqlCe);
			registry.Set(FirebirdProvider.ProviderName.ToUpper(), Firebird);
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Creates a connection for the given connection string.
		/// </summary>
		/// <param name="connectionString">Contextual connection string.</param>
		////////////////////////////////////////////////////////////////
		public virtual DbConnection OpenConnection(string connectionString)
		{
			string		details	= "";

			// This step also sets providerName to whichever provider succeeds first.
			DbConnection cn	= CreateConnection(out details);
	
			if(cn == null)
				throw new Exception("Unable to establish a connection using provider: [" + this.GetConnectionString() + "]. Details: " + details + ".");

			// The connection string is set only after a provider is found, so an unusable provider
			// fails before it is applied.
			cn.ConnectionString = connectionString;

			return cn;
		}


		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the provider name of the data source, resolving it against the fallback providers when any are set.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public string GetConnectionString()
		{
			string result;

			if(providerName == null || providerName.Length <= 0)
				providerName	= this.GetDefaultConnectionString();

			// When fallbacks exist, a probe connection is made and disposed at once. Its only
			// purpose is to set providerName to the provider that works.
			if(fallbackProviders.Length > 0)
			{
				using(DbConnection	cn = this.CreateProbeConnection())
				{
				}
			}

			result			= providerName;

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Resets the lookup information and forcibly sets it to the provided data provider.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public void SetConnectionString(string name)
		{
			providerName			= name;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns a connection used to resolve the provider.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private DbConnection CreateProbeConnection()
		{
			string	details;
			DbConnection
						connection = this.CreateConnection(out details);
			
			return connection;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Locates a provider that can return us a DbConnection instance.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private DbConnection CreateConnection(out string details)
		{
			details		= "";

			if(string.IsNullOrEmpty(providerName))
				providerName			= this.GetDefaultConnectionString();

			DbConnection	connection = this.TryCreateConnection(providerName, out details);

			if((connection == null) && (fallbackProviders.Length > 0))
			{
				// Fallback failure details are dropped. Only the details from the primary attempt
				// reach the error message.
				foreach(string name in fallbackProviders)
				{
					connection = this.TryCreateConnection(name);

					if(connection != null)
						break;
				}
			}

			return connection;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Locates a provider that can return us a DbConnection instance.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private DbConnection TryCreateConnection(string name)
		{
			string		details;
			DbConnection connection = this.TryCreateConnection(name, out details);
			
			return connection;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Locates a provider that can return us a DbConnection instance.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private DbConnection TryCreateConnection(string name, out string details)
		{
			DbConnection connection;

			if(string.IsNullOrEmpty(name))
			{
				details		= "The cache provider cannot be empty.";
				connection = null;
			}

			else
			{
				details		= "";

				// A name containing a comma is treated as "type, assembly" and loaded by
				// reflection. Other names go through DbProviderFactories.
				if(name.IndexOf(',') > -1)
					connection = this.LoadFromAssembly(name);
				else
				{
					DbConnection	created		= null;

					// The in-memory provider is matched without regard to case and built directly,
					// without the factory registry.
					if(string.Compare(name, InMemoryProvider.ProviderName, true) == 0)
					{
						created		= new InMemoryConnection();
						providerName = name;
					}

					if((created == null) && ((created = this.LoadFromFactory(name, out details)) != null))
						providerName = name;

					connection = created;
				}
			}

			return connection;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Creates a DbConnection instance from a "type, assembly" name.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private DbConnection LoadFromAssembly(string name)
		{
			string		typeName = "";
			string		assemblyName = "";

			if(name.IndexOf(',') > -1)
			{
				string[]	parts = name.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);

				// With fewer than two parts, assemblyName stays empty and null is returned.
				if(parts.Length > 1)
				{
					typeName	= parts[0].Trim();
					assemblyName	= parts[1].Trim();
				}
			}


			DbConnection	connection = null;
			{
				if((connection == null) && (string.IsNullOrEmpty(assemblyName) == false))
				{
					try
					{
						Assembly	assembly = null;
						
						{
							try
							{
								// The assembly is first looked for next to the executing assembly
								// as "<name>.dll", then by partial name.
								string						path	= System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName + ".dll");
								AssemblyName				reference	= AssemblyName.GetAssemblyName(path);
								
								assembly						= Assembly.Load(reference);
							}
							catch(Exception)
							{
							}

							if(assembly == null)
							{
								try
								{
									assembly	= Assembly.LoadWithPartialName(assemblyName);
								}
								catch(Exception)
								{
								}
							}
						}
						
						if(assembly != null)
						{
							Type			type	= assembly.GetType(typeName);

							if(type != null)
							{
								object	instance		= Activator.CreateInstance(type);

								// The loaded type may be either a provider factory or a
								// connection. Any other type gives null.
								if(instance is DbProviderFactory)
								{
									connection = ((System.Data.Common.DbProviderFactory) instance).CreateConnection();
									providerName = name;
								}
								else if(instance is DbConnection)
								{
									connection = ((System.Data.Common.DbConnection) instance);
									providerName = name;
								}
							}
						}
					}
					catch(Exception)
					{
					}
				}
			}

			return connection;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Creates a DbConnection instance from the registered provider factories.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private DbConnection LoadFromFactory(string name, out string details)
		{
			details			= "";

			try
			{
				// Exceptions are turned into the details text, so the result is null instead of an
				// exception.
				DbProviderFactory	factory	= DbProviderFactories.GetFactory(name);

				if(factory != null)
					return factory.CreateConnection();
			}
			catch(Exception ex)
			{
				details			= ex.Message;
			}

			return null;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the format template used to wrap identifiers. Subclasses override this to use the quoting characters of their database.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public virtual string QuoteTemplate()
		{
			string	template	= "\"{0}\"";

			return template;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Converts a value before it is passed to the data source. By default the value is returned unchanged.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public virtual object ConvertValue(object value, DbType type)
		{
			object	result	= value;

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the type to use for the given type. By default the type is returned unchanged.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public virtual DbType MapDbType(DbType type)
		{
			DbType	result		= type;

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the decimal type for the given precision and scale, limited to what the provider supports.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public virtual string GetDecimalType(int precision, int scale)
		{
			string	result;

			// Precision is clamped to the range 1..max and scale to 0..min(max scale, precision).
			// For example, on a provider with a maximum of 38, (50, 40) gives decimal(38, 38).
			if(precision < 1)
				precision		= 1;

			if(precision > this.GetMaxPrecision())
				precision		= this.GetMaxPrecision();

			if(scale < 0)
				scale		= 0;

			if(scale > this.GetMaxScale())
				scale		= this.GetMaxScale();

			if(scale > precision)
				scale		= precision;

			result			= "decimal(" + precision + ", " + scale + ")";

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the maximum scale for the decimal type.
		/// </summary>
		////////////////////////////////////////////////////////////////
		protected internal virtual int GetMaxScale()
		{
			int scale	= this.GetMaxPrecision();

			return scale;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns a value indicating whether the provider supports TOP.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public virtual bool SupportsTop()
		{
			bool	result = true;

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns a value indicating whether the provider supports parameters.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public virtual bool SupportsParameters()
		{
			bool	result = true;

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns a value indicating whether the provider supports decimals.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public virtual bool SupportsDecimal()
		{
			bool	result = false;

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns a value indicating whether the provider supports offsets for paging.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public virtual bool SupportsOffset()
		{
			bool	result = false;

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the conventions used to render SQL commands for this provider.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public virtual SqlDialect GetDialect()
		{
			// The dialect is built once and cached. Changes made afterwards to the values it was
			// built from are not seen.
			if(dialect == null)
				dialect			= new SqlDialect(this.QuoteTemplate(), this.GetParameterPrefix(), this.SupportsBoolean(), this.SupportsGuid(), this.SupportsUnicode(), this.SupportsDecimal(), this.SupportsOffset());

			return			dialect;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the parameter character used when passing back commands with parameters indicated to datasource.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public virtual string GetParameterPrefix()
		{
			string	prefix = "@";

			return prefix;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Sets whether quoting is enabled.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public void SetQuoteEnabled(bool enabled)
		{
			quoteEnabled	= enabled;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets whether quoting is enabled.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public bool IsQuoteEnabled()
		{
			bool	enabled		= quoteEnabled;

			return enabled;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns a copy of the provider registered under the given name.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public static DatabaseProvider FromName(string name)
		{
			// The registered instances are shared, so a clone is returned. An unknown name gives
			// null.
			DatabaseProvider	provider	= DatabaseProvider.registry.Get(name.ToUpper());

			if(provider != null)
				provider			= provider.CloneProvider();

			return provider;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns a provider for the given kind of data source.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public static DatabaseProvider FromKind(ProviderKind kind)
		{
			DatabaseProvider	provider;

			switch(kind)
			{
				case ProviderKind.SqlServer:
					provider				= new SqlServerProvider();
					break;
				case ProviderKind.Sqlite:
					provider				= new SqliteProvider();
					break;
				case ProviderKind.Firebird:
					provider				= new FirebirdProvider();
					break;
				case ProviderKind.OleDb:
					provider				= new OleDbProvider();
					break;
				// Kinds not listed here get a GenericProvider, not the provider from the registry.
				default:
					provider				= new GenericProvider();
					break;
			}

			return provider;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Converts the given expression to its text using the conventions of this <see cref="DatabaseProvider" />.
		/// </summary>
		////////////////////////////////////////////////////////////////
		protected internal virtual string FormatExpression(QueryCommand expression)
		{
			string	result = expression.Render(this.GetDialect());

			return result;
		}

		public abstract string GetDefaultConnectionString();

		public abstract string GetIdentityQuery();

		public abstract string GetLastIdQuery();

		public abstract string GetNowFunction();

		public abstract string GetDateFunction();

		public abstract string GetLengthFunction();

		protected internal abstract int GetMaxPrecision();

		public abstract string GetRandomFunction();

		public abstract string GetConcatFunction();

		public abstract string GetPagingClause(int count);

		public abstract bool SupportsBoolean();

		public abstract bool SupportsGuid();

		public abstract bool SupportsUnicode();

		public abstract string BuildQuery(string first, string second);

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns a copy of this provider.
		/// </summary>
		////////////////////////////////////////////////////////////////
		protected internal abstract DatabaseProvider CloneProvider();

	}
}
