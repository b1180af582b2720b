using System;

using MelmeTro;
using SqliteOpsx;

namespace MelmeTro.SqliteOps
{
	/// <summary>
	/// Summary description for UpdateRow.
	/// </summary>
	public class UpdateRow : SqliteDbBase, RSBOperation
	{		
		/// <summary>
		/// Creates a new instance of the UpdateRow class.
		/// </summary>
		public UpdateRow(){}
		
		/// <summary>
		/// Returns an XML string that specifies the attributes supported on this
		/// opertation, what they mean and their default values.
		/// </summary>
		public String Info()
		{
			// The info string describes the attributes: new:* gives the values written, rec:* the
			// search values that pick the rows, map:* renames columns and timeout defaults to 60
			// seconds with 0 meaning none.
			String i = "<rsb:info desc='Updates the specified record in a table or view.'>" + 						 
						"<input name=database source='sqlite_datafile' desc='The path to the Sqlite database file.' required='TRUE'/>" + GetCONNInfo("sqlite", "", false, false) + 
						"<input name=table desc='Table (or view) from where to delete the record.' required=true/>" + 						 						
						"<input name=new:* desc='The record attributes that will be used for the update.' required=true/>" + 						 						
						"<input name='timeout' desc='Timeout, in seconds, for the operation to complete. Zero (0) means no timeout. This attribute defaults to 60.' required='false' default='60' />" + 						 						
						"<input name=map:* desc='Optional column mappings. You must use this attribute if column names in the table are different from the ones that you provided.' default=''/>" + 												
						"<input name=rec:* desc='The record attributes that will be used for searching.' default=''/>" + 												
						NewTypeInput("String,Integer,Double,Blob", "String") + 
						NamespaceDeclaration("sqlite","SqliteOps","") + 
						OutputDeclaration("sqlite","affectedrows","The number of rows updated.") + 
						OutputDeclaration("sqlite","table","The table affected by the update.");
                        
			return i+"</rsb:info>";
		}
		
		/// <summary>
		/// Implements the following standard RSBOperation:
		/// 	exec
		/// </summary>
		/// <param name="context">Context for the current request.</param>
		public void Exec(RSBContext context)
		{			
			// get file url
			String dbUrl = GetSqliteDbUrl(context);
            // The value 4 is passed to both database classes and also to GetRecType below; only
            // the native flag decides which class is built.
            SqliteDatabase sc = IsUseNative() ? (SqliteDatabase)new SqliteNativeDbCrud(4) : new SqliteDbCrud(4);
			sc.SetCredentials(GetProvider(context),dbUrl,GetUser(context),GetPassword(context));
			// The timeout and column map are set before the record and the update, so they are in
			// place when UpdateRows builds and runs the statement.
			sc.SetCommandTimeout(GetTimeout(context));
			sc.SetColumnNameMap(GetMap(context));
			// Search values and their types go in as the record; the new values come separately in
			// UpdateRows, each with its own type lookup.
			sc.SetRecordAndTypes(GetRecord(context),GetRecType(4,context));
			sc.UpdateRows(context,GetTable(context),GetNewRecord(context),GetNewType(0,context));
		}
	}
}
