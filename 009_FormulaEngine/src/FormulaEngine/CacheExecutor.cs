/*
 * Runs a parsed statement by sending it down one of several paths, picked in a fixed order.
 * Updategram scripts are split into sync blocks and fed back through query execution. Other
 * statements can go to a reader on the attached database or the offline cache, to system,
 * design-time, cache or temp tables, or to cache-building commands with named transactions.
 * Anything left goes to the command executor, with optional preloading, auto-caching and indexing.
 * ExecuteQuery must set currentCommand and the executor's statement before ExecuteCommand runs.
 * The cache-building methods swap context.queryState and restore it afterwards, and open
 * transactions live in a static table shared by every instance.
 */
namespace FormulaEngine {

	using MelmeTro;

	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Data;

	/// <summary>
	/// Executes the select commands.
	/// </summary>
	internal class CacheExecutor  {

		/// <summary>
		/// Open transaction connections by id.
		/// </summary>
		private static GenericTable<string, DatabaseCache> transactions = new GenericTable<string,DatabaseCache>();

		/// <summary>
		/// SQLStatement.
		/// </summary>
		public NameResolver currentCommand = null;

		/// <summary>
		/// SelectCommand.
		/// </summary>
		public CommandExecutor executor = null;

		/// <summary>
		/// Cache connection.
		/// </summary>
		public CacheConnection context = null;

		/// <summary>
		/// List of all available parameters.
		/// </summary>
		public ListWrapper<QueryParameter2> parameters = new ListWrapper<QueryParameter2>();

		/// <summary>
		/// Kind of the command.
		/// </summary>
		public int commandKind = 1;

		/// <summary>
		/// Mode of the execution (2 = schema only).
		/// </summary>
		public int executionMode = 0;

		/// <summary>
		/// Number of changed rows (can be array of update counts).
		/// </summary>
		public int[] resultCount = new int[] { -1 };

		/// <summary>
		/// Direct mode (attach).
		/// </summary>
		private bool attached = false;

		/// <summary>
		/// Preloads the source data before reading.
		/// </summary>
		private bool preload = false;

		/// <summary>
		/// Executes the command.
		/// </summary>
		public RecordSource Execute(NameResolver statement) {
			// When Mw() returns a value, the statement goes through ExecuteUpdategram. Every other
			// statement goes through ExecuteQuery, including the single commands taken out of
			// updategram blocks.
			if (statement.Mw() != null) {
				// This is an updategram.
				return ExecuteUpdategram(statement.Mw());
			} else {
				return ExecuteQuery(statement);
			}
		}

		/// <summary>
		/// Executes a query.
		/// </summary>
		private RecordSource ExecuteQuery(NameResolver statement) {
			// The log entry collects the query text and mode, then either the error or the elapsed
			// time, and is written once through LogMessage on either path.
			TextBuilder log = new TextBuilder();
			log.Append("Executed query: [" + statement.j() + "].");
			if (executionMode == 2) {
				log.Append(" Mode: [Schema Only].");
			}

			// When agw is null and the upper-cased text starts with EXEC, the text is parsed again
			// with NameResolver.a, so the later dispatch works on that parser's result.
			if (statement.agw == null) {
				String upper = (statement.j()).ToUpper();
				if (upper.StartsWith("EXEC") || upper.StartsWith("EXECUTE")) {
					statement = NameResolver.a(statement.j());
				}
			}

			RecordSource result = null;

			long start = TimeUtility.CurrentUnixMillis();
			try {
				// The join check runs before any state is set, so a rejected join leaves
				// currentCommand and the context items from the previous call in place.
				this.CheckJoinSupport(statement);
				// attached is true whenever context.qu is set, and ExecuteCommand then sends reads
				// and writes to context.qu.
				attached = (context.qu != null);
				currentCommand = statement;
				executor.SetStatement(currentCommand);
				// The count is reset on each call; ExecuteCommand then sets it to 0, and only the
				// branches that count rows overwrite it.
				resultCount[0] = -1;
				// The query state and both auxiliary items are rebuilt from currentCommand and
				// parameters on every execution, so they describe this statement and not the
				// previous one.
				context.queryState = new QueryCacheItem(currentCommand, parameters, context);
				context.AuxiliaryItemOne = new ResultSetItem(currentCommand, parameters);
				context.AuxiliaryItemTwo = new IndexedColumnItem(currentCommand, parameters);
				// preload starts from the connection setting; the auto-preload block below can
				// only switch it on, never off.
				preload = context.IsPreloadEnabled();

				bool readFromSource = true;
				// Auto-preload is checked only when preload is off, AutoPreloadData is set and p()
				// is not null. A preload is needed when afs has entries or any afo column passes
				// IsAggregate. Example: a select over SUM(x) holds a FunctionCall named SUM, so
				// with no aliases configured preload becomes true and readFromSource false.
				if (!preload && ExcelDriverSettings.Options.f("AutoPreloadData")) {

					// Verify if we need an auto-preload.
					if (currentCommand.p() != null) {

						bool preloadNeeded = currentCommand.p().afs.GetCount() > 0;
						if (!preloadNeeded) {
							using (ListWrapperEnumerator<ColumnMapping> columns = currentCommand.p().afo.CreateEnumerator()) {
								while (columns.MoveNext()) {
									if (IsAggregate(columns.Current)) {
										preloadNeeded = true;
										break;
									}
								}
							}
						}

						// Any configured alias blocks the forced preload, even when an aggregate
						// was found.
						bool hasAliases = ExcelDriverSettings.Aliases != null && ExcelDriverSettings.Aliases.Length > 0;
						if (preloadNeeded && (!hasAliases)) {
							preload = true; // force reader
							readFromSource = false;
						}
					}
				}

				// fullCache is true only when auto-preload forced the preload. Aggregates are
				// registered for the schema load and execution only, and the finally block
				// unregisters them even if execution throws.
				bool fullCache = preload && !readFromSource;
				FunctionRegistry functions = context.CustomFunctions;
				try {
					if (fullCache) {
						functions.RegisterAggregates();
					}

					context.LoadSchemaFromSource(currentCommand);
					result = ExecuteCommand(executionMode, resultCount);
				} finally {
					if (fullCache) {
						functions.UnregisterAggregates();
					}
				}

				// For a statement that IsSupportedQuery rejects, with commandKind 1, no S(), not
				// offline with preloading and nothing attached, the returned source is closed. It
				// is replaced by an empty result holding resultCount[0], so the caller gets only
				// the row count.
				if (!IsSupportedQuery(currentCommand) && commandKind == 1 && currentCommand.S() == null && !(context.IsOffline() && context.ShouldPreloadData()) && context.qu == null) {
					result.Close(); // Close

					// For queries without a reader the count is returned in an empty result.
					result = new EmptyRecordSource(resultCount[0]);
				}

				// Whatever result remains, including the empty replacement, is handed to
				// SetEventSink before returning.
				context.SetEventSink(result);
			} catch (System.Exception ex) {
				// On failure the message is added and the log is written before rethrowing; no
				// timing is recorded.
				log.Append("Error: " + GeneralHelper.GetExceptionMessage(ex));
				LogMessage(log.Text());
				throw ex;
			}

			// Elapsed time is the difference of two Unix-millisecond readings; for example, a
			// start of 1000 and an end of 1250 log "(250 ms)".
			long end = TimeUtility.CurrentUnixMillis();
			log.Append(" Success: (" + (end - start) + " ms)");
			LogMessage(log.Text());

			return result;
		}
		
		/// <summary>
		/// Matches a FunctionCall's M against six names without regard to case; every other kind of
		/// column is not an aggregate.
		/// </summary>
		private bool IsAggregate(ColumnMapping column) {
			if (column is FunctionCall) {
				String name = ((FunctionCall)column).M.ToUpper();
				return (name.Equals("SUM") || name.Equals("AVG") || name.Equals("MIN") || name.Equals("MAX") || name.Equals("COUNT") || name.Equals("TOTAL"));
			} else {
				return false; // Not aggregate function.
			}
		}

		/// <summary>
		/// Executes an updategram.
		/// </summary>
		private RecordSource ExecuteUpdategram(RawSqlStatement updategram) {
			// Parses the script into sync blocks; more than one block is accepted only when
			// IsMultipleSyncsEnabled is true.
			RssScriptParser parser = new RssScriptParser(updategram.GetText());
			StringBuilder errors = new StringBuilder();
			int index = 1;
			RssSyncBlock[] blocks = parser.GetSyncBlocks();
			if (blocks.Length > 1 && !context.IsMultipleSyncsEnabled()) {
				throw new System.Exception("Multiple sync blocks were detected but EnableMultipleSyncs setting was false.");
			}

			// Each block runs on its own and its error is caught, so later blocks still run. Empty
			// blocks are skipped, blocks with two or more commands fail, and a single command runs
			// through ExecuteQuery. That call overwrites currentCommand, and its result is
			// discarded.
			foreach (RssSyncBlock sync in blocks) {
				try {
					if (sync.CommandCount() > 0) {
						// A sync block with multiple statements would need a transaction.
						if (sync.CommandCount() > 1) {
							throw new System.Exception("Transaction is not supported.");
						} else {
							String sql = sync.GetCommand(0).Q();
							RecordSource local = ExecuteQuery(NameResolver.a(sql));
						}
					}
				} catch (System.Exception ex) {
					// Errors are numbered by block starting at 1 and split by new lines; for
					// example, failures in blocks 1 and 3 give "Sync[1]: ..." and "Sync[3]: ...".
					if (errors.Length > 0 ) {
						errors.Append(System.Environment.NewLine);
					}
					errors.Append("Sync[").Append(index).Append("]: ").Append(GeneralHelper.GetExceptionMessage(ex));
				}
				index++;
			}

			// All collected errors are raised together after the last block; with none, an empty
			// result is returned.
			if (errors.Length > 0) {
				throw new System.Exception("Updategrams Error: " + errors.ToString());
			}

			return new EmptyRecordSource();
		}

		/// <summary>
		/// Every message from this class is logged at level 1.
		/// </summary>
		private void LogMessage(String message) {
			context.Log(message, 1);
		}

		private void CheckJoinSupport(NameResolver statement) {
			// Error 402 is raised when p() has any aft entries and the IsJoinSupport option is
			// off.
			if (statement.p() != null && statement.p().aft.GetCount() > 0 && !ExcelDriverSettings.Options.f("IsJoinSupport")) {
				throw ProviderErrors.CreateError(402); // Join not supported.
			}
		}

		/// <summary>
		/// When U is set, the static provider caches are cleared and the default cache dropped.
		/// Otherwise a positive agx becomes the pool's connection maximum, and zero or less does
		/// nothing.
		/// </summary>
		private void Purge(wS command){
			if (command.U) {
				CacheConnection.ProviderCaches.Clear();
				context.defaultCache = null; // Release class.
			} else if (command.agx > 0) {
				ConnectionPool.SetMaxConnections(command.agx);
			}
		}

		/// <summary>
		/// Native select (using select command).
		/// </summary>
		private RecordSource ExecuteCommand(int mode, int[] counts) {
			// Branches are tried in order and the first match wins. counts[0] starts at 0, so
			// branches that count nothing report 0.
			counts[0] = 0;
			ListWrapper<QueryParameter2> param = parameters;

			// A commandKind other than 1, or a non-null S(), bypasses every special table. It
			// reads from context.qu when attached, fails with 450 when offline, and otherwise goes
			// through SelectData.
			if (commandKind != 1 || currentCommand.S() != null) {
				if (context.qu != null) {
					// KeyInfo is always added to the behaviour derived from the mode.
					CommandBehavior behavior = DataTypes.ToCommandBehavior(mode) | CommandBehavior.KeyInfo;
					IDataReader reader = context.qu.ExecuteReaderWithParameters(currentCommand.j(), behavior, param);
					return new DataReaderSource(context.qu, reader);
				} else if (this.IsOffline()) {
					throw ProviderErrors.CreateError(450);
				} else {
					return this.SelectData(mode, param, counts);
				}
			} else if (currentCommand.MU() != null) { // DBUTILS
				return ExecuteDesignTime();
			} else if (currentCommand.MM() != null) { // ASYSTABLE
				return SelectSystemTable(mode, param, counts);
			} else if (currentCommand.Mf() != null) { // CACHE COMMAND
				if (this.IsOffline()) {
					// Volatile cache not supported on direct mode.
					return new EmptyRecordSource();
				} else {
					return ExecuteCacheCommand();
				}
			} else if (currentCommand.n() != null) { // PURGE COMMAND
				this.Purge(currentCommand.n());
				counts[0] = 0;
				return new EmptyRecordSource();
			} else if (IsSystemQuery(currentCommand)) { // SYSTEM TABLES
				return SelectCoreSystemTables();
			} else if (this.IsOffline() || attached) {
				// Offline mode reads CacheDb, and attached mode replaces it with context.qu.
				DatabaseCache cache = context.CacheDb;
				if (attached) cache = context.qu;


				if (context.ShouldPreloadData() || attached) { // PASS_THROUGH (Direct)
					cache.OpenConnection();

					String sql = currentCommand.j();

					NameResolver parsed = null;
					// Normalisation is best effort: if parsing or GetSqlName throws, the original
					// text is kept and parsed stays null. That also stops the attached reader from
					// getting the mapping built by context.qu.M.
					if (context.ShouldNormalizeQuery()) {
						try {
							parsed = NameResolver.D(sql, true);
							sql = cache.GetSqlName(parsed);
						} catch (System.Exception) {
							// Just use the original statement.
						}
					}

					// Q on the original text chooses between a reader and a non-query. The
					// non-query runs currentCommand.j(), and its count is returned in an empty
					// result.
					if (NameResolver.Q(currentCommand.j())) {
						CommandBehavior behavior = DataTypes.ToCommandBehavior(mode) | CommandBehavior.KeyInfo;

						IDataReader reader = cache.ExecuteReader(sql, behavior, param);

						if (attached && parsed != null) {
							return new DataReaderSource(cache, reader, context.qu.M(parsed, reader, param));
						} else {
							return new DataReaderSource(cache, reader);
						}
	
					} else {
						counts[0] = cache.ExecuteNonQuery(currentCommand.j(), param);
						return new EmptyRecordSource(counts[0]);
					}
				} else if (currentCommand.c() != null) { // TRANSACTION COMMAND
					counts[0] = 0;
					return new EmptyRecordSource();
				} else if (!IsSupportedQuery(currentCommand)) {
					throw ProviderErrors.CreateError(450);
				} else { // ANY SUPPORTED OR CACHE TABLE COMMAND IN MEMORY MODE

					NameResolver command = ToCacheCommand(currentCommand);
					return SelectFromCache(command, mode, param, counts);
				}
			} else if (IsCacheTable(currentCommand)) {
				// Select from cache.
				return SelectFromCache(currentCommand, mode, param, counts);

			} else if (IsTempTable(currentCommand)) {
				// Select from temp database
				return SelectFromTemp(currentCommand, mode, param, counts);

			} else if (currentCommand.c() != null) {
				// Transaction commands
				return ExecuteTransactionCommand(currentCommand, param, counts);
			} else {
				RecordSource result = null;
				CacheRegistry registry = context.QueryCacheStore;
				// The query cache is tried only with a registry, online, without the schema-only
				// bit, and for a p() with no aft entries. Example: mode 2 gives 2 & 2 = 2, so the
				// fetch is skipped. A null fetch falls back to SelectData.
				if (registry != null  && !context.IsOffline() && ((mode & 2) == 0) && currentCommand.p() != null && currentCommand.p().aft.GetCount() <= 0 ) {
					result = registry.Fetch(this);
				}

				if (result == null) {
					result = this.SelectData(mode, param, counts);
				}

				// Auto-cache wraps the result first and auto-index wraps that. AutoIndex is
				// compared to "true" without regard to case.
				if (this.UsesAutoCache()) {
					result = this.ApplyAutoCache(context.CacheDb, result);
				}

				if (context.GetSetting("AutoIndex") != null && context.GetSetting("AutoIndex").ToLower().Equals("true")) {
					result = this.ApplyIndex(result);
				}

				return result;
			}
		}
		
		/// <summary>
		/// Reads the data, preloading it when required.
		/// </summary>
		private RecordSource SelectData(int mode, ListWrapper<QueryParameter2> param, int[] counts) {
			// preload, set in ExecuteQuery, decides whether rows are staged through PreloadAndRead
			// or read directly by the executor.
			RecordSource ret = preload ? PreloadAndRead(mode, param, counts) : executor.Execute(mode, param, counts);
			return ret;
		}

		/// <summary>
		/// Loads initial source.
		/// </summary>
		private RecordSource PreloadAndRead(int mode, ListWrapper<QueryParameter2> param, int[] counts) {

			DatabaseCache database = null;
			// Without p() there is nothing to copy, so the executor reads directly.
			if (currentCommand.p() == null) {
				return executor.Execute(mode, param, counts);
			} 

			QueryResult query = currentCommand.p();
			GenericTable<String, ListWrapper<RSBItem>> sources = new GenericTable<String, ListWrapper<RSBItem>>();

			try {
				String alias = context.GetPreloadLocation(); // Use any custom alias.
				if (alias == null || alias.Length <= 0) {
					alias = ":memory:"; // Memory.
				}

				// The main table and each join alias are copied into a SQLite database, which is
				// in memory unless GetPreloadLocation gives a location. With no location the
				// connection string is "data source=file::memory:". Sources are keyed by
				// lower-cased name.
				database = new DatabaseCache(SqliteProvider.SqliteAssemblyName, "data source=file:" + alias);
				database.OpenConnection();
				this.CopyTable(database, query.afp);
				sources.Exchange(query.afp.ToLower(), context.n(query.afp));
				if (query.aft.GetCount() > 0) {
					using (ListWrapperEnumerator<SelectColumn> joins = query.aft.CreateEnumerator()) {
						while (joins.MoveNext()) {
							SelectColumn join = joins.Current;
							this.CopyTable(database, join.Alias);
							sources.Exchange(join.Alias.ToLower(), context.n(join.Alias));
						}
					}
				}

				string table = null;
				// The statement is rewritten in the cache dialect; if that throws, MI() text is
				// used. In schema-only mode 2 no rows are read, and items stay empty.
				try { table = DatabaseDialect.CacheDialect.BuildSelectSql(currentCommand, true); } catch (System.Exception) { table = currentCommand.MI(); }
				ListWrapper<RSBItem> items = new ListWrapper<RSBItem>();
				if (mode != 2) {
					IDataReader reader = database.ExecuteReader(table, DataTypes.ToCommandBehavior(mode), param);
					items = SchemaHelper.ReadItems(reader);
				}

				return new TortaBexataReader(items, sources, currentCommand.p(), context, true);
			} finally {
				// The database is closed here, so all rows must already be copied into items
				// before the reader object is returned.
				if (database != null) {
					database.CloseConnection();
				}
			}
		}

		/// <summary>
		/// Copies from source to destination table.
		/// </summary>
		private void CopyTable(DatabaseCache database, String table) {
			// Builds a truncating CACHE statement; for example, table Orders gives "CACHE [Orders]
			// WITH TRUNCATE SELECT * FROM [Orders]". It runs with persist false, so the context
			// gets no transaction writes.
			String sql = "CACHE [" + table + "] WITH TRUNCATE SELECT * FROM [" + table + "]";
			NameResolver command = NameResolver.a(sql);
			this.ExecuteAndCache(database, command, new ListWrapper<QueryParameter2>(), new int[1], false);
		}

		/// <summary>
		/// Indexes the returned rows.
		/// </summary>
		private RecordSource ApplyIndex(RecordSource source) {
			ContextBinder indexer = null;
			// Indexing needs a non-empty IndexLocation setting and a statement with p(); otherwise
			// the source is returned unwrapped.
			if (!GeneralHelper.IsNullOrEmpty(context.GetSetting("IndexLocation"))) {
				indexer = new ContextBinder(context.GetSetting("IndexLocation"), context.GetSetting("Location"));
			}

			QueryResult query = currentCommand.p();
			if (indexer != null && query != null) {			
				String fileName = SchemaHelper.StripCacheSuffix(query.afp);
				bool created = false;
				TableSchemaBuilder schema = new TableSchemaBuilder(currentCommand, context);

				created = SchemaHelper.HasAllKeyColumns(schema);
				bool cachePartial = DortaRo.GetAsBool(context.GetSetting(CacheConnection.CachePartialSetting));
				// Rows are indexed only when the schema has all key columns or CachePartial is
				// true, and unlike ApplyAutoCache nothing is thrown otherwise. Each row is
				// attached to the indexer, and completion enables it only on success. If wrapping
				// throws, the indexer is disabled and the unwrapped source returned.
				if (created || cachePartial) {
					indexer.Configure(fileName, schema);
					try {
						source = new CallbackRecordSource(source, delegate(ResultSchema row) { indexer.Attach(row, context.cacheWriter.k()); }, delegate(bool success) { indexer.SetEnabled(success); });
					} catch (System.Exception) {
						indexer.SetEnabled(false);
					}
				}
			}

			return source;
		}

		internal RecordSource ApplyAutoCache(DatabaseCache cache, RecordSource source) {
			// Caches the rows on the fly while they are read.
			QueryResult query = currentCommand.p();
			// Nothing happens without both a cache and a p() statement. The table name has the
			// cache suffix removed, and four flags come from the cache's options.
			if (cache != null  && query != null) {
				String fileName = SchemaHelper.StripCacheSuffix(query.afp);
				TableSchemaBuilder schema = new TableSchemaBuilder(currentCommand, context);

				bool created = SchemaHelper.HasAllKeyColumns(schema);
				bool cachePartial = DortaRo.GetAsBool(context.GetSetting(CacheConnection.CachePartialSetting));
				TableFlags flags = cache.GetOptions();
				bool isDeleted = flags.GetIsDeleted();
				bool isDirty = flags.GetIsDirty();
				bool isReadOnly = flags.GetIsReadOnly();
				bool isLocked = flags.GetIsLocked();
				// The context's write transaction starts and the table is prepared before any row
				// is read. IsDirty drops the table first, and IsLocked and IsReadOnly go to
				// BeginCaching in that order. Each row read is written to the context and saved to
				// the cache, and completion ends both with the success flag.
				if (created || cachePartial) {
					
					context.WriteBeginTransaction(fileName, schema, isDeleted);
					if (isDirty) {
						cache.DropTable(fileName);
					}
					
					cache.BeginCaching(fileName, schema, isLocked, isReadOnly, this.context);
					try {
						source = new CallbackRecordSource(source, delegate(ResultSchema row) { context.WriteInsert(fileName, row); cache.SaveItem(row); }, delegate(bool success) { context.WriteEndTransaction(fileName, success); cache.EndCaching(success); });
					} catch (System.Exception) {
						context.WriteEndTransaction(fileName, false);
						cache.EndCaching(false);
					}
				} else {
					// When the schema lacks key columns and CachePartial is off, the query is
					// rejected with error 500.
					throw ProviderErrors.CreateErrorWithDetail(500, "The auto-cache can only be used for queries that cache all columns (not a projection). To cache partially, please also set CachePartial=True.");
				}
			}

			return source;
		}


		private bool UsesAutoCache() {
			bool enabled = context.IsAutoCacheEnabled();
			return enabled;
		}

		/// <summary>
		/// Executes a cache command (updategram).
		/// </summary>
		private RecordSource ExecuteTransactionCommand(NameResolver statement, ListWrapper<QueryParameter2> param, int[] counts) {
			// Needs a configured CacheDb. Only an agw of type wM is handled; any other type
			// returns an empty result and does nothing.
			DatabaseCache cache = context.CacheDb;
			if (cache == null) {
				throw new System.Exception("Cannot execute command from cache if it has not been configured.");
			}

			if (statement.agw is wM) {
				wM command = (wM)statement.agw;
				// A missing agd is accepted only when k() or D() is true. A missing agd or a
				// QueryResult goes to ExecuteAndCache with persistence, and a GetDeletedStatement
				// goes to ExecuteCachedQuery.
				if (command.agd == null) {
					if (!(command.k() || command.D())) {
						throw new System.Exception("Invalid query [" + statement.j() + "].");
					}
				}

				if (command.agd == null || command.agd is QueryResult) {
					return this.ExecuteAndCache(cache, statement, param, counts, true);

				} else if (command.agd is GetDeletedStatement) {
					return this.ExecuteCachedQuery(cache, statement, param, counts, true);
				} else {
					throw new System.Exception("Not supported cache query: " + command.agd.D());
				}

			} else {
				// Invalid Type of command.
				return new EmptyRecordSource();
			}
		}

		/// <summary>
		/// Removes the returned rows from the cache.
		/// </summary>
		public RecordSource ExecuteCachedQuery(DatabaseCache cache, NameResolver statement, ListWrapper<QueryParameter2> param, int[] counts, bool persist) {
			counts[0] = 0;

			// Runs agd through the executor under its own query state, restored in the finally
			// block along with closing the reader. The reader is opened before the table check,
			// and an early return still closes it.
			wM command = (wM)statement.agw;
			NameResolver delete = NameResolver.D(command.agd);
			String tableName = command.afp;
			executor.SetStatement(delete);
			QueryCacheItem oldKeys = context.queryState;
			context.queryState = new QueryCacheItem(delete, param, context);

			RecordSource reader = null;
			try {
				int mode = 0;

				reader = executor.Execute(mode, param, counts);

				// Nothing to remove if the table is not cached.
				if (!cache.TableExists(tableName)) {
					return new EmptyRecordSource();
				}

				TableSchemaBuilder schema = new TableSchemaBuilder(delete, context);
				// Executes using local DB native table.
				bool syncIndex = command.w || cache.GetOptions().GetIsLocked();
				bool syncOrder = command.I || cache.GetOptions().GetIsReadOnly();

				cache.BeginCaching(tableName, schema, syncIndex, syncOrder, persist ? this.context: null);

				if (persist) {
					context.WriteBeginTransaction(tableName, schema, false);
				}

				int rows = 0;
				// Each returned row is deleted from the cache, but only deletions after which
				// GetRowCount is positive are counted and written to the context.
				while (reader.ReadNext()) {
					cache.RunDelete((ResultSchema)reader);
					if (cache.GetRowCount() > 0) {
						if (persist) {
							// Registers the deleted rows.
							context.WriteDelete(tableName, (ResultSchema)reader);
						}

						rows++;
					}
				}

				cache.EndCaching(true);

				if (persist) {
					// The end of the transaction is written as successful after a successful
					// run.
					context.WriteEndTransaction(tableName, true);
				}

				counts[0] = rows;
			} catch (System.Exception ex) {
				// On failure caching ends unsuccessfully, and a failed end is written before
				// rethrowing.
				cache.EndCaching(false);

				if (persist) {
					context.WriteEndTransaction(tableName, false);
				}

				throw ex;
			} finally {
				context.queryState = oldKeys;
				if (reader != null) {
					reader.Close();
				}
			}

			return new EmptyRecordSource();
		}

		/// <summary>
		/// Executes a DML.
		/// </summary>
		public RecordSource ExecuteAndCache(DatabaseCache cache, NameResolver statement, ListWrapper<QueryParameter2> param, int[] counts, bool persist) {
			// Works in stages: named-transaction control, an optional rename through age, then
			// running agd and storing its rows in the cache.
			counts[0] = 0;

			wM command = (wM)statement.agw;

			//-----------------------------
			// Transaction command.
			//-----------------------------
			if (command.e || command.g || command.agb) {
				// Any of e, g or agb needs a non-empty agc.
				if (command.agc == null || command.agc.Length <= 0) {
					throw new System.Exception("The transaction id was missing.");
				}
			}

			// Transaction ids are matched without regard to case: an id of t1 is stored as "T1" in
			// the static table shared by all executors. Begin (e) refuses an open id, registers a
			// new cache, opens it and starts its transaction, and returns without running a query.
			if (command.agc != null && command.agc.Length > 0) {
				if (command.e) {
					// Nested transactions are not allowed.
					if (transactions.ContainsKey(command.agc.ToUpper())) {
						throw new System.Exception("Transaction [" + command.agc + "] already open.");
					}

					DatabaseCache transaction = context.CreateCacheDb();

					transactions.Exchange(command.agc.ToUpper(), transaction); // Register.
					transaction.SuppressTransaction = true;
				
					transaction.OpenConnection(); // Open connection.

					transaction.GetDatabase().V(false); // Start transaction.

					return new EmptyRecordSource();
				} else {
					// Any other command naming an id uses that transaction's cache instead of the
					// one passed in. g rolls back and agb commits, each closing the cache and
					// removing the entry. With neither, execution continues below against the
					// transaction's cache.
					cache = transactions.Lookup(command.agc.ToUpper());
					if (cache == null) {
						throw new System.Exception("The transaction [" + command.agc + "] does not exist.");
					}
					
					if (command.g) {
						// Rollback transaction 
						cache.GetDatabase().Ma();
						cache.CloseConnection();
						transactions.TakeValue(command.agc.ToUpper());
						return new EmptyRecordSource();
					} else if (command.agb) {
						// Commit transaction
						cache.GetDatabase().MV();
						cache.CloseConnection();
						transactions.TakeValue(command.agc.ToUpper());
						return new EmptyRecordSource();
					}

				}
			}

			//-----------------------------
			// WRITE TO NEW FILE
			//-----------------------------
			if (command.age != null && command.age.Length > 0) {
				// A non-empty age is passed with afp to ExecuteSql, then replaces afp, so the rest
				// of the steps target the new name.
				cache.ExecuteSql(command.afp, command.age);
				command.afp = command.age;
			}


			if (command.agd == null) {
				// Without agd there is nothing to copy, so only the transaction or rename step
				// takes effect.
				return new EmptyRecordSource();
			}

			NameResolver query = NameResolver.D(command.agd);

			String name = command.afp;
			executor.SetStatement(query);
			QueryCacheItem oldKeys = context.queryState;
			context.queryState = new QueryCacheItem(query, param, context);


			int mode = 0;
			// M selects schema-only mode 2.
			if (command.M) {
				mode = 2;
			}

			RecordSource reader = executor.Execute(mode, param, counts);

			TableSchemaBuilder schema = new TableSchemaBuilder(query, context);

			TableFlags flags = cache.GetOptions();
			// Each option is set either by the command or by the matching table flag. syncOld
			// drops before BeginCaching, and syncNew clears after it and switches rows from
			// SaveItem to RunUpdate.
			bool syncNew = command.U || flags.GetIsDeleted();					// Clears if creates new table.
			bool syncOld = command.f || flags.GetIsDirty();					// Drops the existing table.
			bool syncIndex = command.I || flags.GetIsReadOnly();
			bool syncOrder = command.w || flags.GetIsLocked();
			bool strict = command.H || flags.GetIsCached();                     // Collects failed rows and reports them at the end.

			// rows grows after every row, including rows that fail under strict. A failure on the
			// third row reads "Failed to cache row [3]", and that row was already sent to the
			// context when persisting.
			int rows = 0;
			try {
				
				if (persist) {
					context.WriteBeginTransaction(name, schema, syncNew);						// Let server know what to do with the storage.
				}				
				
				if (syncOld) {
					cache.DropTable(name);
				}
				
				cache.BeginCaching(name, schema, syncOrder, syncIndex, persist ? this.context: null);

				if (syncNew) {
					cache.ClearTable();
				}

				// Stores failed rows to report the failures.
				StringBuilder errors = new StringBuilder();

				while (reader.ReadNext()) {

					if (persist) {
						context.WriteInsert(name, (ResultSchema)reader);
					}

					try {
						if (syncNew) {
							cache.RunUpdate((ResultSchema)reader);
						} else {
							cache.SaveItem((ResultSchema)reader);
						}
					} catch (System.Exception rowError) {
						if (strict) {
							errors.Append("Failed to cache row [").Append(rows + 1).Append("] ").Append(GeneralHelper.GetExceptionMessage(rowError)).Append(System.Environment.NewLine);
						} else {
							throw rowError; // Exception will be checked on the large scope.
						}
					}

					rows++;
				}

				// Under strict, collected failures are raised only after every row is read. The
				// catch below then writes a failed end and ends caching unsuccessfully.
				if (errors.Length > 0) {
					throw new System.Exception(errors.ToString());
				}

				if (persist) {
					context.WriteEndTransaction(name, true);
				}

				cache.EndCaching(true);

				counts[0] = rows;
			} catch (System.Exception ce) {
				if (persist) {
					context.WriteEndTransaction(name, false);
				}
				cache.EndCaching(false);

				System.Exception ex = ce;
				if (rows > 0 && command.I) {
					ex  = new System.Exception(GeneralHelper.GetExceptionMessage(ce) + " Cache update affected: " + rows + ".");
				}

				context.Log("Cache failed: " + GeneralHelper.GetExceptionMessage(ex), 1);
				throw ex;
			}
			finally {
				// The previous query state is restored and the reader closed whether caching
				// succeeded or not.
				context.queryState = oldKeys;
				reader.Close();
			}

			return new EmptyRecordSource();
		}

		/// <summary>
		/// Verifies if command is from cache (already processed cache table).
		/// </summary>
		private bool IsCacheTable(NameResolver statement) {
			// Without agw there is no table to test; otherwise afp is checked for the cache-name
			// form.
			if (statement.agw == null) {
				return false;
			} else {
				String table = statement.agw.afp;
				return SchemaHelper.IsCacheName(table);
			}
		}

		/// <summary>
		/// Verifies if command is from local data.
		/// </summary>
		private bool IsTempTable(NameResolver statement) {
			// Without agw there is no table to test; otherwise afp is checked for the temp-name
			// form.
			if (statement.agw == null) {
				return false;
			} else {
				String table = statement.agw.afp;
				return SchemaHelper.IsTempName(table);
			}
		}

		/// <summary>
		/// Executes a select on cache.
		/// </summary>
		private RecordSource SelectFromCache(NameResolver statement, int mode, ListWrapper<QueryParameter2> param, int[] counts) {
			//-----------------------------------
			// Retrieves from cache database
			//-----------------------------------
			DatabaseCache cache = context.CacheDb;
			// The cache must be configured. temporary is false, so a missing table is not created.
			if (cache == null) {
				throw new System.Exception("Cannot execute command from cache if it has not been configured.");
			}

			RecordSource result = this.ExecuteInTempDatabase(cache, statement, mode, param, counts, false);
			return result;
		}

		/// <summary>
		/// Executes a select on the temp database.
		/// </summary>
		private RecordSource SelectFromTemp(NameResolver statement, int mode, ListWrapper<QueryParameter2> param, int[] counts) {
			//-----------------------------------
			// Retrieves from temp database
			//-----------------------------------
			DatabaseCache temp = context.TempDb;
			// The temp database is created on first use.
			if (temp == null) {
				temp = context.CreateTempDatabase();
			}

			RecordSource result = this.ExecuteInTempDatabase(temp, statement, mode, param, counts, true);
			return result;
		}

		public RecordSource ExecuteInTempDatabase(DatabaseCache cache, NameResolver statement, int mode, ListWrapper<QueryParameter2> param, int[] counts, bool temporary) {
			counts[0] = 0;

			// Removes the cache suffix from agw.afp in place, changing the caller's statement,
			// before the SQL text is built from MI() through GetSqlName.
			String tableName = this.StripSuffix(statement.agw.afp);
			statement.agw.afp = tableName;
			String sql = cache.GetSqlName(NameResolver.a(statement.MI()));
			cache.OpenConnection();

			try {
				/*
				 * In case of temporary data check if the table exists.
				 */
				if (temporary && statement.L() != null) {
					if (!cache.TableExists(tableName)) {
						String createSql = "CACHE SCHEMA ONLY SELECT * FROM [" + tableName + "]";
						try {
							this.ExecuteAndCache(cache, NameResolver.a(createSql), new ListWrapper<QueryParameter2>(), new int[1], false);
						} catch (System.Exception ce) {
							context.Log("Executed query: " + createSql + ". ", 1);
							context.Log("Temp database failed: " + GeneralHelper.GetExceptionMessage(ce) + ".", 1);
							throw new System.Exception("Unable to create the table in temp database. Detail: " + GeneralHelper.GetExceptionMessage(ce));
						}
					}
				}

				// Supported queries return a reader that keeps the connection open. Others run as
				// a non-query whose count is stored, and the connection is then released.
				if (this.IsSupportedQuery(statement)) {

					CommandBehavior behavior = DataTypes.ToCommandBehavior(mode) | CommandBehavior.KeyInfo;
					
					IDataReader reader = cache.ExecuteReader(sql, behavior, param);
					RecordSource result = new DataReaderSource(cache, reader);
					return result;

				}

				counts[0] = cache.ExecuteNonQuery(sql, param);
				cache.ReleaseConnection();
			} catch (System.Exception ex) {
				// Failures log the SQL and the message, release the connection, and pass the error
				// through.
				context.Log("Executed query: " + sql + ". ", 1);
				context.Log((temporary ? "Temp database failed: " : "Cache failed: ") + GeneralHelper.GetExceptionMessage(ex) + ".", 1);

				cache.ReleaseConnection();
				throw ProviderErrors.PassThrough(ex);
			}

			return new EmptyRecordSource();
		}

		private NameResolver ToCacheCommand(NameResolver statement) {
			// A statement already naming a cache table is used as is. Otherwise the request from
			// currentCommand.agw gets the cache suffix and is parsed again.
			if (this.IsCacheTable(statement)) {
				return statement;
			} else {
				if (currentCommand.agw == null) {
					throw new System.Exception("Trying to execute non text command in cache.");
				} else {
					ColumnsRequest request = currentCommand.agw.k();
					request.afp = SchemaHelper.AddCacheSuffix(request.afp);
					return NameResolver.D(request);
				}
			}
		}

		/// <summary>
		/// Executes a cache command.
		/// </summary>
		private RecordSource ExecuteCacheCommand() {
			DatabaseCache cache = null;
			// Auto-cache reuses CacheDb; otherwise a new cache is built from the provider and
			// connection string. Verbosity above 10 keeps its connection open on release. The
			// cache becomes context.ReadDb, which SelectSystemTable reads when online without
			// auto-cache.
			if (this.UsesAutoCache()) {
				cache = context.CacheDb;
			} else {
				cache = new DatabaseCache(context.GetCacheProvider(), context.GetCacheConnectionString());
			}

			cache.DiagnosticLog = context;
			if (context.GetVerbosity() > 10) {
				cache.CloseOnRelease = false;
			}
			context.ReadDb = cache;

			// Prefixes Mf().U with a truncating CACHE clause and runs it without persisting.
			NameResolver command = NameResolver.a("CACHE WITH TRUNCATE " + currentCommand.Mf().U);
			int[] counts = new int[1];
			RecordSource result = this.ExecuteAndCache(cache, command, parameters != null ? parameters : new ListWrapper<QueryParameter2>(), counts, false);
			return result;
		}

		/// <summary>
		/// Executes a select on a system table.
		/// </summary>
		private RecordSource SelectSystemTable(int mode, ListWrapper<QueryParameter2> param, int[] counts) {
			DatabaseCache cache = null;
			// Offline or auto-cache reads CacheDb, and otherwise ReadDb.
			if (this.IsOffline() || this.UsesAutoCache()) {
				cache = context.CacheDb;
			} else {
				cache = context.ReadDb;
			}

			try {
				cache.OpenConnection();
				String table = currentCommand.MM().afp;
				// Runs MM().U with this instance's parameters. Failures reading table items are
				// ignored, and those items are not part of the result.
				IDataReader reader = cache.ExecuteReader(currentCommand.MM().U, CommandBehavior.KeyInfo, parameters);
				ListWrapper<RSBItem> items = new ListWrapper<RSBItem>();
				try {
					items = context.GetTableItems(table);
				} catch (System.Exception) {
				}

				RecordSource result = new DataReaderSource(cache, reader);
				return result;
			} catch (System.Exception ce) {
				cache.ReleaseConnection();
				throw ProviderErrors.PassThrough(ce);
			}
		}

		/// <summary>
		/// Verifies if the connection works offline.
		/// </summary>
		private bool IsOffline() {
			return (context.IsOffline());
		}

		/// <summary>
		/// Executes native SQL on the design time database.
		/// </summary>
		private RecordSource ExecuteDesignTime() {
			// Metadata is synced after the database is opened and before the query runs. The
			// reader skips value conversion. When no design-time database exists, an empty result
			// is returned.
			context.EnsureMetadataDb(); // Ensures the database is created.

			DatabaseCache cache = context.DesignTimeDb;

			try {
				if (cache != null) {
					cache.OpenConnection();
				}

				context.SyncMetadata();

				if (cache != null) {
					IDataReader reader = cache.ExecuteReader(currentCommand.MU().U, CommandBehavior.Default, parameters);
					DataReaderSource ret = new DataReaderSource(cache, reader);
					ret.SetConvertValues(false);
					return ret;
				}
			} catch(System.Exception e) {
				// On any failure each of the six metadata tables is dropped, ignoring single drop
				// errors, before the error is passed through.
				String[] tables = { "asys_tables", "asys_tablecolumns", "asys_procedures", "asys_procedureparameters", "asys_constraints", "asys_constraintcolumns" };
				for (int index = 0; index < tables.Length; index++) {
					try {
						cache.DropTable(tables[index]);
					} catch (System.Exception) {
					}
				}

				if (cache != null) {
					cache.ReleaseConnection();
				}
				throw ProviderErrors.PassThrough(e);
			}

			return new EmptyRecordSource();
		}

		/// <summary>
		/// Verifies if is a supported query.
		/// </summary>
		private bool IsSupportedQuery(NameResolver statement) {
			// True when any one of the four statement accessors is non-null.
			return (statement.p() != null || statement.O() != null || statement.MU() != null || statement.MM() != null);
		}

		/// <summary>
		/// Removes the cache suffix from a table name.
		/// </summary>
		private String StripSuffix(String table) {
			return SchemaHelper.StripCacheSuffix(table);
		}

		/// <summary>
		/// Executes a select on core system tables.
		/// </summary>
		private RecordSource SelectCoreSystemTables() {
			// System-table reads are delegated entirely to the context handler.
			RecordSource result = context.GetCacheHandler(currentCommand, parameters);
			return result;
		}

		/// <summary>
		/// Verifies if is a system table.
		/// </summary>
		public static bool IsSystemQuery(NameResolver statement) {
			// Compares the lower-cased afp of p() to the "sys_" prefix; for example, "SYS_Columns"
			// matches, and a statement without p() never does.
			if (statement.p() != null) {
				String name = (statement.p().afp).ToLower();
				if (name.StartsWith("sys_")) {
					return true;
				}
			}

			return false;
		}

	}
}
