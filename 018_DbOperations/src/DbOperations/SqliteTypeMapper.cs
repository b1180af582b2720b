/*
 * Takes all SQLite type mapping from SqliteTypeMapping and changes only the provider name to
 * System.Data.SQLite. CreateDialect returns this type. The static helpers read a parameter's name
 * and a row-updating event's command.
 */
using System.Data;

namespace DbOperations
{
	internal sealed class SqliteTypeMapper : SqliteTypeMapping
	{
		public SqliteTypeMapper()
		{
		}

		public override string GetProviderName()
		{
			return "System.Data.SQLite";
		}

		protected internal override SqlDialect CreateDialect()
		{
			return new SqliteTypeMapper();
		}

		internal static string GetParameterName<T0>(T0 parameter, int check, char seed) where T0 : System.Data.Common.DbParameter
		{
			return parameter.ParameterName;
		}

		internal static IDbCommand GetCommand<T0>(T0 args, short check, int seed) where T0 : System.Data.Common.RowUpdatingEventArgs
		{
			return args.Command;
		}
	}
}
