namespace QuadeRix
{
	/// <summary>
	/// Holds key names for SQL Server connection settings.
	/// </summary>
	public class SqlServerKeys
	{
		public const string SqlServerProviderName = "SQLServer";

		public const string ServerNameKey = "servername";

		public const string DatabaseKey = "database";

		public SqlServerKeys()
		{
		}
	}
}
