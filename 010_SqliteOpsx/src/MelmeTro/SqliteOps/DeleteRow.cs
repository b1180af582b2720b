/*
 * Deletes the rows of a table or view that match the given record attributes. Info returns the XML
 * description of the operation's inputs and outputs. Exec first resolves the connection string,
 * then picks the native or managed CRUD class and passes it credentials, timeout, column map and
 * the record filters before it calls DeleteRows on the chosen table.
 */
using System.Threading;
using System.Data.Common;
using MelmeTro;
using MelmeTro.SqliteOps;

namespace MelmeTro.SqliteOps {
	public class DeleteRow : SqliteDbBase, RSBOperation {
		public string Info() {
			return "<rsb:info desc='Deletes the specified record from a table or view.'>" +
				"<input name=database source='sqlite_datafile' desc='The path to the Sqlite database file.' required='TRUE'/>" +
				GetCONNInfo("sqlite", "", false, false) +
				"<input name=table desc='Table (or view) from where to delete the record.' required=true/>" + 
				"<input name='timeout' desc='Timeout, in seconds, for the operation to complete. Zero (0) means no timeout. This attribute defaults to 60.' required='false' default='60' />" + 
				"<input name=map:* desc='Optional column mappings. You must use this attribute if column names in the table are different from the ones that you provided.' default=''/>" + 
				"<input name=rec:* desc='The record attributes that will be used for searching.' default=''/>" + 
				NamespaceDeclaration("sqlite", "SqliteOps", "") +
				OutputDeclaration("sqlite", "rowsdeleted", "The number of rows deleted.") + 
				OutputDeclaration("sqlite", "table", "The table affected by the delete.") + 
			"</rsb:info>";
		}
		
		/// <summary>
		/// Executes the RSB Script element.
		/// </summary>
		/// <param name="ctx">The RSB Context.</param>
		public void Exec(RSBContext ctx) {

			// This call must come before IsUseNative on the next line, because GetSqliteDbUrl runs
			// CheckUseNative, which can change useNative from the drivertype input.
			string dbUrl = GetSqliteDbUrl(ctx);
			
			// A drivertype of Native selects SqliteNativeDbCrud and Managed selects SqliteDbCrud;
			// any other value keeps the class-wide default set in SqliteDbBase's static
			// constructor.
			SqliteOpsx.SqliteDatabase crud = (IsUseNative())? (SqliteOpsx.SqliteDatabase)(new SqliteNativeDbCrud(4)) : (new SqliteDbCrud(4));

			crud.SetCredentials(this.GetProvider(ctx), dbUrl, this.GetUser(ctx), this.GetPassword(ctx));

			// Common attributes.
			crud.SetCommandTimeout(GetTimeout(ctx));
			crud.SetColumnNameMap(GetMap(ctx));

			// Record attributes (record filters).
			crud.SetRecordAndTypes(this.GetRecord(ctx), GetRecType(4, ctx));
			
			// Execute and set output.
			crud.DeleteRows(ctx, GetTable(ctx));
		}

		/// <summary>
		/// Gets its text from value.ToString(), so a null value throws NullReferenceException; key1
		/// and key2 are not read.
		/// </summary>
		internal static string ToText(object value, int key1, int key2)
		{
			return value.ToString();
		}

		/// <summary>
		/// string.Concat treats a null argument as empty, so ("a", null) gives "a".
		/// </summary>
		internal static string ConcatValues(object first, object second, int key1, int key2)
		{
			return string.Concat(first, second);
		}
	}
}
