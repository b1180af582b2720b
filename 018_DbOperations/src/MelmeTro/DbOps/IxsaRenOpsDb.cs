/*
 * Supplies a command and a CRUD executor that work as a pair. SqlDbCrud creates
 * SqlIxsaRenConnection sessions. SqlIxsaRenCommand, bound to such a session, builds the SQL text,
 * reads parameter values back, and adds parameters through a DataProvider made from the session's
 * connection string.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Dynamic;
using MelmeTro.DbOps;
using DbOperations;
namespace MelmeTro.DbOps
{
	internal sealed class SqlIxsaRenCommand : DbCommandBase
	{
	
		public SqlIxsaRenCommand( IDbSession connection ) : base(connection)
		{
		
		}

		#region IO Commands Members

		protected override string GetSQL()
		{
			// Stored procedures and command type 101 pass their text through untouched. Otherwise
			// batch mode rewrites the base SQL into paged SQL, using the dialect chosen from the
			// owner's connection string.
			int commandType = GetCommandType();
			if ( commandType == (int)CommandType.StoredProcedure ||
                 commandType == 101)
				return GetSqlText();
			else if (isBatch)
			{
				SqlDialect dialect = SqlDialect.GetDialectForProvider(GetOwner().GetConnectionString());
				SqlStatement statement = SqlStatement.Parse(base.GetSQL());
				return dialect.GetPagedSql(statement);
			}
			return base.GetSQL();
		}


		protected override object GetParamValue( IDbCommand statement, string paramName )
		{
			DbCommand command = statement as DbCommand;
			
			// Looks the name up in the command's parameter collection. A parameter that is not
			// found yields null rather than an exception.
			DbParameter param = UpsertStatement.FindParameter<string, DbParameterCollection>(
				DataProvider.GetParameters<DbCommand>(command, 601, '\u025D'),
				CreateTableStatement.JoinText<string, string>("", paramName, 79, 74),
				'\u0089', '\u00E3');
			if ( param != null )
				return param.Value;

			return null;
		}
		protected override void AddParam( IDbCommand command, QueryParameter param, int index )
		{
			// The explicit cast throws if the owner is a different session type, which is why
			// SqlDbCrud.CreateConnection supplies SqlIxsaRenConnection. A null owner adds nothing,
			// and a new DataProvider is built on every call.
			SqlIxsaRenConnection connection = (SqlIxsaRenConnection)GetOwner();
			if ( connection != null )
			{
				DataProvider provider = new DataProvider(connection.GetConnectionString());
				provider.AddParam( command, param, index );
			}
		}
		#endregion

		/// <summary>
		/// The two int arguments are ignored. string.Concat turns null arguments into empty text.
		/// </summary>
		internal static string JoinStrings<T0, T1, T2, T3>(T0 first, T1 second, T2 third, T3 fourth, int reserved1, int reserved2)
		{
			return string.Concat(first, second, third, fourth);
		}

		internal static void FlushStream(System.IO.Stream stream, int reserved1, int reserved2)
		{
			stream.Flush();
		}
	}

	public class SqlDbCrud : CrudExecutor
	{
		public SqlDbCrud( int dbType ) : base(dbType)
		{
			this.Delimiter = "";
		}

		public IDbConnection GetInnerConnection()
		{
			return GetConnection().GetUnderlyingConnection();
		}

		protected internal override IDbSession CreateConnection()
		{
			return new SqlIxsaRenConnection();
		}

		public void SetNormalizeQuery(bool normalizeQuery)
		{
            // Passes the flag straight to the command's SetIsBatch.
            Command.SetIsBatch(normalizeQuery);
		}

        public void CloseConnection()
        {
            // Disconnect(true) runs before Exit(), so the session is closed before the executor
            // exits.
            Disconnect(true);
            Exit();
        }

		public override string GetPrefixDb()
		{
			return "db";
		}
		
		public override string GetPrefixDbBlob()
		{
			return "dbblob";
		}

		internal sealed class ParameterHolder
		{
			/// <summary>
			/// The constructor does not initialize this list, so it stays null until assigned.
			/// </summary>
			internal List<Community.CsharpSqlite.SQLiteClient.SqliteParameter> Parameters;

			internal ParameterHolder()
			{
			}
		}
		
	}
}
