/*
 * Inserts one row into a table for each item that another feed produces, and so copies that feed
 * into the database. Exec saves the context, the record mapping and a configured CRUD instance in
 * fields, then calls ctx.Call with itself as the callback. FireItem runs once for each source
 * item, reads the mapped attributes and inserts a row, adding the result of each insert to a
 * running count. When ctx.Call returns, Exec sets the table and rowsinserted outputs and pushes
 * one summary item. The fields hold valid data only after Exec has set them.
 */
using System.Threading;
using System.Data.Common;
using MelmeTro;
using MelmeTro.SqliteOps;

namespace MelmeTro.SqliteOps {
	public class InsertFeed : SqliteDbBase, RSBOperation, RSBCallback {
		public string Info() {
			return "<rsb:info desc='Inserts a record into a table or view using data from another MelmeTro feed.'>" +
				"<input name=database source='sqlite_datafile' desc='The path to the Sqlite database file.' required='TRUE'/>" +
				GetCONNInfo("sqlite", "", false, false) +
				"<input name=table desc='Table (or view) from where to delete the record.' required=true/>" + 
				"<input name=feed desc='The URL to the source feed.' required=true/> " + 
				"<input name=rec:* desc='Attributes of the record that will be inserted. Values are the names of the source feed atttibutes.' required=true/>" +
				"<input name='timeout' desc='Timeout, in seconds, for the operation to complete. Zero (0) means no timeout. This attribute defaults to 60.' required='false' default='60' />" + 
				"<input name=map:* desc='Optional column mappings. You must use this attribute if column names in the table are different from the ones that you provided.' default=''/>" + 
				NamespaceDeclaration("sqlite", "SqliteOps", "") +
				OutputDeclaration("sqlite", "rowsinserted", "The number of rows inserted.") + 
				OutputDeclaration("sqlite", "table", "The table affected by the insert.") + 
			"</rsb:info>";
		}
		
		// for sharing over the callback loop.
		private SqliteOpsx.SqliteDatabase _crud = null;
		/// <summary>
		/// This holds the raw table name used for each insert; it is quoted only for the output
		/// after the loop.
		/// </summary>
		private string _tableName = "";
		private RSBContext _ctx = null;
		/// <summary>
		/// Maps each rec:* key, which is the target column, to the name of a source feed attribute.
		/// For example, rec:name='fullname' gives key name and value fullname.
		/// </summary>
		private SqliteOpsx.ColumnAliasSet _rec = null;
		/// <summary>
		/// This is the sum of the InsertCurrentRecord results across all FireItem calls.
		/// </summary>
		private int _affect = 0;

		/// <summary>
		/// Executes the RSB Script element.
		/// </summary>
		/// <param name="ctx">The RSB Context.</param>
		public void Exec(RSBContext ctx) {

			string dbUrl = GetSqliteDbUrl(ctx);
			
			_ctx        = ctx;
			// The count is reset so that an instance used again does not add onto a previous run's
			// total.
			_affect     = 0;
			_rec        = GetRecord(ctx);
			_crud       = (IsUseNative())? (SqliteOpsx.SqliteDatabase)(new SqliteNativeDbCrud(4)) : (new SqliteDbCrud(4));

			// Basic params required to create a CRUD instance.
			_crud.SetCredentials(this.GetProvider(ctx), dbUrl, this.GetUser(ctx), this.GetPassword(ctx));
			// The same CRUD instance serves every row, and Exec sets the table and rowsinserted
			// outputs itself after the loop.
			_crud.SetKeepConnectionOpen(false);
			_crud.SetOutputEnabled(false);
			_crud.SetCommandTimeout(GetTimeout(ctx));
			_crud.SetColumnNameMap(GetMap(ctx));
			_tableName  = GetTable(ctx);
			
			// Insert a row for each item of the source feed.
			ctx.Call(GetFeed(ctx), ctx.CreateItem(), this, ctx.CreateItem ());

			// Set the affected table and the number of inserted rows.
			string targetTable = _crud.GetIdentifierQuoter().QuoteIfNeeded(_tableName);

			ctx.SetOutput("table", targetTable);
			ctx.SetOutput("rowsinserted",  _affect.ToString());

			ctx.PushItem("Inserted in table: " + Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(targetTable, 510, 470), " New record was added.");
		}

		/// <summary>
		/// add a record values to an array.
		/// </summary>
		/// <param name="item">RSBItem</param>
		public void FireItem(RSBItem item) {
			// When _rec is null, every item is skipped, so no rows are inserted and rowsinserted
			// stays 0.
			if (_rec != null) {
				// A new map is built for each item, so values from the previous item cannot carry
				// over.
				SqliteOpsx.ColumnAliasSet valMap = new SqliteOpsx.ColumnAliasSet();
				SqliteOpsx.ReaderCursor keys = _rec.GetKeys();
				while (keys.MoveNext()) {
					string key = (string)keys.GetCurrent();
					string feedCol = (string)_rec.Get(key);
					string value = item.GetAttr(feedCol);
					// If a mapped attribute is missing, the method throws instead of inserting a
					// partial row. With rec:name='fullname', an item that has no fullname
					// attribute fails here.
					if (value == null) {
						throw new SqliteOpsx.SqliteUtilityException("The feed field '" + feedCol + "' can't be found.");
					}
					valMap.Put(key, value);
				}
				_crud.CancelCommand();
				// No types are passed, unlike InsertRow, which passes GetRecType.
				_crud.SetRecordAndTypes(valMap, null);
				_affect += _crud.InsertCurrentRecord(_ctx, _tableName);
			}
		}
	}
}
