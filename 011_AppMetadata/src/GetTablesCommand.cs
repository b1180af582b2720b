/*
 * Lists tables, views or both over a CacheConnection. Each item's type attribute is set to table
 * or view before its attributes are copied to the output and one row is pushed per item. A
 * connection opened from an explicit connection string is closed in the finally block; one taken
 * from the context is not.
 */
using System;

namespace App.Metadata {
  internal class GetTablesCommand {
    public static void Execute(AdoOperationBase operation, MelmeTro.RSBContext context, string connectionString)
    {
      CacheConnection connection = null;
      System.Boolean opened = false;
      Exception error = null;

      try 
      {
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

        // Matching is exact and case-sensitive: TABLES, VIEWS or ALL. ALL emits tables first and
        // then views, and any other value emits nothing.
        string kind = context.GetInput("tableorview");

        if (kind.Equals("TABLES") || kind.Equals("ALL"))
        {
          ItemList<MelmeTro.RSBItem> tables = connection.GetTablesOnly(null);
          
          foreach (MelmeTro.RSBItem item in tables) 
          {
			item.SetAttr("type", "table");
			
            QueryHelper.CopyAttributes(item, context.GetOutputItem());
            
            context.PushItem();
          }
        }
        
        if (kind.Equals("VIEWS") || kind.Equals("ALL"))
        {
          ItemList<MelmeTro.RSBItem> views = connection.GetViews(null);

          foreach (MelmeTro.RSBItem item in views)
          {
			item.SetAttr("type", "view");
		  
            QueryHelper.CopyAttributes(item, context.GetOutputItem());
            
            context.PushItem();
          }
        }
      }
      catch (Exception e)
      {
        throw new MelmeTro.RSBException("gettables", e.Message);
      }
      finally 
      {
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

      // Close failures surface only when the listing itself succeeded.
      if (error != null)
      {
        throw new MelmeTro.RSBException("gettables", error.Message);
      }
    }
  }
}
