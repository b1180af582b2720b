/*
 * Chooses and configures a database dialect and opens connections for it. A static registry holds
 * one prototype of each provider, keyed by its upper-cased name, and GetProvider returns a fresh
 * variant of one. A connection is made from a provider name in one of three ways: the cache
 * provider's name gives an in-memory connection, a "Type, Assembly" string is loaded by
 * reflection, and any other name goes to the registered ADO.NET factories. Each successful attempt
 * writes the name it used back into providerName, so GetProviderName reports what actually worked.
 * Subclasses supply dialect facts through the abstract members, and GetDialect gathers them once
 * into a cached IdentifierQuoter.
 */
using System;
using System.Data;
using System.Data.Common;

namespace App.Metadata
{
    internal abstract class DatabaseProvider
    {
        /// <summary>
        /// Registry of prototype providers keyed by upper-cased name; it is filled only in the
        /// static constructor, and callers get copies through GetVariant rather than these
        /// instances.
        /// </summary>
        private static ItemMap<string, DatabaseProvider> providers;

        internal static AccessProvider AccessProvider;

        internal static CacheProvider CacheProvider;

        internal static SqliteProvider SqliteProvider;

        internal static MySqlProvider MySqlProvider;

        internal static SqlServerProvider SqlServerProvider;

        internal static PostgresProvider PostgresProvider;

        internal static SqlCeProvider SqlCeProvider;

        internal static OdbcProvider OdbcProvider;

        private static ExcelProvider excelProvider;

        /// <summary>
        /// Built lazily by GetDialect and then reused for the life of this provider instance.
        /// </summary>
        private IdentifierQuoter quoter;

        private bool preserveCase = false;

        /// <summary>
        /// Candidate names tried in order when the primary name fails to produce a connection; the
        /// first that succeeds replaces providerName.
        /// </summary>
        private string[] alternateProviders = new string[0];

        /// <summary>
        /// Holds a factory invariant name, the cache provider's name, or a "Type, Assembly" string,
        /// and is overwritten by whichever connection attempt succeeds.
        /// </summary>
        private string providerName;

        #region CONSTRUCTORS

        /// <summary>
        /// Each name is upper-cased before Put, and GetProvider upper-cases its argument the same
        /// way, which makes lookups case-insensitive.
        /// </summary>
        static DatabaseProvider()
        {
            providers = new ItemMap<string, DatabaseProvider>();
            AccessProvider = new AccessProvider();
            CacheProvider = new CacheProvider();
            SqliteProvider = new SqliteProvider();
            MySqlProvider = new MySqlProvider();
            SqlServerProvider = new SqlServerProvider();
            PostgresProvider = new PostgresProvider();
            SqlCeProvider = new SqlCeProvider();
            OdbcProvider = new OdbcProvider();
            excelProvider = new ExcelProvider();
            providers.Put(AccessProvider.ProviderName.ToUpper(), AccessProvider);
            providers.Put(CacheProvider.ProviderName.ToUpper(), CacheProvider);
            providers.Put(SqliteProvider.ProviderName.ToUpper(), SqliteProvider);
            providers.Put(MySqlProvider.ProviderName.ToUpper(), MySqlProvider);
            providers.Put(SqlServerProvider.ProviderName.ToUpper(), SqlServerProvider);
            providers.Put(PostgresProvider.ProviderName.ToUpper(), PostgresProvider);
            providers.Put(SqlCeProvider.ProviderName.ToUpper(), SqlCeProvider);
            providers.Put(ExcelProvider.ProviderName.ToUpper(), excelProvider);
            providers.Put(OdbcProvider.ProviderName.ToUpper(), OdbcProvider);
        }

        protected DatabaseProvider()
        {
        }
        #endregion
        #region ABSTRACT PROPERTIES/METHODS
        public abstract string GetDefaultConnectionString();

        public abstract string GetLastInsertIdQuery();

        public abstract string GetSelectIdentityQuery();

        public abstract string GetCurrentTimestampSql();

        public abstract string GetTableListQuery();

        public abstract string GetColumnListQuery();

        protected internal abstract int GetMaxPrecision();

        public abstract string GetSchemaQuery();

        public abstract string GetPagingSuffix();

        public abstract string GetLimitClause(int index);

        public abstract bool SupportsBatching();

        public abstract bool SupportsSchemas();

        public abstract bool SupportsReturningId();

        public abstract string FormatCommand(string checkValue, string validStatement);

        /// <summary>
        /// Must return a NEW instance of the provider.
        /// </summary>
        protected internal abstract DatabaseProvider GetVariant();
        #endregion
        #region CONNECTION FUNCTIONS
        /// <summary>
        /// Returns a new DbConnection object for the provider.
        /// Throws an error if no connection can be created for the provider.
        /// </summary>
        /// <returns></returns>
        public virtual DbConnection CreateConnection2(string connectionString)
        {
            string exceptionMessage;
            // The connection object is chosen from providerName and the alternates, not from
            // connectionString; the string is only attached once an object exists.
            DbConnection rtnConn = this.TryCreateConnection(out exceptionMessage);

            if (rtnConn == null)
            {
                throw new System.Exception(
                    "Unable to establish a connection using provider: [" + this.GetProviderName() +
                    "]. Details: " + exceptionMessage + ".");
            }

            // Reached only on success, because a null connection has already thrown with the
            // message from the primary provider's attempt.
            rtnConn.ConnectionString = connectionString;
            return rtnConn;
        }

        public string GetProviderName()
        {
            // An unset or empty name falls back to the value of GetDefaultConnectionString before
            // anything else happens.
            if (providerName == null || providerName.Length <= 0)
            {
                providerName = this.GetDefaultConnectionString();
            }
            /* Resolve which of the alternate providers is available */
            if (alternateProviders.Length > 0)
            {
                // The connection is created only for its side effect: CreateConnectionFor writes
                // the candidate that worked into providerName, and the object is then disposed.
                using (DbConnection tempConn = this.TryCreateConnection())
                {
                }
            }
            return providerName;
        }

        public void SetProviderName(string name)
        {
            providerName = name;
        }

        private DbConnection TryCreateConnection()
        {
            string dummyException;
            return this.TryCreateConnection(out dummyException);
        }

        private DbConnection TryCreateConnection(out string exceptionMessage)
        {
            exceptionMessage = "";

            // Repeats the fallback in GetProviderName, so callers that reach this method directly
            // still start from a non-empty name.
            if (string.IsNullOrEmpty(providerName) == true)
            {
                providerName = this.GetDefaultConnectionString();
            }

            DbConnection conn = this.CreateConnectionFor(providerName, out exceptionMessage);
            // Alternates are tried only after the primary fails. exceptionMessage keeps the
            // primary's error, because the alternates go through the overload that discards its
            // message.
            if (conn == null && alternateProviders.Length > 0)
            {
                foreach (string alternateProvider in alternateProviders)
                {
                    conn = this.CreateConnectionFor(alternateProvider);
                    if (conn != null)
                        break;
                }
            }
            return conn;
        }

        /// <param name="nameOrClassName"></param>
        /// <returns></returns>
        private DbConnection CreateConnectionFor(string nameOrClassName)
        {
            string dummyExceptionMessage;
            return this.CreateConnectionFor(nameOrClassName, out dummyExceptionMessage);
        }

        private DbConnection CreateConnectionFor(string nameOrClassName, out string exceptionMessage)
        {
            // A null or empty name returns null with a message and tries no creation path.
            if (string.IsNullOrEmpty(nameOrClassName))
            {
                exceptionMessage = "The cache provider cannot be empty.";
                return null;
            }

            exceptionMessage = "";

            /* Check if it's a type and assembly name, and if so, create that type */
            if (nameOrClassName.IndexOf(',') > -1)
            {
                // A comma marks the "Type, Assembly" form, which skips both the cache-name check
                // and the factory lookup.
                return this.CreateConnectionFromType(nameOrClassName);
            }

            DbConnection retConn = null;
            // The comparison ignores case, so any casing of the cache provider's name yields an
            // in-memory connection without a factory lookup.
            if (String.Compare(nameOrClassName, CacheProvider.ProviderName, true) == 0)
            {
                retConn = new MemoryConnection();
                /* we already have this class here. */
                this.providerName = nameOrClassName;
            }

            /* Is it a DB provider name? */
            if (retConn == null && (retConn = this.CreateConnectionFromFactory(nameOrClassName, out exceptionMessage)) != null)
            {
                // The factory path runs only when the cache check produced nothing. A null result
                // leaves providerName unchanged and returns the factory's error message.
                this.providerName = nameOrClassName;
            }

            return retConn;
        }

        private DbConnection CreateConnectionFromType(string nameOrClassName)
        {
            string asyShortName = "";
            string asyName = "";

            if (nameOrClassName.IndexOf(',') > -1)
            {
                // Example: "MyNs.MyFactory, MyAsm" splits into the type name "MyNs.MyFactory" and
                // the assembly name "MyAsm". Any further comma-separated parts are ignored.
                string[] parts = nameOrClassName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // With only one non-empty part, asyName stays empty, nothing is loaded and the
                // method returns null.
                if (parts.Length > 1)
                {
                    asyShortName = parts[0].Trim();
                    asyName = parts[1].Trim();
                }
            }

            DbConnection retConn = null;
            if (retConn == null && (!String.IsNullOrEmpty(asyName)))
            {
                try
                {
                    System.Reflection.Assembly asy = null;
                    /* Look for the assembly next to this one first. */
                    try
                    {
                        // First looks for asyName + ".dll" in the folder of the executing
                        // assembly; a missing file or a bad image is swallowed so the next lookup
                        // can run.
                        string asyPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(
                            System.Reflection.Assembly.GetExecutingAssembly().Location), asyName + ".dll");

                        System.Reflection.AssemblyName asyNameLoadFrom =
                            System.Reflection.AssemblyName.GetAssemblyName(asyPath);
                        asy = System.Reflection.Assembly.Load(asyNameLoadFrom);
                    }
                    catch (System.Exception)
                    {
                    }

                    // The partial-name load runs only when the side-by-side load found nothing.
                    if (asy == null)
                    {
                        try
                        {
                            /* maybe it was loaded already */
                            asy = System.Reflection.Assembly.LoadWithPartialName(asyName);
                        }
                        catch (System.Exception)
                        {
                        }
                    }

                    if (asy != null)
                    {
                        // GetType needs the namespace-qualified name as the assembly knows it; an
                        // unknown name gives null and the method returns null.
                        Type clsType = asy.GetType(asyShortName);
                        if (clsType != null)
                        {
                            // CreateInstance needs a public parameterless constructor. Any failure
                            // here, or in loading, is caught by the outer handler and leads to a
                            // null return.
                            object obj = System.Activator.CreateInstance(clsType);

                            // A factory is asked for a connection, a connection instance is used
                            // as it is, and any other type leaves retConn null.
                            if (obj is DbProviderFactory)
                            {
                                retConn = ((DbProviderFactory)obj).CreateConnection();
                                this.providerName = nameOrClassName;
                            }
                            else if (obj is DbConnection)
                            {
                                retConn = (DbConnection)obj;
                                this.providerName = nameOrClassName;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
            return retConn;
        }

        private DbConnection CreateConnectionFromFactory(string name, out string exceptionMessage)
        {
            exceptionMessage = "";
            // DbProviderFactories.GetFactory throws for an invariant name that is not registered;
            // that message is handed back through exceptionMessage and the method returns null.
            try
            {
                /* lookup a provider name */
                DbProviderFactory fact = DbProviderFactories.GetFactory(name);
                if (fact != null)
                {
                    return fact.CreateConnection();
                }
            }
            catch (System.Exception ex)
            {
                exceptionMessage = ex.Message;
            }

            return null;
        }
        #endregion

        #region SQL MANIPULATION METHODS

        /// <summary>
        /// Returns the format used to quote names. It should contain a single "{0}" element where
        /// the name is to be inserted.
        /// </summary>
        /// <returns></returns>
        public virtual string GetLiteralFormat()
        {
            // The default quotes names in double quotes, e.g. Orders becomes "Orders". GetDialect
            // passes this format to the IdentifierQuoter.
            string a = "\"{0}\"";
            return a;
        }

        /// <summary>
        /// Converts a value before it is sent to the database. The default returns the value unchanged.
        /// </summary>
        public virtual object ConvertParameterValue(object value, DbType type)
        {
            object returnValue = value;
            return returnValue;
        }

        public virtual DbType MapDbType(DbType returnedType)
        {
            DbType a = returnedType;
            return a;
        }
        #endregion

        #region DATA-TYPE SUPPORT METHODS
        /// <summary>
        /// Builds a decimal type declaration, i.e. decimal(10, 8), keeping precision and scale
        /// within the provider's limits.
        /// </summary>
        /// <returns>The type declaration.</returns>
        public virtual string GetDecimalTypeName(int precision, int scale)
        {
            string retString;
            /* Precision must be at least one and no more than the maximum */
            if (precision < 1)
                precision = 1;
            // The clamps run in order: precision to [1, max], then scale to [0, max scale], then
            // scale to at most precision. With a maximum of 18, (40, 30) becomes "decimal(18, 18)"
            // and (5, 8) becomes "decimal(5, 5)".
            if (precision > this.GetMaxPrecision())
                precision = this.GetMaxPrecision();
            /* Scale must not be negative and no more than the maximum */
            if (scale < 0)
                scale = 0;
            if (scale > this.GetMaxScale())
                scale = this.GetMaxScale();
            /* Scale must not exceed precision */
            if (scale > precision)
                scale = precision;

            retString = "decimal(" + precision + ", " + scale + ")";
            return retString;
        }

        /// <summary>
        /// Returns the largest allowed scale; by default the maximum precision.
        /// </summary>
        /// <returns></returns>
        protected internal virtual int GetMaxScale()
        {
            // Without an override the scale limit equals the precision limit, and the scale is
            // still capped at the chosen precision afterwards.
            int retVal = this.GetMaxPrecision();
            return retVal;
        }

        public virtual bool SupportsParameters()
        {
            bool retValue = true;
            return retValue;
        }

        public virtual bool SupportsTransactions()
        {
            bool retValue = true;
            return retValue;
        }

        public virtual bool IsCaseSensitive()
        {
            bool retValue = false;
            return retValue;
        }

        public virtual bool SupportsIdentityInsert()
        {
            bool retValue = false;
            return retValue;
        }

        /// <summary>
        /// Returns the name quoter for this provider, creating it on first use.
        /// </summary>
        public virtual IdentifierQuoter GetDialect()
        {
            // The quoter is built on the first call from the virtual dialect methods; overrides
            // whose answers change later are not reflected, because the cached instance is
            // returned from then on.
            if (quoter == null)
                quoter = new IdentifierQuoter(GetLiteralFormat(), GetParameterPrefix(), SupportsBatching(), SupportsSchemas(), SupportsReturningId(),
                    IsCaseSensitive(), SupportsIdentityInsert());

            return quoter;
        }

        /// <summary>
        /// This returns the prefix for parameter names.
        /// </summary>
        /// <returns></returns>
        public virtual string GetParameterPrefix()
        {
            string retValue = "@";
            return retValue;
        }
        #endregion
        #region CASE HANDLING
        public void SetPreserveCase(bool value)
        {
            preserveCase = value;
        }

        public bool PreservesCase()
        {
            bool retValue = preserveCase;
            return retValue;
        }
        #endregion
        #region STATIC HELPER METHODS

        /// <summary>
        /// Returns a new provider for the given name, or null if the name is unknown.
        /// The lookup is case-insensitive.
        /// </summary>
        /// <param name="dbSystemName"></param>
        /// <returns></returns>
        public static DatabaseProvider GetProvider(string dbSystemName)
        {
            // The key is upper-cased to match the registration; a null dbSystemName throws when
            // ToUpper is called on it.
            DatabaseProvider q = providers.Lookup(dbSystemName.ToUpper());
            // GetVariant must return a new instance, so per-instance settings such as the provider
            // name, the case flag and the cached quoter are never shared with the registered
            // prototype.
            if (q != null)
                q = q.GetVariant();

            return q;
        }

        /// <summary>
        /// Returns a new provider for the given kind.
        /// </summary>
        /// <returns></returns>
        public static DatabaseProvider CreateProvider(ProviderKind enumDb)
        {
            DatabaseProvider retRuntime;

            ProviderKind t = enumDb;
            // Only MySql, SqlServer, Odbc and Access get their own type here; every other kind
            // falls through to GenericProvider.
            switch (t)
            {
                case ProviderKind.MySql:
                    retRuntime = new MySqlProvider();
                    break;
                case ProviderKind.SqlServer:
                    retRuntime = new SqlServerProvider();
                    break;
                case ProviderKind.Odbc:
                    retRuntime = new OdbcProvider();
                    break;
                case ProviderKind.Access:
                    retRuntime = new AccessProvider();
                    break;
                default:
                    retRuntime = new GenericProvider();
                    break;
            }

            return retRuntime;
        }
        #endregion

        #region QUERY HELPER FUNCTIONS

        protected internal virtual string FormatExpression(CacheDefinition obj)
        {
            // Renders the definition with this provider's cached quoter, so names are quoted the
            // same way as in the rest of the provider's SQL.
            string returnString = obj.ToSql(this.GetDialect());
            return returnString;
        }
        #endregion
    }
}
