/*
 * Inherits all SQLite behaviour, overriding only the provider name, reported as
 * System.Data.SQLite, and the type CreateInstance builds.
 */
namespace QuadeRix
{
	internal sealed class SystemDataSqliteDialect : SqliteDialect
	{
		public const string SqliteProviderName = "System.Data.SQLite";
		public SystemDataSqliteDialect()
		{
		}
		public override string ProviderName()
		{
			return SqliteProviderName as string;
		}
		protected internal override DatabaseProvider CreateInstance()
		{
			return new SystemDataSqliteDialect() as DatabaseProvider;
		}
	}
}
