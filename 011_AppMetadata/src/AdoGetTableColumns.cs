/*
 * Lists a table's column descriptors over a CacheConnection. Info returns the XML descriptor of
 * the operation's inputs and output. Exec loads connection settings from the context, initializes,
 * picks one of three column sources from the flags and disconnects, and only then pushes each
 * collected item to the context as an output row.
 */
namespace App.Metadata {
  public class AdoGetTableColumns : MelmeTro.RSBOperation {
    /// <summary>
    /// The connection input's name comes from CacheConnection.ConnectionObjectKey, so it stays in
    /// step with the key Exec reads.
    /// </summary>
    public string Info() {
      string info = "<rsb:info " +
      			"desc='Gets the column descriptor for the table specified. Uses the internal cache if applicable.'>" +
		  		"<ns prefix='ado' name='http://www.melmetro.com/ns?AdoOps/'/>" +
      		  "<input name='" + CacheConnection.ConnectionObjectKey + "' desc='The hashcode of the connection object to use.' req='true'/>" +
      	   	  "<input name=query:table desc='The table for which to list columns.' req='true'/>" +
      	   	  "<input name=sysresults desc='Should the listing be as exactly as it is from sys_tablecolumns scripts?' value='TRUE, FALSE' def='TRUE'/>" +
      	   	  "<input name=listpseudocolumns desc='Should be listing pseudo columns?' value='TRUE, FALSE' def='FALSE'/>" +

	  "<output name='*:*' desc='The data from sys_tablecolumns.'/></rsb:info>";

	  return info;
	}
  
	public void Exec(MelmeTro.RSBContext context) {
      CacheConnection connection = new CacheConnection();
      ItemList<MelmeTro.RSBItem> columns = null;

      bool listPseudoColumns;
      string sysResults;

      try {
        connection.LoadSettingsFile(context.GetInput(CacheConnection.ConnectionObjectKey));

        connection.Initialize();
        
        // The pseudo-column flag wins: when it is true, sysresults is never read.
        listPseudoColumns = MelmeTro.DortaRo.GetAsBool(context.GetInput("listpseudocolumns"));
        
        if (listPseudoColumns) {
          columns = connection.GetPseudoOrTableColumns(context.GetInput("query:table"));
        } else {
          sysResults = context.GetInput("sysresults");
        
          // A true result selects mode 1 in GetColumnsByMode and a false result selects mode 0.
          if (MelmeTro.DortaRo.GetAsBool(sysResults)) {
            columns = connection.GetColumnsByMode(context.GetInput("query:table"), 1);
          } else {
            columns = connection.GetColumnsByMode(context.GetInput("query:table"), 0);
          }
        }
      }
      catch (System.Exception e) {
        // Any failure in loading, initializing or lookup is rethrown as an RSBException tagged
        // adoGetTableColumns.
        throw new MelmeTro.RSBException("adoGetTableColumns", 
          "Unable to get table columns. " + ExceptionFormatter.uf(e));
      }
      finally {
        try {
          // This runs on success and failure alike, so rows are pushed only after Disconnect.
          connection.Disconnect();
        }
        catch (System.Exception e) {
          throw new MelmeTro.RSBException("adoGetTableColumns", e.Message);
        }
      }

      if (columns != null) {
        foreach (MelmeTro.RSBItem item in columns) {
          context.GetOutputItem().CopyFrom(item);
          
          context.PushItem();
        }
      }
    }
  }
}
