/*
 * Lists table descriptors of kind Table over a CacheConnection, optionally narrowed by a table
 * name. Exec loads settings, initializes and fetches through the cached schema lookup. It
 * disconnects in a finally block and then pushes each returned item as an output row.
 */
using System;

namespace App.Metadata {
  public class AdoGetTables : MelmeTro.RSBOperation {
    public string Info()
    {
      string info = "<rsb:info " +
      			"desc='Gets the table descriptors. Uses the internal cache if applicable.'>" +
		  		"<ns prefix='ado' name='http://www.melmetro.com/ns?AdoOps/'/>" +
      		  "<input name='" + CacheConnection.ConnectionObjectKey + "' desc='The connection string used to initialize a connection.' req='true'/>" +
      	   	  "<input name='sysresults' desc='Should the listing be as exactly as it is from sys_tables scripts?' value='TRUE, FALSE' def='TRUE'/>" +
      	   	  "<input name='tablename' desc='The tablename used to narrow the results.'/>" +

	  "<output name='*:*' desc='The table descriptors.'/></rsb:info>";

	  return info;
	}

	public void Exec(MelmeTro.RSBContext context) {
      CacheConnection connection = new CacheConnection();
      ItemList<MelmeTro.RSBItem> tables = null;

      bool sysResults;

      try {
        connection.LoadSettingsFile(context.GetInput(CacheConnection.ConnectionObjectKey));

        connection.Initialize();
        sysResults = MelmeTro.DortaRo.GetAsBool(context.GetInput("sysresults"));
        
        // The tablename input may be absent; it is passed through as the narrowing value, together
        // with the sysresults flag.
        tables = connection.GetTableSchemaWithCache(TableKind.Table, context.GetInput("tablename"), sysResults);
      }
      catch (Exception e) {
        // Failures before disconnect are rethrown as an RSBException tagged adoGetTables.
        throw new MelmeTro.RSBException("adoGetTables", "Unable to get table meta-data. Error: " + 
          ExceptionFormatter.uL(e));
      }
      finally {
        try {
          connection.Disconnect();
        }
        catch (Exception e) {
          throw new MelmeTro.RSBException("adoGetTables", e.Message);
        }
      }

      // Guards against a null result from the lookup.
      if (tables != null) {
        foreach (MelmeTro.RSBItem item in tables) {
          context.GetOutputItem().CopyFrom(item);
          
          context.PushItem();
        }
      }
    }
  }
}
