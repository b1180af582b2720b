/*
 * Holds open cache connections in one static table behind a single instance. Add refuses a new
 * connection once the count reaches a limit, which starts at 255 and can be changed at any time.
 */
using System;

namespace FormulaEngine
{
    /// <summary>
    /// Keeps the open connections by key, up to a configurable limit.
    /// </summary>
    internal class ConnectionPool
    {
        private static GenericTable<string, CacheConnection> connections = new GenericTable<string, CacheConnection>();
        private static object syncRoot = new object();
        private static int maxConnections = 255;
        private static ConnectionPool instance = new ConnectionPool();

        private ConnectionPool()
        {
        }

        public CacheConnection Find(string key)
        {
            // Reads without taking the lock that Remove and Add use.
            return connections.Lookup(key);
        }

        public void Remove(string key)
        {
            lock (syncRoot)
            {
                connections.TakeValue(key);
            }
        }

        public void Add(string key, CacheConnection connection)
        {
            lock (syncRoot)
            {
                // The count includes the key being added, so with 255 of 255 in use even re-adding
                // an existing key throws.
                if (connections.CountEntries() >= maxConnections)
                    throw new Exception(string.Concat("Too many open connections. You have configured the provider to have no more than ", maxConnections, " connections open at a time. Please make sure you are closing connections after use."));
                connections.Exchange(key, connection);
            }
        }

        public static ConnectionPool GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Lowering the limit below the current count closes nothing. It only makes Add throw until
        /// enough connections are removed.
        /// </summary>
        public static void SetMaxConnections(int max)
        {
            lock (syncRoot)
            {
                maxConnections = max;
            }
        }
    }
}
