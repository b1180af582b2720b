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
		internal static void SetCredentialMask<T0>(T0 credentials, int mask, int key, char seed) where T0 : nsoftware.Sys.Internal.Public.RASCREDENTIALS { credentials.dwMask = mask; }
	}
}
