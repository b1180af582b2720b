/*
 * Holds the Oracle provider name and the lowercase keys under which Oracle port settings are
 * stored, such as host, port, sid, network alias and connect identifier.
 */
using System.Globalization;

namespace QuadeRix
{
	public class OracleKeys
	{
		public const string OracleProviderName = "Oracle";

		public const string ConnectionTypeKey = "connectiontype";

		public const string RoleKey = "role";

		public const string HostKey = "host";

		public const string PortKey = "port";

		public const string SidKey = "sid";

		public const string ServerNameKey = "servername";

		public const string NetworkAliasKey = "networkalias";

		public const string ConnectIdentifierKey = "connectidentifier";

		public const string LdapServerKey = "ldapserver";

		public const string ContentKey = "content";

		public const string DbServerKey = "dbserver";

		public OracleKeys()
		{
		}

		/// <summary>
		/// Holder for a single Calendar instance with no behaviour of its own.
		/// </summary>
		internal sealed class CalendarCache
		{
			internal Calendar Calendar;

			internal CalendarCache()
			{
			}
		}
	}
}
