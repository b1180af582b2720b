/*
 * Lists a table's or view's columns: Exec opens a connection, reads column metadata through
 * InformationSchema for the given table and provider, and pushes one output item per column
 * carrying its name, type, size and key flag.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;
using MelmeTro;
using DbOperations;

namespace MelmeTro.DbOps
{
	public class ListColumns : SqlDbBase, RSBOperation
	{
		public string Info()
		{
			string info = "<rsb:info desc='Lists the columns of a table or view.'>" +
			BuildAllConnectionInputs("db", "", true, true, true) + 
			"<input name=table desc='Table (or view) to delete the record from.' required=true/>" +
			BuildNsPrefixTag("db", "DbOps", "") +
            BuildOutputTag("db", "columnname", "The name of the column.") +
            BuildOutputTag("db", "datatype", "The data type of the column.") +
			"</rsb:info>";
			return info;
		}

		public void Exec(RSBContext ctx)
		{
			IDbConnection conn = null;
		
			try
			{
				SqlIxsaRenConnection dbConn = new SqlIxsaRenConnection();

				dbConn.SetConnectionString(GetProviderOrDriver(ctx));
				dbConn.SetDatabase(ctx.GetInput("conn"));
				dbConn.SetDataSource(ctx.GetInput("user"));
				dbConn.SetUserName(ctx.GetInput("password"));
				dbConn.Open();

				// The underlying connection is kept in conn so the finally block can close it even
				// when the schema read fails.
				conn = (IDbConnection) dbConn.GetUnderlyingConnection();

				string table = ctx.GetInput("table");

				InformationSchema schema = new InformationSchema();
				foreach(InformationSchema.Column col in schema.GetColumns(conn, table, ctx.GetInput("provider")))
				{
					// Each column starts from an item with its db attributes cleared, so values
					// set for the previous column are not carried into the next pushed item.
					ctx.GetOutputItem().ClearAttrs("db");
					ctx.SetOutput("columnname", col.Name);
					ctx.SetOutput("datatype", col.Type);
					ctx.SetOutput("columnsize", col.Length);
					ctx.SetOutput("iskey", col.IsKey);

					// newrow.
					ctx.PushItem(col.Name, 
						"Column " +  
						col.Name +  
						" is of type " +  
						col.Type +  
						".");
				}
			}
			catch(Exception e)
			{
				// Any failure, including one while opening the connection, is rethrown as an
				// RSBException whose message embeds the full text of the original exception.
				throw new RSBException("db:ListColumns", "Error listing columns [" + e.ToString() + "].");
			}
			finally
			{
				if(conn != null && conn.State != ConnectionState.Closed)
					conn.Close();
			}
		}
	}
}
