/*
 * Fetches each feed input, loads each feed's items into a SQL table named after the feed, runs the
 * caller's query and emits one output item per result row. GetFeeds produces FeedState objects.
 * SaveItemToDB turns them into tables, either on a named database kept in the session's
 * GlobalItems or on a fresh in-memory one. Exec streams the rows out under sanitized attribute
 * names and removes an in-memory connection when it ends.
 */
using System;
using System.Text;
using System.Web;
using System.Security.Cryptography.X509Certificates;

using MelmeTro;
using MelmeTro.BeldeVio;
using EltaFen;

namespace MelmeTro.FeedOps
{
  public class Sql : FeedOp, RSBOperation
  {
    /// <summary>
    /// Maps each assigned table alias to the FeedState that took it, so aliases stay unique within
    /// one instance.
    /// </summary>
    private ArgumentTable aliasCache = new ArgumentTable();
    /// <summary>
    /// Set only when an in-memory database is opened; named databases stay in the session for later
    /// calls.
    /// </summary>
    private bool needClose = false;

    public string Info()
    {
      String feedParamsUsed = FeedOp.HTTP_INFO_LIST + FeedOp.PROXY_INFO + FeedOp.NO_LOCAL + FeedOp.PARALLEL_SWITCH;
      string info = 

        "<rsb:info desc='Gets one or more feeds and allows querying their data using SQL.'>" +
        "<ns prefix='feed' name='http://www.rssbus.com/ns?BeldeVio/v2/'/>" +
        "<input name='sql' desc='The SQL query. Use double-quotes, square brackets, or grave accents to quote identifiers that contain special characters. e.g. \"rsb:name\", [rsb:name] or `rsb:name`.' required='true'/>" +
        "<input name='feed#' desc='The urls of the feeds o which the SQL query should be executed.'/>" +
        "<input name='feedalias#' desc='The table name to be given to a feed. If none is provided, the operation name or the domain name will be used.'/>" +
        "<input name='database' desc='The name of the database in which the feeds should be stored. This parameter can be used to keep the feed results around for more than one call.'/>" +
        "<input name='separator' desc='The separator to be used separate the values of multi-valued attributes.' default=','/>" +
        feedParamsUsed + //feedParamsUsed include http, proxy, no local and parallel settings
        "<output name='*:*' desc='Attributes from the feeds specified.'/>" +
        "</rsb:info>";
      
      return info;
    }

    /// <summary>
    /// Feeds are fetched before the try, so a fetch failure skips the cleanup below. An empty sql
    /// input still loads the tables, then returns without output.
    /// </summary>
    public void Exec(RSBContext ctx)
    {
      this.ctx = ctx;

      ItemList items = GetFeeds();
      Database conn=null;
      try 
      {
        conn = SaveItemToDB(items);

        String query = ctx.GetInput("sql");
        if (String.IsNullOrEmpty(query)) return;

        conn.Execute(query);
        conn.StoreResults();
        // Each result row becomes one pushed item; null column values are left out of that item
        // instead of being output as empty.
        while (conn.StoreNextResult()) 
        {
          int fields = conn.FieldCount();
          for (int i = 0; i < fields; i++) 
          {
            String val = conn.GetString(i);
            if (val == null) continue;
            ctx.SetOutput(GetSafeAttrName(conn.Fields(i)),val);
          }
          ctx.PushItem();
        }
      } 
      catch (RSBException rsbex) 
      {
        // Re-raised under the feed:sql code with the original message and inner exception; other
        // exception types pass through unchanged.
        throw new RSBException("feed:sql", rsbex.Message, rsbex.InnerException);
      } 
      finally 
      {
        if (needClose) DatabaseHelper.RemoveConnection(conn);
      }
    }     
    
    /// <summary>
    /// Keeps letters, digits, '-', '_', ':' and '#' and turns each run of other characters into one
    /// '_'. For "a _b" the space adds '_' and the literal '_' follows, so the final Replace turns
    /// "a__b" into "a_b". Null or empty input comes back as is.
    /// </summary>
    private static String GetSafeAttrName(String attr) 
    {
      if (attr == null || attr.Length == 0) return attr;
      StringBuilder ret = new StringBuilder();
      char last = '.';
      for (int i=0;i<attr.Length;i++) 
      {
        char ch = attr[i];
        if (Char.IsLetterOrDigit(ch) || ch.Equals('-') || ch.Equals('_') || ch.Equals(':') || ch.Equals('#')) 
        {
          last = ch; 
          ret.Append(ch);
        } 
        else 
        {
          if (last != '_') 
          {
            ret.Append('_'); 
            last = '_';
          }
        }
      }
      return ret.Replace("__","_").ToString();
    }
    
    private Database SaveItemToDB(ItemList feeds)
    {
      string database = ctx.GetInput("database");

      // set the default separator character to ","
      string separator = ctx.GetInput("separator");
      if (separator == null || separator.Length == 0) separator = ",";

      Database conn = null;
      if (database != null && database.Length > 0) 
      {
        database = database.ToLower();
        BusContext rssbus = ((OperationContext)ctx).GetSession();
        // Reuses the connection already stored under the lowercased name, or else opens one, and
        // stores it either way so later calls naming the same database share its tables.
        conn = rssbus.GlobalItems.ContainsKey(database)?(Database)rssbus.GlobalItems[database]:DatabaseHelper.GetDBConnection(database);
        rssbus.GlobalItems.Set(database,conn);
      } else 
      {
        conn = DatabaseHelper.GetDBConnection(":memory:");
        needClose = true;
      }

      DatabaseHelper.LoadCodec(conn);

      for (int feedIndex=0;feedIndex<feeds.Size();feedIndex++) 
      {
        FeedState feed = (FeedState)feeds.Get(feedIndex);
        string table = feed.FeedAlias;
        // The alias's old table is dropped first, so a feed with no items leaves no table behind.
        if (DatabaseHelper.TableExists(conn, table)) DatabaseHelper.DropTable(conn, table);
        if (feed.FeedItem.Size() <= 0) continue;
        // Columns come from the first item only, after its duplicate keys are expanded.
        ObjectList columns = ResponseCacheWriter.ExpandDuplicateKeys(GetIntItem((RSBItem)feed.FeedItem.Get(0)), false);  
        DatabaseHelper.CreateTableOnParams(conn, columns, table);

        string insertSql = DatabaseHelper.GetInsertTableStatement(table, columns);
        // The insert statement runs once here. Then each item's values are written to the
        // connection, with multi-valued attributes joined by the separator, before
        // ExecuteStatement.
        conn.Execute(insertSql);
        for (int i=0;i<feed.FeedItem.Size();i++)
        {
          ResponseCacheWriter.WriteJoinedValues(conn, GetIntItem((RSBItem)feed.FeedItem.Get(i)), columns, separator);
          conn.ExecuteStatement();
        }
      }

      return conn;
    }

    /// <summary>
    /// Unwraps an RSBItem to its underlying FeedData; null stays null.
    /// </summary>
    private static FeedData GetIntItem(RSBItem item)
    {
      return (item==null?null:((RssBusItem)item).GetItem()); 
    }

    /// <summary>
    /// Builds one FeedState per feed index with that index's credentials and alias. It runs the
    /// nolocal check before any request and returns the FeedState list, not the URL list.
    /// </summary>
    private ItemList GetFeeds()
    {
      bool isParallel = ListFormatters.TryGetBool(ctx.GetInput("parallel"));
    
      int len = ctx.GetInputCount("feed");

      ItemList retVal = new ItemList();	//A list of feed urls
      ItemList asyncCalls = new ItemList();	//Feeds that need to be called

      for(int f = 0; f < len; f++) 
	  {
        FeedState sqlState = new FeedState();
        sqlState.Feed = ctx.GetInput("feed", f);
        sqlState.ContextUsed = sqlState.OriginalContext = ctx;
        sqlState.UserName = ctx.GetInput("user", f);
        sqlState.Password = ctx.GetInput("password", f);
        sqlState.AuthType = ctx.GetInput("auth", f);
        sqlState.FeedAlias = ctx.GetInput("feedalias", f);

        if (sqlState.FeedAlias == null || sqlState.FeedAlias.Length == 0) SetFeedAlias(sqlState);

        asyncCalls.Add(sqlState);   //Add to the list of feeds to be called
        retVal.Add(sqlState.Feed);  //Collect a list of feed urls
      }

      if (retVal.Size() > 0 && ListFormatters.TryGetBool(ctx.GetInput("nolocal")))
        CheckLocalAccess((String[])retVal.ToArray(typeof(string)));

	  //Call the Feeds
      if (asyncCalls.Size() > 0) 
      {
        // Feeds 1 onward are queued or run here; feed 0 always runs on this thread afterwards, so
        // in sequential mode it is fetched last.
        for(int a = 1; a < asyncCalls.Size(); a++)
		{
		  if (isParallel)
		    CallAsync((FeedState)asyncCalls.Get(a)); //Call async
		  else
			((FeedState)asyncCalls.Get(a)).Invoke(); //Call sync
		}
		
		//Call the first SYNC and mark it done
		FeedState first = (FeedState)asyncCalls.Get(0);
        first.Invoke();
		// WaitForAll includes this state, so its event must be set after the direct call or the
		// parallel wait would not end.
		first.DoneEvent.Set();
		
		//Wait for remaining ASYNC
		if (isParallel) 
          WaitForAll((FeedState[])asyncCalls.ToArray(typeof(FeedState)));
      } 

      return asyncCalls;
    }

    private void SetFeedAlias(FeedState sqlState)
    {
      String url = sqlState.Feed;
      if (url == null || url.Length == 0)
        throw new RSBException("rsb:url_check", "The URL was null or empty.");
        
      //Strip QueryString
      int songoku = url.IndexOf('?');
      int goku = url.IndexOf('#');
      int vegeta = (goku != -1 && goku < songoku) ? goku : songoku;
      String ret = url.ToLower();
      
      if (vegeta != -1)       ret = ret.Substring(0, vegeta);
      
      String alias = null;
      if (ret.StartsWith("://")) 
      {
        Uri urlParser = new Uri(url, UriKind.Absolute);
        String[] hostParts = urlParser.Host.Split(new Char[1]{'.'});
        if (hostParts.Length <= 0) 
          alias = urlParser.Host;
        else if (hostParts.Length == 1) 
          alias = hostParts[0];
        else if (hostParts.Length == 2) 
          alias = hostParts[0];
        else 
          alias = hostParts[hostParts.Length - 2];
      } 
      else if (ret.EndsWith(".rsb") || ret.EndsWith(".rst") || ret.EndsWith(".rsd") || ret.EndsWith(".torratia")) 
      {
        int temp = Math.Max(ret.LastIndexOf('\\'), ret.LastIndexOf('/')) + 1;
        // Drops the directory and the last four characters: for c:\feeds\news.rsd, temp points
        // just after the last backslash and the alias is "news".
        alias = ret.Substring(temp, ret.Length - 4 - temp);
      }
      else alias = ret;

      // On a clash, the earlier holder of the bare alias gets a 1 suffix and the new feed takes
      // the first free number from 2. Two feeds aliased news become news1 and news2, and a third
      // becomes news3.
      if (aliasCache.ContainsKey(alias)) 
      {
        FeedState old = (FeedState)aliasCache.Get(alias);
        if (alias.Equals(old.FeedAlias)) old.FeedAlias = old.FeedAlias + "1";
        int count = 2;
        String newAliasStr;
        do {
          newAliasStr = alias + (count++);
        } while (aliasCache.ContainsKey(newAliasStr));
        alias = newAliasStr;
      }
      aliasCache.Add(alias, sqlState);
      sqlState.FeedAlias = alias;
    }
  }
}
