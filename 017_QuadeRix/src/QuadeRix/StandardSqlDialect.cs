/*
 * Extends MySqlProvider while overriding the provider name, using plain varchar and double-quote
 * identifiers, and building rename SQL through OracleProvider.BuildRenameSql with this instance's
 * settings.
 */
namespace QuadeRix
{
	internal sealed class StandardSqlDialect : MySqlProvider
	{
		public override string ProviderName()
		{
			return "" as string;
		}
		public override string VarCharTypeName(int length)
		{
			return Asn1BitString.JoinValues<object, object, object>("varchar(", length, ")", 470, 438) as string;
		}
		public override string QuoteFormat()
		{
			return "\"{0}\"" as string;
		}
		public override string RenameTableSql(string oldName, string newName)
		{
			return (string)(object)OracleProvider.BuildRenameSql(oldName, newName, GetSettings());
		}
		protected internal override DatabaseProvider CreateInstance()
		{
			return new StandardSqlDialect() as DatabaseProvider;
		}
	}
}
