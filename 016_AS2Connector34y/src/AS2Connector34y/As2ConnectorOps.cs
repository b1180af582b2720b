/*
 * Sends database requests (query, begin transaction and end transaction) through the context's
 * call mechanism and gathers the returned rows. Each public method builds an input item with
 * BaseQuery. PerformQueryRequest then rewrites SQLite connection strings and calls the
 * "db"-prefixed operation, with an ItemCollector receiving each result item. Transaction calls do
 * nothing unless the provider is System.Data.SQLite and its factory can be resolved, and that
 * check is cached in static fields shared by all calls.
 */
using System;

using MelmeTro;

using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Forms;

namespace AS2Connector34y
{
  public class SqliteQueryBuilder
  {
    /// <summary>
    /// Mode 0 leaves the enforceparameterizedquery attribute unset.
    /// </summary>
    public static RSBItem[] ExecuteQuery(RSBContext context, String provider, String conn, String query, String transactionId, RSBItem param)
    {
      return ExecuteQueryWithMode(context, provider, conn, query, transactionId, param, 0);
    }

    public static RSBItem[] ExecuteQueryWithMode(RSBContext context, string provider, string conn, string query, string transactionId, RSBItem param, int enforceParameterizedQuery)
    {
      string functionName = "Query";

      RSBItem input = context.CreateItem();
      BaseQuery(input, provider, conn, transactionId, param, enforceParameterizedQuery);

      input.SetAttr("query", query);

      return PerformQueryRequest(context, functionName, input, context.CreateItem(), context.CreateItem()) as RSBItem[];
    }

    /// <summary>
    /// Returns null without making any call when the provider is null, is not SQLite (compared
    /// case-insensitively), or the SQLite factory cannot be resolved. A null provider is not
    /// defaulted here the way BaseQuery defaults a blank one.
    /// </summary>
    public static RSBItem[] BeginTransaction(RSBContext context, String provider, String conn, String transactionId)
    {
      RSBItem[] retValue = null;
      if (provider != null && String.Equals(provider.ToLower(), "System.Data.SQLite".ToLower()) && IsSQLitePluginExists())
      {
        string functionName = "BeginTransaction";

        RSBItem input = context.CreateItem();
        BaseQuery(input, provider, conn, transactionId, null, 2);
        retValue = PerformQueryRequest(context, functionName, input, context.CreateItem(), context.CreateItem());
      }
      return retValue;
    }

    public static RSBItem[] EndTransaction(RSBContext context, String provider, String conn, String transactionId, Boolean transactionAction)
    {
      RSBItem[] retValue = null;
      if (provider != null && String.Equals(provider.ToLower(), "System.Data.SQLite".ToLower()) && IsSQLitePluginExists())
      {
        string functionName = "EndTransaction";

        RSBItem input = context.CreateItem();
        BaseQuery(input, provider, conn, transactionId, null, 2);

        // True commits and false rolls back the transaction named by transactionId.
        if (transactionAction == true)
        {
          input.SetAttr("transactionaction", "commit");
        }
        else
        {
          input.SetAttr("transactionaction", "rollback");
        }

        retValue = PerformQueryRequest(context, functionName, input, context.CreateItem(), context.CreateItem());
      }
      return retValue;
    }

    /// <summary>
    /// Fills the request attributes shared by all operations. Database, username and password are
    /// always sent blank, and a blank provider becomes System.Data.SQLite.
    /// </summary>
    private static void BaseQuery(RSBItem input, string provider, string conn, string transactionId, RSBItem param, int enforceParameterizedQuery)
    {
      if (FileHelper.IsBlank(provider))
        provider = "System.Data.SQLite";

      input.SetAttr("provider", provider);
      input.SetAttr("database", "");
      input.SetAttr("conn", conn);
      input.SetAttr("username", "");
      input.SetAttr("password", "");
      input.SetAttr("transactionid", transactionId);

      if (param != null)
      {
        // Parameters are copied as index-aligned paramname/paramvalue pairs, counted by the
        // paramname entries.
        int iMax = param.GetAttrCount("paramname");
        for (int i = 0; i < iMax; i++)
        {
          input.SetAttr("paramname", param.GetAttr("paramname", i), i);
          input.SetAttr("paramvalue", param.GetAttr("paramvalue", i), i);
        }
      }

      // 1 sets the flag to true and 2 sets it to false; any other value, such as the 0 used by
      // ExecuteQuery, sends no flag.
      if (enforceParameterizedQuery == 1)
      {
        input.SetAttr("enforceparameterizedquery", "true");
      }
      else if (enforceParameterizedQuery == 2)
      {
        input.SetAttr("enforceparameterizedquery", "false");
      }
    }

    /// <summary>
    /// The operation name is "db" plus functionName, e.g. "dbQuery". Fired items land in the
    /// ItemCollector, whose list is returned, while output and error are passed in as fresh items.
    /// </summary>
    private static RSBItem[] PerformQueryRequest(RSBContext context, string functionName, RSBItem input, RSBItem output, RSBItem error)
    {
      string epi = "db";
      input.SetAttr("conn", CustomizeConnectionString(input.GetAttr("provider"), input.GetAttr("conn")));
      ItemCollector qc = new ItemCollector(context, epi);
      context.Call(epi + functionName, input, qc, output, error);
      return (qc as ItemCollector).GetItems() as RSBItem[];
    }

    /// <summary>
    /// For SQLite the whole string is lowercased, then missing settings are appended, so "Data
    /// Source=A.db" becomes "data source=a.db;synchronous=normal;;journal mode=WAL;". Lowercasing
    /// first lets the Contains checks match any casing. Other providers and null strings pass
    /// through unchanged.
    /// </summary>
    private static string CustomizeConnectionString(string provider, string conn)
    {
      if (String.Equals("System.Data.SQLite", provider, StringComparison.CurrentCultureIgnoreCase) && conn != null)
      {
        conn = conn.ToLower();
        if (IsSQLitePluginExists())
        {
          if (!conn.Contains("synchronous="))
          {
            conn += ";synchronous=normal;";
          }

          if (!conn.Contains("journal mode="))
          {
            conn += ";journal mode=WAL;";
          }
        }
      }
      return conn;
    }

    /// <summary>
    /// Resolves the System.Data.SQLite provider factory once. A null factory or any exception marks
    /// it missing, and the answer is reused for every later call.
    /// </summary>
    private static bool IsSQLitePluginExists()
    {
      if (blnSQLitePluginChecked)
      {
        return isSQLitePluginExists;
      }
      try
      {
        System.Data.Common.DbProviderFactory s = System.Data.Common.DbProviderFactories.GetFactory("System.Data.SQLite");
        if (s == null)
        {
          isSQLitePluginExists = false;
        }
      }
      catch
      {
        isSQLitePluginExists = false;
      }
      blnSQLitePluginChecked = true;
      return isSQLitePluginExists;
    }

    private static bool blnSQLitePluginChecked = false;
    /// <summary>
    /// Starts true, so a successful lookup needs no assignment.
    /// </summary>
    private static bool isSQLitePluginExists = true;
  }

  /// <summary>
  /// Callback that turns each fired item into a new item holding only the attributes under the
  /// given prefix, and keeps these items in arrival order.
  /// </summary>
  internal sealed class ItemCollector : RSBCallback
  {
    private RecordList items;
    private string pluginInstance;
    private RSBContext context;

    public ItemCollector(RSBContext c, String epi)
    {
      items = new RecordList();
      pluginInstance = null;
      context = c;
      pluginInstance = epi;
    }

    public void FireItem(RSBItem item)
    {
      RSBItem it = context.CreateItem();
      String[] ary = item.ListAttrs(pluginInstance + ":*");
      for (int i = 0; ary != null && i < ary.Length; i++)
      {
        String name = ary[i];
        // Only the text after the first colon is kept, so "db:id" is stored as "id".
        if (name.IndexOf(":") >= 0)
          name = StringUtil.SubstringFrom(name, name.IndexOf(":") + 1);
        it.SetAttr(name, item.GetAttr(ary[i]));
      }
      // A non-blank transactionid is copied as is, without a prefix.
      if (!FileHelper.IsBlank(item.GetAttr("transactionid")))
      {
        (it as RSBItem).SetAttr("transactionid", item.GetAttr("transactionid"));
      }
      items.Add(it);
    }

    public RSBItem[] GetItems()
    {
      RSBItem[] ret = new RSBItem[items.GetSize()];
      for (int i = 0; i < ret.Length; i++)
      {
        ret[i] = items.ReadElement(i) as RSBItem;
      }
      return ret;
    }
  }
}
