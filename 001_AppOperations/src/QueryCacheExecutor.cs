/*
 * Routes each query command to one backend: a sync document of blocks, a passthrough or offline
 * cache session, a named cache or temp table, a cache-maintenance command, a result cache, a
 * preloaded local copy, or the base statement runner. Execute splits transactions from single
 * queries. ExecuteSingle writes the shared state (CurrentQuery, the three parameter scopes on
 * CacheContext, preloadData, useSessionCache, RowCounts) before ExecuteCore reads it to pick a
 * branch, so the helpers rely on ExecuteSingle having run first. Results can be wrapped so rows
 * are also written to a cache table or an index as they are read. The static openTransactions map
 * keeps cache sessions open across calls between a transaction's begin and its commit or rollback.
 */
namespace App.Operations
{
    using System;
    using System.Data;
    using System.Text;

    /// <summary>
    /// Each ExecuteSingle call overwrites the public fields and the two flags below, so an instance
    /// carries the state of the query it most recently ran.
    /// </summary>
    internal class QueryCacheExecutor
    {
        /// <summary>
        /// Set by ExecuteSingle and read by ExecuteCore and most helpers in place of a parameter.
        /// </summary>
        public QueryCommand CurrentQuery;
        /// <summary>
        /// Receives a statement through SetStatement before each ExecuteStatement. PopulateCache
        /// and ExecuteCacheQuery point it at their inner cache statement and do not point it back.
        /// </summary>
        public StatementExecutor BaseRunner;
        public CacheConnection CacheContext;
        /// <summary>
        /// Passed to ExecuteCore as mode. The value 2 is logged as schema-only. ExecuteCore skips
        /// the result cache when bit 2 is set, and the value is turned into a CommandBehavior for
        /// readers.
        /// </summary>
        public int Mode;
        public ItemList<ParameterItem> Parameters = new ItemList<ParameterItem>();
        /// <summary>
        /// Any value other than 1 sends the query straight to the passthrough cache or the source
        /// in ExecuteCore. It also stops ExecuteSingle from swapping the result for an EmptyResult.
        /// </summary>
        public int BatchCount = 1;
        /// <summary>
        /// A one-slot array that serves as an out parameter for the affected-row count.
        /// ExecuteSingle resets it to -1, ExecuteCore sets it to 0 on entry, and branches that know
        /// a count write it.
        /// </summary>
        public int[] RowCounts = new int[] {-1};
        /// <summary>
        /// Set at the start of each ExecuteSingle to whether CacheContext has a passthrough cache.
        /// ExecuteCore then routes non-batch queries through that session.
        /// </summary>
        bool useSessionCache = false;
        /// <summary>
        /// When true, ExecuteSource runs SELECTs against a preloaded local copy instead of
        /// BaseRunner.
        /// </summary>
        bool preloadData = false;

        /// <summary>
        /// Shared by every instance. Keys are upper-cased transaction ids, so "t1" and "T1" name
        /// the same transaction. Entries are added on begin and removed on commit or rollback.
        /// </summary>
        static Lookup<string, CacheSession> openTransactions = new Lookup<string, CacheSession>();

        public QueryCacheExecutor()
        {
        }

        /// <summary>
        /// A command carrying a transaction is run as a sync document of blocks. Any other command
        /// runs as a single query.
        /// </summary>
        public QueryResult Execute(QueryCommand item)
        {
            if (item.GetTransaction() != null)
            {
                return ExecuteTransaction(item.GetTransaction());
            }
            return ExecuteSingle(item);
        }

        /// <summary>
        /// Prepares shared state, runs ExecuteCore (under a lock when auto-preload switched on),
        /// turns row-less results into an EmptyResult when possible, and stores the result on
        /// CacheContext. Exactly one audit entry is written, either with elapsed time or with the
        /// error.
        /// </summary>
        private QueryResult ExecuteSingle(QueryCommand query)
        {
            ExecutionLog auditMsg = new ExecutionLog();
            // The audit text is built up across the method and logged once, on success or in the
            // catch block.
            auditMsg.Append("Executed query: [" + query.GetSql() + "].");
            if (Mode == 2) auditMsg.Append(" Mode: [Schema Only].");

            // Only commands without a parsed Source are checked. The SQL is upper-cased, so "exec
            // proc" is reparsed the same way as "EXEC proc".
            if (query.Source == null)
            {
                string queryUpper = query.GetSql().ToUpper();
                if (queryUpper.StartsWith("EXEC") || queryUpper.StartsWith("EXECUTE"))
                {
                    query = QueryCommand.Parse(query.GetSql());
                }
            }

            QueryResult msg = null;
            long startTime = Clock.CurrentUnixMillis();
            try
            {
                // Runs before any field is changed, so a rejected join leaves the previous query's
                // state untouched.
                VerifyJoins(query);
                useSessionCache = CacheContext.passthroughCache != null;
                CurrentQuery = query;
                BaseRunner.SetStatement(CurrentQuery);
                // A reset is needed because the array is reused between calls and would otherwise
                // still hold the last query's count.
                RowCounts[0] = -1;
                // The three scopes are rebuilt for each query so they bind to the new CurrentQuery
                // and the current Parameters list.
                CacheContext.primaryParameters = new ParameterScope(CurrentQuery, Parameters, CacheContext);
                CacheContext.secondaryParameters = new SecondaryParameterScope(CurrentQuery, Parameters);
                CacheContext.tertiaryParameters = new TertiaryParameterScope(CurrentQuery, Parameters);
                preloadData = CacheContext.IsPreloadData();
                bool isCacheCallOut = true;
                // Auto-preload applies only when CacheContext has not already asked for
                // preloading, the AutoPreloadData setting is on, and the command is a SELECT.
                if (!preloadData && AppConfig.Settings.GetBool("AutoPreloadData"))
                {
                    if (CurrentQuery.GetSelect() != null)
                    {
                        // A GROUP BY counts as aggregation by itself. Otherwise every column is
                        // scanned, and one aggregate column is enough to set the flag.
                        bool hasAggregate = CurrentQuery.GetSelect().GroupBy.Size() > 0;
                        if (!hasAggregate)
                        {
                            using (SafeEnumerator<QueryExpression> columns = CurrentQuery.GetSelect().Columns.Iterate())
                            {
                                while (columns.MoveNext())
                                {
                                    if (IsAggregateColumn(columns.Current))
                                    {
                                        hasAggregate = true;
                                    }
                                }
                            }
                        }

                        // Example: for "SELECT COUNT(*) FROM t" with no CacheTables configured,
                        // hasAggregate is true, so preloadData becomes true and isCacheCallOut
                        // false. With CacheTables configured, nothing changes.
                        bool bEnableLocalCacheCondition = AppConfig.CacheTables != null && AppConfig.CacheTables.Length > 0;
                        if (hasAggregate && (!bEnableLocalCacheCondition))
                        {
                            preloadData = true;
                            isCacheCallOut = false;
                        }
                    }
                }
                // True only when the auto-preload path above switched preloading on. Preloading
                // already requested by CacheContext leaves isCacheCallOut true and takes no lock.
                bool bNeedCreateCache = preloadData && (!isCacheCallOut);
                IndexLock queryLock = CacheContext.identityQuery;
                try
                {
                    // The identityQuery lock spans PrepareQuery and ExecuteCore, and the finally
                    // block releases it even when either throws.
                    if (bNeedCreateCache)
                    {
                        queryLock.Acquire();
                    }
                    CacheContext.PrepareQuery(CurrentQuery);
                    msg = ExecuteCore(Mode, RowCounts);
                }
                finally
                {
                    if (bNeedCreateCache)
                    {
                        queryLock.Release();
                    }
                }
                // Example: an UPDATE with BatchCount 1, no output clause and no passthrough cache
                // has its result closed and replaced by EmptyResult(3) if RowCounts[0] is 3.
                if (!ReturnsRows(CurrentQuery) && BatchCount == 1 && CurrentQuery.GetOutput() == null &&
                    !(CacheContext.IsOffline() && CacheContext.IsQueryPassthrough()) && CacheContext.passthroughCache == null)
                {
                    msg.Close();
                    msg = new EmptyResult(RowCounts[0]);
                }
                // Failing results never reach this line because the catch below rethrows.
                CacheContext.SetCacheItem(msg);
            }
            catch (Exception ex)
            {
                // Logs the error and rethrows the original exception unchanged.
                auditMsg.Append("Error: " + DataUtils.GetMessage(ex));
                Audit(auditMsg.GetText());
                throw;
            }
            // The elapsed time includes the lock wait, PrepareQuery, ExecuteCore and the
            // EmptyResult swap.
            long endTime = Clock.CurrentUnixMillis();
            auditMsg.Append(" Success: (" + (endTime - startTime) + " ms)");
            Audit(auditMsg.GetText());
            return msg;
        }

        /// <summary>
        /// Only a top-level FunctionExpression is checked, and its name is compared
        /// case-insensitively with six names. "sum(x)" matches, but ABS(SUM(x)) is a
        /// FunctionExpression named ABS and returns false.
        /// </summary>
        private bool IsAggregateColumn(QueryExpression expObj)
        {
            if (expObj is FunctionExpression)
            {
                string funcName = ((FunctionExpression)expObj).Name.ToUpper();
                return funcName.Equals("SUM") || funcName.Equals("AVG") || funcName.Equals("MIN")
                || funcName.Equals("MAX") || funcName.Equals("COUNT") || funcName.Equals("TOTAL");
            }
            else return false;
        }

        /// <summary>
        /// Runs each block of the sync document through ExecuteSingle and discards the results. A
        /// failing block does not stop later blocks. Its message is collected with the block's
        /// 1-based position, and all messages are thrown together at the end. Example: if block 2
        /// of 3 fails, blocks 1 and 3 still run, then "Updategrams Error: Sync[2]: ..." is thrown.
        /// </summary>
        private QueryResult ExecuteTransaction(TransactionCommand command)
        {
            SyncDocument document = new SyncDocument(command.GetSql());

            StringBuilder sbuf = new StringBuilder();
            int index = 1;
            SyncBlock[] blocks = document.GetBlocks();
            // Checked before any block runs, so a rejected document executes nothing.
            if (blocks.Length > 1 && !CacheContext.IsMultipleSyncsEnabled())
            {
                throw new Exception("Multiple sync blocks were detected but EnableMultipleSyncs setting was false.");
            }
            foreach (SyncBlock block in blocks)
            {
                try
                {
                    // Blocks with no query are skipped. A block with more than one query records
                    // an error for that block.
                    if (block.GetQueryCount() > 0)
                    {
                        if (block.GetQueryCount() > 1)
                        {
                            throw new Exception("Transaction is not supported.");
                        }
                        ExecuteSingle(QueryCommand.Parse(block.GetQuery(0).GetSql()));
                    }
                }
                catch (Exception ex)
                {
                    // Messages are separated by newlines, one per failing block.
                    if (sbuf.Length > 0) sbuf.Append(Environment.NewLine);
                    sbuf.Append("Sync[" + index + "]: " + DataUtils.GetMessage(ex));
                }
                // Incremented for every block, including empty ones, so the reported number
                // matches the block's position in the document.
                index++;
            }
            if (sbuf.Length > 0)
            {
                throw new Exception("Updategrams Error: " + sbuf.ToString());
            }
            // Reached only when every block succeeded or was empty.
            return new EmptyResult();
        }

        void Audit(String buffer)
        {
            // All audit entries are logged at level 1.
            CacheContext.LogMessage(buffer, 1);
        }

        private void VerifyJoins(QueryCommand q)
        {
            // Joins are refused only when the IsJoinSupport setting is off, with error 402.
            if (q.GetSelect() != null && q.GetSelect().Joins.Size() > 0 && !AppConfig.Settings.GetBool("IsJoinSupport"))
            {
                throw ErrorFactory.Create(402);
            }
        }

        /// <summary>
        /// ResetAll clears the static globalCaches collection and this connection's globalCache.
        /// Otherwise a positive ConnectionId removes that one entry. A request with neither leaves
        /// everything unchanged.
        /// </summary>
        private void ApplyReset(CacheResetRequest request)
        {
            if (request.ResetAll)
            {
                CacheConnection.globalCaches.Clear();
                CacheContext.globalCache = null;
            }
            else if (request.ConnectionId > 0)
            {
                ConnectionRegistry.Remove(request.ConnectionId);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: batch or output, metadata, cache
        /// read, cache refresh, cache reset, sys_ table, offline or passthrough session,
        /// cache-named table, temp table, cache command, then the result cache or source with
        /// optional auto-cache and auto-index wrapping.
        /// </summary>
        private QueryResult ExecuteCore(int mode, int[] counts)
        {
            counts[0] = 0;
            ItemList<ParameterItem> parameters = Parameters;
            // Batches and statements with an output clause skip every cache branch below. They go
            // to the passthrough cache if present, fail with 450 when offline, and otherwise go to
            // the source.
            if (BatchCount != 1 || CurrentQuery.GetOutput() != null)
            {
                if (CacheContext.passthroughCache != null)
                {
                    // KeyInfo is always added to the behavior derived from mode so the reader
                    // exposes key column information.
                    CommandBehavior behavior = ValueConverter.ToCommandBehavior(mode) | CommandBehavior.KeyInfo;
                    IDataReader reader = CacheContext.passthroughCache.ExecuteDirect(CurrentQuery.GetSql(), behavior, parameters);
                    return new ReaderResult(CacheContext.passthroughCache, reader);
                }
                if (IsOffline())
                {
                    throw ErrorFactory.Create(450);
                }
                return ExecuteSource(mode, parameters, counts);
            }
            if (CurrentQuery.GetMetadataQuery() != null)
            {
                return ExecuteMetadataQuery();
            }
            if (CurrentQuery.GetCacheRead() != null)
            {
                return ReadCache(mode, parameters, counts);
            }
            if (CurrentQuery.GetCacheRefresh() != null)
            {
                // Refreshing needs the source, so offline it does nothing and returns an empty
                // result.
                if (IsOffline())
                {
                    return new EmptyResult();
                }
                return RefreshCache();
            }
            if (CurrentQuery.GetCacheReset() != null)
            {
                ApplyReset(CurrentQuery.GetCacheReset());
                // A reset affects no rows, so the count is reported as 0.
                counts[0] = 0;
                return new EmptyResult();
            }
            if (IsSystemQuery(CurrentQuery))
            {
                return ExecuteSystemQuery();
            }
            if (IsOffline() || useSessionCache)
            {
                // The passthrough cache, when present, takes priority over the primary cache.
                CacheSession session = CacheContext.primaryCache;
                if (useSessionCache)
                {
                    session = CacheContext.passthroughCache;
                }
                // In passthrough, the SQL can be normalized by parsing it and translating it for
                // the session. Any failure there is ignored and the original SQL is run.
                if (CacheContext.IsQueryPassthrough() || useSessionCache)
                {
                    session.Open();
                    string sql = CurrentQuery.GetSql();
                    QueryCommand normalized = null;
                    if (CacheContext.IsNormalizeQuery())
                    {
                        try
                        {
                            normalized = QueryCommand.Parse(sql, true);
                            sql = session.TranslateQuery(normalized);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The query/non-query decision uses the original SQL text, not the translated
                    // text.
                    if (QueryCommand.IsQuery(CurrentQuery.GetSql()))
                    {
                        CommandBehavior behavior = ValueConverter.ToCommandBehavior(mode) | CommandBehavior.KeyInfo;
                        IDataReader reader = session.ExecuteReader(sql, behavior, parameters);
                        // Results are tracked only on the passthrough cache and only when
                        // normalization succeeded, since Track needs the parsed command.
                        if (useSessionCache && normalized != null)
                        {
                            return new ReaderResult(session, reader, CacheContext.passthroughCache.Track(normalized, reader, parameters));
                        }
                        return new ReaderResult(session, reader);
                    }
                    counts[0] = session.ExecuteNonQuery(sql, parameters);
                    return new EmptyResult(counts[0]);
                }
                // Offline without passthrough, cache commands do nothing. Statements that return
                // no rows fail with 450. Row-returning queries are redirected to the cache-named
                // copy of their table.
                if (CurrentQuery.GetCacheCommand() != null)
                {
                    counts[0] = 0;
                    return new EmptyResult();
                }
                if (!ReturnsRows(CurrentQuery))
                {
                    throw ErrorFactory.Create(450);
                }
                QueryCommand cacheQuery = ToCacheQuery(CurrentQuery);
                return ExecuteOnCache(cacheQuery, mode, parameters, counts);
            }
            if (IsCacheTable(CurrentQuery))
            {
                return ExecuteOnCache(CurrentQuery, mode, parameters, counts);
            }
            if (IsTempTable(CurrentQuery))
            {
                return ExecuteOnTemp(CurrentQuery, mode, parameters, counts);
            }
            if (CurrentQuery.GetCacheCommand() != null)
            {
                return ExecuteCacheCommand(CurrentQuery, parameters, counts);
            }

            // The result cache is consulted only online, when mode bit 2 is clear, and for a
            // SELECT without joins. With mode 2 (schema only), for example, the lookup is skipped.
            QueryResult result = null;
            ResultCache resultCache = CacheContext.queryResultCache;
            if (resultCache != null && !CacheContext.IsOffline() && (mode & 2) == 0 &&
                CurrentQuery.GetSelect() != null && CurrentQuery.GetSelect().Joins.Size() <= 0)
            {
                result = resultCache.Find(this);
            }
            // On a cache miss, or when the lookup was skipped, the query goes to the source, which
            // may be the preloaded copy.
            if (result == null)
            {
                result = ExecuteSource(mode, parameters, counts);
            }
            // Auto-cache wraps first, so when AutoIndex is also on, the index wrapper sits outside
            // the cache wrapper.
            if (IsAutoCache())
            {
                result = ApplyAutoCache(CacheContext.primaryCache, result);
            }
            // The AutoIndex property is compared with "true" case-insensitively, so "True" enables
            // it too.
            if (CacheContext.GetProperty("AutoIndex") != null && CacheContext.GetProperty("AutoIndex").ToLower().Equals("true"))
            {
                result = ApplyAutoIndex(result);
            }
            return result;
        }

        private QueryResult ExecuteSource(int mode, ItemList<ParameterItem> parameters, int[] counts)
        {
            // preloadData was set by ExecuteSingle, either from CacheContext or by the
            // auto-preload rule.
            return preloadData ? ExecutePreloaded(mode, parameters, counts) : BaseRunner.ExecuteStatement(mode, parameters, counts);
        }

        /// <summary>
        /// Non-SELECT commands go to BaseRunner. For a SELECT, the main table and each joined table
        /// are copied into a fresh local session, and the query is rewritten and run there. The
        /// rows go into a list handed to FilteredResult with each table's column items. The session
        /// is closed in the finally block after the rows have been read.
        /// </summary>
        private QueryResult ExecutePreloaded(int mode, ItemList<ParameterItem> parameters, int[] counts)
        {
            if (CurrentQuery.GetSelect() == null)
            {
                return BaseRunner.ExecuteStatement(mode, parameters, counts);
            }
            SelectQuery select = CurrentQuery.GetSelect();
            Lookup<string, ItemList<MelmeTro.RSBItem>> tableColumns = new Lookup<string, ItemList<MelmeTro.RSBItem>>();
            CacheSession session = null;
            try
            {
                string location = CacheContext.GetPreloadLocation();
                // With no configured location, the connection string becomes "data
                // source=file::memory:".
                if (location == null || location.Length <= 0)
                {
                    location = ":memory:";
                }
                session = new CacheSession(CacheProviderType.Default, "data source=file:" + location);
                session.Open();
                PreloadTable(session, select.TableName);
                // Keys are lower-cased table names, so tables are looked up here without regard to
                // case.
                tableColumns.Put(select.TableName.ToLower(), CacheContext.GetColumnItems(select.TableName));
                if (select.Joins.Size() > 0)
                {
                    using (SafeEnumerator<ColumnInfo> joins = select.Joins.Iterate())
                    {
                        while (joins.MoveNext())
                        {
                            ColumnInfo join = joins.Current;
                            PreloadTable(session, join.TableName);
                            tableColumns.Put(join.TableName.ToLower(), CacheContext.GetColumnItems(join.TableName));
                        }
                    }
                }
                string sql = null;
                try
                {
                    // Any failure of SqlWriter falls back to the command's own ToSql text.
                    sql = SqlWriter.Instance.Write(CurrentQuery, true);
                }
                catch (Exception)
                {
                    sql = CurrentQuery.ToSql();
                }
                ItemList<MelmeTro.RSBItem> items = new ItemList<MelmeTro.RSBItem>();
                // In schema-only mode (2) no rows are read, and FilteredResult receives an empty
                // list along with the column information.
                if (mode != 2)
                {
                    IDataReader reader = session.ExecuteReader(sql, ValueConverter.ToCommandBehavior(mode), parameters);
                    items = SchemaHelper.ReadItems(reader);
                }
                return new FilteredResult(items, tableColumns, select, CacheContext, true);
            }
            finally
            {
                if (session != null)
                {
                    session.Close();
                }
            }
        }

        /// <summary>
        /// Copies a whole table into the session through PopulateCache without tracking. The row
        /// count goes into a throwaway array. Example: "Orders" produces "CACHE [Orders] WITH
        /// TRUNCATE SELECT * FROM [Orders]".
        /// </summary>
        private void PreloadTable(CacheSession session, string tableName)
        {
            QueryCommand command = QueryCommand.Parse("CACHE [" + tableName + "] WITH TRUNCATE SELECT * FROM [" + tableName + "]");
            PopulateCache(session, command, new ItemList<ParameterItem>(), new int[1], false);
        }

        /// <summary>
        /// The result is wrapped only when IndexLocation is set, the command is a SELECT, and the
        /// query selects all columns or CachePartial is on. Index.Begin runs first, each row passed
        /// to the row callback is added to the index, and End gets the success flag passed to the
        /// end callback. In every other case the result is returned unchanged.
        /// </summary>
        private QueryResult ApplyAutoIndex(QueryResult result)
        {
            IndexWriter index = null;
            if (!DataUtils.IsEmpty(CacheContext.GetProperty("IndexLocation")))
            {
                index = new IndexWriter(CacheContext.GetProperty("IndexLocation"), CacheContext.GetProperty("Location"));
            }
            SelectQuery select = CurrentQuery.GetSelect();
            if (index != null && select != null)
            {
                string tableName = SchemaHelper.StripSuffix(select.TableName);
                TableSchema schema = new TableSchema(CurrentQuery, CacheContext);
                bool allColumns = SchemaHelper.ColumnsMatchSchema(schema);
                bool cachePartial = MelmeTro.DortaRo.GetAsBool(CacheContext.GetProperty(CacheConnection.CachePartialKey));
                if (allColumns || cachePartial)
                {
                    index.Begin(tableName, schema);
                    try
                    {
                        result = new CallbackResult(result,
                            row => index.AddRow(row, CacheContext.cacheWriter.GetHandle()),
                            success => index.End(success));
                    }
                    catch (Exception)
                    {
                        index.End(false);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the result unchanged without a cache or a SELECT. A projection is refused with
        /// error 500 unless CachePartial is on. Otherwise the cache write is begun, the table is
        /// optionally truncated and opened, and the result is wrapped. Rows reaching the row
        /// callback are recorded and inserted, and the end callback closes both the change log and
        /// the table with its success flag.
        /// </summary>
        internal QueryResult ApplyAutoCache(CacheSession cache, QueryResult result)
        {
            SelectQuery select = CurrentQuery.GetSelect();
            if (cache == null || select == null)
            {
                return result;
            }
            // The table name with its suffix stripped serves as the cache table name.
            string cacheKey = SchemaHelper.StripSuffix(select.TableName);
            TableSchema schema = new TableSchema(CurrentQuery, CacheContext);
            bool allColumns = SchemaHelper.ColumnsMatchSchema(schema);
            bool cachePartial = MelmeTro.DortaRo.GetAsBool(CacheContext.GetProperty(CacheConnection.CachePartialKey));
            bool merge = cache.GetOptions().GetMerge();
            bool truncate = cache.GetOptions().GetTruncate();
            bool alterSchema = cache.GetOptions().GetAlterSchema();
            bool autoCreate = cache.GetOptions().GetAutoCreate();
            if (!allColumns && !cachePartial)
            {
                throw ErrorFactory.Create(500, "The auto-cache can only be used for queries that cache all columns (not a projection). To cache partially, please also set CachePartial=True.");
            }
            // The change log is begun before truncation and BeginTable, matching the order
            // PopulateCache uses when tracking.
            CacheContext.WriteCacheBegin(cacheKey, schema, merge);
            if (truncate)
            {
                cache.ClearTable(cacheKey);
            }
            cache.BeginTable(cacheKey, schema, autoCreate, alterSchema, CacheContext);
            try
            {
                result = new CallbackResult(result,
                    row =>
                    {
                        CacheContext.GetItemsForQuery(cacheKey, row);
                        cache.InsertRow(row);
                    },
                    success =>
                    {
                        CacheContext.WriteCacheEnd(cacheKey, success);
                        cache.EndTable(success);
                    });
            }
            catch (Exception)
            {
                CacheContext.WriteCacheEnd(cacheKey, false);
                cache.EndTable(false);
            }
            return result;
        }

        private bool IsAutoCache()
        {
            return CacheContext.IsAutoCache();
        }

        /// <summary>
        /// Needs the primary cache. Sources that are not CacheQuery are a no-op. A missing
        /// statement is allowed only for transactional or rename commands. A missing statement or a
        /// SELECT goes to PopulateCache with tracking, a ScriptProvider statement goes to
        /// ExecuteCacheQuery, and anything else is rejected.
        /// </summary>
        private QueryResult ExecuteCacheCommand(QueryCommand command, ItemList<ParameterItem> parameters, int[] counts)
        {
            CacheSession cache = CacheContext.primaryCache;
            if (cache == null)
            {
                throw new Exception("Cannot execute command from cache if it has not been configured.");
            }
            if (!(command.Source is CacheQuery))
            {
                return new EmptyResult();
            }
            CacheQuery cacheQuery = (CacheQuery)command.Source;
            if (cacheQuery.Statement == null && !(cacheQuery.IsTransactional() || cacheQuery.IsRename()))
            {
                throw new Exception("Invalid query [" + command.GetSql() + "].");
            }
            if (cacheQuery.Statement == null || cacheQuery.Statement is SelectQuery)
            {
                return PopulateCache(cache, command, parameters, counts, true);
            }
            if (cacheQuery.Statement is ScriptProvider)
            {
                return ExecuteCacheQuery(cache, command, parameters, counts, true);
            }
            throw new Exception("Not supported cache query: " + cacheQuery.Statement.ToSql());
        }

        /// <summary>
        /// Runs the statement through BaseRunner under a temporary parameter scope and feeds each
        /// row to AddRow on an existing cache table. It counts rows for which the cache reports
        /// affected rows and, when tracking, logs each one as a delete. If the table does not exist
        /// nothing is written and an empty result is returned.
        /// </summary>
        public QueryResult ExecuteCacheQuery(CacheSession cache, QueryCommand command, ItemList<ParameterItem> parameters, int[] counts, bool track)
        {
            counts[0] = 0;
            CacheQuery cacheQuery = (CacheQuery)command.Source;
            QueryCommand statement = QueryCommand.Create(cacheQuery.Statement);
            string tableName = cacheQuery.TableName;
            BaseRunner.SetStatement(statement);
            // The caller's scope is saved and restored in the finally block, and the result is
            // closed there on every path.
            ParameterScope savedScope = CacheContext.primaryParameters;
            CacheContext.primaryParameters = new ParameterScope(statement, parameters, CacheContext);
            QueryResult result = null;
            try
            {
                try
                {
                    result = BaseRunner.ExecuteStatement(0, parameters, counts);
                    if (!cache.TableExists(tableName))
                    {
                        return new EmptyResult();
                    }
                    TableSchema schema = new TableSchema(statement, CacheContext);
                    bool autoCreate = cacheQuery.AutoCreate || cache.GetOptions().GetAutoCreate();
                    bool alterSchema = cacheQuery.AlterSchema || cache.GetOptions().GetAlterSchema();
                    // Passing null instead of CacheContext disables context tracking inside the
                    // table operations.
                    cache.BeginTable(tableName, schema, autoCreate, alterSchema, track ? CacheContext : null);
                    if (track)
                    {
                        CacheContext.WriteCacheBegin(tableName, schema, false);
                    }
                    int affected = 0;
                    while (result.Read())
                    {
                        cache.AddRow((ResultRow)result);
                        if (cache.GetAffectedRows() > 0)
                        {
                            if (track)
                            {
                                CacheContext.WriteCacheDelete(tableName, (ResultRow)result);
                            }
                            affected++;
                        }
                    }
                    cache.EndTable(true);
                    if (track)
                    {
                        CacheContext.WriteCacheEnd(tableName, true);
                    }
                    // counts[0] holds the number of rows that affected the cache, not the number
                    // read from the source.
                    counts[0] = affected;
                }
                catch (Exception)
                {
                    cache.EndTable(false);
                    if (track)
                    {
                        CacheContext.WriteCacheEnd(tableName, false);
                    }
                    throw;
                }
            }
            finally
            {
                CacheContext.primaryParameters = savedScope;
                if (result != null)
                {
                    result.Close();
                }
            }
            return new EmptyResult();
        }

        /// <summary>
        /// Handles transaction control first, then an optional rename, then loads rows from the
        /// statement into the cache table. Each option is on when set on the query or in the
        /// cache's options. Both the success and failure paths end the table and, when tracking,
        /// the change log. The parameter scope is restored in the finally block.
        /// </summary>
        public QueryResult PopulateCache(CacheSession cache, QueryCommand command, ItemList<ParameterItem> parameters, int[] counts, bool track)
        {
            counts[0] = 0;
            CacheQuery cacheQuery = (CacheQuery)command.Source;
            bool hasTransactionId = cacheQuery.TransactionId != null && cacheQuery.TransactionId.Length > 0;
            // Begin, commit and rollback each need a non-empty transaction id.
            if ((cacheQuery.BeginTransaction || cacheQuery.Commit || cacheQuery.Rollback) && !hasTransactionId)
            {
                throw new Exception("The transaction id was missing.");
            }
            if (hasTransactionId)
            {
                string transactionKey = cacheQuery.TransactionId.ToUpper();
                if (cacheQuery.BeginTransaction)
                {
                    if (openTransactions.ContainsKey(transactionKey))
                    {
                        throw new Exception("Transaction [" + cacheQuery.TransactionId + "] already open.");
                    }
                    // The new session stays open with auto-commit off. Later CACHE commands
                    // carrying the same id run on it instead of on the session passed in.
                    CacheSession session = CacheContext.CreateCacheDatabase();
                    openTransactions.Put(transactionKey, session);
                    session.KeepOpen = true;
                    session.Open();
                    session.GetConnection().SetAutoCommit(false);
                    return new EmptyResult();
                }
                // Any command with an id that is not a begin uses the stored session. An unknown
                // id is an error.
                cache = openTransactions.Get(transactionKey);
                if (cache == null)
                {
                    throw new Exception("The transaction [" + cacheQuery.TransactionId + "] does not exist.");
                }
                if (cacheQuery.Commit)
                {
                    cache.GetConnection().Commit();
                    cache.Close();
                    openTransactions.Remove(transactionKey);
                    return new EmptyResult();
                }
                if (cacheQuery.Rollback)
                {
                    cache.GetConnection().Rollback();
                    cache.Close();
                    openTransactions.Remove(transactionKey);
                    return new EmptyResult();
                }
            }
            // The rename runs before loading, and TableName is updated so that any following load
            // targets the new name.
            if (cacheQuery.RenameTo != null && cacheQuery.RenameTo.Length > 0)
            {
                cache.RenameTable(cacheQuery.TableName, cacheQuery.RenameTo);
                cacheQuery.TableName = cacheQuery.RenameTo;
            }
            // Commands with nothing to load, such as a rename alone, stop here.
            if (cacheQuery.Statement == null)
            {
                return new EmptyResult();
            }

            QueryCommand statement = QueryCommand.Create(cacheQuery.Statement);
            string tableName = cacheQuery.TableName;
            BaseRunner.SetStatement(statement);
            ParameterScope savedScope = CacheContext.primaryParameters;
            CacheContext.primaryParameters = new ParameterScope(statement, parameters, CacheContext);
            int mode = 0;
            // SCHEMA ONLY runs the source statement in mode 2, so the table is opened without rows
            // being copied.
            if (cacheQuery.SchemaOnly)
            {
                mode = 2;
            }
            QueryResult result = BaseRunner.ExecuteStatement(mode, parameters, counts);
            TableSchema schema = new TableSchema(statement, CacheContext);
            CacheOptions options = cache.GetOptions();
            bool merge = cacheQuery.Merge || options.GetMerge();
            bool truncate = cacheQuery.Truncate || options.GetTruncate();
            bool alterSchema = cacheQuery.AlterSchema || options.GetAlterSchema();
            bool autoCreate = cacheQuery.AutoCreate || options.GetAutoCreate();
            bool continueOnError = cacheQuery.ContinueOnError || options.GetContinueOnError();
            int rows = 0;
            try
            {
                try
                {
                    // The order is change log begin, optional truncate, BeginTable, then optional
                    // BeginMerge.
                    if (track)
                    {
                        CacheContext.WriteCacheBegin(tableName, schema, merge);
                    }
                    if (truncate)
                    {
                        cache.ClearTable(tableName);
                    }
                    cache.BeginTable(tableName, schema, autoCreate, alterSchema, track ? CacheContext : null);
                    if (merge)
                    {
                        cache.BeginMerge();
                    }
                    StringBuilder errors = new StringBuilder();
                    while (result.Read())
                    {
                        if (track)
                        {
                            CacheContext.GetItemsForQuery(tableName, (ResultRow)result);
                        }
                        try
                        {
                            if (merge)
                            {
                                cache.MergeRow((ResultRow)result);
                            }
                            else
                            {
                                cache.InsertRow((ResultRow)result);
                            }
                        }
                        catch (Exception rowError)
                        {
                            // With continueOnError, a failing row is logged by its 1-based
                            // position and loading goes on. rows counts failed rows too. Example:
                            // if rows 2 and 5 fail, the loop finishes and one exception listing
                            // both is thrown, which the catch below turns into an unsuccessful
                            // end.
                            if (continueOnError)
                            {
                                errors.Append("Failed to cache row [").Append(rows + 1).Append("] ").Append(DataUtils.GetMessage(rowError)).Append(Environment.NewLine);
                            }
                            else
                            {
                                throw;
                            }
                        }
                        rows++;
                    }
                    if (errors.Length > 0)
                    {
                        throw new Exception(errors.ToString());
                    }
                    if (track)
                    {
                        CacheContext.WriteCacheEnd(tableName, true);
                    }
                    cache.EndTable(true);
                    counts[0] = rows;
                }
                catch (Exception ex)
                {
                    if (track)
                    {
                        CacheContext.WriteCacheEnd(tableName, false);
                    }
                    cache.EndTable(false);
                    Exception error = ex;
                    // The number of rows processed is added to the message only when the query
                    // itself set AlterSchema and at least one row was processed.
                    if (rows > 0 && cacheQuery.AlterSchema)
                    {
                        error = new Exception(DataUtils.GetMessage(ex) + " Cache update affected: " + rows + ".");
                    }
                    CacheContext.LogMessage("Cache failed: " + DataUtils.GetMessage(error), 1);
                    throw error;
                }
            }
            finally
            {
                CacheContext.primaryParameters = savedScope;
                result.Close();
            }
            return new EmptyResult();
        }

        private bool IsCacheTable(QueryCommand command)
        {
            if (command.Source == null)
            {
                return false;
            }
            // Only the source table name decides this. A command without a Source is never a cache
            // table.
            return SchemaHelper.IsCacheName(command.Source.TableName);
        }

        private bool IsTempTable(QueryCommand command)
        {
            if (command.Source == null)
            {
                return false;
            }
            // As with cache tables, a command without a Source is never a temp table.
            return SchemaHelper.IsTempName(command.Source.TableName);
        }

        private QueryResult ExecuteOnCache(QueryCommand command, int mode, ItemList<ParameterItem> parameters, int[] counts)
        {
            CacheSession cache = CacheContext.primaryCache;
            if (cache == null)
            {
                throw new Exception("Cannot execute command from cache if it has not been configured.");
            }
            // Cache tables are run through the same code as temp tables with isTemp false, so no
            // table is created automatically.
            return ExecuteTempTable(cache, command, mode, parameters, counts, false);
        }

        private QueryResult ExecuteOnTemp(QueryCommand command, int mode, ItemList<ParameterItem> parameters, int[] counts)
        {
            CacheSession tempDatabase = CacheContext.tempDatabase;
            if (tempDatabase == null)
            {
                // The temp database is created on first use when CacheContext has none yet.
                tempDatabase = CacheContext.CreateTempDatabase();
            }
            return ExecuteTempTable(tempDatabase, command, mode, parameters, counts, true);
        }

        /// <summary>
        /// Strips the suffix from the source table name and writes it back onto the command. The
        /// command's SQL is then reparsed and translated for the session. For temp-table INSERTs
        /// into a missing table, an empty table is first created from the source schema.
        /// Row-returning commands hand the open session to a ReaderResult, and other commands
        /// disconnect after recording the affected count.
        /// </summary>
        public QueryResult ExecuteTempTable(CacheSession session, QueryCommand command, int mode, ItemList<ParameterItem> parameters, int[] counts, bool isTemp)
        {
            counts[0] = 0;
            string tableName = NormalizeTableName(command.Source.TableName);
            command.Source.TableName = tableName;
            string sql = session.TranslateQuery(QueryCommand.Parse(command.ToSql()));
            session.Open();
            try
            {
                if (isTemp && command.GetInsert() != null)
                {
                    if (!session.TableExists(tableName))
                    {
                        // Example: for table "t" this runs "CACHE SCHEMA ONLY SELECT * FROM [t]",
                        // which copies only the columns of the source table.
                        string createSql = "CACHE SCHEMA ONLY SELECT * FROM [" + tableName + "]";
                        try
                        {
                            PopulateCache(session, QueryCommand.Parse(createSql), new ItemList<ParameterItem>(), new int[1], false);
                        }
                        catch (Exception ex)
                        {
                            CacheContext.LogMessage("Executed query: " + createSql + ". ", 1);
                            CacheContext.LogMessage("Temp database failed: " + DataUtils.GetMessage(ex) + ".", 1);
                            throw new Exception("Unable to create the table in temp database. Detail: " + DataUtils.GetMessage(ex));
                        }
                    }
                }
                if (ReturnsRows(command))
                {
                    CommandBehavior behavior = ValueConverter.ToCommandBehavior(mode) | CommandBehavior.KeyInfo;
                    IDataReader reader = session.ExecuteReader(sql, behavior, parameters);
                    return new ReaderResult(session, reader);
                }
                counts[0] = session.ExecuteNonQuery(sql, parameters);
                session.Disconnect();
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                CacheContext.LogMessage("Executed query: " + sql + ". ", 1);
                // The log prefix tells temp-database failures apart from cache failures.
                string prefix = isTemp ? "Temp database failed: " : "Cache failed: ";
                CacheContext.LogMessage(prefix + DataUtils.GetMessage(ex) + ".", 1);
                session.Disconnect();
                throw ErrorFactory.Wrap(ex);
            }
        }

        /// <summary>
        /// A command that already names a cache table is returned as is. Otherwise a clone of
        /// CurrentQuery's Source is renamed to its cache name and wrapped in a new command.
        /// </summary>
        private QueryCommand ToCacheQuery(QueryCommand command)
        {
            if (IsCacheTable(command))
            {
                return command;
            }
            if (CurrentQuery.Source == null)
            {
                throw new Exception("Trying to execute non text command in cache.");
            }
            TableSource source = CurrentQuery.Source.Clone();
            source.TableName = SchemaHelper.ToCacheName(source.TableName);
            return QueryCommand.Create(source);
        }

        /// <summary>
        /// Uses the primary cache under auto-cache and otherwise a new session from the configured
        /// provider and connection. The session is stored as secondaryCache so that later cache
        /// reads outside offline or auto-cache mode use it. The refresh SQL is prefixed with "CACHE
        /// WITH TRUNCATE ", so the table is emptied before it is refilled.
        /// </summary>
        private QueryResult RefreshCache()
        {
            CacheSession session = null;
            if (IsAutoCache())
            {
                session = CacheContext.primaryCache;
            }
            else
            {
                session = new CacheSession(CacheContext.GetCacheProvider(), CacheContext.GetCacheConnection());
            }
            session.Owner = CacheContext;
            if (CacheContext.GetVerbosity() > 10)
            {
                // Buffering is turned off only when verbosity is above 10.
                session.Buffered = false;
            }
            CacheContext.secondaryCache = session;
            QueryCommand command = QueryCommand.Parse("CACHE WITH TRUNCATE " + CurrentQuery.GetCacheRefresh().Sql);
            return PopulateCache(session, command, Parameters != null ? Parameters : new ItemList<ParameterItem>(), new int[1], false);
        }

        /// <summary>
        /// Reads from the primary cache when offline or under auto-cache, and otherwise from the
        /// session the last refresh stored. On failure the session is disconnected and the error
        /// wrapped.
        /// </summary>
        private QueryResult ReadCache(int mode, ItemList<ParameterItem> parameters, int[] counts)
        {
            CacheSession session = null;
            if (IsOffline() || IsAutoCache())
            {
                session = CacheContext.primaryCache;
            }
            else
            {
                session = CacheContext.secondaryCache;
            }
            try
            {
                session.Open();
                string tableName = CurrentQuery.GetCacheRead().TableName;
                IDataReader reader = session.ExecuteReader(CurrentQuery.GetCacheRead().Sql, CommandBehavior.KeyInfo, Parameters);
                try
                {
                    // The item lookup for the table runs only for its side effects on
                    // CacheContext, and its errors are ignored.
                    CacheContext.GetInputItemsByName(tableName);
                }
                catch (Exception)
                {
                }
                return new ReaderResult(session, reader);
            }
            catch (Exception ex)
            {
                session.Disconnect();
                throw ErrorFactory.Wrap(ex);
            }
        }

        private bool IsOffline()
        {
            return CacheContext.IsOffline();
        }

        /// <summary>
        /// Makes sure the metadata folder exists, refreshes the metadata cache, then reads from it
        /// without closing the shared connection when the result closes. With no metadata session
        /// it returns an empty result after the refresh. On failure each of the six system tables
        /// is cleared, with its own errors ignored, before the error is wrapped and thrown.
        /// </summary>
        private QueryResult ExecuteMetadataQuery()
        {
            CacheContext.EnsureMetadataFolder();
            CacheSession session = CacheContext.metadataCache;
            try
            {
                if (session != null)
                {
                    session.Open();
                }
                CacheContext.RefreshMetadataCache();
                if (session != null)
                {
                    IDataReader reader = session.ExecuteReader(CurrentQuery.GetMetadataQuery().Sql, CommandBehavior.Default, Parameters);
                    ReaderResult result = new ReaderResult(session, reader);
                    result.SetCloseConnection(false);
                    return result;
                }
            }
            catch (Exception ex)
            {
                string[] systemTables = new string[]
                {
                    "asys_tables",
                    "asys_tablecolumns",
                    "asys_procedures",
                    "asys_procedureparameters",
                    "asys_constraints",
                    "asys_constraintcolumns"
                };
                foreach (string systemTable in systemTables)
                {
                    try
                    {
                        session.ClearTable(systemTable);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (session != null)
                {
                    session.Disconnect();
                }
                throw ErrorFactory.Wrap(ex);
            }
            return new EmptyResult();
        }

        private bool ReturnsRows(QueryCommand command)
        {
            // Four kinds of command count as returning rows: SELECT, procedure, metadata query and
            // cache read.
            return command.GetSelect() != null || command.GetProcedure() != null || command.GetMetadataQuery() != null || command.GetCacheRead() != null;
        }

        private string NormalizeTableName(string tableName)
        {
            return SchemaHelper.StripSuffix(tableName);
        }

        /// <summary>
        /// The query processor that CacheContext creates serves as the result.
        /// </summary>
        private QueryResult ExecuteSystemQuery()
        {
            return CacheContext.CreateCacheQueryProcessor(CurrentQuery, Parameters);
        }

        /// <summary>
        /// Only SELECTs qualify, and the table name is compared case-insensitively. "SYS_Tables"
        /// returns true, while "asys_tables" does not start with "sys_" and returns false.
        /// </summary>
        public static bool IsSystemQuery(QueryCommand command)
        {
            if (command.GetSelect() == null)
            {
                return false;
            }
            string tableName = command.GetSelect().TableName.ToLower();
            return tableName.StartsWith("sys_");
        }
    }
}
