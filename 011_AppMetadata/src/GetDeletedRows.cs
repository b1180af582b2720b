/*
 * Runs the getdeleted query, records each returned row as a cache delete for the named table, then
 * writes the results as list output. The cache write sits between WriteCacheBegin and
 * WriteCacheEnd, which ends with true on success and false on failure.
 */
using System;

namespace App.Metadata {
  internal class GetDeletedRows {
    public static void Execute(AdoOperationBase operation, MelmeTro.RSBContext context, string connectionString)
    {
      CacheConnection connection = null;
      string table = "";
      System.Boolean opened = false;
      ResultSource results = null;
      System.Exception error = null;
      try
      {
        // With no connection string, the context supplies the connection and opened stays false,
        // so this method never closes it. Otherwise it creates its own connection, hands it to the
        // operation, opens it and later closes it.
        if (connectionString == null || connectionString.Length == 0)
        {
          connection = QueryHelper.OpenConnection(context);
        }
        else
        {
          connection = QueryHelper.CreateConnection(connectionString, context);
          operation.SetConnection(connection);
          connection.Open();
          opened = true;
        }

        ItemList<NamedValue> parameters = QueryHelper.GetParameters(context);

        results = QueryHelper.ExecuteQuery(connection, "getdeleted", parameters, 4);
        
		table = context.GetInput("param:table");
		
		// Closing brackets in the table name are doubled before the name is wrapped, e.g. a]b
		// becomes [a]]b].
		SchemaBuilder schema = new SchemaBuilder(CacheDefinition.f("GETDELETED FROM [" + table.Replace("]", "]]") + "]"), connection);
		
		connection.WriteCacheBegin(table, schema, false);

        while (results.CanEdit())
        {
          connection.WriteCacheDelete(table, ((ProviderBase)results));
        }
		
		connection.WriteCacheEnd(table, true);
		   
        QueryHelper.WriteListOutput(results, context);
      }
      catch (Exception e)
      {
        if (connection != null)
        {
          connection.WriteCacheEnd(table, false);
        }
        
        throw new MelmeTro.RSBException("getdeleted", e.Message);
      }
      finally
      {
        try
        {
          if (results != null)
          {
            results.Reset();
          }
        }
        catch (Exception e)
        {
          error = e;
        }

        try
        {
          if (opened && connection != null)
          {
            connection.CloseConnection();
          }
        }
        catch (Exception e)
        {
          error = e;
        }
      }

      // Cleanup errors are rethrown here only when the main body succeeded; if both cleanup steps
      // fail, the later error is the one reported.
      if (error != null)
      {
        throw new MelmeTro.RSBException("getdeleted", error.Message);
      }
    }
  }
}
