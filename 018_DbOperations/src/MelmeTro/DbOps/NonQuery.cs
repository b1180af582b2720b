/*
 * Defines an operation that runs the statement from the query input against a database and emits
 * one output item holding a success flag and the count returned by the executor. Info returns the
 * rsb:info markup describing its inputs and outputs.
 */
using System;

namespace MelmeTro.DbOps {
  public class NonQuery:SqlDbBase,RSBOperation {
    public String Info() {
      return "<rsb:info desc='Executes a query against the database.'>"+
	BuildAllConnectionInputs("db", "", true, true, true)+"<input name=query desc='The SQL query string.' required=true/><input name=enforceparameterizedquery desc='Enforce the parameterized verification for the SQL statement.' source='enforce_paramaterized_query_global' />"+
	BuildNsPrefixTag("db", "DbOps", "")+
	BuildWildcardOutputTag("db", "Output varies based upon the query.")+
	"</rsb:info>";
    }
    
    public void Exec(RSBContext ctx) {
      DbOperations.CrudExecutor dbc=new SqlDbCrud(8);
      dbc.SetConnection(GetProviderOrDriver(ctx),GetConnection(ctx),GetUser(ctx),GetPassword(ctx));
      // If ExecuteNonQuery throws, the exception propagates, so "Success" is only written after
      // the call returns.
      int nonqueryresult=dbc.ExecuteNonQuery(ctx, GetQuery(ctx));
      ctx.SetOutput("result","Success");
      // The integer count is turned into text by concatenating it with an empty string.
      ctx.SetOutput("rowseffected", nonqueryresult+"");
      ctx.PushItem();
    }

    internal static string[] SplitString<T0>(T0 text, char[] separators, System.StringSplitOptions options, int reserved1, int reserved2) where T0 : class
    {
      // A T0 that is not a string fails this cast with an InvalidCastException.
      return ((string)(object)text).Split(separators, options);
    }
  }
}
