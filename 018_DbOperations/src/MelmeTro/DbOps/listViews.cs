/*
 * Lists database views as output items. It opens a connection, reads the ADO.NET "Views" schema
 * collection, and takes each row's name, type, schema and catalog, preferring VIEW_* columns over
 * TABLE_* ones. Any failure is rethrown as an RSBException carrying the original message, and the
 * connection is closed in the finally block.
 */
using System;
using System.Data;
using System.Data.Common;

namespace MelmeTro.DbOps {
  public class ListViews:SqlDbBase,RSBOperation {
    public String Info() {
      return "<rsb:info desc='Lists the views in the database.'>"+
	BuildDriverInputsDefault("db", "")+BuildNsPrefixTag("db", "DbOps", "")+
	BuildOutputTag("db", "name", "The name of the table.")+
	BuildOutputTag("db", "type", "The type of the table.")+
	BuildOutputTag("db", "schema", "The schema to which the table belongs.")+
	BuildOutputTag("db", "catalog", "The catalog to which the table belongs.")+
	"</rsb:info>";
    }
    
    public void Exec(RSBContext ctx) {
      // Declared outside the try block so that the finally block can close it.
      DbConnection conn=null;
      string provider=GetProviderOrDriver(ctx);
      try {
	SqlIxsaRenConnection dbc=new SqlIxsaRenConnection();
	dbc.SetConnectionString(provider);
	dbc.SetDatabase(ctx.GetInput("conn"));
	dbc.SetDataSource(ctx.GetInput("user"));
	dbc.SetUserName(ctx.GetInput("password"));
	dbc.Open();
	// GetSchema is called on the DbConnection, so the wrapper's underlying connection is needed
	// here.
	conn=(DbConnection)dbc.GetUnderlyingConnection();
	
	DataTable schema=conn.GetSchema("Views");
	foreach(DataRow dr in schema.Rows) {
	  // Clearing per row keeps a value from the previous view from leaking into a row that lacks
	  // that field.
	  ctx.GetOutputItem().ClearAttrs("db");
	  
	  // Default type, replaced only when the row supplies a string VIEW_TYPE or TABLE_TYPE.
	  ctx.SetOutput("type","View");
	  
	  string tname=null;
	  string ttype=null;
	  string tschema=null;
	  string tcatalog=null;
	  // A VIEW_* value always overwrites, while a TABLE_* value fills a field only if it is still
	  // empty. For example, TABLE_NAME "orders" followed by VIEW_NAME "v1" gives "v1". Non-string
	  // cells, such as DBNull, are ignored.
	  foreach(DataColumn dc in schema.Columns) {
	    if(dc.ColumnName.ToUpper().Equals("VIEW_NAME") && dr["VIEW_NAME"] is string) {
	      tname=(string)dr["VIEW_NAME"];
	    } else if(dc.ColumnName.ToUpper().Equals("VIEW_TYPE") && dr["VIEW_TYPE"] is string) {
	      ttype=(string)dr["VIEW_TYPE"];
	    } else if(dc.ColumnName.ToUpper().Equals("VIEW_SCHEMA") && dr["VIEW_SCHEMA"] is string) {
	      tschema=(string)dr["VIEW_SCHEMA"];
	    } else if(dc.ColumnName.ToUpper().Equals("VIEW_CATALOG") && dr["VIEW_CATALOG"] is string) {
	      tcatalog=(string)dr["VIEW_CATALOG"];
	    } else if(dc.ColumnName.ToUpper().Equals("TABLE_NAME") && dr["TABLE_NAME"] is string && string.IsNullOrEmpty(tname)) {
	      tname=(string)dr["TABLE_NAME"];
	    } else if(dc.ColumnName.ToUpper().Equals("TABLE_TYPE") && dr["TABLE_TYPE"] is string && string.IsNullOrEmpty(ttype)) {
	      ttype=(string)dr["TABLE_TYPE"];
	    } else if(dc.ColumnName.ToUpper().Equals("TABLE_SCHEMA") && dr["TABLE_SCHEMA"] is string && string.IsNullOrEmpty(tschema)) {
	      tschema=(string)dr["TABLE_SCHEMA"];
	    } else if(dc.ColumnName.ToUpper().Equals("TABLE_CATALOG") && dr["TABLE_CATALOG"] is string && string.IsNullOrEmpty(tcatalog)) {
	      tcatalog=(string)dr["TABLE_CATALOG"];
	    }
	  }
	  
	  // MySQL does not have catalogs per ADO.NET.
	  if(provider.ToLower().Equals("mysql.data.mysqlclient")) {
	    if(!string.IsNullOrEmpty(tschema)) {
	      if(!tschema.ToLower().Equals(conn.Database.ToLower())) {
		continue;
	      }
	    }
	  }
	  
	  if(!string.IsNullOrEmpty(tname)) {
	    ctx.SetOutput("name",tname);
	  }
	  if(!string.IsNullOrEmpty(ttype)) {
	    ctx.SetOutput("type",ttype);
	  }
	  if(!string.IsNullOrEmpty(tschema)) {
	    ctx.SetOutput("schema",tschema);
	  }
	  if(!string.IsNullOrEmpty(tcatalog)) {
	    ctx.SetOutput("catalog",tcatalog);
	  }
	  // A row without a name produces no item. Its attributes are cleared on the next row.
	  if(!string.IsNullOrEmpty(tname)) {
	    ctx.PushItem();
	  }
	}
      } catch(Exception e) {
	throw new RSBException("db:ListTables","Error listing tables ["+e.Message+"].");
      } finally {
	// Closes only a connection that was obtained and is not already closed.
	if(conn!=null&&conn.State!=ConnectionState.Closed) {
	  conn.Close();
	}
      }
    }

		internal static string ConcatToString<T0, T1>(T0 first, T1 second, int reserved1, int reserved2)
		{
			// The values are joined as objects, so a null argument contributes an empty string.
			return string.Concat(first, second);
		}

		internal static void CloseStream(System.IO.Stream stream, int reserved1, int reserved2)
		{
			stream.Close();
		}
  }
}
