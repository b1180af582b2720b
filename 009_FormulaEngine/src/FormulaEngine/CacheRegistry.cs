/*
 * Caches query results in a local SQLite database, with one registry per key held in a shared
 * static table. Fetch and Invalidate both go through Dispatch, which holds a static lock. On a
 * fetch, EnsureCached drops a stale table, opens the database on first use and copies the whole
 * source table into it through LoadTable. The command is then run against that local copy. Each
 * cached table has a CacheEntry keyed by its lowercased name, and the expiry timer removes expired
 * ones through Invalidate. Reset closes the database, stops the timer and clears the entries when
 * the last table is dropped or a drop fails.
 */
using System;
using System.Data;

namespace FormulaEngine
{
    /// <summary>
    /// Caches the results of queries in a local database, one registry per key.
    /// </summary>
    internal class CacheRegistry
    {
        private static GenericTable<string, CacheRegistry> registries = new GenericTable<string, CacheRegistry>();
        /// <summary>
        /// Static, so Dispatch serializes the work of every registry, not just this instance.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// One entry per cached table, keyed by the lowercased name. An empty table leads DropTable
        /// to reset the whole registry.
        /// </summary>
        private GenericTable<string, CacheEntry> entries = new GenericTable<string, CacheEntry>();
        private CacheExpiryTimer expiryTimer = null;
        /// <summary>
        /// Stays null until the first EnsureCached, and Reset sets it back to null.
        /// </summary>
        private DatabaseCache database = null;

        private CacheRegistry()
        {
            expiryTimer = new CacheExpiryTimer(this);
        }

        public static CacheRegistry Find(string key)
        {
            lock (registries)
            {
                return registries.Lookup(key);
            }
        }

        public static CacheRegistry GetOrCreate(string key)
        {
            // The check and the insert run under the same lock, so two callers with the same key
            // get the same registry.
            lock (registries)
            {
                if (registries.ContainsKey(key))
                    return registries.Lookup(key);

                CacheRegistry registry = new CacheRegistry();
                registries.Exchange(key, registry);
                return registry;
            }
        }

        public void Invalidate(string table)
        {
            // Errors are swallowed, so a failed drop never reaches callers such as the expiry
            // timer's callback.
            try
            {
                this.Dispatch(1, table);
            }
            catch (Exception)
            {
            }
        }

        public string[] GetKeys()
        {
            ListWrapper<string> keys = new ListWrapper<string>();
            ArrayListCursor cursor = entries.KeyList();
            while (cursor.IsAtEnd())
                keys.Add((string)cursor.NextItem());
            return keys.ToArray(typeof(string));
        }

        public CacheEntry GetEntry(string table)
        {
            // Lowercased like the keys AddEntry stores, so the lookup ignores case.
            return entries.Lookup(table.ToLower());
        }

        public RecordSource Fetch(CacheExecutor command)
        {
            // Yields null when the command has no p(), when the table could not be cached, when
            // the reader gave no row list, or when running the command failed.
            object result = this.Dispatch(0, command);
            if (result == null)
                return null;
            return (RecordSource)result;
        }

        private bool IsCached(QueryResult table)
        {
            return entries.ContainsKey(table.afp.ToLower());
        }

        /// <summary>
        /// Copies the source table into the local database. The one-element rowCount array receives
        /// the number of rows from ExecuteAndCache. An empty result or any exception gives false.
        /// The connection is released in every case, and errors from the release are ignored.
        /// </summary>
        private bool LoadTable(CacheExecutor command, int timeout)
        {
            if (database == null)
                return false;
            if (command.currentCommand.p() == null)
                return false;

            try
            {
                database.OpenConnection();
                int[] rowCount = new int[1];
                string table = command.currentCommand.p().afp;
                NameResolver query = NameResolver.a("CACHE WITH TRUNCATE SELECT * FROM [" + table + "]");
                command.ExecuteAndCache(database, query, null, rowCount, false);
                // A table with zero rows is never recorded. If no other table is cached, DropTable
                // then resets the registry and closes the database.
                if (rowCount[0] <= 0)
                {
                    this.DropTable(table);
                    return false;
                }
                this.AddEntry(table, timeout);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                try
                {
                    database.ReleaseConnection();
                }
                catch (Exception)
                {
                }
            }
        }

        private void AddEntry(string table, int timeout)
        {
            // Exchange replaces an existing entry, so reloading a table restarts its age. Start is
            // a no-op when the timer already runs.
            entries.Exchange(table.ToLower(), new CacheEntry(timeout));
            expiryTimer.Start();
        }

        /// <summary>
        /// Action 0 fetches through the cache and action 1 drops a table. The result is null unless
        /// a fetch built a reader.
        /// </summary>
        private object Dispatch(int action, object argument)
        {
            lock (syncRoot)
            {
                switch (action)
                {
                    case 0:
                        {
                            CacheExecutor command = (CacheExecutor)argument;
                            if (command.currentCommand.p() == null)
                                break;
                            string table = command.currentCommand.p().afp;
                            // This call is outside the try, so a failure to open the database
                            // propagates out of Fetch. Failures inside LoadTable only break out
                            // with a null result.
                            if (!this.EnsureCached(command))
                                break;
                            try
                            {
                                database.OpenConnection();
                                // Runs the command's own MI() against the local copy, using the
                                // behavior mapped from executionMode and the command's parameters.
                                IDataReader reader = database.ExecuteReader(command.currentCommand.MI(), DataTypes.ToCommandBehavior(command.executionMode), command.parameters);
                                ListWrapper<MelmeTro.RSBItem> rows = SchemaHelper.ReadItems(reader);
                                ListWrapper<MelmeTro.RSBItem> cachedRows = command.context.n(table);
                                GenericTable<string, ListWrapper<MelmeTro.RSBItem>> results = new GenericTable<string, ListWrapper<MelmeTro.RSBItem>>();
                                results.Exchange(table.ToLower(), cachedRows);
                                if (rows != null)
                                    return new TortaBexataReader(rows, results, command.currentCommand.p(), command.context, true);
                            }
                            catch (Exception)
                            {
                                // Dropping the broken copy makes the next fetch reload it. The
                                // case then falls through and returns null.
                                this.DropTable(table);
                            }
                            finally
                            {
                                // The check is needed because DropTable in the catch may have
                                // called Reset, which sets database to null before this finally
                                // runs.
                                if (database != null)
                                    database.ReleaseConnection();
                            }
                            break;
                        }
                    case 1:
                        this.DropTable((string)argument);
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Only tables recorded in entries are dropped. If the DROP fails, the whole registry is
        /// reset, and the entry is removed either way. Once no entries remain, Reset closes the
        /// database so the next fetch opens a fresh one.
        /// </summary>
        private void DropTable(string table)
        {
            if (database == null)
                return;

            if (entries.ContainsKey(table.ToLower()))
            {
                try
                {
                    string sql = "DROP TABLE [" + table + "]";
                    database.ExecuteNonQuery(sql, null);
                }
                catch (Exception)
                {
                    this.Reset();
                }
                entries.TakeValue(table.ToLower());
            }

            if (entries.CountEntries() <= 0)
                this.Reset();
        }

        private bool EnsureCached(CacheExecutor command)
        {
            QueryResult table = command.currentCommand.p();
            // The timeout is in seconds and is also stored in the entry that LoadTable adds, which
            // the expiry timer checks. Example: with queryCacheSize 60, an entry made 61 s ago is
            // dropped and reloaded, while one made 30 s ago is reused.
            int timeout = command.context.queryCacheSize;

            if (this.IsCached(table))
            {
                CacheEntry entry = GetEntry(table.afp);
                if (!entry.IsExpiredAfter(timeout))
                    return true;
                this.DropTable(table.afp);
            }

            string location = command.context.GetSetting("QueryCacheLocation");
            // An empty setting falls back to ":memory:", which gives the connection string "data
            // source=file::memory:".
            if (location == null || location.Length == 0)
                location = ":memory:";

            try
            {
                if (database == null)
                {
                    database = new DatabaseCache(SqliteProvider.SqliteAssemblyName, "data source=file:" + location);
                    database.OpenConnection();
                }
            }
            catch (Exception)
            {
                // Resets first, so the next call retries with no half-open database.
                this.Reset();
                throw new Exception("Unable to establish a connection. QueryCache only works with [" + SqliteProvider.SqliteAssemblyName + "].");
            }

            return LoadTable(command, timeout);
        }

        private void Reset()
        {
            // Errors from closing are ignored, so the fields below are cleared even when Close
            // fails.
            try
            {
                if (database != null)
                    database.CloseConnection();
            }
            catch (Exception)
            {
            }
            database = null;
            expiryTimer.Stop();
            entries.Clear();
        }
    }
}
