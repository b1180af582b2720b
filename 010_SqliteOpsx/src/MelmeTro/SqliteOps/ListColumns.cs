/*
 * Lists the columns of one table or view. Exec resolves the connection, which also settles the
 * driver type, and builds the CRUD instance. It then hands the table name to CallRaw's
 * QueryColumns together with the fixed restriction values, and the resulting rows go to the
 * caller.
 */
using System.Data.Common;
using MelmeTro;
using MelmeTro.SqliteOps;

namespace MelmeTro.SqliteOps {
	public class ListColumns : SqliteDbBase, RSBOperation {
		public string Info() {
			return "<rsb:info desc='Lists the columns of a table or view.'>" +
				"<input name=database source='sqlite_datafile' desc='The path to the Sqlite database file.' required='TRUE'/>" +
				GetCONNInfo("sqlite", "", false, false) +
				"<input name=table desc='Table (or view) from where to delete the record.' required=true/>" + 
				NamespaceDeclaration("sqlite", "SqliteOps", "") +
				OutputDeclaration("sqlite", "columnname", "The name of the column.") + 
				OutputDeclaration("sqlite", "datatype", "The data type of the column.") + 
			"</rsb:info>";
		}
		
		/// <summary>
		/// Executes the RSB Script element.
		/// </summary>
		/// <param name="ctx">The RSB Context.</param>
		public void Exec(RSBContext ctx) {

			string dbUrl = GetSqliteDbUrl(ctx);
			
			SqliteOpsx.SqliteDatabase crud = (IsUseNative())? (SqliteOpsx.SqliteDatabase)(new SqliteNativeDbCrud(4)) : (new SqliteDbCrud(4));

			crud.SetCredentials(this.GetProvider(ctx), dbUrl, this.GetUser(ctx), this.GetPassword(ctx));

			// Visit the callback with resulting rows.
			crud.CallRaw(ctx, "QueryColumns", new object[] {null, null, GetTable(ctx), null, "Column"});
		}

		/// <summary>
		/// Compares the two strings in full with ordinal, case-sensitive equality; it does not test
		/// only their endings, and key1 and key2 are not read.
		/// </summary>
		internal static bool MatchesEnding(string first, string second, int key1, int key2)
		{
			return string.Equals(first, second);
		}

		/// <summary>
		/// Joins the parts with no separator and treats null elements as empty; a null array throws
		/// ArgumentNullException.
		/// </summary>
		internal static string ConcatLines(string[] parts, int key1, int key2)
		{
			return string.Concat(parts);
		}
	}
}
