using System;
using System.Threading;

using MelmeTro;
using App.Metadata;

namespace App.Metadata {
  /// <summary>
  /// Helper for the query cache, so that we can clear out old tables.
  /// </summary>
  class ExpiryTimer {
    /// <summary>
    /// Our timekeeping mechanism.
    /// </summary>
    private Timer           timer           = null;
    /// <summary>
    /// A reference to the outer object.
    /// </summary>
    private QueryCacheManager cache         = null;
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aCache"></param>
    public ExpiryTimer(QueryCacheManager aCache) {
      cache = aCache;
    }
    /// <summary>
    /// Starts the timer if it isn't running.
    /// </summary>
    public void Start() {
      if (timer != null) {
        return;
      }
      // The timer fires at once and then every 15 seconds until Stop is called.
      timer = new Timer(new TimerCallback(OnTick), null, 0, 15000);
    }
    /// <summary>
    /// Actual worker unit, invoked periodically.
    /// </summary>
    private void RemoveExpired() {
      // The table names are copied first, so entries can be dropped while the loop runs.
      string[] tables = cache.GetTableNames();
      foreach (string table in tables) {
        CacheEntry _table = cache.GetEntry(table);
        if (_table != null && _table.IsExpired()) {
          cache.Drop(table);
        }
      }
    }
    /// <summary>
    /// Internal cleanup helper.
    /// </summary>
    public void Stop() {
      if (timer != null) {
        timer.Dispose();
      }
      timer = null;
    }
    /// <summary>
    /// Our periodic execution unit.
    /// </summary>
    /// <param name="stateInfo"></param>
    private void OnTick(Object stateInfo) {
      RemoveExpired();
    }
  }
  /// <summary>
  /// Contains information about a cached table.
  /// </summary>
  class CacheEntry {
    private long    created         = 0;
    private int     ttl             = 0;
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aTTL"></param>
    public CacheEntry(int aTTL) {
      created = TimeUtil2.GetUnixMilliseconds();
      ttl = aTTL;
    }
    /// <summary>
    /// Determines whether a table is stale and needs to be dumped.
    /// </summary>
    /// <returns></returns>
    public bool IsExpired() {
      long _now = TimeUtil2.GetUnixMilliseconds();
      // ttl is in seconds and created is in milliseconds. For example, ttl 60 expires 60000 ms
      // after creation. ttl * 1000 is int arithmetic and overflows beyond about 2147483 seconds.
      return (_now - created) > (ttl * 1000);
    }
    /// <summary>
    /// Determines whether a table is older than the given number of seconds.
    /// </summary>
    /// <returns></returns>
    public bool IsOlderThan(int aTTL) {
      long _now = TimeUtil2.GetUnixMilliseconds();
      return (_now - created) > (aTTL * 1000);
    }
  }
}
