namespace QuadeRix
{
	/// <summary>
	/// Holds key names for MySQL connection settings.
	/// </summary>
	public class MySqlKeys
	{
		public const string MySqlProviderName = "MySQL";

		public const string ServerNameKey = "servername";

		public const string PortKey = "port";

		public const string DatabaseKey = "database";

		public MySqlKeys()
		{
		}
	}
}
