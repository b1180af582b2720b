using System;
using System.Data;

using MelmeTro;
using App.Metadata;

namespace App.Metadata {
  /// <summary>
  /// Caches query results in local tables, one cache per session. Tables
  /// are dropped once they expire.
  /// </summary>
  class QueryCacheManager {
    /// <summary>
    /// A hashmap of individual query caches (one per session.)
    /// </summary>
    private static ItemMap<string, QueryCacheManager> instances = new ItemMap<string, QueryCacheManager>();
    /// <summary>
    /// A hashmap of cached tables.
    /// </summary>
    private ItemMap<string, CacheEntry> cached_tables = new ItemMap<string, CacheEntry>();
    /// <summary>
    /// Threaded cleanup helper.
    /// </summary>
    private ExpiryTimer     discard         = null;
    /// <summary>
    /// Cached query statement.
    /// </summary>
    private TableCache      stmt            = null;
    /// <summary>
    /// Our synchronization token.
    /// </summary>
    private static Object   s_token         = new Object();
    /// <summary>
    /// Internal constructor.
    /// </summary>
    private QueryCacheManager() {
      // Each manager owns its own timer, which is started only when a table is added.
      discard = new ExpiryTimer(this);
    }
    /// <summary>
    /// Returns the cache of a session.
    /// </summary>
    /// <param name="session"></param>
    /// <returns></returns>
    public static QueryCacheManager Get(string session) {
      lock (instances) {
        return instances.Get(session);
      }
    }
    /// <summary>
    /// Returns the cache of a session, creating it if no instance exists.
    /// </summary>
    /// <param name="session"></param>
    /// <returns></returns>
    public static QueryCacheManager GetOrCreate(string session) {
      lock (instances) {
        if (instances.ContainsKey(session)) {
          return instances.Get(session);
        }
        QueryCacheManager _instance = new QueryCacheManager();
        instances.Put(session, _instance);
        return _instance;
      }
    }
    /// <summary>
    /// Drops a cached table.
    /// </summary>
    /// <param name="session"></param>
    public void Drop(string session) {
      try {
        // Operation 1 drops the named table under the shared lock. Any failure is swallowed.
        RunOperation(1, session);
      } catch (Exception) {}
    }
    /// <summary>
    /// Returns a copy of the cached table names.
    /// </summary>
    /// <returns></returns>
    public string[] GetTableNames() {
      ItemList<string> _keys = new ItemList<string>();
      // This enumerates the live map without the lock, while the timer thread may be dropping
      // entries.
      ObjectEnumerator _e = cached_tables.CreateEnumerator();
      while (_e.HasNext()) {
        _keys.Add((string) _e.NextItem());
      }
      return _keys.ToArray(typeof(string));
    }
    /// <summary>
    /// Provides access a table associated with the provided name.
    /// </summary>
    /// <param name="aTable"></param>
    /// <returns></returns>
    public CacheEntry GetEntry(string aTable) {
      // Table names are stored lowercase, so lookup ignores case.
      return cached_tables.Get(aTable.ToLower());
    }
    /// <summary>
    /// Returns a handle to a cached table. If the table could not be
    /// cached, the value returned is null.
    /// </summary>
    /// <param name="q"></param>
    /// <returns></returns>
    public ResultSource GetResults(QueryExecutor q) {
      object _result = RunOperation(0, q);
      if (_result == null) {
        return null;
      }
      return (ResultSource) _result;
    }
    /// <summary>
    /// Determines whether a table is cached.
    /// </summary>
    /// <param name="aTable"></param>
    /// <returns></returns>
    private bool IsCached(SelectStatement aTable) {
      return cached_tables.ContainsKey(aTable.TableName.ToLower());
    }
    /// <summary>
    /// Fills the local table with the results of the query.
    /// </summary>
    /// <param name="q"></param>
    /// <param name="ttl"></param>
    /// <returns></returns>
    private bool LoadTable(QueryExecutor q, int ttl) {
      if (stmt == null) {
        return false;
      }
      // There is nothing to cache without a target table.
      if (q.CurrentQuery.GetTarget() == null) {
        return false;
      }
      Exception _e;
      try {
        stmt.OpenConnection();
        int[] count = new int[1];
        string resultSetName = q.CurrentQuery.GetTarget().TableName;
        // The target table is filled inside a transaction. count[0] receives the number of rows
        // copied.
        CacheDefinition query = CacheDefinition.Parse("CACHE WITH TRUNCATE SELECT * FROM [" + resultSetName + "]");
        q.ExecuteInTransaction(stmt, query, null, count, false);
        // An empty result is not kept: the table is dropped and the caller gets no cached handle.
        if (count[0] <= 0) {
          this.DropTable(resultSetName);
          return false;
        }
        // The entry's creation time starts after the load, so the time to live counts from when
        // the data is ready.
        AddTable(resultSetName, ttl);
      } catch (Exception aExcept) {
        _e = aExcept;
        return false;
      } finally {
        try {
          stmt.ReleaseConnection();
        } catch (Exception e) {
          _e = e;
        }
      }
      return true;
    }
    /// <summary>
    /// Adds a table to our purview.
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="ttl"></param>
    private void AddTable(string tableName, int ttl) {
      cached_tables.Put(tableName.ToLower(), new CacheEntry(ttl));
      discard.Start();
    }
    /// <summary>
    /// Runs a cache operation under the lock.
    /// </summary>
    /// <param name="op"></param>
    /// <param name="item"></param>
    private object RunOperation(int op, object item) {
      // The lock is a single static token, so cache operations for all sessions run one at a time.
      lock (s_token) {
        switch (op) {
          case 0:
            QueryExecutor query = (QueryExecutor) item;
            if (query.CurrentQuery.GetTarget() == null) {
              break;
            }
            string cacheable_table_name = query.CurrentQuery.GetTarget().TableName;
            // If the table could not be prepared, null is returned and the caller falls back to no
            // cache.
            if (!this.PrepareTable(query)) {
              break;
            }
            try {
              stmt.OpenConnection();
              IDataReader _reader = stmt.ExecuteReader(query.CurrentQuery.GetCommandText(), DataTypeHelper.ToCommandBehavior(query.Mode), query.Parameters);
              ItemList<RSBItem> _items = MetadataHelper.ReadItems(_reader);
              ItemList<RSBItem> _schema = query.Context.GetColumnList(cacheable_table_name);
              ItemMap<string, ItemList<RSBItem>> _assembled = new ItemMap<string, ItemList<RSBItem>>();
              // The schema is keyed by the lowercase table name, the same way cached_tables is
              // keyed.
              _assembled.Put(cacheable_table_name.ToLower(), _schema);
              if (_items != null) {
                return new ResultTableReader(_items, _assembled, query.CurrentQuery.GetTarget(), query.Context, true);
              }
            } catch (Exception) {
              // Any read failure discards the cached table so it is not reused half-built.
              DropTable(cacheable_table_name);
            } finally {
              if (stmt != null) {
                stmt.ReleaseConnection();
              }
            }
            break;
          case 1:
            string table_to_purge = (string) item;
            DropTable(table_to_purge);
            break;
        }
      }
      return null;
    }
    /// <summary>
    /// Drops a cached table, cleaning up once no table is left.
    /// </summary>
    /// <param name="table"></param>
    private void DropTable(string table) {
      if (stmt == null) {
        return;
      }
      if (cached_tables.ContainsKey(table.ToLower())) {
        try {
          string ddl = "DROP TABLE [" + table + "]";
          stmt.ExecuteNonQuery(ddl, null);
        } catch (Exception) {
          // If the DROP fails, the whole cache connection is torn down, which clears every entry.
          Cleanup();
        }
        cached_tables.Remove(table.ToLower());
      }
      // When the last table is gone, the connection is closed and the timer stopped.
      if (cached_tables.Size() <= 0) {
        Cleanup();
      }
    }
    /// <summary>
    /// Assesses the status of the cache and determines whether or not to
    /// rebuild the local data.
    /// </summary>
    /// <param name="q"></param>
    /// <returns></returns>
    private bool PrepareTable(QueryExecutor q) {
      SelectStatement _unique_table = q.CurrentQuery.GetTarget();
      int _ttl = q.Context.QueryCacheSize;
      if (IsCached(_unique_table)) {
        CacheEntry mapsTo = this.GetEntry(_unique_table.TableName);
        // The freshness check uses the query's own cache size setting, not the TTL stored with the
        // entry.
        if (!mapsTo.IsOlderThan(_ttl)) {
          return true;
        }
        DropTable(_unique_table.TableName);
      }
      string cacheFolder = q.Context.GetSetting("QueryCacheLocation");
      if (cacheFolder == null || cacheFolder.Length == 0) {
        // With no location set, the cache database is held in memory.
        cacheFolder = ":memory:";
      }
      try {
        if (stmt == null) {
          stmt = new TableCache(CacheProvider.DefaultProvider, "data source=file:" + cacheFolder);
          stmt.OpenConnection();
        }
      } catch (Exception) {
        Cleanup();
        // The connection is reset before throwing, so the next call tries to connect again.
        throw new Exception("Unable to establish a connection. QueryCache only works with [" + CacheProvider.DefaultProvider + "].");
      }
      bool result = LoadTable(q, _ttl);
      return result;
    }
    /// <summary>
    /// A cleanup helper.
    /// </summary>
    private void Cleanup() {
      try {
        if (stmt != null) {
          stmt.CloseConnection();
        }
      } catch (Exception) {}
      stmt = null;
      discard.Stop();
      cached_tables.Clear();
    }
  }
}
