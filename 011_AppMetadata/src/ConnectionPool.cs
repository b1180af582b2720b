using System;

using MelmeTro;
using App.Metadata;

namespace App.Metadata {
  /// <summary>
  /// Our connection pool.
  /// </summary>
  class ConnectionPool {
    /// <summary>
    /// Connection objects.
    /// </summary>
    static ItemMap<string, CacheConnection> connections = new ItemMap<string, CacheConnection>();
    /// <summary>
    /// Synchronization token.
    /// </summary>
    static Object syncToken         = new Object();
    /// <summary>
    /// A good size for the pool.
    /// </summary>
    static int poolSize             = 255;
    /// <summary>
    /// Internal constructor.
    /// </summary>
    private ConnectionPool() {}
    /// <summary>
    /// Returns the cached connection.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public CacheConnection Get(string item) {
      // Reads are not locked, unlike Remove and Add.
      CacheConnection _pooledItem = connections.Get(item);
      return _pooledItem;
    }
    /// <summary>
    /// Removes the cached connection.
    /// </summary>
    /// <param name="item"></param>
    public void Remove(string item) {
      lock (syncToken) {
        connections.Remove(item);
      }
    }
    /// <summary>
    /// Adds a connection to the pool.
    /// </summary>
    /// <param name="hash"></param>
    /// <param name="item"></param>
    public void Add(string hash, CacheConnection item) {
      lock (syncToken) {
        // Adding fails once the count reaches the limit, even when the key is already present and
        // would only be replaced.
        if (connections.Size() >= poolSize) {
          throw new Exception("Too many open connections. You have configured the provider to have no more than " + poolSize + "connections open at a time. Please make sure you are closing connections after use.");
        }
        connections.Put(hash, item);
      }
    }
    static ConnectionPool instance  = new ConnectionPool();
    /// <summary>
    /// Internal singleton accessor.
    /// </summary>
    /// <returns></returns>
    public static ConnectionPool Instance() {
      return instance;
    }
    /// <summary>
    /// Sets the size of the pool.
    /// </summary>
    /// <param name="size"></param>
    public static void SetMaxConnections(int size) {
      lock (syncToken) {
        poolSize = size;
      }
    }
  }
}
