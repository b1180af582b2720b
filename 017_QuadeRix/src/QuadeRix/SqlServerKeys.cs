/*
 * Holds the SQL Server provider name and the two setting keys that SqlServerConnection reads, plus
 * static wrappers that return a control's Page and set a RAS credentials mask field.
 */
namespace QuadeRix
{
	public class SqlServerKeys
	{
		public const string SqlServerProviderName = "SQLServer";

		public const string ServerNameKey = "servername";

		public const string DatabaseKey = "database";

		public SqlServerKeys()
		{
		}
		internal static System.Web.UI.Page GetControlPage<T0>(T0 control, int key1, int key2) where T0 : System.Web.UI.Control { return control.Page; }
		internal static void SetCredentialMask<T0>(T0 credentials, int mask, int key, char seed) where T0 : nsoftware.Sys.Internal.Public.RASCREDENTIALS { credentials.dwMask = mask; }
	}
}
