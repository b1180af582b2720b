/*
 * Runs a parsed query against one of several targets and returns a ResultSource: the backend
 * command runner, the main cache connection, a temporary database, the metadata database, a
 * connection given by Context.qk, or a per-query preload cache. Execute chooses between running
 * sync blocks and running one statement. ExecuteStatement rebuilds the per-query context caches,
 * decides whether to preload, and calls ExecuteCommand, which dispatches on the query's kind and
 * on the offline and external-cache state. Writes into a cache go through ExecuteInTransaction or
 * ExecuteAndCacheRows, which wrap row processing in BeginChangeSet/EndChangeSet and, when notify
 * is set, in WriteCacheBegin/WriteCacheEnd calls on Context. The caller must set the public fields
 * Backend, Context, Parameters, Mode and Phase before calling Execute; CurrentQuery is overwritten
 * for each statement run.
 */
using System;
using System.Data;
using System.Text;
using MelmeTro;

namespace App.Metadata {
	internal class QueryExecutor {
		public QueryExecutor() {
		}
	
		// Methods
		public ResultSource Execute(CacheDefinition query) {
			// A non-null uo() sends the whole query to ExecuteSyncBlocks; otherwise it runs as a
			// single statement.
			ResultSource result;
			bool flag = query.uo() == null;
			if(!flag) {
				result = ExecuteSyncBlocks(query.uo());
			} else {
				result = ExecuteStatement(query);
			}
			return result;
		}

		private ResultSource ExecuteStatement(CacheDefinition query) {
			// The log text is built up during the run and written exactly once: either with the
			// elapsed milliseconds on success, or with the error message just before the exception
			// is rethrown.
			TextBuilder log = new TextBuilder();
			log.uk("Executed query: [" + query.e() + "].");
			ResultSource result;
			long start;
			bool isAggregateQuery, fullLoad, hasExclusions, registerAggregates;
			FunctionRegistry registry;
			long end;
			ResultSource finalResult;
			// Mode is only labelled in the log here; it is passed on to ExecuteCommand, where for
			// example ExecutePreloaded skips reading rows when it equals 2.
			bool flag = Mode == 2;
			if(flag) {
				log.uk(" Mode: [Schema Only].");
			}
			// With no afm, text starting with EXEC (which also covers EXECUTE), in any letter
			// case, is reparsed with CacheDefinition.f before it runs.
			flag = query.afm == null;
			if(flag) {
				string text = query.e().ToUpper();
				flag = text.StartsWith("EXEC") || text.StartsWith("EXECUTE");
				if(flag) {
					query = CacheDefinition.f(query.e());
				}
			}
			result = null;
			start = TimeUtil2.GetUnixMilliseconds();
			try {
				// The join check runs before CurrentQuery or any context cache is touched, so a
				// rejected query leaves that state unchanged.
				CheckJoinSupport(query);
				useExternalCache = Context.qk != null;
				CurrentQuery = query;
				Backend.SetStatement(CurrentQuery);
				// The -1 marks "no count yet"; ExecuteCommand sets it to 0 first, and its branches
				// then store their own counts.
				AffectedRows[0] = -1;
				// All three context caches are rebuilt from the new CurrentQuery and Parameters,
				// replacing whatever the previous statement left there.
				Context.PrimaryCache = new ResultItem(CurrentQuery, Parameters, Context);
				Context.SecondaryCache = new ColumnAttributes(CurrentQuery, Parameters);
				Context.TertiaryCache = new FilterAttributes(CurrentQuery, Parameters);
				preload = Context.IsPreloadEnabled();
				fullLoad = true;
				// Auto-preload applies only when preloading is not already enabled. Example:
				// SELECT SUM(x) FROM t with AutoPreloadData on and no excluded sheets makes
				// isAggregateQuery true, so preload becomes true and fullLoad false.
				flag = !preload && ExcelAdoDefaults.Settings.N("AutoPreloadData");
				if(flag) {
					flag = CurrentQuery.M() != null;
					if(flag) {
						// A positive aeh.Nu() counts as aggregate on its own; only when it is zero
						// are the select columns scanned with IsAggregate.
						isAggregateQuery = CurrentQuery.M().aeh.Nu() > 0;
						flag = !isAggregateQuery;
						if(flag) {
							foreach(ColumnAssignment column in CurrentQuery.M().aed.uZ()) {
								flag = IsAggregate(column);
								if(flag) {
									isAggregateQuery = true;
								}
							}
						}
						hasExclusions = ExcelAdoDefaults.ExcludedSheets != null && ExcelAdoDefaults.ExcludedSheets.Length > 0;
						flag = isAggregateQuery && !hasExclusions;
						if(flag) {
							preload = true;
							fullLoad = false;
						}
					}
				}
				// fullLoad becomes false only in the auto-preload branch, so aggregates are
				// registered only when auto-preload switched preloading on, not when the context
				// already had it enabled.
				registerAggregates = preload && !fullLoad;
				registry = Context.FunctionRegistry;
				// The finally block pairs UnregisterAggregates with RegisterAggregates even when
				// loading the cache tables or running the command throws.
				try {
					flag = registerAggregates;
					if(flag) {
						registry.RegisterAggregates();
					}
					Context.LoadCacheTables(CurrentQuery);
					result = ExecuteCommand(Mode, AffectedRows);
				} finally {
					flag = registerAggregates;
					if(flag) {
						registry.UnregisterAggregates();
					}
				}
				// For a phase-1 statement that is not a table query, has no Z(), is not running
				// offline with passthrough, and has no Context.qk, the returned reader is reset
				// and replaced by a ListResultSource that carries only AffectedRows[0].
				flag = !IsTableQuery(CurrentQuery) && Phase == 1 && CurrentQuery.Z() == null && !(Context.IsOffline() && Context.IsPassthroughEnabled()) && Context.qk == null;
				if(flag) {
					result.Reset();
					result = new ListResultSource(AffectedRows[0]);
				}
				// The listener receives the final result, including a count-only replacement.
				Context.SetListener(result);
			} catch(Exception ex) {
				// The error is logged before the rethrow, so a failed statement still produces one
				// log entry.
				log.uk("Error: " + Utility.GetExceptionMessage(ex));
				Log(log.Nq());
				throw ex;
			}
			end = TimeUtil2.GetUnixMilliseconds();
			log.uk(" Success: (" + (end - start) + " ms)");
			Log(log.Nq());
			finalResult = result;
			return finalResult;
		}

		/// <summary>
		/// Only IdentityFunction columns named SUM, AVG, MIN, MAX, COUNT or TOTAL count as
		/// aggregates, in any letter case; every other column type returns false.
		/// </summary>
		private bool IsAggregate(ColumnAssignment column) {
			bool result;
			bool isFunction = column is IdentityFunction;
			if(isFunction) {
				string name = ((IdentityFunction)column).u.ToUpper();
				result = name.Equals("SUM") || name.Equals("AVG") || name.Equals("MIN") || name.Equals("MAX") || name.Equals("COUNT") || name.Equals("TOTAL");
			} else {
				result = false;
			}
			return result;
		}

		private ResultSource ExecuteSyncBlocks(RawSqlFragment fragment) {
			// Each section's first step is reparsed and run through ExecuteStatement, which
			// replaces CurrentQuery and the context caches on every run. The results of the steps
			// are discarded, and success returns an empty ListResultSource.
			SyncBlock[] blocks = new SyncBlockParser(fragment.GetText()).GetSections();
			StringBuilder errors = new StringBuilder();
			int index = 1;
			ResultSource result;
			// The multiple-sync setting is checked before any block runs, so a rejected request
			// executes nothing.
			bool flag = blocks.Length > 1 && !Context.AreMultipleSyncsEnabled();
			if(flag) {
				throw new Exception("Multiple sync blocks were detected but EnableMultipleSyncs setting was false.");
			}
			for(int i = 0; i < blocks.Length; i++) {
				SyncBlock block = blocks[i];
				try {
					// A block with no steps is skipped but still uses up an index number. A block
					// with two or more steps fails with "Transaction is not supported." and is not
					// run.
					flag = block.GetStepCount() > 0;
					if(flag) {
						flag = block.GetStepCount() > 1;
						if(flag) {
							throw new Exception("Transaction is not supported.");
						}
						ExecuteStatement(CacheDefinition.f(block.GetStep(0).L()));
					}
				} catch(Exception ex) {
					// Failures are collected rather than stopping the loop. Example: with three
					// blocks where block 2 fails, blocks 1 and 3 still run, and the final
					// exception reads "Updategrams Error: Sync[2]: ...".
					flag = errors.Length > 0;
					if(flag) {
						errors.Append(Environment.NewLine);
					}
					errors.Append("Sync[" + index + "]: " + Utility.GetExceptionMessage(ex));
				}
				index++;
			}
			flag = errors.Length > 0;
			if(flag) {
				throw new Exception("Updategrams Error: " + errors.ToString());
			}
			result = new ListResultSource();
			return result;
		}

		private void Log(string message) {
			// Every message from this class goes to Context at level 1.
			Context.LogMessage(message, 1);
		}

		private void CheckJoinSupport(CacheDefinition query) {
			// Error 402 is raised only when there is a select, its aei.Nu() is positive, and the
			// IsJoinSupport setting is off.
			bool supported = query.M() == null || query.M().aei.Nu() <= 0 || ExcelAdoDefaults.Settings.N("IsJoinSupport");
			if(!supported) {
				throw ErrorFactory.Create(402);
			}
		}

		private void ApplyConnectionSettings(ou options) {
			// The two settings exclude each other: when q is true, the schema caches are cleared
			// and afn is ignored, and a pool size is applied only when afn is positive.
			bool flag = options.q;
			if(flag) {
				CacheConnection.SchemaCacheByScope.Clear();
				Context.SchemaCache = null;
			} else {
				flag = options.afn > 0;
				if(flag) {
					ConnectionPool.SetMaxConnections(options.afn);
				}
			}
		}

		private ResultSource ExecuteCommand(int mode, int[] affected) {
			// The count is zeroed before dispatching. Branches that set no count of their own
			// therefore report 0, and ExecuteStatement's -1 is not kept.
			affected[0] = 0;
			ItemList<NamedValue> parameters = Parameters;
			ResultSource result;
			// In phase 1 with no Z(), the first matching kind wins, in this order: uu metadata, uN
			// schema, uc cache refresh, x connection settings, a sys_ table, the offline or
			// external path, and then the online path. Any other phase goes straight to Context.qk
			// or to the backend.
			bool flag = Phase == 1 && CurrentQuery.Z() == null;
			if(flag) {
				flag = CurrentQuery.uu() != null;
				if(flag) {
					result = ExecuteMetadataQuery();
				} else {
					flag = CurrentQuery.uN() != null;
					if(flag) {
						result = ExecuteSchemaQuery(mode, parameters, affected);
					} else {
						flag = CurrentQuery.uc() != null;
						if(flag) {
							flag = IsOffline();
							if(flag) {
								// While offline, a cache refresh returns an empty result instead
								// of contacting anything.
								result = new ListResultSource();
							} else {
								result = ExecuteCacheRefresh();
							}
						} else {
							flag = CurrentQuery.x() != null;
							if(flag) {
								ApplyConnectionSettings(CurrentQuery.x());
								affected[0] = 0;
								result = new ListResultSource();
							} else {
								flag = IsSystemQuery(CurrentQuery);
								if(flag) {
									result = ExecuteSystemQuery();
								} else {
									// Offline mode and a set Context.qk share this branch.
									// Context.qk replaces the main connection whenever it is
									// present.
									flag = IsOffline() || useExternalCache;
									if(flag) {
										TableCache connection = Context.MainConnection;
										flag = useExternalCache;
										if(flag) {
											connection = Context.qk;
										}
										flag = Context.IsPassthroughEnabled() || useExternalCache;
										if(flag) {
											connection.OpenConnection();
											string sql = CurrentQuery.e();
											CacheDefinition parsed = null;
											// When normalization is on, the text is reparsed and
											// rendered for this connection. A parse or render
											// failure is swallowed, and the original text is sent
											// instead.
											flag = Context.IsQueryNormalized();
											if(flag) {
												try {
													parsed = CacheDefinition.f(sql, true);
													sql = connection.RenderExpression(parsed);
												} catch(Exception) {
												}
											}
											// CacheDefinition.W, applied to the original text,
											// decides between returning a reader and returning an
											// affected-row count.
											flag = CacheDefinition.W(CurrentQuery.e());
											if(flag) {
												// KeyInfo is always added to the behavior derived
												// from mode.
												CommandBehavior behavior = DataTypeHelper.ToCommandBehavior(mode) | CommandBehavior.KeyInfo;
												IDataReader reader = connection.ExecuteReader(sql, behavior, parameters);
												// The extra Context.qk.u argument is supplied only
												// when the normalized parse succeeded, because it
												// needs the parsed query.
												flag = useExternalCache && parsed != null;
												if(flag) {
													result = new SchemaDataReader(connection, reader, Context.qk.u(parsed, reader, parameters));
												} else {
													result = new SchemaDataReader(connection, reader);
												}
											} else {
												affected[0] = connection.ExecuteNonQuery(CurrentQuery.e(), parameters);
												result = new ListResultSource(affected[0]);
											}
										} else {
											// Offline without passthrough: a G() statement does
											// nothing and reports 0, a non-table query fails with
											// error 450, and a table query is rewritten to cache
											// table names and answered from the main connection.
											flag = CurrentQuery.G() != null;
											if(flag) {
												affected[0] = 0;
												result = new ListResultSource();
											} else {
												flag = !IsTableQuery(CurrentQuery);
												if(flag) {
													throw ErrorFactory.Create(450);
												}
												CacheDefinition cacheQuery = ToCacheQuery(CurrentQuery);
												result = ExecuteFromCache(cacheQuery, mode, parameters, affected);
											}
										}
									} else {
										// Online routing: a cache-named target goes to the main
										// cache, a temp-named target goes to the temp database, a
										// G() statement goes to ExecuteCacheStatement, and
										// everything else goes to the backend.
										flag = IsCacheQuery(CurrentQuery);
										if(flag) {
											result = ExecuteFromCache(CurrentQuery, mode, parameters, affected);
										} else {
											flag = IsTempQuery(CurrentQuery);
											if(flag) {
												result = ExecuteFromTemp(CurrentQuery, mode, parameters, affected);
											} else {
												flag = CurrentQuery.G() != null;
												if(flag) {
													result = ExecuteCacheStatement(CurrentQuery, parameters, affected);
												} else {
													ResultSource cached = null;
													QueryCacheManager cacheStore = Context.QueryCacheStore;
													// The query cache is consulted only when a store
													// exists, the context is online, bit 2 of mode is
													// clear, and the select has no aei entries. With
													// mode 2, (2 & 2) != 0, so the lookup is skipped. A
													// null from GetResults falls through to the backend.
													flag = cacheStore != null && !Context.IsOffline() && (mode & 2) == 0 && CurrentQuery.M() != null && CurrentQuery.M().aei.Nu() <= 0;
													if(flag) {
														cached = cacheStore.GetResults(this);
													}
													flag = cached == null;
													if(flag) {
														cached = ExecuteBackend(mode, parameters, affected);
													}
													// Auto-cache wraps the result first and auto-index
													// wraps that, so both see every row the caller
													// reads. AutoIndex is matched against "true" without
													// regard to letter case.
													flag = IsAutoCache();
													if(flag) {
														cached = ApplyAutoCache(Context.MainConnection, cached);
													}
													flag = Context.GetSetting("AutoIndex") != null && Context.GetSetting("AutoIndex").ToLower().Equals("true");
													if(flag) {
														cached = ApplyAutoIndex(cached);
													}
													result = cached;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			} else {
				bool hasExternalCache = Context.qk != null;
				flag = hasExternalCache;
				if(flag) {
					CommandBehavior behavior = DataTypeHelper.ToCommandBehavior(mode) | CommandBehavior.KeyInfo;
					// Outside phase 1, a set Context.qk receives the text directly, with no
					// normalization. Without it, offline mode fails with error 450.
					IDataReader reader = Context.qk.ExecuteReaderWithArgs(CurrentQuery.e(), behavior, parameters);
					result = new SchemaDataReader(Context.qk, reader);
				} else {
					flag = IsOffline();
					if(flag) {
						throw ErrorFactory.Create(450);
					}
					result = ExecuteBackend(mode, parameters, affected);
				}
			}
			return result;
		}

		private ResultSource ExecuteBackend(int mode, ItemList<NamedValue> parameters, int[] affected) {
			ResultSource result;
			// preload is set per statement by ExecuteStatement.
			result = preload ? ExecutePreloaded(mode, parameters, affected) : Backend.Execute(mode, parameters, affected);
			return result;
		}

		private ResultSource ExecutePreloaded(int mode, ItemList<NamedValue> parameters, int[] affected) {
			// The connection is opened for this call only and closed in the finally block. Rows
			// are therefore read into a list before returning, and the ResultTableReader works
			// from that list, not from a live reader.
			TableCache cache = null;
			ItemMap<string, ItemList<RSBItem>> columns;
			ResultSource result;
			bool flag = CurrentQuery.M() == null;
			if(flag) {
				result = Backend.Execute(mode, parameters, affected);
			} else {
				SelectStatement select = CurrentQuery.M();
				columns = new ItemMap<string, ItemList<RSBItem>>();
				try {
					string location = Context.GetPreloadLocation();
					flag = location != null && location.Length > 0;
					if(!flag) {
						// An empty or missing preload location falls back to the literal
						// ":memory:" after "file:".
						location = ":memory:";
					}
					cache = new TableCache(CacheProvider.q, "data source=file:" + location);
					cache.OpenConnection();
					// The main table and every aei alias table are copied into the preload cache,
					// and their column lists are recorded under lowercased table names.
					PreloadTable(cache, select.aee);
					columns.ue(select.aee.ToLower(), Context.GetColumnList(select.aee));
					flag = select.aei.Nu() > 0;
					if(flag) {
						foreach(TableAlias alias in select.aei.uZ()) {
							PreloadTable(cache, alias.u);
							columns.ue(alias.u.ToLower(), Context.GetColumnList(alias.u));
						}
					}
					string sql = null;
					try {
						// If rendering for the cache provider throws, the text from uJ() is used
						// instead.
						sql = DatabaseProvider.CacheProvider.p(CurrentQuery, true);
					} catch(Exception) {
						sql = CurrentQuery.uJ();
					}
					ItemList<RSBItem> rows = new ItemList<RSBItem>();
					// When mode is 2, no rows are read, so the result carries only the column
					// information.
					flag = mode != 2;
					if(flag) {
						IDataReader reader = cache.ExecuteReader(sql, DataTypeHelper.ToCommandBehavior(mode), parameters);
						rows = MetadataHelper.ReadItems(reader);
					}
					result = new ResultTableReader(rows, columns, (QueryBase)CurrentQuery.M(), Context, true);
				} finally {
					flag = cache != null;
					if(flag) {
						cache.CloseConnection();
					}
				}
			}
			return result;
		}

		private void PreloadTable(TableCache cache, string table) {
			// Copies the whole source table into the preload cache through ExecuteInTransaction,
			// with notifications off; the affected count is thrown away.
			CacheDefinition command = CacheDefinition.f("CACHE [" + table + "] WITH TRUNCATE SELECT * FROM [" + table + "]");
			ExecuteInTransaction(cache, command, new ItemList<NamedValue>(), new int[1], false);
		}

		private ResultSource ApplyAutoIndex(ResultSource result) {
			SelectStatement select;
			ResultSource output;
			// Indexing needs an IndexLocation setting and a select. Otherwise, and also for a
			// projection when partial caching is off, the result is returned unchanged without an
			// error.
			bool flag = !Utility.IsNullOrEmpty(Context.GetSetting("IndexLocation"));
			ConnectionHelper helper = null;
			if(flag) {
				helper = new ConnectionHelper(Context.GetSetting("IndexLocation"), Context.GetSetting("Location"));
			}
			select = CurrentQuery.M();
			flag = helper != null && select != null;
			if(flag) {
				string table = MetadataHelper.StripCacheSuffix(select.aee);
				SchemaBuilder schema = new SchemaBuilder(CurrentQuery, Context);
				bool allColumns = MetadataHelper.AllColumnsMatch(schema);
				bool partial = MelmeTro.DortaRo.GetAsBool(Context.GetSetting(CacheConnection.PartialCacheKey));
				flag = allColumns || partial;
				if(flag) {
					helper.Configure(table, schema);
					try {
						ResultSource source = result;
						// The wrapper works lazily: each row read by the caller is attached to the
						// helper, and the completion callback enables the helper only if reading
						// succeeded.
						result = new CallbackDataReader(source, delegate(ProviderBase row) {
							helper.Attach(row, Context.RequestWriter.f());
						}, delegate(bool success) {
							helper.SetEnabled(success);
						});
					} catch(Exception) {
						// If wrapping throws, the helper is disabled and the unwrapped result is
						// returned.
						helper.SetEnabled(false);
					}
				}
			}
			output = result;
			return output;
		}

		/// <summary>
		/// With no cache or no select, the result passes through. Otherwise a projection must have
		/// partial caching enabled or error 500 is thrown. Rows are written to the cache as the
		/// caller reads them, and truncate is passed only to WriteCacheBegin; no ClearTable happens
		/// here.
		/// </summary>
		internal ResultSource ApplyAutoCache(TableCache cache, ResultSource result) {
			SelectStatement select = CurrentQuery.M();
			ResultSource output;
			bool flag = cache != null && select != null;
			if(flag) {
				string table = MetadataHelper.StripCacheSuffix(select.aee);
				SchemaBuilder schema = new SchemaBuilder(CurrentQuery, Context);
				bool allColumns = MetadataHelper.AllColumnsMatch(schema);
				bool partial = MelmeTro.DortaRo.GetAsBool(Context.GetSetting(CacheConnection.PartialCacheKey));
				bool truncate = cache.GetSettings().IsSelected();
				bool drop = cache.GetSettings().IsDetached();
				bool readOnly = cache.GetSettings().IsReadOnly();
				bool locked = cache.GetSettings().IsLocked();
				flag = allColumns || partial;
				if(flag) {
					Context.WriteCacheBegin(table, schema, truncate);
					flag = drop;
					if(flag) {
						// The drop happens before BeginChangeSet, so the change set starts from
						// the dropped table.
						cache.DropTable(table);
					}
					cache.BeginChangeSet(table, schema, locked, readOnly, Context);
					try {
						ResultSource source = result;
						result = new CallbackDataReader(source, delegate(ProviderBase row) {
							Context.WriteCacheInsert(table, row);
							cache.Save(row);
						}, delegate(bool success) {
							Context.WriteCacheEnd(table, success);
							cache.EndChangeSet(success);
						});
					} catch(Exception) {
						// If wrapping fails, both the notification and the change set are closed
						// as failed, and the original result is returned.
						Context.WriteCacheEnd(table, false);
						cache.EndChangeSet(false);
					}
				} else {
					throw ErrorFactory.CreateWithDetail(500, "The auto-cache can only be used for queries that cache all columns (not a projection). To cache partially, please also set CachePartial=True.");
				}
			}
			output = result;
			return output;
		}

		private bool IsAutoCache() {
			bool result = Context.IsAutoCacheEnabled();
			return result;
		}

		private ResultSource ExecuteCacheStatement(CacheDefinition query, ItemList<NamedValue> parameters, int[] affected) {
			// Requires the main connection. An afm that is not a co yields an empty result.
			// Otherwise a missing aet is accepted only when f() or v() is true, a missing or
			// select aet goes to ExecuteInTransaction, an insert aet goes to ExecuteAndCacheRows,
			// and any other kind throws.
			TableCache cache = Context.MainConnection;
			ResultSource result;
			bool flag = cache != null;
			if(!flag) {
				throw new Exception("Cannot execute command from cache if it has not been configured.");
			}
			flag = query.afm is co;
			if(!flag) {
				result = new ListResultSource();
			} else {
				co statement = (co)query.afm;
				flag = statement.aet != null;
				if(!flag) {
					flag = statement.f() || statement.v();
					if(!flag) {
						throw new Exception("Invalid query [" + query.e() + "].");
					}
				}
				flag = statement.aet != null && !(statement.aet is SelectStatement);
				if(!flag) {
					result = ExecuteInTransaction(cache, query, parameters, affected, true);
				} else {
					flag = !(statement.aet is InsertStatement);
					if(!flag) {
						result = ExecuteAndCacheRows(cache, query, parameters, affected, true);
					} else {
						throw new Exception("Not supported cache query: " + statement.aet.v());
					}
				}
			}
			return result;
		}

		public ResultSource ExecuteAndCacheRows(TableCache cache, CacheDefinition query, ItemList<NamedValue> parameters, int[] affected, bool notify) {
			// Runs aet through the backend with mode 0, swapping in its own PrimaryCache until the
			// finally block restores the previous one. If the target table does not exist, the
			// result is empty and the count is 0.
			affected[0] = 0;
			co statement = (co)query.afm;
			CacheDefinition inner = CacheDefinition.L(statement.aet);
			string table = statement.aee;
			Backend.SetStatement(inner);
			ResultItem previous = Context.PrimaryCache;
			Context.PrimaryCache = new ResultItem(inner, parameters, Context);
			ResultSource result;
			ResultSource rows = null;
			try {
				int mode = 0;
				rows = Backend.Execute(mode, parameters, affected);
				bool exists = cache.TableExists(table);
				bool flag = !exists;
				if(flag) {
					result = new ListResultSource();
				} else {
					SchemaBuilder schema = new SchemaBuilder(inner, Context);
					bool locked = statement.c || cache.GetSettings().IsLocked();
					bool readOnly = statement.o || cache.GetSettings().IsReadOnly();
					cache.BeginChangeSet(table, schema, locked, readOnly, notify ? Context : null);
					flag = notify;
					if(flag) {
						Context.WriteCacheBegin(table, schema, false);
					}
					// For each returned row, Delete is called and only those with a positive
					// GetRowsAffected are counted. Example: if 5 rows come back and 3 match,
					// affected[0] is 3.
					int count = 0;
					while(rows.CanEdit()) {
						cache.Delete((ProviderBase)rows);
						flag = cache.GetRowsAffected() > 0;
						if(flag) {
							flag = notify;
							if(flag) {
								Context.WriteCacheDelete(table, (ProviderBase)rows);
							}
							count++;
						}
					}
					cache.EndChangeSet(true);
					flag = notify;
					if(flag) {
						Context.WriteCacheEnd(table, true);
					}
					affected[0] = count;
					result = new ListResultSource();
				}
			} catch(Exception ex) {
				// A failure closes the change set and the notification as failed and then
				// rethrows. The finally block still restores PrimaryCache and resets the rows.
				cache.EndChangeSet(false);
				bool flag = notify;
				if(flag) {
					Context.WriteCacheEnd(table, false);
				}
				throw ex;
			} finally {
				Context.PrimaryCache = previous;
				if(rows != null) {
					rows.Reset();
				}
			}
			return result;
		}

		public ResultSource ExecuteInTransaction(TableCache cache, CacheDefinition query, ItemList<NamedValue> parameters, int[] affected, bool notify) {
			// Besides caching rows, this method handles named transactions. A set k opens a new
			// provider under the id, aeq calls uY and aer calls up on its driver, and either of
			// those then closes the provider and removes it.
			affected[0] = 0;
			co statement = (co)query.afm;
			// Any of k, aeq or aer needs a non-empty aes id.
			bool flag = !statement.k && !statement.aeq && !statement.aer;
			if(!flag) {
				flag = statement.aes != null && statement.aes.Length > 0;
				if(!flag) {
					throw new Exception("The transaction id was missing.");
				}
			}
			ResultSource result;
			flag = statement.aes != null && statement.aes.Length > 0;
			if(flag) {
				flag = statement.k;
				if(flag) {
					// Ids are uppercased in the static OpenTransactions map, which every instance
					// shares, so "t1" and "T1" name the same transaction.
					flag = OpenTransactions.ContainsKey(statement.aes.ToUpper());
					if(flag) {
						throw new Exception("Transaction [" + statement.aes + "] already open.");
					}
					TableCache transaction = Context.CreateCacheProvider();
					OpenTransactions.ue(statement.aes.ToUpper(), transaction);
					transaction.isReadOnly = true;
					transaction.OpenConnection();
					transaction.GetDriver().v(false);
					return new ListResultSource();
				}
				// An id with no control flag redirects the caching below into that transaction's
				// provider, replacing the cache that was passed in.
				cache = OpenTransactions.uk(statement.aes.ToUpper());
				flag = cache == null;
				if(flag) {
					throw new Exception("The transaction [" + statement.aes + "] does not exist.");
				}
				flag = statement.aeq;
				if(flag) {
					cache.GetDriver().uY();
					cache.CloseConnection();
					OpenTransactions.ua(statement.aes.ToUpper());
					return new ListResultSource();
				}
				flag = statement.aer;
				if(flag) {
					cache.GetDriver().up();
					cache.CloseConnection();
					OpenTransactions.ua(statement.aes.ToUpper());
					return new ListResultSource();
				}
			}
			// A non-empty aeu renames aee to aeu through RunSchemaChange. The statement's aee is
			// updated as well, so the caching below targets the new name.
			flag = statement.aeu != null && statement.aeu.Length > 0;
			if(flag) {
				cache.RunSchemaChange(statement.aee, statement.aeu);
				statement.aee = statement.aeu;
			}
			flag = statement.aet == null;
			if(flag) {
				result = new ListResultSource();
			} else {
				CacheDefinition inner = CacheDefinition.L(statement.aet);
				string table = statement.aee;
				Backend.SetStatement(inner);
				ResultItem previous = Context.PrimaryCache;
				Context.PrimaryCache = new ResultItem(inner, parameters, Context);
				int mode = 0;
				// A set u forces mode 2 for the inner backend call.
				flag = statement.u;
				if(flag) {
					mode = 2;
				}
				ResultSource rows = Backend.Execute(mode, parameters, affected);
				SchemaBuilder schema = new SchemaBuilder(inner, Context);
				QueryFlags settings = cache.GetSettings();
				// Each option is true if either the statement flag or the matching cache setting
				// is set.
				bool truncate = statement.q || settings.IsSelected();
				bool drop = statement.N || settings.IsDetached();
				bool readOnly = statement.o || settings.IsReadOnly();
				bool locked = statement.c || settings.IsLocked();
				bool continueOnError = statement.J || settings.IsPending();
				int count = 0;
				try {
					try {
						flag = notify;
						if(flag) {
							Context.WriteCacheBegin(table, schema, truncate);
						}
						// The drop runs before BeginChangeSet and the clear runs after it. With
						// truncate, rows go through Insert; otherwise they go through Save.
						flag = drop;
						if(flag) {
							cache.DropTable(table);
						}
						cache.BeginChangeSet(table, schema, locked, readOnly, notify ? Context : null);
						flag = truncate;
						if(flag) {
							cache.ClearTable();
						}
						StringBuilder errors = new StringBuilder();
						while(rows.CanEdit()) {
							flag = notify;
							if(flag) {
								Context.WriteCacheInsert(table, (ProviderBase)rows);
							}
							// With continueOnError, a failing row is recorded with its 1-based
							// number and the loop goes on. Example: if rows 2 and 4 of 5 fail, two
							// messages are collected and count reaches 5. The collected errors are
							// then thrown, so the change set ends as failed.
							try {
								flag = truncate;
								if(flag) {
									cache.Insert((ProviderBase)rows);
								} else {
									cache.Save((ProviderBase)rows);
								}
							} catch(Exception rowError) {
								flag = continueOnError;
								if(flag) {
									errors.Append("Failed to cache row [").Append(count + 1).Append("] ").Append(Utility.GetExceptionMessage(rowError)).Append(Environment.NewLine);
								} else {
									throw rowError;
								}
							}
							count++;
						}
						flag = errors.Length > 0;
						if(flag) {
							throw new Exception(errors.ToString());
						}
						flag = notify;
						if(flag) {
							Context.WriteCacheEnd(table, true);
						}
						cache.EndChangeSet(true);
						affected[0] = count;
					} catch(Exception ex) {
						flag = notify;
						if(flag) {
							Context.WriteCacheEnd(table, false);
						}
						cache.EndChangeSet(false);
						Exception error = ex;
						// When o is set and some rows were processed, the processed count is
						// appended to the message, for example " Cache update affected: 3.".
						flag = count > 0 && statement.o;
						if(flag) {
							error = new Exception(Utility.GetExceptionMessage(ex) + " Cache update affected: " + count + ".");
						}
						Context.LogMessage("Cache failed: " + Utility.GetExceptionMessage(error), 1);
						throw error;
					}
				} finally {
					// PrimaryCache is restored and the rows are reset after both success and
					// failure.
					Context.PrimaryCache = previous;
					rows.Reset();
				}
				result = new ListResultSource();
			}
			return result;
		}

		private bool IsCacheQuery(CacheDefinition query) {
			bool result;
			// Without afm, both the cache and the temp checks return false; otherwise the
			// MetadataHelper name test on afm.aee decides.
			bool flag = query.afm == null;
			if(flag) {
				result = false;
			} else {
				string table = query.afm.aee;
				result = MetadataHelper.IsCacheName(table);
			}
			return result;
		}

		private bool IsTempQuery(CacheDefinition query) {
			bool result;
			bool flag = query.afm == null;
			if(flag) {
				result = false;
			} else {
				string table = query.afm.aee;
				result = MetadataHelper.IsTempName(table);
			}
			return result;
		}

		private ResultSource ExecuteFromCache(CacheDefinition query, int mode, ItemList<NamedValue> parameters, int[] affected) {
			// The main cache must already be configured, whereas ExecuteFromTemp creates its temp
			// database on first use.
			TableCache cache = Context.MainConnection;
			ResultSource result;
			bool flag = cache != null;
			if(!flag) {
				throw new Exception("Cannot execute command from cache if it has not been configured.");
			}
			result = ExecuteTempTable(cache, query, mode, parameters, affected, false);
			return result;
		}

		private ResultSource ExecuteFromTemp(CacheDefinition query, int mode, ItemList<NamedValue> parameters, int[] affected) {
			TableCache cache = Context.TempConnection;
			ResultSource result;
			bool flag = cache != null;
			if(!flag) {
				cache = Context.CreateTempDatabase();
			}
			result = ExecuteTempTable(cache, query, mode, parameters, affected, true);
			return result;
		}

		public ResultSource ExecuteTempTable(TableCache cache, CacheDefinition query, int mode, ItemList<NamedValue> parameters, int[] affected, bool isTemp) {
			// The stripped table name is written back into query.afm.aee, so the caller's query is
			// changed before the text is rendered from it.
			affected[0] = 0;
			string table = GetCacheTableName(query.afm.aee);
			query.afm.aee = table;
			string sql = cache.RenderExpression(CacheDefinition.f(query.uJ()));
			cache.OpenConnection();
			ResultSource result;
			try {
				// On the temp path, a D() statement aimed at a missing table first creates that
				// table as schema-only through ExecuteInTransaction, and any failure is reported
				// as an inability to create the temp table.
				bool flag = isTemp && query.D() != null;
				if(flag) {
					flag = cache.TableExists(table);
					if(!flag) {
						string createSql = "CACHE SCHEMA ONLY SELECT * FROM [" + table + "]";
						try {
							ExecuteInTransaction(cache, CacheDefinition.f(createSql), new ItemList<NamedValue>(), new int[1], false);
						} catch(Exception ex) {
							Exception error = ex;
							Context.LogMessage("Executed query: " + createSql + ". ", 1);
							Context.LogMessage("Temp database failed: " + Utility.GetExceptionMessage(error) + ".", 1);
							throw new Exception("Unable to create the table in temp database. Detail: " + Utility.GetExceptionMessage(error));
						}
					}
				}
				// A table query returns a reader that keeps the connection open. Anything else
				// runs as a non-query, releases the connection, and reports only the count.
				flag = IsTableQuery(query);
				if(flag) {
					CommandBehavior behavior = DataTypeHelper.ToCommandBehavior(mode) | CommandBehavior.KeyInfo;
					IDataReader reader = cache.ExecuteReader(sql, behavior, parameters);
					result = new SchemaDataReader(cache, reader);
				} else {
					affected[0] = cache.ExecuteNonQuery(sql, parameters);
					cache.ReleaseConnection();
					result = new ListResultSource();
				}
			} catch(Exception ex) {
				// The failed text is logged with a prefix that depends on the target, and the
				// connection is released before the error is passed through.
				Exception error = ex;
				Context.LogMessage("Executed query: " + sql + ". ", 1);
				string prefix = isTemp ? "Temp database failed: " : "Cache failed: ";
				Context.LogMessage(prefix + Utility.GetExceptionMessage(error) + ".", 1);
				cache.ReleaseConnection();
				throw ErrorFactory.Passthrough(error);
			}
			return result;
		}

		private CacheDefinition ToCacheQuery(CacheDefinition query) {
			CacheDefinition result;
			// A query whose target is already cache-named is returned as it is. Otherwise a copy
			// of CurrentQuery.afm is taken through f() and its table is renamed with ToCacheName,
			// leaving the original untouched.
			bool flag = IsCacheQuery(query);
			if(flag) {
				result = query;
			} else {
				flag = CurrentQuery.afm == null;
				if(flag) {
					throw new Exception("Trying to execute non text command in cache.");
				}
				QueryBase copy = CurrentQuery.afm.f();
				copy.aee = MetadataHelper.ToCacheName(copy.aee);
				result = CacheDefinition.L(copy);
			}
			return result;
		}

		private ResultSource ExecuteCacheRefresh() {
			// With auto-cache the main connection is reused; otherwise a new TableCache is built
			// from the context's provider and connection string. It is published as
			// SchemaConnection, which ExecuteSchemaQuery later reads.
			TableCache cache = null;
			bool flag = IsAutoCache();
			if(flag) {
				cache = Context.MainConnection;
			} else {
				cache = new TableCache(Context.GetCacheProvider(), Context.GetCacheConnectionString());
			}
			cache.LogSink = Context;
			// A verbosity above 10 turns off AutoClose on this cache.
			flag = Context.GetVerbosity() > 10;
			if(flag) {
				cache.AutoClose = false;
			}
			Context.SchemaConnection = cache;
			CacheDefinition command = CacheDefinition.f("CACHE WITH TRUNCATE " + CurrentQuery.uc().q);
			int[] affected = new int[1];
			// The refresh runs as a "CACHE WITH TRUNCATE" statement with notifications off. Null
			// Parameters are replaced by an empty list.
			ResultSource result = ExecuteInTransaction(cache, command, Parameters != null ? Parameters : new ItemList<NamedValue>(), affected, false);
			return result;
		}

		private ResultSource ExecuteSchemaQuery(int mode, ItemList<NamedValue> parameters, int[] affected) {
			TableCache cache = null;
			// Offline or auto-cache mode reads schema from the main connection; otherwise it reads
			// from the SchemaConnection set by ExecuteCacheRefresh.
			bool flag = IsOffline() || IsAutoCache();
			if(flag) {
				cache = Context.MainConnection;
			} else {
				cache = Context.SchemaConnection;
			}
			string table;
			ItemList<RSBItem> columns;
			IDataReader reader;
			ResultSource result;
			try {
				cache.OpenConnection();
				table = CurrentQuery.uN().aee;
				reader = cache.ExecuteReader(CurrentQuery.uN().q, CommandBehavior.KeyInfo, Parameters);
				columns = new ItemList<RSBItem>();
				try {
					// A failure while fetching table metadata is swallowed and does not stop the
					// reader from being returned.
					columns = Context.GetTableMetadata(table);
				} catch(Exception) {
				}
				result = new SchemaDataReader(cache, reader);
			} catch(Exception ex) {
				cache.ReleaseConnection();
				throw ErrorFactory.Passthrough(ex);
			}
			return result;
		}

		private bool IsOffline() {
			bool result = Context.IsOffline();
			return result;
		}

		private ResultSource ExecuteMetadataQuery() {
			// With no metadata connection, the query still syncs metadata but returns an empty
			// result.
			Context.EnsureMetadataDatabase();
			TableCache cache = Context.MetadataConnection;
			ResultSource result;
			SchemaDataReader schemaReader;
			try {
				if(cache != null) {
					cache.OpenConnection();
				}
				Context.SyncMetadata();
				bool flag = cache != null;
				if(flag) {
					IDataReader reader = cache.ExecuteReader(CurrentQuery.uu().q, CommandBehavior.Default, Parameters);
					schemaReader = new SchemaDataReader(cache, reader);
					// Value conversion is turned off for metadata rows.
					schemaReader.SetConvertValues(false);
					result = schemaReader;
				} else {
					result = new ListResultSource();
				}
			} catch(Exception ex) {
				// On failure, each of the six asys_ tables is dropped on its own with its errors
				// ignored, so one failed drop does not stop the rest. The connection is then
				// released and the original error passed through.
				string[] tables = new string[6];
				tables[0] = "asys_tables";
				tables[1] = "asys_tablecolumns";
				tables[2] = "asys_procedures";
				tables[3] = "asys_procedureparameters";
				tables[4] = "asys_constraints";
				tables[5] = "asys_constraintcolumns";
				for(int i = 0; i < tables.Length; i++) {
					try {
						cache.DropTable(tables[i]);
					} catch(Exception) {
					}
				}
				if(cache != null) {
					cache.ReleaseConnection();
				}
				throw ErrorFactory.Passthrough(ex);
			}
			return result;
		}

		private bool IsTableQuery(CacheDefinition query) {
			// A query counts as a table query if any one of M, b, uu or uN is present.
			bool result = query.M() != null || query.b() != null || query.uu() != null || query.uN() != null;
			return result;
		}

		private string GetCacheTableName(string table) {
			// Cache table names are resolved by stripping the cache suffix with MetadataHelper.
			string result = MetadataHelper.StripCacheSuffix(table);
			return result;
		}

		private ResultSource ExecuteSystemQuery() {
			ResultSource result = Context.GetCache(CurrentQuery, Parameters);
			return result;
		}

		public static bool IsSystemQuery(CacheDefinition query) {
			bool result;
			bool flag = query.M() == null;
			if(!flag) {
				// The match ignores letter case: a select from "SYS_Tables" counts as a system
				// query. A query without a select never does.
				string table = query.M().aee.ToLower();
				result = table.StartsWith("sys_");
			} else {
				result = false;
			}
			return result;
		}
	
		// Static Fields
		private static ItemMap<string, TableCache> OpenTransactions = new ItemMap<string, TableCache>();
	
		// Fields
		public CacheDefinition CurrentQuery;
		public CommandRunner Backend;
		/// <summary>
		/// Phase 1, the default, enables the full dispatch in ExecuteCommand; any other value takes
		/// the short path through Context.qk or the backend.
		/// </summary>
		public int Phase = 1;
		public int Mode;
		public ItemList<NamedValue> Parameters = new ItemList<NamedValue>();
		public CacheConnection Context;
		/// <summary>
		/// A one-element array, so that called methods can write the affected count back through
		/// it.
		/// </summary>
		public int[] AffectedRows = new int[]{-1};
		/// <summary>
		/// Set per statement from Context.qk in ExecuteStatement and read by ExecuteCommand.
		/// </summary>
		private bool useExternalCache = false;
		private bool preload = false;
	}
}
