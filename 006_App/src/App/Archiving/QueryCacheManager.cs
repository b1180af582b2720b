/*
 * Caches query results per table in a separate CacheDatabase, with one manager per name kept in a
 * static map. Retrieve makes sure the table's copy is present and younger than the request's
 * lifetime, filling it when needed. It then runs the request's query against the copy and returns
 * the rows as an ItemSet, or null when it cannot serve the request. Each cached table is recorded
 * in entries with a CacheTimestamp, and the expiry timer calls Invalidate to drop stale ones. All
 * cache work runs inside Process under syncRoot, so a timer sweep and a Retrieve never interleave.
 */
namespace App.Archiving
{
	using System;
	using System.Data;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;
	using System.Collections.Generic;

	using MelmeTro;

	internal class QueryCacheManager
	{
		private static ScriptMap<string, QueryCacheManager> instances = new ScriptMap<string, QueryCacheManager>();

		private static object syncRoot = new object();

		private ScriptMap<string, CacheTimestamp> entries = new ScriptMap<string, CacheTimestamp>();

		private CacheExpiryTimer expiryTimer = null;

		private CacheDatabase database = null;

		private QueryCacheManager()
		{
			expiryTimer = new CacheExpiryTimer(this);
		}

		public static QueryCacheManager GetInstance(string name)
		{
			lock (instances)
			{
				return instances.mA(name);
			}
		}

		public static QueryCacheManager GetOrCreate(string name)
		{
			QueryCacheManager manager;
			lock (instances)
			{
				// Lookup and insertion happen under one lock, so concurrent callers with the same
				// name get the same manager.
				if (instances.ContainsKey(name))
				{
					return instances.mA(name);
				}
				manager = new QueryCacheManager();
				instances.mR(name, manager);
				return manager;
			}
		}

		public void Invalidate(string name)
		{
			// Errors while dropping are swallowed, so a failure does not escape into the timer
			// callback.
			try
			{
				Process(1, name);
			}
			catch (Exception)
			{
			}
		}

		public string[] GetCachedNames()
		{
			ParamList<string> names = new ParamList<string>();
			for (KeyEnumerator keys = entries.mz(); keys.mn(); )
			{
				names.Add((string)keys.mp());
			}
			string[] result = names.mI(typeof(string));
			return result;
		}

		public CacheTimestamp GetEntry(string name)
		{
			CacheTimestamp entry = entries.mA(name.ToLower());
			return entry;
		}

		public ItemReaderBase Retrieve(QueryRequest request)
		{
			object cached = Process(0, request);
			ItemReaderBase result;
			// Null means the request could not be answered from the cache.
			if (cached == null)
			{
				result = null;
			}
			else
			{
				result = (ItemReaderBase)cached;
			}
			return result;
		}

		private bool IsCached(SelectTemplate template)
		{
			bool cached = entries.ContainsKey(template.acs.ToLower());
			return cached;
		}

		private bool Populate(QueryRequest request, int lifetime)
		{
			int[] rowCount;
			string table;
			QueryStatement statement;
			bool result;
			// Returning false here makes Process return null for the request.
			if (database == null)
			{
				result = false;
			}
			else if (request.tl.h() == null)
			{
				result = false;
			}
			else
			{
				try
				{
					database.mc();
					rowCount = new int[1];
					table = request.tl.h().acs;
					// The source table is copied in full into the cache database by running this
					// statement through the request against it. rowCount receives the number of
					// rows copied.
					statement = QueryStatement.c("CACHE WITH TRUNCATE SELECT * FROM [" + table + "]");
					request.m(database, statement, (ParamList<ParamDescriptor>)null, rowCount, false);
					// An empty result is not cached: the table is dropped and the request is not
					// served from the cache.
					if (rowCount[0] <= 0)
					{
						Drop(table);
						result = false;
					}
					else
					{
						Register(table, lifetime);
						result = true;
					}
				}
				catch (Exception)
				{
					result = false;
				}
				finally
				{
					try
					{
						database.mY();
					}
					catch (Exception)
					{
					}
				}
			}
			return result;
		}

		private void Register(string name, int lifetime)
		{
			entries.mR(name.ToLower(), new CacheTimestamp(lifetime));
			// Registering starts the sweep only when no timer is already running.
			expiryTimer.Start();
		}

		private object Process(int operation, object argument)
		{
			lock (syncRoot)
			{
				switch (operation)
				{
				case 0:
				{
					QueryRequest request = (QueryRequest)argument;
					if (request.tl.h() == null)
					{
						break;
					}
					string table = request.tl.h().acs;
					if (!Prepare(request))
					{
						break;
					}
					try
					{
						try
						{
							database.mc();
							IDataReader reader = database.m(request.tl.mT(), TypeMapper.A(request.tq), request.tn);
							ParamList<RSBItem> rows = ReaderMapper.mB(reader);
							ParamList<RSBItem> metaItems = request.to.z(table);
							ScriptMap<string, ParamList<RSBItem>> meta = new ScriptMap<string, ParamList<RSBItem>>();
							meta.mR(table.ToLower(), metaItems);
							if (rows != null)
							{
								return new ItemSet((List<RSBItem>)rows, meta, (TableSource)request.tl.h(), request.to, true);
							}
						}
						catch (Exception)
						{
							// A failing cached query drops that table, so the next request
							// rebuilds it, and null is returned.
							Drop(table);
						}
					}
					finally
					{
						if (database != null)
						{
							database.mY();
						}
					}
					break;
				}
				case 1:
					Drop((string)argument);
					break;
				}
			}
			return null;
		}

		private void Drop(string name)
		{
			string command;
			if (database == null)
			{
				return;
			}
			if (entries.ContainsKey(name.ToLower()))
			{
				try
				{
					command = "DROP TABLE [" + name + "]";
					database.O(command, (ParamList<ParamDescriptor>)null);
				}
				catch (Exception)
				{
					// A failed drop discards the whole cache: Shutdown closes the database and
					// clears every entry.
					Shutdown();
				}
				entries.mw(name.ToLower());
			}
			// Dropping the last entry shuts the cache database down. A non-empty entries map
			// therefore goes with a live database, which Prepare relies on when it reuses a fresh
			// table.
			if (entries.mv() <= 0)
			{
				Shutdown();
			}
		}

		private bool Prepare(QueryRequest request)
		{
			SelectTemplate template = request.tl.h();
			// request.to.rm is a lifetime in seconds, since IsOlderThan scales it by 1000.
			int lifetime = request.to.rm;
			CacheTimestamp entry;
			string location;
			if (IsCached(template))
			{
				entry = GetEntry(template.acs);
				if (!entry.IsOlderThan(lifetime))
				{
					return true;
				}
				Drop(template.acs);
			}
			location = request.to.A("QueryCacheLocation");
			if (location == null || location.Length <= 0)
			{
				// With no QueryCacheLocation the cache lives in memory and is lost on Shutdown.
				location = ":memory:";
			}
			try
			{
				if (database == null)
				{
					database = new CacheDatabase(ProviderName.Q, "data source=file:" + location);
					database.mc();
				}
			}
			catch (Exception)
			{
				Shutdown();
				// A failed open clears all state before reporting that the cache needs the
				// ProviderName.Q provider.
				throw new Exception("Unable to establish a connection. QueryCache only works with [" + ProviderName.Q + "].");
			}
			return Populate(request, lifetime);
		}

		private void Shutdown()
		{
			try
			{
				if (database != null)
				{
					database.mX();
				}
			}
			catch (Exception)
			{
			}
			// The database, the timer and entries are reset together, so a later Prepare starts
			// from scratch.
			database = null;
			expiryTimer.Stop();
			entries.Clear();
		}
	}
}
