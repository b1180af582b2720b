/*
 * Lists the tables of a database. Exec resolves the connection string, which also applies
 * drivertype, and picks the CRUD class. It then calls CallRaw's QueryTables with the type filter
 * TABLE.
 */
using System.Data.Common;
using MelmeTro;
using MelmeTro.SqliteOps;

namespace MelmeTro.SqliteOps {
	public class ListTables : SqliteDbBase, RSBOperation {
		public string Info() {
			return "<rsb:info desc='Lists the tables in the database.'>" +
				"<input name=database source='sqlite_datafile' desc='The path to the Sqlite database file.' required='TRUE'/>" +
				GetCONNInfo("sqlite", "", false, false) +
				NamespaceDeclaration("sqlite", "SqliteOps", "") +
				OutputDeclaration("sqlite", "name", "The name of the table.") + 
			"</rsb:info>";
		}
		
		/// <summary>
		/// Executes the RSB Script element.
		/// </summary>
		/// <param name="ctx">The RSB Context.</param>
		public void Exec(RSBContext ctx) {

			// The native or managed choice on the next line depends on this call having run first.
			string dbUrl = GetSqliteDbUrl(ctx);
			
			SqliteOpsx.SqliteDatabase crud = (IsUseNative())? (SqliteOpsx.SqliteDatabase)(new SqliteNativeDbCrud(4)) : (new SqliteDbCrud(4));

			// No login inputs are declared, so the user and password come from whatever GetUser
			// and GetPassword return for this context.
			crud.SetCredentials(this.GetProvider(ctx), dbUrl, this.GetUser(ctx), this.GetPassword(ctx));

			// Visit the callback with resulting rows.
			crud.CallRaw(ctx, "QueryTables", new object[] {null, null, null, new [] {"TABLE"}, "Table"});
		}
	}
}
