/*
 * Inserts a single row built from the rec:* input values into a table or view. Info also declares
 * a rec type input whose allowed values are String, Integer, Double and Blob, with String as the
 * default. Exec resolves the connection, picks the native or managed CRUD class, applies timeout,
 * column map and the record with its types, and then calls InsertCurrentRecord.
 */
using System;
using System.Threading;
using System.Data.Common;
using MelmeTro;
using MelmeTro.SqliteOps;

namespace MelmeTro.SqliteOps {
	public class InsertRow : SqliteDbBase, RSBOperation {
		public string Info() {
			// Each type name is turned into a code by ConvertParamType in SqliteDbBase: String
			// gives 1, Integer 2, Double 3 and Blob 7, and any other name throws
			// SqliteUtilityException.
			return "<rsb:info desc='Inserts a record into a table or view.'>" +
				"<input name=database source='sqlite_datafile' desc='The path to the Sqlite database file.' required='TRUE'/>" +
				GetCONNInfo("sqlite", "", false, false) +
				"<input name=table desc='Table (or view) from where to delete the record.' required=true/>" + 
				"<input name=rec:* desc='Attributes of the record that will be inserted. Values are the names of the source feed atttibutes.' required=true/>" +
				RecTypeInput("String,Integer,Double,Blob", "String") +
				"<input name='timeout' desc='Timeout, in seconds, for the operation to complete. Zero (0) means no timeout. This attribute defaults to 60.' required='false' default='60' />" +
				"<input name=map:* desc='Optional column mappings. You must use this attribute if column names in the table are different from the ones that you provided.' default=''/>" + 
				NamespaceDeclaration("sqlite", "SqliteOps", "") +
				OutputDeclaration("sqlite", "rowsinserted", "The number of rows inserted.") + 
				OutputDeclaration("sqlite", "table", "The table affected by the insert.") + 
			"</rsb:info>";
		}
		
		/// <summary>
		/// Executes the RSB Script element.
		/// </summary>
		/// <param name="ctx">The RSB Context.</param>
		public void Exec(RSBContext ctx) {

			// This call runs before the driver choice on the next line because it applies the
			// drivertype input.
			string dbUrl = GetSqliteDbUrl(ctx);
			
			SqliteOpsx.SqliteDatabase crud = (IsUseNative())? (SqliteOpsx.SqliteDatabase)(new SqliteNativeDbCrud(4)) : (new SqliteDbCrud(4));

			// Basic params required to create a CRUD instance.
			crud.SetCredentials(this.GetProvider(ctx), dbUrl, this.GetUser(ctx), this.GetPassword(ctx));

			// Common attributes.
			crud.SetCommandTimeout(GetTimeout(ctx));
			// The map:* entries are needed when the rec:* names differ from the table's real
			// column names.
			crud.SetColumnNameMap(GetMap(ctx));

			// Record attributes (record filters).
			crud.SetRecordAndTypes(this.GetRecord(ctx), GetRecType(4, ctx));
			
			// Execute and set output.
			crud.InsertCurrentRecord(ctx, GetTable(ctx));
		}
	}
}
