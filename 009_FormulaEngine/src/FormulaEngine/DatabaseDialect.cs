/*
 * Maps database provider names to SQL dialect objects and creates ADO.NET connections for a
 * provider. Each dialect subclass supplies SQL fragments and capability flags, and the base class
 * turns those into a cached SqlNameFormatter and clamps decimal types. OpenConnection goes through
 * CreateConnection, which tries the stored provider name and then any fallback providers, and
 * records in providerName the provider string that succeeded. Shared instances sit in a static
 * table keyed by upper-cased assembly name, and FromProviderName hands out the result of
 * CloneDialect on them.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;

namespace FormulaEngine
{
	internal abstract class DatabaseDialect
	{
		/// <summary>
		/// Static field initializers run before this body, so every dialect instance and the
		/// registry already exist here. Keys are upper-cased, matching the ToUpper in
		/// FromProviderName, so lookup by name ignores case.
		/// </summary>
		static DatabaseDialect()
		{
			DatabaseDialect.registry.Exchange(SqlServerProvider.AssemblyName.ToUpper(), DatabaseDialect.StandardDialect);
			DatabaseDialect.registry.Exchange(SqliteProvider.SqliteAssemblyName.ToUpper(), DatabaseDialect.CacheDialect);
			DatabaseDialect.registry.Exchange(SystemDataSqliteProvider.SystemDataSqliteAssemblyName.ToUpper(), DatabaseDialect.OleDbDialect);
			DatabaseDialect.registry.Exchange(MySqlProvider.MySqlAssemblyName.ToUpper(), DatabaseDialect.SqlServerDialect);
			DatabaseDialect.registry.Exchange(OracleProvider.OracleClientAssembly.ToUpper(), DatabaseDialect.OracleDialect);
			DatabaseDialect.registry.Exchange(OracleClientProvider.OracleClientLegacyAssembly.ToUpper(), DatabaseDialect.Db2Dialect);
			DatabaseDialect.registry.Exchange(OleDbProvider.OleDbAssemblyName.ToUpper(), DatabaseDialect.FirebirdDialect);
			DatabaseDialect.registry.Exchange(JetOleDbProvider.JetOleDbAssemblyName.ToUpper(), DatabaseDialect.jetDialect);
			DatabaseDialect.registry.Exchange(PostgresProvider.NpgsqlAssemblyName.ToUpper(), DatabaseDialect.SQLiteDialect);
		}

		protected DatabaseDialect()
		{
		}

		public abstract string GetProviderName();

		public abstract string GetIdentitySql();

		public abstract string GetLastInsertIdSql();

		public abstract string GetRowLimitSql();

		public abstract string GetBooleanLiteral();

		public abstract string GetCurrentDateSql();

		protected internal abstract int GetMaxPrecision();

		public abstract string GetNullSql();

		public abstract string GetStringConcatSql();

		public abstract string GetTypeNameForLength(int length);

		public abstract bool SupportsNamedParameters();

		public abstract bool SupportsSchemas();

		public abstract bool RequiresIdentityInsert();

		public abstract string BuildPagingSql(string sql, string limit);

		protected internal abstract DatabaseDialect CloneDialect();

		/// <summary>
		/// Gets a connection from CreateConnection and assigns the connection string, then returns
		/// it without calling Open. When neither the provider nor any fallback yields a connection,
		/// it throws with the provider name and the error text from the first attempt only.
		/// </summary>
		public virtual DbConnection OpenConnection(string connectionString)
		{
			string text;
			DbConnection dbConnection = this.CreateConnection(out text);
			if (dbConnection == null)
			{
				throw new Exception(string.Concat(new string[]
				{
					"Unable to establish a connection using provider: [",
					this.ResolveProviderName(),
					"]. Details: ",
					text,
					"."
				}));
			}
			dbConnection.ConnectionString = connectionString;
			DbConnection result = dbConnection;
			return result;
		}

		/// <summary>
		/// Fills providerName from GetProviderName when it is null or empty. When fallback
		/// providers are set, it creates and disposes a throwaway connection only for its side
		/// effect: the creation path overwrites providerName with whichever provider string
		/// succeeded, so that is the name returned.
		/// </summary>
		public string ResolveProviderName()
		{
			if (this.providerName == null || this.providerName.Length <= 0)
			{
				this.providerName = this.GetProviderName();
			}
			if (this.fallbackProviders.Length > 0)
			{
				using (DbConnection dbConnection = this.CreateDefaultConnection())
				{
				}
			}
			string result = this.providerName;
			return result;
		}

		public void SetProviderName(string name)
		{
			this.providerName = name;
		}

		private DbConnection CreateDefaultConnection()
		{
			string error;
			DbConnection result = this.CreateConnection(out error);
			return result;
		}

		/// <summary>
		/// Tries the stored provider name first, filling it from GetProviderName if empty, then
		/// each fallback in array order, stopping at the first non-null connection. error describes
		/// only the first attempt, because TryCreateConnection drops the fallback errors. Returns
		/// null if all attempts fail.
		/// </summary>
		private DbConnection CreateConnection(out string error)
		{
			error = "";
			if (string.IsNullOrEmpty(this.providerName))
			{
				this.providerName = this.GetProviderName();
			}
			DbConnection dbConnection = this.CreateConnection(this.providerName, out error);
			if (dbConnection == null && this.fallbackProviders.Length > 0)
			{
				string[] array = this.fallbackProviders;
				for (int i = 0; i < array.Length; i++)
				{
					string text = array[i];
					dbConnection = this.TryCreateConnection(text);
					if (dbConnection != null)
					{
						break;
					}
				}
			}
			DbConnection result = dbConnection;
			return result;
		}

		private DbConnection TryCreateConnection(string provider)
		{
			string error;
			DbConnection result = this.CreateConnection(provider, out error);
			return result;
		}

		/// <summary>
		/// A comma means an assembly-qualified type name such as "Ns.Type, Lib". The SQLite
		/// assembly name, compared without case, creates a SqliteConnection directly. Any other
		/// string is treated as a DbProviderFactories invariant name. Each path that succeeds
		/// stores the provider string in providerName.
		/// </summary>
		private DbConnection CreateConnection(string provider, out string error)
		{
			DbConnection result;
			if (string.IsNullOrEmpty(provider))
			{
				error = "The cache provider cannot be empty.";
				result = null;
			}
			else
			{
				error = "";
				if (provider.IndexOf(',') > -1)
				{
					result = this.CreateConnectionFromType(provider);
				}
				else
				{
					DbConnection dbConnection = null;
					if (string.Compare(provider, SqliteProvider.SqliteAssemblyName, true) == 0)
					{
						dbConnection = new SqliteConnection();
						this.providerName = provider;
					}
					if (dbConnection == null)
					{
						dbConnection = this.CreateFromFactory(provider, out error);
						if (dbConnection != null)
						{
							this.providerName = provider;
						}
					}
					result = dbConnection;
				}
			}
			return result;
		}

		/// <summary>
		/// Splits on commas: the first part is the type name, the second is the assembly name, and
		/// any further parts are ignored. With only one non-empty part the assembly name stays
		/// empty and null is returned. For "Ns.Type, Lib" it loads Lib.dll from the executing
		/// assembly's directory, then falls back to LoadWithPartialName("Lib"). The new object may
		/// be a DbProviderFactory, whose CreateConnection is used, or a DbConnection itself. Any
		/// other type, and any exception, gives null.
		/// </summary>
		private DbConnection CreateConnectionFromType(string provider)
		{
			string text = "";
			string text2 = "";
			if (provider.IndexOf(',') > -1)
			{
				string[] array = provider.Split(new char[]
				{
					','
				}, StringSplitOptions.RemoveEmptyEntries);
				if (array.Length > 1)
				{
					text = array[0].Trim();
					text2 = array[1].Trim();
				}
			}
			DbConnection result = null;
			if (result == null && !string.IsNullOrEmpty(text2))
			{
				try
				{
					Assembly assembly = null;
					try
					{
						string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), text2 + ".dll");
						AssemblyName assemblyName = AssemblyName.GetAssemblyName(path);
						assembly = Assembly.Load(assemblyName);
					}
					catch (Exception)
					{
					}
					if (assembly == null)
					{
						try
						{
							assembly = Assembly.LoadWithPartialName(text2);
						}
						catch (Exception)
						{
						}
					}
					if (assembly != null)
					{
						Type type = assembly.GetType(text);
						if (type != null)
						{
							object obj = Activator.CreateInstance(type);
							if (obj is DbProviderFactory)
							{
								result = ((DbProviderFactory)obj).CreateConnection();
								this.providerName = provider;
							}
							else if (obj is DbConnection)
							{
								result = (DbConnection)obj;
								this.providerName = provider;
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// GetFactory throws for an unregistered invariant name; its message becomes error and null
		/// is returned.
		/// </summary>
		private DbConnection CreateFromFactory(string provider, out string error)
		{
			error = "";
			DbConnection result;
			try
			{
				DbProviderFactory factory = DbProviderFactories.GetFactory(provider);
				if (factory != null)
				{
					result = factory.CreateConnection();
					return result;
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			result = null;
			return result;
		}

		/// <summary>
		/// Composite format string in which {0} stands for the object name, so by default names are
		/// wrapped in double quotes.
		/// </summary>
		public virtual string GetQuotedNameFormat()
		{
			string result = "\"{0}\"";
			return result;
		}

		/// <summary>
		/// Returns the value unchanged by default; a dialect overrides it to adapt values for its
		/// provider.
		/// </summary>
		public virtual object ConvertParameterValue(object value, DbType type)
		{
			object result = value;
			return result;
		}

		public virtual DbType MapDbType(DbType type)
		{
			DbType result = type;
			return result;
		}

		/// <summary>
		/// Precision is clamped to 1..GetMaxPrecision, and scale to 0..GetMaxScale and then to at
		/// most the precision. If GetMaxPrecision returns 28, a request for (40, 50) gives
		/// "decimal(28, 28)", and (0, -3) gives "decimal(1, 0)".
		/// </summary>
		public virtual string GetDecimalTypeName(int precision, int scale)
		{
			if (precision < 1)
			{
				precision = 1;
			}
			if (precision > this.GetMaxPrecision())
			{
				precision = this.GetMaxPrecision();
			}
			if (scale < 0)
			{
				scale = 0;
			}
			if (scale > this.GetMaxScale())
			{
				scale = this.GetMaxScale();
			}
			if (scale > precision)
			{
				scale = precision;
			}
			string result = string.Concat(new object[]
			{
				"decimal(",
				precision,
				", ",
				scale,
				")"
			});
			return result;
		}

		/// <summary>
		/// Defaults the scale limit to the precision limit.
		/// </summary>
		protected internal virtual int GetMaxScale()
		{
			int result = this.GetMaxPrecision();
			return result;
		}

		public virtual bool SupportsBooleanLiterals()
		{
			return true;
		}

		public virtual bool SupportsDefaultValues()
		{
			return true;
		}

		public virtual bool SupportsTopClause()
		{
			return false;
		}

		public virtual bool SupportsPaging()
		{
			return false;
		}

		/// <summary>
		/// Built on first call from the virtual settings and cached on this object, so later
		/// changes in what those methods return are not picked up. The flag from SetUseQuotedNames
		/// is not passed in.
		/// </summary>
		public virtual SqlNameFormatter GetDialectSettings()
		{
			if (this.nameFormatter == null)
			{
				this.nameFormatter = new SqlNameFormatter(this.GetQuotedNameFormat(), this.GetParameterPrefix(), this.SupportsNamedParameters(), this.SupportsSchemas(), this.RequiresIdentityInsert(), this.SupportsTopClause(), this.SupportsPaging());
			}
			SqlNameFormatter result = this.nameFormatter;
			return result;
		}

		public virtual string GetParameterPrefix()
		{
			string result = "@";
			return result;
		}

		public void SetUseQuotedNames(bool value)
		{
			this.useQuotedNames = value;
		}

		public bool UsesQuotedNames()
		{
			bool result = this.useQuotedNames;
			return result;
		}

		/// <summary>
		/// A null name throws on ToUpper. An unknown name returns null.
		/// </summary>
		public static DatabaseDialect FromProviderName(string name)
		{
			DatabaseDialect dialect = DatabaseDialect.registry.Lookup(name.ToUpper());
			if (dialect != null)
			{
				dialect = dialect.CloneDialect();
			}
			return dialect;
		}

		/// <summary>
		/// Always constructs a new instance rather than using the registry. Any kind other than the
		/// four listed gets MySqlAnsiProvider.
		/// </summary>
		public static DatabaseDialect CreateForKind(DialectKind kind)
		{
			switch (kind)
			{
			case DialectKind.MySql:
				return new MySqlProvider();
			case DialectKind.Oracle:
				return new OracleProvider();
			case DialectKind.PostgreSql:
				return new PostgresProvider();
			case DialectKind.SqlServer:
				return new SqlServerProvider();
			default:
				return new MySqlAnsiProvider();
			}
		}

		protected internal virtual string FormatSqlValue(NameResolver resolver)
		{
			string result = resolver.Resolve(this.GetDialectSettings());
			return result;
		}

		private bool useQuotedNames = false;

		private string[] fallbackProviders = new string[0];

		/// <summary>
		/// Shared dialect instances keyed by upper-cased assembly name; filled in the static
		/// constructor and read by FromProviderName.
		/// </summary>
		private static GenericTable<string, DatabaseDialect> registry = new GenericTable<string, DatabaseDialect>();

		internal static SqlServerProvider StandardDialect = new SqlServerProvider();

		internal static SqliteProvider CacheDialect = new SqliteProvider();

		internal static SystemDataSqliteProvider OleDbDialect = new SystemDataSqliteProvider();

		internal static MySqlProvider SqlServerDialect = new MySqlProvider();

		internal static OracleProvider OracleDialect = new OracleProvider();

		internal static OracleClientProvider Db2Dialect = new OracleClientProvider();

		internal static OleDbProvider FirebirdDialect = new OleDbProvider();

		internal static PostgresProvider SQLiteDialect = new PostgresProvider();

		private static JetOleDbProvider jetDialect = new JetOleDbProvider();

		private SqlNameFormatter nameFormatter;

		/// <summary>
		/// Set lazily from GetProviderName, by SetProviderName, or by whichever connection-creation
		/// path succeeds.
		/// </summary>
		private string providerName;
	}
}
