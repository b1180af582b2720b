/*
 * Exposes one shared DbProviderFactory, built in the static constructor and reached through the
 * public Instance field, that hands out ADO.NET objects for an SQLite client. Commands,
 * connections and parameters come from the Community.CsharpSqlite client classes. Command
 * builders, data adapters, enumerators and connection string builders come from the
 * Provider-prefixed classes. The private constructor leaves Instance as the only way for outside
 * code to get the factory.
 */
namespace QuadeRix
{
    using System;
    using System.Data;
    using System.Data.Common;
    using MelmeTro;
    using MelmeTro.includes;

    internal class ProviderFactory : DbProviderFactory
    {
        private ProviderFactory()
        {
        }

        public override bool CanCreateDataSourceEnumerator
        {
            get
            {
                bool flag = false;
                return flag;
            }
        }

        /// <summary>
        /// Assigned once in the static constructor, but public and writable, so any reassignment
        /// changes what later callers receive.
        /// </summary>
        public static ProviderFactory Instance;
        public static object SyncRoot;

        static ProviderFactory()
        {
            Instance = null;
            SyncRoot = new object();
            object lockTarget;
            // The null check sits between this call and its paired release, which is in a finally
            // block so it still runs if construction throws.
            mysqlPortSettingsForm_rst.SyncAcquire<object>(lockTarget = SyncRoot, '\u00A0', 137);
            try
            {
                if (Instance == null)
                {
                    Instance = new ProviderFactory();
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockTarget, '\u0232', 565);
            }
        }

        public override DbCommand CreateCommand()
        {
            // An explicit cast throws InvalidCastException when the object is not a DbCommand,
            // whereas the as casts elsewhere return null instead.
            IDbCommand import = new Community.CsharpSqlite.SQLiteClient.SqliteCommand();
            return (DbCommand) import;
        }

        public override DbCommandBuilder CreateCommandBuilder()
        {
            System.ComponentModel.Component component = new ProviderCommandBuilder();
            return component as DbCommandBuilder;
        }

        public override DbConnection CreateConnection()
        {
            object connection = new Community.CsharpSqlite.SQLiteClient.SqliteConnection();
            return connection as DbConnection;
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            DataAdapter provider = new ProviderDataAdapter();
            return provider as DbDataAdapter;
        }

        public override DbDataSourceEnumerator CreateDataSourceEnumerator()
        {
            object enumerator = new ProviderDataSourceEnumerator();
            return (DbDataSourceEnumerator) enumerator;
        }

        public override DbParameter CreateParameter()
        {
            MarshalByRefObject parameter = new Community.CsharpSqlite.SQLiteClient.SqliteParameter();
            return parameter as DbParameter;
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            System.Collections.IEnumerable provider = new ProviderConnectionStringBuilder();
            return provider as DbConnectionStringBuilder;
        }
    }
}
