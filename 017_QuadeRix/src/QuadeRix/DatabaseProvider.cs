/*
 * Defines the dialect contract that each database provider fills in: type names, quoting,
 * parameter style, and the SQL for renames and paging. It also holds the shared logic that turns a
 * provider identifier into a live DbConnection. The static constructor builds one prototype per
 * dialect and registers it in a table keyed by provider name. GetProvider looks a name up and
 * returns what that prototype's CreateInstance gives, which for the dialects shown is a new
 * object. Per-instance state lives in one EventTarget. OpenConnection goes through
 * ResolveConnection, which tries the stored identifier first and falls back to the assembly paths
 * in order.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace QuadeRix
{
    public abstract class DatabaseProvider
    {
        public const string ColumnNameToken = "COLUMN_NAME";
        /// <summary>
        /// Filled once by the static constructor; GetProvider never hands these entries out
        /// directly but calls CreateInstance on them.
        /// </summary>
        private static TypedTable<string, DatabaseProvider> providers;
        internal static SqlServerProvider SqlServer;
        internal static SqliteDialect SqliteClient;
        internal static SystemDataSqliteDialect SystemSqlite;
        internal static MySqlProvider MySql;
        internal static CDataMySqlProvider CDataMySql;
        internal static OracleProvider Oracle;
        internal static OracleClientProvider OracleClient;
        internal static AceOleDbDialect AceOleDb;
        internal static NpgsqlDialect Npgsql;
        private static JetOleDbDialect JetOleDb;
        /// <summary>
        /// Read through IsInitialized; SqlServerProvider uses it to return null for an out-of-range
        /// date instead of throwing.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// state.connectionString holds the provider identifier, not the string passed to
        /// OpenConnection; state.assemblyPaths holds fallback identifiers and state.quoter the
        /// lazily built IdentifierQuoter.
        /// </summary>
        private ScriptEvent.EventTarget state;

        public abstract string ProviderName();

        public abstract string TinyIntTypeName();

        public abstract string BitTypeName();

        public abstract string IntTypeName();

        public abstract string BigIntTypeName();

        public abstract string FloatTypeName();

        /// <summary>
        /// Upper bound for precision in DecimalTypeName; MaxScale defaults to the same value unless
        /// overridden.
        /// </summary>
        protected internal abstract int MaxPrecision();

        public abstract string TimeTypeName();

        public abstract string DateTimeTypeName();

        public abstract string TextTypeName();

        public abstract string VarCharTypeName(int c);

        public abstract bool UsesPositionalParameters();

        public abstract bool UsesNamedParameters();

        public abstract bool SupportsTableRename();

        public abstract string RenameTableSql(string c, string f);

        /// <summary>
        /// GetProvider returns this result to its caller, so it should be an object separate from
        /// the registered prototype.
        /// </summary>
        protected internal abstract DatabaseProvider CreateInstance();

        static DatabaseProvider()
        {
            DatabaseProvider.providers = new TypedTable<string, DatabaseProvider>();
            DatabaseProvider.SqlServer = new SqlServerProvider();
            DatabaseProvider.SqliteClient = new SqliteDialect();
            DatabaseProvider.SystemSqlite = new SystemDataSqliteDialect();
            DatabaseProvider.MySql = new MySqlProvider();
            DatabaseProvider.CDataMySql = new CDataMySqlProvider();
            DatabaseProvider.Oracle = new OracleProvider();
            DatabaseProvider.OracleClient = new OracleClientProvider();
            DatabaseProvider.AceOleDb = new AceOleDbDialect();
            DatabaseProvider.Npgsql = new NpgsqlDialect();
            DatabaseProvider.JetOleDb = new JetOleDbDialect();
            // Most keys go through EnumParser.TrimText, as the looked-up name does in GetProvider;
            // the last three keys are upper-cased with ToUpper instead.
            DatabaseProvider.providers.Put(EnumParser.TrimText<string>(SqlServerProvider.SqlClientAssemblyName, 104, 97), DatabaseProvider.SqlServer);
            DatabaseProvider.providers.Put(EnumParser.TrimText<string>("Community.CsharpSqlite.SQLiteClient.SqliteConnection", 682, 675), DatabaseProvider.SqliteClient);
            DatabaseProvider.providers.Put(EnumParser.TrimText<string>("System.Data.SQLite", 935, 942), DatabaseProvider.SystemSqlite);
            DatabaseProvider.providers.Put(EnumParser.TrimText<string>(MySqlProvider.MySqlAssemblyName, 1008, 1017), DatabaseProvider.MySql);
            DatabaseProvider.providers.Put(EnumParser.TrimText<string>(CDataMySqlProvider.CDataAssemblyName, 929, 936), DatabaseProvider.CDataMySql);
            DatabaseProvider.providers.Put(EnumParser.TrimText<string>(OracleProvider.OracleAssemblyName, 136, 129), DatabaseProvider.Oracle);
            DatabaseProvider.providers.Put(EnumParser.TrimText<string>(OracleClientProvider.OracleClientAssemblyName, 913, 920), DatabaseProvider.OracleClient);
            DatabaseProvider.providers.Put("Microsoft.ACE.OLEDB.12.0".ToUpper(), DatabaseProvider.AceOleDb);
            DatabaseProvider.providers.Put("Microsoft.Jet.OLEDB.4.0".ToUpper(), DatabaseProvider.JetOleDb);
            DatabaseProvider.providers.Put("Npgsql".ToUpper(), DatabaseProvider.Npgsql);
        }

        protected DatabaseProvider()
        {
            // assemblyPaths starts as an empty array so the Length checks in GetConnectionString
            // and ResolveConnection never meet null.
            this.state = new ScriptEvent.EventTarget();
            this.initialized = false;
            this.state.assemblyPaths = new string[0];
        }

        /// <summary>
        /// The argument only becomes the ConnectionString of the created connection; the provider
        /// comes from the stored identifier and the assembly paths. On failure, the exception
        /// carries the identifier and the error text from the first attempt. Building that message
        /// calls GetConnectionString, which may run one more trial resolution.
        /// </summary>
        public virtual DbConnection OpenConnection(string c)
        {
            string error;
            DbConnection connection = this.ResolveConnection(out error);
            if (connection == null)
            {
                object[] args = new object[2] {
                    this.GetConnectionString(),
                    error
                };
                throw ExceptionFactory.j("ConnectionException", "Unable to establish a connection using provider [{0}]. Details: {1}", args);
            }
            connection.ConnectionString = c;
            return connection;
        }

        /// <summary>
        /// Defaults the identifier to ProviderName when unset. With assembly paths present, it runs
        /// a trial resolution and disposes the connection. A successful attempt stores the
        /// identifier that worked. Example: the default fails, paths are ["A","B"] and "B"
        /// succeeds, so the method returns "B", and later resolutions try "B" first.
        /// </summary>
        public string GetConnectionString()
        {
            if (!(this.state.connectionString != null && this.state.connectionString.Length > 0))
                this.state.connectionString = this.ProviderName();
            if (this.state.assemblyPaths.Length > 0)
            {
                DbConnection connection = this.CreateDefaultConnection();
                if (connection != null)
                    connection.Dispose();
            }
            return this.state.connectionString;
        }

        public void SetConnectionString(string c)
        {
            this.state.connectionString = c;
        }

        /// <summary>
        /// A null argument is ignored, which keeps assemblyPaths non-null.
        /// </summary>
        public void SetAssemblyPaths(string[] c)
        {
            if (c == null)
                return;
            this.state.assemblyPaths = c;
        }

        private DbConnection CreateDefaultConnection()
        {
            string str;
            return this.ResolveConnection(out str);
        }

        /// <summary>
        /// The out text reports only the failure of the stored identifier; errors from fallback
        /// paths are dropped. Paths are tried in array order and the first non-null connection
        /// wins.
        /// </summary>
        private DbConnection ResolveConnection(out string c)
        {
            c = "";
            if (string.IsNullOrEmpty(this.state.connectionString))
                this.state.connectionString = this.ProviderName();
            DbConnection connection = this.CreateConnection(this.state.connectionString, out c);
            if (connection == null && this.state.assemblyPaths.Length > 0)
            {
                string[] paths = this.state.assemblyPaths;
                int index = 0;
                while (index < paths.Length)
                {
                    connection = this.CreateConnectionFor(paths[index]);
                    if (connection != null)
                        break;
                    ++index;
                }
            }
            return connection;
        }

        private DbConnection CreateConnectionFor(string c)
        {
            string str;
            return this.CreateConnection(c, out str);
        }

        /// <summary>
        /// Takes one of three routes. An identifier with a comma is treated as a type and assembly
        /// pair. The managed SQLite class name is created directly. Anything else goes to
        /// DbProviderFactories. Empty input returns null with an error text, while the comma route
        /// leaves the error text empty even when it fails.
        /// </summary>
        private DbConnection CreateConnection(string c, out string f)
        {
            if (string.IsNullOrEmpty(c))
            {
                f = "The cache provider cannot be empty.";
                return null;
            }
            f = "";
            if (c.IndexOf(',') > -1)
                return this.LoadFromAssembly(c);
            IDisposable connection = null;
            // The comparison ignores case. This provider name gets the managed SQLite port's connection rather than
            // a factory lookup.
            if (string.Compare(c, "Community.CsharpSqlite.SQLiteClient.SqliteConnection", true) == 0)
            {
                connection = new Community.CsharpSqlite.SQLiteClient.SqliteConnection();
                this.state.connectionString = c;
            }
            // flag is true when the identifier must not be stored again: either the factory gave
            // null, or the SQLite branch already stored it above.
            bool flag;
            if (!(connection is DbConnection))
            {
                DbConnection dbConnection1 = this.CreateFromProviderFactory(c, out f);
                connection = dbConnection1;
                flag = dbConnection1 == null;
            }
            else
                flag = true;
            if (!flag)
                this.state.connectionString = c;
            return connection as DbConnection;
        }

        /// <summary>
        /// Splits on commas, dropping empty entries, and needs at least two parts: the first names
        /// the type, the second the assembly, and any later parts are ignored. "X," leaves one part
        /// and yields null. Every exception is swallowed, so any failure ends in a null connection.
        /// </summary>
        private DbConnection LoadFromAssembly(string c)
        {
            string text = "";
            string assemblyName = "";
            if (c.IndexOf(',') > -1)
            {
                string[] strArray = c.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (strArray.Length > 1)
                {
                    text = EnumParser.TrimText<string>(strArray[0], 881, 891);
                    assemblyName = EnumParser.TrimText<string>(strArray[1], 332, 326);
                }
            }
            DbConnection dbConnection1 = null;
            if (!string.IsNullOrEmpty(assemblyName))
            {
                try
                {
                    Assembly assembly = null;
                    try
                    {
                        // First attempt: a .dll named after the assembly in the directory of the
                        // executing assembly, loaded through its AssemblyName.
                        string path = PathAndCryptoSupport.JoinPaths<string, string>(MelmeTro.includes.uploadCertModal_rst.GetDirectoryOf<string>(Assembly.GetExecutingAssembly().Location, 535, 'ȫ'), PathAndCryptoSupport.JoinPaths<string, string>(assemblyName, ".dll", 558, 521), 424, 384);
                        AssemblyName name = CipherProcessor.LoadAssemblyName<string>(path, 241, 165);
                        assembly = Assembly.Load(name);
                    }
                    catch (Exception)
                    {
                    }
                    // Second attempt, made only when the first left no assembly: a load by the
                    // assembly name alone.
                    if (assembly == null)
                    {
                        try
                        {
                            assembly = MelmeTro.FileOps.Move.LoadAssembly<string>(assemblyName, 'Ψ', 972);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (assembly != null)
                    {
                        Type type = MelmeTro.Formatters.toabsolutepath.FindType<Assembly, string>(assembly, text, 473, 'Ʒ');
                        if ((object)type != null)
                        {
                            // An instance that is neither a DbProviderFactory nor a DbConnection
                            // leaves the result null and the stored identifier unchanged.
                            object instance = Activator.CreateInstance(type);
                            if (instance is DbProviderFactory)
                            {
                                dbConnection1 = ((DbProviderFactory)instance).CreateConnection();
                                this.state.connectionString = c;
                            }
                            else if (instance is DbConnection)
                            {
                                dbConnection1 = (DbConnection)instance;
                                this.state.connectionString = c;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return dbConnection1;
        }

        private DbConnection CreateFromProviderFactory(string c, out string f)
        {
            f = "";
            DbProviderFactory dbProviderFactory;
            try
            {
                // GetFactory throws for an invariant name that is not registered; the exception
                // message becomes the error text that OpenConnection reports.
                dbProviderFactory = DbProviderFactories.GetFactory(c);
                if (dbProviderFactory != null)
                    return dbProviderFactory.CreateConnection();
            }
            catch (Exception ex1)
            {
                f = ex1.Message;
            }
            return null;
        }

        public virtual string QuoteFormat()
        {
            return "\"{0}\"";
        }

        public virtual object ConvertParameterValue(object c, DbType f)
        {
            return c;
        }

        public virtual DbType ConvertDbType(DbType c)
        {
            return c;
        }

        /// <summary>
        /// Clamps precision to 1..MaxPrecision, then scale to 0..MaxScale and never above
        /// precision. Example for MySQL (65, 30): (70, 40) gives "decimal(65, 30)". For (5, 10),
        /// the scale 10 passes the MaxScale check and is then lowered to 5, giving "decimal(5, 5)".
        /// </summary>
        public virtual string DecimalTypeName(int c, int f)
        {
            if (c < 1)
                c = 1;
            if (c > this.MaxPrecision())
                c = this.MaxPrecision();
            if (f < 0)
                f = 0;
            if (f > this.MaxScale())
                f = this.MaxScale();
            if (f > c)
                f = c;
            return "decimal(" + c.ToString() + ", " + f.ToString() + ")";
        }

        public virtual string IdentityColumnSql()
        {
            return " INTEGER Primary Key AUTOINCREMENT ";
        }

        /// <summary>
        /// A dialect that overrides only MaxPrecision therefore allows a scale up to its full
        /// precision.
        /// </summary>
        protected internal virtual int MaxScale()
        {
            return this.MaxPrecision();
        }

        public virtual bool SupportsTransactions()
        {
            return true;
        }

        public virtual bool SupportsSchemas()
        {
            return true;
        }

        public virtual bool SupportsCommandBuilder()
        {
            return true;
        }

        public virtual bool SupportsDescribe()
        {
            return false;
        }

        public virtual bool SupportsBatching()
        {
            return false;
        }

        /// <summary>
        /// Built once from the virtual quoting and parameter members and cached in state; later
        /// calls return the cached object until SetSettings replaces it.
        /// </summary>
        public virtual IdentifierQuoter GetSettings()
        {
            if (this.state.quoter == null)
                this.state.quoter = new IdentifierQuoter(this.QuoteFormat(), this.ParameterPrefix(), this.UsesPositionalParameters(), this.UsesNamedParameters(), this.SupportsTableRename(), this.SupportsDescribe(), this.SupportsBatching());
            return this.state.quoter as IdentifierQuoter;
        }

        public void SetSettings(IdentifierQuoter c)
        {
            this.state.quoter = c;
        }

        public virtual string ParameterPrefix()
        {
            return "@";
        }

        public void SetInitialized(bool c)
        {
            this.initialized = c;
        }

        public bool IsInitialized()
        {
            return this.initialized;
        }

        /// <summary>
        /// Returns null for an unknown name. Otherwise it returns the prototype's CreateInstance
        /// result, which for the dialects shown starts with default state rather than any state set
        /// on the prototype.
        /// </summary>
        public static DatabaseProvider GetProvider(string c)
        {
            DatabaseProvider provider = DatabaseProvider.providers.Get(EnumParser.TrimText<string>(c, 424, 417));
            if (provider != null)
                provider = provider.CreateInstance();
            return provider;
        }

        /// <summary>
        /// Maps Phase0, Phase1, Phase3 and Phase4 to the MySQL, SQL Server, Oracle and Npgsql
        /// dialects; every other value gets StandardSqlDialect. Unlike GetProvider, it constructs
        /// the instance directly.
        /// </summary>
        public static DatabaseProvider CreateProvider(ResolutionPhase c)
        {
            DatabaseProvider provider;
            switch (c)
            {
                case ResolutionPhase.Phase0:
                    provider = new MySqlProvider();
                    break;
                case ResolutionPhase.Phase3:
                    provider = new OracleProvider();
                    break;
                case ResolutionPhase.Phase4:
                    provider = new NpgsqlDialect();
                    break;
                case ResolutionPhase.Phase1:
                    provider = new SqlServerProvider();
                    break;
                default:
                    provider = new StandardSqlDialect();
                    break;
            }
            return provider;
        }

        /// <summary>
        /// The default renders the statement without wrapping; Oracle and SQL Server override this.
        /// </summary>
        public virtual string BuildPagedQuery(SqlStatement c)
        {
            return c.Render(this.GetSettings());
        }

        public virtual string GetSchemaPrefix()
        {
            return "";
        }
    }
}
