/*
 * Routes each query command to one of several execution paths and returns a reader, cached or
 * update-count result. Execute sends update-gram text to ExecuteUpdategrams, which runs every sync
 * block back through ExecuteQuery. ExecuteQuery logs the run, stores the command in
 * CurrentCommand, rebuilds the per-query contexts on Session, decides whether a temporary database
 * is used, and calls ExecuteInternal, whose ordered checks pick passthrough, schema, metadata,
 * flush, system-table, offline or extended cache, cache or temp table, cache population, or the
 * planner and fallback executor. Helpers read the instance fields ExecuteQuery sets rather than
 * their own arguments, so they assume ExecuteQuery ran first. The static transaction table is
 * shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using MelmeTro;

namespace App.Feeds
{
    #region CachedQueryExecutor Class

    /// <summary>
    /// Session and FallbackExecutor start null and are dereferenced without checks, so callers must
    /// assign both, along with any Parameters, ResultMode and ExecutionMode, before calling
    /// Execute.
    /// </summary>
    internal class CachedQueryExecutor
    {
        /// <summary>
        /// ResultMode is compared with this value, and any other value forces the passthrough
        /// branch in ExecuteInternal and keeps the reader in ExecuteQuery.
        /// </summary>
        private const int DefaultResultMode = 1;
        /// <summary>
        /// This value is tested both by equality (ExecuteQuery, ExecuteInTempDatabase) and as a bit
        /// flag in the planner check, so a mode of 3 counts as schema-only for the planner but not
        /// for the equality tests.
        /// </summary>
        private const int SchemaOnlyMode = 2;

        /// <summary>
        /// Assigned by ExecuteQuery before execution and read by nearly every helper in place of
        /// their own command argument; a nested ExecuteQuery call from ExecuteUpdategrams
        /// overwrites it.
        /// </summary>
        public QueryCommand CurrentCommand = null;
        /// <summary>
        /// Given c(CurrentCommand) before each query and asked through b(mode, parameters,
        /// affectedRows) for results in ExecuteWithFallback, ExecuteInTempDatabase, CacheRows and
        /// ApplyCacheUpdate.
        /// </summary>
        public ConnectionHost FallbackExecutor = null;
        public DataConnection Session = null;
        public ObjectList<QueryParameter> Parameters = new ObjectList<QueryParameter>();
        public int ResultMode = DefaultResultMode;
        /// <summary>
        /// Passed as the mode to ExecuteInternal; left at its default of 0 unless the caller sets
        /// it.
        /// </summary>
        public int ExecutionMode;
        /// <summary>
        /// A one-element array used as an out-parameter shared with the helpers; ExecuteQuery sets
        /// slot 0 to -1, ExecuteInternal resets it to 0, and helpers write the final count there.
        /// </summary>
        public int[] AffectedRows = new int[] { -1 };
        /// <summary>
        /// Recomputed on every ExecuteQuery from whether Session.px is set; when true,
        /// ExecuteInternal treats the query like an offline one and reads through Session.px.
        /// </summary>
        private bool hasExtendedConnection = false;
        /// <summary>
        /// Set from Session.HG() or forced by the aggregate auto-preload rule; ExecuteWithFallback
        /// checks it to choose ExecuteInTempDatabase over the fallback executor.
        /// </summary>
        private bool useTempDatabase = false;

        /// <summary>
        /// Keys are upper-cased transaction ids, so "t1" and "T1" name the same entry; an entry is
        /// added when a cache statement with P set opens a transaction and removed on aet or aeu.
        /// </summary>
        private static KeyedList<string, CacheConnection> openTransactions = new KeyedList<string, CacheConnection>();

        public CachedQueryExecutor()
        {
        }

        /// <summary>
        /// A non-null cm() takes the update-gram path; otherwise the command runs as one query.
        /// </summary>
        public QueryResult Execute(QueryCommand command)
        {
            QueryResult result;

            if (command.cm() != null)
            {
                result = this.ExecuteUpdategrams(command.cm());
            }
            else
            {
                result = this.ExecuteQuery(command);
            }

            return result;
        }

        /// <summary>
        /// Executes any SQL query.
        /// </summary>
        private QueryResult ExecuteQuery(QueryCommand command)
        {
            // The log accumulates text for the whole run and is written once through LogActivity,
            // either after success with the elapsed time or in the catch with the error.
            ExecutionLog log = new ExecutionLog();
            log.cP("Executed query: [" + command.V() + "].");
            if (ExecutionMode == SchemaOnlyMode)
            {
                log.cP(" Mode: [Schema Only].");
            }

            // Commands with no afm whose upper-cased text starts with EXEC are rebuilt by
            // QueryCommand.q from the original text, not the upper-cased copy; for example "exec
            // p1" is tested as "EXEC P1" but reparsed as "exec p1".
            if (command.afm == null)
            {
                string text = command.V().ToUpper();
                if (text.StartsWith("EXEC") || text.StartsWith("EXECUTE"))
                {
                    command = QueryCommand.q(command.V());
                }
            }

            QueryResult result = null;

            // The two TimeSource.cr() readings bracket the whole execution, and their difference
            // goes into the success log line.
            long start = TimeSource.cr();

            try
            {
                // Validation runs before any field or Session state changes, so a rejected command
                // leaves CurrentCommand and the Session contexts as they were.
                this.ValidateJoins(command);

                hasExtendedConnection = (Session.px != null);

                CurrentCommand = command;
                FallbackExecutor.c(CurrentCommand);
                // Reset to -1 so a path that never writes a count leaves -1 rather than the
                // previous query's value.
                AffectedRows[0] = -1;

                // These three Session contexts are rebuilt from CurrentCommand and Parameters on
                // every query, so they must come after CurrentCommand is assigned.
                Session.sk = new QueryContext2(CurrentCommand, Parameters, Session);
                Session.sl = new SchemaCache(CurrentCommand, Parameters);
                Session.sm = new DataCache(CurrentCommand, Parameters);

                // determine if we need to pass to temp database

                useTempDatabase = Session.HG();
                // Becomes false only when the aggregate rule below forces the temp database; it
                // then decides whether the sync scope is taken.
                bool standardQuery = true;
                // The aggregate rule applies only when no temp database was already chosen and the
                // host setting AutoPreloadData is on.
                if (useTempDatabase == false && AppHost.dgn.H("AutoPreloadData"))
                {
                    if (CurrentCommand.o() != null)
                    {
                        // Any element in aek counts as an aggregate at once; only otherwise are
                        // the selected columns scanned with IsAggregate.
                        bool hasAggregate = CurrentCommand.o().aek.Hc() > 0;
                        if (hasAggregate == false)
                        {
                            // The enumerator is disposed in finally so an exception from
                            // IsAggregate or MoveNext does not leak it.
                            ObjectEnumerator<ColumnDefinition> columns = CurrentCommand.o().aeg.cZ();
                            try
                            {
                                while (columns.MoveNext())
                                {
                                    ColumnDefinition column = columns.Current;

                                    if (this.IsAggregate(column))
                                    {
                                        hasAggregate = true;
                                    }
                                }
                            }
                            finally
                            {
                                if (columns != null)
                                {
                                    ((IDisposable)columns).Dispose();
                                }
                            }
                        }

                        // With a data mapping present (dgm non-null and non-empty), aggregates
                        // still run normally; for example SUM(x) with AutoPreloadData on and dgm
                        // empty switches to the temp database.
                        bool hasDataMapping = (AppHost.dgm != null && AppHost.dgm.Length > 0);
                        if (hasAggregate == true)
                        {
                            if (hasDataMapping == false)
                            {
                                useTempDatabase = true;
                                standardQuery = false;
                            }
                        }
                    }
                }

                // Only the forced temp-database case takes the lock; a temp database chosen by
                // Session.HG() runs without it. The finally releases the scope even when execution
                // throws.
                bool lockScope = ((useTempDatabase == true) && (standardQuery == false));
                SyncScope scope = Session.ta;
                try
                {
                    if (lockScope == true)
                    {
                        scope.l();
                    }
                    Session.q(CurrentCommand);
                    result = this.ExecuteInternal(ExecutionMode, AffectedRows);
                }
                finally
                {
                    if (lockScope == true)
                    {
                        scope.x();
                    }
                }

                // when the query returns no result set, return the update count instead of the reader

                bool keepResult = this.ReturnsResultSet(CurrentCommand) || ResultMode != DefaultResultMode || CurrentCommand.Z() != null || Session.cH() && Session.Hc() || Session.px != null;
                // && binds tighter than ||, so Session.cH() && Session.Hc() is a single term; the
                // reader is swapped for an update-count result only when no term holds, using the
                // count ExecuteInternal left in AffectedRows[0].
                if (keepResult == false)
                {
                    // we get rid of the normal data reader and return the update count
                    // so that the user won't need to close the data reader

                    result.G();

                    // create the update count result

                    result = new NonQueryResult(AffectedRows[0]);
                }

                // Session.cc receives the final result, whether it is the original or the
                // replacement.
                Session.cc(result);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and rethrown, and no success line or timing is
                // written.
                log.cP("Error: " + StringUtil.HV(ex));

                this.LogActivity(log.Hb());

                throw ex;
            }

            long end = TimeSource.cr();
            log.cP(" Success: (" + (end - start) + " ms)");

            this.LogActivity(log.Hb());

            return result;
        }

        /// <summary>
        /// Matches the upper-cased function name of a FunctionColumn against six names, so "count"
        /// and "Count" both count; any other column type is not an aggregate.
        /// </summary>
        private bool IsAggregate(ColumnDefinition column)
        {
            bool isAggregate;

            if (column is FunctionColumn)
            {
                string name = (((FunctionColumn)column).c).ToUpper();
                isAggregate = (
                    name.Equals("SUM") ||
                    name.Equals("AVG") ||
                    name.Equals("MIN") ||
                    name.Equals("MAX") ||
                    name.Equals("COUNT") ||
                    name.Equals("TOTAL"));
            }
            else
            {
                isAggregate = false;
            }

            return isAggregate;
        }

        /// <summary>
        /// Each sync block is tried in turn, and a failing block does not stop later ones; errors
        /// are collected and thrown together at the end, and the result carries no update count.
        /// </summary>
        private QueryResult ExecuteUpdategrams(RawSql updategram)
        {
            UpdategramParser parser = new UpdategramParser(updategram.GetText());
            StringBuilder errors = new StringBuilder();

            int index = 1;
            // More than one block is accepted only when Session.k() is true, and that check
            // happens before any block runs.
            SyncBlock[] blocks = parser.y();
            if (blocks.Length > 1 && Session.k() == false)
            {
                throw new Exception("Multiple sync blocks were detected but EnableMultipleSyncs setting was false.");
            }
            foreach (SyncBlock block in blocks)
            {
                try
                {
                    // Blocks with zero items are skipped, blocks with more than one item fail with
                    // the transaction message, and a block with exactly one item runs its first
                    // item through ExecuteQuery, which overwrites CurrentCommand and AffectedRows.
                    if (block.y() > 0)
                    {
                        if (block.y() > 1)
                        {
                            throw new Exception("Transaction is not supported.");
                        }
                        this.ExecuteQuery(QueryCommand.q(block.n(0).y()));
                    }
                }
                catch (Exception ex)
                {
                    // Entries are numbered from 1 and separated by newlines; for example if only
                    // block 2 fails, the final message is "Updategrams Error: Sync[2]: " followed
                    // by the error text.
                    if (errors.Length > 0)
                    {
                        errors.Append(Environment.NewLine);
                    }
                    errors.Append("Sync[" + index + "]: " + StringUtil.HV(ex));
                }
                index++;
            }

            if (errors.Length > 0)
            {
                throw new Exception("Updategrams Error: " + errors.ToString());
            }
            QueryResult result = new NonQueryResult();
            return result;
        }

        /// <summary>
        /// Logs the activity.
        /// </summary>
        private void LogActivity(string message)
        {
            // Uses the same Session.b call with 1 that the cache paths use for their failure
            // messages.
            Session.b(message, 1);
        }

        /// <summary>
        /// Throws error 402 when the source model's ael list is non-empty and the host setting
        /// IsJoinSupport is off; commands without o() always pass.
        /// </summary>
        private void ValidateJoins(QueryCommand command)
        {
            if (command.o() != null && command.o().ael.Hc() > 0 && !AppHost.dgn.H("IsJoinSupport"))
            {
                throw ErrorFactory.c(402);
            }
        }

        #region Cache Flush Functions

        /// <summary>
        /// With b set, clears the static DataConnection.sg and this session's sh; otherwise a
        /// positive afn goes to ConnectionRegistry.F, and a zero or negative afn does nothing.
        /// </summary>
        private void FlushCache(CacheFlushRequest request)
        {
            if (request.b)
            {
                // clear all
                DataConnection.sg.Clear();
                Session.sh = null;
            }
            else if (request.afn > 0)
            {
                // clear by id
                ConnectionRegistry.F(request.afn);
            }
        }
        #endregion

        /// <summary>
        /// The checks run in a fixed order and the first match wins, so a command matching several
        /// tests (a sys_ table while offline, for example) is handled by the earlier branch;
        /// reordering them changes which path serves a command.
        /// </summary>
        private QueryResult ExecuteInternal(int mode, int[] affectedRows)
        {
            // Overrides the -1 set by ExecuteQuery, so paths that return without a count report 0.
            affectedRows[0] = 0;
            ObjectList<QueryParameter> parameters = this.Parameters;
            // A non-default ResultMode or non-null Z() bypasses all cache handling: Session.px is
            // used if present, offline without it fails with error 450, and otherwise the fallback
            // or temp-database path runs.
            if (this.ResultMode != DefaultResultMode || this.CurrentCommand.Z() != null)
            {
                // passthrough
                if (this.Session.px != null)
                {
                    // KeyInfo is added to the mapped behavior here and on the other reader paths,
                    // but not in ExecuteInTempDatabase.
                    CommandBehavior behavior = BehaviorMapper.P(mode) | CommandBehavior.KeyInfo;
                    IDataReader reader = this.Session.px.F(this.CurrentCommand.V(), behavior, parameters);
                    return new ReaderResult((CacheConnection)this.Session.px, reader);
                }
                if (this.IsOffline())
                {
                    throw ErrorFactory.c(450);
                }
                return this.ExecuteWithFallback(mode, parameters, affectedRows);
            }
            if (this.CurrentCommand.cc() != null)
            {
                // internal schema
                return this.ExecuteSchemaQuery();
            }
            if (this.CurrentCommand.cH() != null)
            {
                // internal metadata
                return this.ExecuteMetadataQuery(mode, parameters, affectedRows);
            }
            if (this.CurrentCommand.cF() != null)
            {
                // While offline, a cF() statement returns an empty result without touching any
                // cache connection.
                if (this.IsOffline())
                {
                    return new NonQueryResult();
                }
                return this.ExecuteCacheStatement();
            }
            if (this.CurrentCommand.k() != null)
            {
                FlushCache(CurrentCommand.k());
                affectedRows[0] = 0;
                return new NonQueryResult();
            }
            // System tables are checked before the offline branch, so sys_ queries go to Session.k
            // even when offline.
            if (IsSystemTable(this.CurrentCommand))
            {
                return this.ExecuteDirect();
            }
            // Offline sessions read from Session.pt, while an extended connection (Session.px)
            // takes priority whenever it exists.
            if (this.IsOffline() || this.hasExtendedConnection)
            {
                // read only cache
                CacheConnection connection = this.Session.pt;

                if (this.hasExtendedConnection)
                {
                    connection = this.Session.px;
                }

                // When Session.Hc() is true or the connection is extended, the command runs
                // directly on that connection instead of being rewritten to a cache query.
                if (this.Session.Hc() || hasExtendedConnection)
                {
                    connection.cq();
                    string sql = this.CurrentCommand.V();
                    QueryCommand parsed = null;

                    // When Session.HH() is true, the text is reparsed and translated by
                    // connection.T; any failure is swallowed, leaving the original text and parsed
                    // as null.
                    if (this.Session.HH())
                    {
                        try
                        {
                            parsed = QueryCommand.q(sql, true);
                            sql = connection.T(parsed);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // determine update count or result set
                    if (QueryCommand.l(this.CurrentCommand.V()))
                    {
                        // QueryCommand.l on the untranslated text decides between a reader and an
                        // update count.
                        CommandBehavior behavior = BehaviorMapper.P(mode) | CommandBehavior.KeyInfo;
                        IDataReader reader = connection.c(sql, behavior, parameters);

                        // The third ReaderResult argument is built only for an extended connection
                        // whose reparse succeeded.
                        if (hasExtendedConnection && (parsed != null))
                        {
                            return new ReaderResult(connection, reader, this.Session.px.c(parsed, reader, parameters));
                        }

                        return new ReaderResult(connection, reader);
                    }
                    // The update-count call passes CurrentCommand.V() rather than the translated
                    // sql.
                    affectedRows[0] = connection.E(this.CurrentCommand.V(), parameters);
                    return new NonQueryResult(affectedRows[0]);
                }
                // Offline without Session.Hc(): an r() command succeeds as a no-op, a command with
                // no result set fails with error 450, and a result-set command is rewritten by
                // ToCacheQuery and read from the cache.
                if (CurrentCommand.r() != null)
                {
                    affectedRows[0] = 0;
                    return new NonQueryResult();
                }
                if (!this.ReturnsResultSet(this.CurrentCommand))
                {
                    throw ErrorFactory.c(450);
                }

                QueryCommand cacheQuery = this.ToCacheQuery(this.CurrentCommand);

                return this.ExecuteFromCache(cacheQuery, mode, parameters, affectedRows);
            }
            // Commands whose target table passes ColumnHelpers.H run against the cache as given,
            // and ones passing ColumnHelpers.F run against the temp database.
            if (this.IsCacheTable(this.CurrentCommand))
            {
                // read from the cache
                return this.ExecuteFromCache(this.CurrentCommand, mode, parameters, affectedRows);
            }
            if (this.IsTempTable(this.CurrentCommand))
            {
                return this.ExecuteFromTempDatabase(this.CurrentCommand, mode, parameters, affectedRows);
            }
            // Online r() commands go to ExecuteCacheCommand to fill the cache.
            if (CurrentCommand.r() != null)
            {
                return this.ExecuteCacheCommand(this.CurrentCommand, parameters, affectedRows);
            }

            QueryResult result = null;

            ExtendedPlanner planner = this.Session.py;
            // The planner is tried only online, without the schema-only bit, for a command with
            // o() and an empty ael list; for example mode 2 gives 2 & 2 = 2 and skips it.
            if (planner != null && (!this.Session.cH() && (mode & SchemaOnlyMode) == 0 && this.CurrentCommand.o() != null && this.CurrentCommand.o().ael.Hc() <= 0))
            {
                // try the data service
                result = planner.G(this);
            }

            // A null result from the planner falls through to the fallback or temp-database path.
            if (result == null)
            {
                result = this.ExecuteWithFallback(mode, parameters, affectedRows);
            }
            // Auto-cache wrapping applies to results from both the planner and the fallback path.
            if (this.IsAutoCache())
            {
                result = this.WrapWithAutoCache(this.Session.pt, result);
            }
            // AutoIndex is compared case-insensitively with "true", so any other value or a
            // missing setting skips it; when both apply, the index wrapper wraps the auto-cache
            // wrapper.
            if ((this.Session.G("AutoIndex") != null) && this.Session.G("AutoIndex").ToLower().Equals("true"))
            {
                // create an index to optimize cached joins
                result = this.WrapWithIndex(result);
            }
            return result;
        }

        private QueryResult ExecuteWithFallback(int mode, ObjectList<QueryParameter> parameters, int[] affectedRows)
        {
            // useTempDatabase, set in ExecuteQuery, picks the temp-database path; otherwise the
            // fallback executor handles the query.
            QueryResult result = (this.useTempDatabase == true) ? this.ExecuteInTempDatabase(mode, parameters, affectedRows) : this.FallbackExecutor.b(mode, parameters, affectedRows);

            return result;
        }

        /// <summary>
        /// Builds a separate connection, fills the main table and each related table through
        /// EnsureCacheTable, runs the translated query, and returns a CachedResult holding the
        /// ObjectList that ColumnHelpers.cx built from the reader; cw() is called on the connection
        /// in finally whether or not this succeeds.
        /// </summary>
        private QueryResult ExecuteInTempDatabase(int mode, ObjectList<QueryParameter> parameters, int[] affectedRows)
        {
            CacheConnection connection = null;
            SourceModel source = this.CurrentCommand.o();

            // Without o() no temp connection is created and the fallback executor answers
            // directly.
            if (this.CurrentCommand.o() == null)
            {
                return this.FallbackExecutor.b(mode, parameters, affectedRows);
            }

            KeyedList<string, ObjectList<RSBItem>> tables = new KeyedList<string, ObjectList<RSBItem>>();

            try
            {
                CommandBehavior behavior;
                IDataReader reader;

                // A null or empty location becomes ":memory:", giving the connection string "data
                // source=file::memory:".
                String location = Session.HP();
                if (location == null || location.Length == 0)
                {
                    location = ":memory:";
                }
                connection = new CacheConnection(InMemoryProvider.b, "data source=file:" + location);
                connection.cq();

                // create the main table
                this.EnsureCacheTable(connection, source.aeh);
                // Tables are keyed by lower-cased name, with values from Session.ti for the same
                // name.
                tables.cV(source.aeh.ToLower(), this.Session.ti(source.aeh));

                // create the related tables
                if (source.ael.Hc() > 0)
                {
                    ObjectEnumerator<ColumnSpec> related = source.ael.cZ();
                    try
                    {
                        while (related.MoveNext())
                        {
                            ColumnSpec table = related.Current;
                            this.EnsureCacheTable(connection, table.c);
                            tables.cV(table.c.ToLower(), this.Session.ti(table.c));
                        }
                    }
                    finally
                    {
                        if (related != null)
                        {
                            ((IDisposable)related).Dispose();
                        }
                    }
                }

                // build the query

                string sql = null;

                try
                {
                    // If translation throws, the command's cG() value is used as the query
                    // instead.
                    sql = DatabaseProvider.InMemory.E(this.CurrentCommand, true);
                }
                catch (Exception)
                {
                    sql = this.CurrentCommand.cG();
                }

                behavior = BehaviorMapper.P(mode);

                ObjectList<RSBItem> rows = new ObjectList<RSBItem>();
                // In schema-only mode the query is not run and the result holds an empty row list.
                if (mode != SchemaOnlyMode)
                {
                    reader = connection.c(sql, behavior, parameters);
                    rows = ColumnHelpers.cx(reader);
                }

                return new CachedResult((List<RSBItem>)rows, tables, (QueryModel)this.CurrentCommand.o(), this.Session, true);
            }
            finally
            {
                if (connection != null)
                {
                    connection.cw();
                }
            }
        }

        /// <summary>
        /// Creates a cache table if one doesn't already exist.
        /// </summary>
        private void EnsureCacheTable(CacheConnection connection, string table)
        {
            QueryCommand command = QueryCommand.q("CACHE [" + table + "] WITH TRUNCATE SELECT * FROM [" + table + "]");
            this.ApplyCacheUpdate(connection, command, new ObjectList<QueryParameter>(), new int[1], false);
        }

        /// <summary>
        /// Wraps the result so that the rows read are written to the index.
        /// </summary>
        private QueryResult WrapWithIndex(QueryResult result)
        {
            SourceModel source = CurrentCommand.o();
            if (StringUtil.Hb(Session.G("IndexLocation")) == false)
            {
                IndexCache index = new IndexCache(Session.G("IndexLocation"), Session.G("Location"));
                if (index != null && source != null)
                {
                    bool allColumns = false;

                    String tableName = ColumnHelpers.P(source.aeh);

                    ColumnMapper mapper = new ColumnMapper(CurrentCommand, Session);

                    allColumns = ColumnHelpers.l(mapper);

                    bool cachePartial = DortaRo.GetAsBool(Session.G(DataConnection.qg));

                    if (allColumns || cachePartial)
                    {
                        index.b(tableName, mapper);
                        try
                        {
                            // Each row is passed to index.c with Session.sx.q(), and the
                            // completion flag to index.b; if building the wrapper throws,
                            // index.b(false) is called and the unwrapped result is returned.
                            result = new CacheWritingResult(result, (CachedRow row) => { index.c(row, Session.sx.q()); }, (bool success) => { index.b(success); });
                        }
                        catch (Exception)
                        {
                            index.b(false);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// With a null connection or no o(), the result is returned unchanged; otherwise it needs
        /// ColumnHelpers.l on the mapper or CachePartial, and fails with error 500 when neither
        /// holds.
        /// </summary>
        internal QueryResult WrapWithAutoCache(CacheConnection connection, QueryResult result)
        {
            SourceModel source = CurrentCommand.o();
            if (connection != null && source != null)
            {
                bool allColumns = false;

                string tableName = ColumnHelpers.P(source.aeh);

                ColumnMapper mapper = new ColumnMapper(CurrentCommand, Session);

                allColumns = ColumnHelpers.l(mapper);

                bool cachePartial = DortaRo.GetAsBool(Session.G(DataConnection.qg));

                // These four flags come only from the connection's options, unlike
                // ApplyCacheUpdate, which also ORs in the command's own flags.
                bool truncate = connection.cx().cw();
                bool dropExisting = connection.cx().cE();
                bool partialUpdate = connection.cx().ca();
                bool trackChanges = connection.cx().cq();

                if (allColumns || cachePartial)
                {
                    // Session tracking starts first, then the table is optionally dropped, then
                    // the connection's cache state is set, so the wrapper's per-row calls find
                    // both ready.
                    Session.b(tableName, mapper, truncate);
                    if (dropExisting)
                    {
                        connection.u(tableName);
                    }
                    connection.b(tableName, mapper, trackChanges, partialUpdate, Session);
                    try
                    {
                        // Every row read is recorded in the session and passed to connection.r,
                        // and the completion flag reaches both Session.c and connection.a; a
                        // constructor failure reports false to both and returns the unwrapped
                        // result.
                        result = new CacheWritingResult(result, (CachedRow row) => { Session.H(tableName, row); connection.r(row); }, (bool success) => { Session.c(tableName, success); connection.a(success); });
                    }
                    catch (Exception)
                    {
                        Session.c(tableName, false);
                        connection.a(false);
                    }
                }
                else
                {
                    throw ErrorFactory.b(500, "The auto-cache can only be used for queries that cache all columns (not a projection). To cache partially, please also set CachePartial=True.");
                }
            }
            return result;
        }

        private bool IsAutoCache()
        {
            bool autoCache = Session.Hm();
            return autoCache;
        }

        /// <summary>
        /// Executes a cache command against the cache connection.
        /// </summary>
        private QueryResult ExecuteCacheCommand(QueryCommand command, ObjectList<QueryParameter> parameters, int[] affectedRows)
        {
            CacheConnection connection = this.Session.pt;
            if (connection == null)
            {
                throw new Exception("Cannot execute command from cache if it has not been configured.");
            }

            if (!(command.afm is CacheCommand))
            {
                return new NonQueryResult();
            }

            CacheCommand cacheCommand = (CacheCommand)command.afm;

            if (cacheCommand.aew == null)
            {
                if (!cacheCommand.q() && !cacheCommand.a())
                {
                    throw new Exception("Invalid query [" + command.V() + "].");
                }
            }

            if (cacheCommand.aew == null || cacheCommand.aew is SourceModel)
            {
                return this.ApplyCacheUpdate(connection, command, parameters, affectedRows, true);
            }

            if (cacheCommand.aew is DerivedModel)
            {
                return this.CacheRows(connection, command, parameters, affectedRows, true);
            }

            throw new Exception("Not supported cache query: " + cacheCommand.aew.a());
        }

        /// <summary>
        /// Session.sk is swapped for a context built on the source command and restored in finally
        /// on every path, including the early return when connection.V(table) is false; the result
        /// carries no count.
        /// </summary>
        public QueryResult CacheRows(CacheConnection connection, QueryCommand command, ObjectList<QueryParameter> parameters, int[] affectedRows, bool trackInSession)
        {

            affectedRows[0] = 0;

            CacheCommand cacheCommand = (CacheCommand)command.afm;
            QueryCommand sourceCommand = QueryCommand.y(cacheCommand.aew);
            string table = cacheCommand.aeh;

            // generate query for the nested query

            FallbackExecutor.c(sourceCommand);

            QueryContext2 previousContext = Session.sk;

            // use special query caching mechanism

            Session.sk = new QueryContext2(sourceCommand, parameters, Session);

            QueryResult rows = null;

            try
            {
                // fetch the data

                int mode = 0;
                // The data is fetched before the table check, so rows exists, and is released in
                // finally, even when nothing is inserted.
                rows = FallbackExecutor.b(mode, parameters, affectedRows);

                if (!connection.V(table))
                {
                    return new NonQueryResult();
                }

                // set the cache state for the table

                ColumnMapper mapper = new ColumnMapper(sourceCommand, Session);

                // Each flag is true if either the command or the connection options set it.
                bool trackChanges = cacheCommand.F || connection.cx().cq();

                bool partialUpdate = cacheCommand.m || connection.cx().ca();

                connection.b(table, mapper, trackChanges, partialUpdate, trackInSession == true ? Session : null);
                if (trackInSession)
                {
                    Session.b(table, mapper, false);
                }

                // insert into table
                int rowCount = 0;
                // A row counts only when connection.cV() is positive after its insert; for example
                // 10 rows with 7 such inserts leave affectedRows[0] at 7, and only counted rows
                // are recorded in the session.
                while (rows.m())
                {
                    connection.o((CachedRow)rows);
                    if (connection.cV() > 0)
                    {
                        if (trackInSession)
                        {
                            Session.F(table, (CachedRow)rows);
                        }
                        rowCount++;
                    }
                }

                // reset the flag that allows updates to the cache
                connection.a(true);

                if (trackInSession)
                {
                    // On success the session state is closed with true, as in ApplyCacheUpdate.
                    Session.c(table, true);
                }

                affectedRows[0] = rowCount;
            }
            catch (Exception ex)
            {
                connection.a(false);

                if (trackInSession)
                {
                    Session.c(table, false);
                }

                throw ex;
            }
            finally
            {
                // reset the default caching approach
                Session.sk = previousContext;

                if (rows != null)
                {
                    rows.G();
                }
            }

            return new NonQueryResult();
        }

        #region Cache Update Functions

        /// <summary>
        /// Transaction statements are handled first and return early, a rename may follow, and only
        /// then, if aew is set, is the source queried and its rows written into the table.
        /// </summary>
        public QueryResult ApplyCacheUpdate(CacheConnection connection, QueryCommand command, ObjectList<QueryParameter> parameters, int[] affectedRows, bool trackInSession)
        {
            affectedRows[0] = 0;

            CacheCommand cacheCommand = (CacheCommand)command.afm;

            // Any cache statement that starts, commits or rolls back a transaction must carry a
            // transaction id.
            if (cacheCommand.P || cacheCommand.aet || cacheCommand.aeu)
            {
                if (cacheCommand.aev == null || cacheCommand.aev.Length <= 0)
                {
                    throw new Exception("The transaction id was missing.");
                }
            }

            // handle transaction
            if (cacheCommand.aev != null && cacheCommand.aev.Length > 0)
            {
                if (cacheCommand.P)
                {
                    // Opening a transaction twice under the same upper-cased id fails; the new
                    // connection comes from Session.Hl() and is stored before being set up, and
                    // the call returns without caching anything.
                    if (openTransactions.ContainsKey(cacheCommand.aev.ToUpper()))
                    {
                        throw new Exception("Transaction [" + cacheCommand.aev + "] already open.");
                    }

                    CacheConnection transactionConnection = Session.Hl();
                    openTransactions.cV(cacheCommand.aev.ToUpper(), transactionConnection);
                    transactionConnection.ahq = true;

                    transactionConnection.cq();
                    transactionConnection.cE().a(false);

                    return new NonQueryResult();
                }

                // Any statement naming an id replaces the passed connection with the stored one
                // and fails if the id was never opened or is already closed.
                connection = openTransactions.cP(cacheCommand.aev.ToUpper());
                if (connection == null)
                {
                    throw new Exception("The transaction [" + cacheCommand.aev + "] does not exist.");
                }

                // aet and aeu each make one call on cE() (cw() or cE() respectively), then call
                // cw() on the connection and remove the entry, so the id can be opened again.
                if (cacheCommand.aet)
                {
                    connection.cE().cw();
                    connection.cw();
                    openTransactions.cn(cacheCommand.aev.ToUpper());

                    return new NonQueryResult();
                }

                if (cacheCommand.aeu)
                {
                    connection.cE().cE();
                    connection.cw();
                    openTransactions.cn(cacheCommand.aev.ToUpper());

                    return new NonQueryResult();
                }
            }

            // After connection.D(aeh, aex), aeh is overwritten with aex, so every later step uses
            // the new name.
            if (cacheCommand.aex != null && cacheCommand.aex.Length > 0)
            {
                connection.D(cacheCommand.aeh, cacheCommand.aex);
                cacheCommand.aeh = cacheCommand.aex;
            }

            if (cacheCommand.aew == null)
            {
                // nothing to do
                return new NonQueryResult();
            }

            QueryCommand sourceCommand = QueryCommand.y(cacheCommand.aew);
            string table = cacheCommand.aeh;

            // generate the query

            FallbackExecutor.c(sourceCommand);

            QueryContext2 previousContext = this.Session.sk;

            // use special query caching mechanism

            Session.sk = new QueryContext2(sourceCommand, parameters, Session);

            // fetch the data

            int mode = 0;

            // With the c flag set, the source is fetched in schema-only mode.
            if (cacheCommand.c)
            {
                mode = SchemaOnlyMode;
            }

            // The fetch happens before the try block, so its exceptions skip the failure marking
            // in the catch.
            QueryResult rows = FallbackExecutor.b(mode, parameters, affectedRows);

            ColumnMapper mapper = new ColumnMapper(sourceCommand, Session);

            CacheOptions options = connection.cx();
            // Each flag is true if either the command or the connection options set it.
            bool truncate = cacheCommand.b || options.cw();
            bool dropExisting = (cacheCommand.H || options.cE());
            bool partialUpdate = cacheCommand.m || options.ca();
            bool trackChanges = (cacheCommand.F || options.cq());
            bool ignoreErrors = (cacheCommand.G || options.cS());

            int rowCount = 0;

            try
            {
                // make sure the cache table exists

                if (trackInSession)
                {
                    Session.b(table, mapper, truncate);
                }

                // Tracking, dropping, setting the cache state and truncating happen in this order
                // before any row is written.
                if (dropExisting)
                {
                    connection.u(table);
                }

                // set the cache state

                connection.b(table, mapper, trackChanges, partialUpdate, trackInSession == true ? Session : null);

                // truncate the table

                if (truncate)
                {
                    connection.cu();
                }

                // insert into table

                StringBuilder failures = new StringBuilder();
                // Truncated tables take rows through connection.S, others through connection.r;
                // rowCount counts every row read, including failed ones.
                while (rows.m())
                {
                    if (trackInSession)
                    {
                        Session.H(table, (CachedRow)rows);
                    }
                    try
                    {
                        if (truncate)
                        {
                            connection.S((CachedRow)rows);
                        }
                        else
                        {
                            connection.r((CachedRow)rows);
                        }
                    }
                    catch (Exception rowError)
                    {
                        // With ignoreErrors the loop goes on and records each failure with a
                        // 1-based row number; for example, if row 3 of 5 fails, the message starts
                        // "Failed to cache row [3]".
                        if (ignoreErrors)
                        {
                            failures.Append("Failed to cache row [").Append(rowCount + 1).Append("] ").Append(StringUtil.HV(rowError)).Append(Environment.NewLine);
                        }
                        else
                        {
                            throw rowError;
                        }
                    }

                    rowCount++;
                }

                // Collected failures are still thrown after the loop, so the catch marks the
                // update failed; ignoreErrors only lets the remaining rows be processed first.
                if (failures.Length > 0)
                {
                    throw new Exception(failures.ToString());
                }

                if (trackInSession)
                {
                    Session.c(table, true);
                }

                // reset the flag that allows updates to the cache
                connection.a(true);

                affectedRows[0] = rowCount;
            }
            catch (Exception ex)
            {
                if (trackInSession)
                {
                    Session.c(table, false);
                }

                connection.a(false);

                Exception error = ex;
                // The count is added only when the command itself sets m, not the connection
                // option; for example 4 rows processed before an error gives "... Cache update
                // affected: 4.".
                if (rowCount > 0 && cacheCommand.m)
                {
                    error = new Exception(StringUtil.HV(ex) + " Cache update affected: " + rowCount + ".");
                }

                Session.b("Cache failed: " + StringUtil.HV(error), 1);

                throw error;
            }
            finally
            {
                // reset the default caching approach
                Session.sk = previousContext;

                // rows is released and Session.sk restored on both success and failure.
                rows.G();
            }

            return new NonQueryResult();
        }

        #endregion

        #region Cache Table Functions

        /// <summary>
        /// Commands without afm are never cache tables; otherwise ColumnHelpers.H decides from
        /// afm.aeh.
        /// </summary>
        private bool IsCacheTable(QueryCommand command)
        {
            bool isCacheTable;
            if (command.afm == null)
            {
                isCacheTable = false;
            }
            else
            {
                String table = command.afm.aeh;
                isCacheTable = ColumnHelpers.H(table);
            }
            return isCacheTable;
        }

        /// <summary>
        /// Commands without afm are never temp tables; otherwise ColumnHelpers.F decides from
        /// afm.aeh.
        /// </summary>
        private bool IsTempTable(QueryCommand command)
        {
            bool isTempTable;
            if (command.afm == null)
            {
                isTempTable = false;
            }
            else
            {
                String table = command.afm.aeh;
                isTempTable = ColumnHelpers.F(table);
            }
            return isTempTable;
        }

        /// <summary>
        /// Requires Session.pt and runs without the temp-database table creation step.
        /// </summary>
        private QueryResult ExecuteFromCache(QueryCommand command, int mode, ObjectList<QueryParameter> parameters, int[] affectedRows)
        {
            CacheConnection connection = this.Session.pt;
            if (connection == null)
            {
                throw new Exception("Cannot execute command from cache if it has not been configured.");
            }
            QueryResult result = this.ExecuteAgainstDatabase(connection, command, mode, parameters, affectedRows, false);
            return result;
        }

        private QueryResult ExecuteFromTempDatabase(QueryCommand command, int mode, ObjectList<QueryParameter> parameters, int[] affectedRows)
        {
            // Falls back to Session.cS() when Session.pw is not set.
            CacheConnection connection = Session.pw;
            if (connection == null)
            {
                connection = Session.cS();
            }
            QueryResult result = this.ExecuteAgainstDatabase(connection, command, mode, parameters, affectedRows, true);
            return result;
        }

        /// <summary>
        /// Writes the normalized table name back into command.afm.aeh, so the caller's command
        /// changes. A result-set query returns a ReaderResult on the connection without calling
        /// connection.ca(), while a count query and every failure call ca().
        /// </summary>
        public QueryResult ExecuteAgainstDatabase(CacheConnection connection, QueryCommand command, int mode, ObjectList<QueryParameter> parameters, int[] affectedRows, bool tempDatabase)
        {
            affectedRows[0] = 0;

            string table = NormalizeTableName(command.afm.aeh);
            command.afm.aeh = table;

            string sql = connection.T(QueryCommand.q(command.cG()));
            connection.cq();

            try
            {
                // if the table does not exist yet, create it in the temp database from the schema
                if (tempDatabase && (command.D() != null) && (connection.V(table) == false))
                {
                    string schemaSql = "CACHE SCHEMA ONLY SELECT * FROM [" + table + "]";
                    try
                    {
                        this.ApplyCacheUpdate(connection, QueryCommand.q(schemaSql), new ObjectList<QueryParameter>(), new int[1], false);
                    }
                    catch (Exception ex)
                    {
                        Session.b("Executed query: " + schemaSql + ". ", 1);
                        Session.b("Temp database failed: " + StringUtil.HV(ex) + ".", 1);
                        // This exception is thrown inside the outer try, so the outer catch logs
                        // it again and wraps it with ErrorFactory.F.
                        throw new Exception("Unable to create the table in temp database. Detail: " + StringUtil.HV(ex));
                    }
                }

                // only return the update count or the resultset

                if (this.ReturnsResultSet(command))
                {
                    CommandBehavior behavior = BehaviorMapper.P(mode) | CommandBehavior.KeyInfo;
                    IDataReader reader = connection.c(sql, behavior, parameters);

                    return new ReaderResult(connection, reader);
                }
                affectedRows[0] = connection.E(sql, parameters);
                connection.ca();
                return new NonQueryResult();
            }
            catch (Exception ex)
            {
                Session.b("Executed query: " + sql + ". ", 1);
                string prefix = (tempDatabase) ? "Temp database failed: " : "Cache failed: ";
                Session.b(prefix + StringUtil.HV(ex) + ".", 1);
                connection.ca();
                throw ErrorFactory.F(ex);
            }
        }

        /// <summary>
        /// A cache-table command is returned unchanged; otherwise afm.q() of CurrentCommand gets
        /// its aeh renamed through ColumnHelpers.G and is rebuilt into a new command.
        /// </summary>
        private QueryCommand ToCacheQuery(QueryCommand command)
        {
            QueryCommand result;
            if (this.IsCacheTable(command))
            {
                result = command;
            }
            else
            {
                if (CurrentCommand.afm == null)
                {
                    throw new Exception("Trying to execute non text command in cache.");
                }
                QueryModel model = CurrentCommand.afm.q();
                model.aeh = ColumnHelpers.G(model.aeh);
                result = QueryCommand.y(model);
            }
            return result;
        }

        /// <summary>
        /// Auto-cache uses Session.pt; otherwise a new connection is built from Session.o() and
        /// Session.I(). It is stored in Session.pu, which ExecuteMetadataQuery reads outside
        /// offline and auto-cache modes.
        /// </summary>
        private QueryResult ExecuteCacheStatement()
        {
            CacheConnection connection = null;

            if (this.IsAutoCache())
            {
                connection = Session.pt;
            }
            else
            {
                connection = new CacheConnection(Session.o(), Session.I());
            }
            connection.ahg = Session;
            // When Session.cF() exceeds 10, ahf is set to false on the connection.
            if (Session.cF() > 10)
            {
                connection.ahf = false;
            }

            Session.pu = connection; // set for update handling later

            // The statement is "CACHE WITH TRUNCATE " followed by cF().b, run without session
            // tracking; null Parameters become an empty list.
            QueryCommand cacheCommand = QueryCommand.q("CACHE WITH TRUNCATE " + CurrentCommand.cF().b);
            int[] affected = new int[1];

            QueryResult result = this.ApplyCacheUpdate(connection, cacheCommand, Parameters != null ? Parameters : new ObjectList<QueryParameter>(), affected, false);
            return result;
        }

        /// <summary>
        /// Offline or auto-cache reads from Session.pt; otherwise it relies on Session.pu having
        /// been set by ExecuteCacheStatement.
        /// </summary>
        private QueryResult ExecuteMetadataQuery(int mode, ObjectList<QueryParameter> parameters, int[] affectedRows)
        {
            CacheConnection connection = null;
            if (this.IsOffline() || IsAutoCache())
            {
                connection = Session.pt;
            }
            else
            {
                connection = Session.pu;
            }
            try
            {
                connection.cq();
                string table = CurrentCommand.cH().aeh;
                IDataReader reader = connection.c(CurrentCommand.cH().b, CommandBehavior.KeyInfo, Parameters);
                ObjectList<RSBItem> columns = new ObjectList<RSBItem>();
                try
                {
                    // A failure from Session.l is ignored, and the returned list is not used in
                    // building the result.
                    columns = Session.l(table);
                }
                catch (Exception)
                {
                }

                QueryResult result = new ReaderResult(connection, reader);
                return result;
            }
            catch (Exception ex)
            {
                connection.ca();
                throw ErrorFactory.F(ex);
            }
        }

        private bool IsOffline()
        {
            bool offline = Session.cH();
            return offline;
        }

        /// <summary>
        /// Session.ck() runs before Session.pv is read. With no pv connection the call still runs
        /// Session.cZ() and returns an empty result. On failure the six schema table names are
        /// passed to connection.u, each failure ignored, before ca() and the wrapped rethrow.
        /// </summary>
        private QueryResult ExecuteSchemaQuery()
        {
            Session.ck();
            CacheConnection connection = Session.pv;
            try
            {
                if (connection != null)
                {
                    connection.cq();
                }

                Session.cZ();

                if (connection != null)
                {
                    IDataReader reader = connection.c(CurrentCommand.cc().b, CommandBehavior.Default, Parameters);

                    ReaderResult result = new ReaderResult(connection, reader);

                    // N is called with false on the reader result before it is returned.
                    result.N(false);

                    return result;
                }
            }
            catch (Exception ex)
            {
                string[] schemaTables = new string[] {
                    "asys_tables",
                    "asys_tablecolumns",
                    "asys_procedures",
                    "asys_procedureparameters",
                    "asys_constraints",
                    "asys_constraintcolumns"
                };

                for (int index = 0; index < schemaTables.Length; index++)
                {
                    try
                    {
                        connection.u(schemaTables[index]);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (connection != null)
                {
                    connection.ca();
                }

                throw ErrorFactory.F(ex);
            }
            return new NonQueryResult();
        }

        /// <summary>
        /// Any of o(), J(), cc() or cH() being non-null means a result set; both ExecuteQuery and
        /// ExecuteAgainstDatabase use this to choose between a reader and an update count.
        /// </summary>
        private bool ReturnsResultSet(QueryCommand command)
        {
            bool returnsResultSet = command.o() != null || command.J() != null || command.cc() != null || command.cH() != null;
            return returnsResultSet;
        }

        private string NormalizeTableName(string table)
        {
            string normalized = ColumnHelpers.P(table);
            return normalized;
        }

        #endregion

        #region Direct Execution Functions


        /// <summary>
        /// Executes the query as a normal query.
        /// </summary>
        private QueryResult ExecuteDirect()
        {
            // Session.k gets CurrentCommand and the instance Parameters, not the command passed to
            // ExecuteInternal.
            QueryResult result = Session.k(CurrentCommand, this.Parameters);
            return result;
        }

        #endregion

        #region System Table Functions

        /// <summary>
        /// Compares the lower-cased table name with the prefix "sys_", so "SYS_Users" matches but
        /// "asys_tables" does not; commands without o() never match.
        /// </summary>
        public static bool IsSystemTable(QueryCommand command)
        {
            bool isSystemTable;
            if (command.o() != null)
            {
                String table = command.o().aeh.ToLower();
                isSystemTable = table.StartsWith("sys_");
            }
            else
            {
                isSystemTable = false;
            }

            return isSystemTable;
        }
        #endregion
    }

    #endregion

}
