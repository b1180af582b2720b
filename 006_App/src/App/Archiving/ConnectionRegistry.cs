/*
 * Process-wide registry of open ConnectionHandle objects keyed by string, reached through the
 * single Instance. The map and the limit are static, so all callers share them. Add and Remove
 * serialize on syncRoot, and Add enforces the configured ceiling on open connections.
 */
namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal class ConnectionRegistry
	{
		private static ScriptMap<string, ConnectionHandle> connections = new ScriptMap<string, ConnectionHandle>();

		private static object syncRoot = new object();

		private static int maxConnections = 255;

		private static ConnectionRegistry instance = new ConnectionRegistry();

		private ConnectionRegistry()
		{
		}

		public ConnectionHandle Find(string key)
		{
			ConnectionHandle connection = connections.mA(key);
			return connection;
		}

		public void Remove(string key)
		{
			lock (syncRoot)
			{
				connections.mw(key);
			}
		}

		public void Add(string key, ConnectionHandle connection)
		{
			lock (syncRoot)
			{
				// The count is checked before storing, so with the default of 255 the 256th Add
				// throws, even when its key is already present.
				bool allowed = connections.mv() < maxConnections;
				if (!allowed)
				{
					throw new Exception("Too many open connections. You have configured the provider to have no more than " + maxConnections + " connections open at a time. Please make sure you are closing connections after use.");
				}
				connections.mR(key, connection);
			}
		}

		public static ConnectionRegistry Instance()
		{
			ConnectionRegistry result = instance;
			return result;
		}

		public static void SetMaxConnections(int max)
		{
			// A lower limit affects only later Add calls; connections already registered stay in
			// the map.
			lock (syncRoot)
			{
				maxConnections = max;
			}
		}
	}
}
