/*
 * Keeps a static, process-wide table from port id to running SapServer, and builds errors whose
 * first argument carries the "sapidoc:" prefix. StartServer looks servers up and registers them
 * here; StopAll disconnects and forgets all of them.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
	class PortRegistry
	{
		public static RSBException CreateError(string failure, string text)
		{
			return new RSBException("sapidoc:" + failure, text);
		}



		public const string PortInputSpec = "<input name=portid desc='Port ID' required=true />";
		public const string ProviderName = "sapidoc";

		private static TypedTable<string, SapServer> m_mapPort = new TypedTable<string, SapServer>();




		/// <summary>
		/// Returns null when no server is registered for the id.
		/// </summary>
		public static SapServer FindServer(string portID)
		{
			if (m_mapPort.ContainsKey(portID))
			{
				lock (m_mapPort)
				{
					return m_mapPort.Get(portID) as SapServer;
				}
			}

			return null;
		}

		public static void RegisterServer(string portID, SapServer port)
		{
			lock (m_mapPort)
			{
				m_mapPort.Put(portID, port);
			}
		}

		/// <summary>
		/// A failing Disconnect does not stop the others: every server is tried and the table is
		/// always cleared. Only the last failure is rethrown afterwards, as a BusException.
		/// </summary>
		public static void StopAll()
		{
			Exception lastException = null;

			lock (m_mapPort) 
			{
				ListCursor keys = FileUtils.CopyMap<string, SapServer>(m_mapPort) as ListCursor;
				while (keys.HasNext())
				{
					string key = (string)keys.Next();
					SapServer server = m_mapPort.Get(key);
					
					try
					{
						(server as SapServer).Disconnect();
					}
					catch(Exception ex)
					{
						lastException = (Exception)ex;
					}
				}

				m_mapPort.Clear();
			}

			if(lastException as Exception != null)
			{
				throw new BusException(FileUtils.ExceptionMessage(lastException as System.Exception));
			}
		}
	}
}
