/*
 * Clears the history table of a port's own database inside a transaction. LoadProvider is
 * overridden to do nothing. Run does nothing at all when the port database file does not exist.
 */
using System;
using System.Xml.XPath;

using MelmeTro;
using QuadeRix;
using MelmeTro.DbOps;


namespace MelmeTro.DatabaseOps
{
 public class ResetHistory: DatabasePortOperation, RSBOperation 
  {
     internal sealed class HistoryState {
         internal QuadeRix.TextBuffer2 Owner, Parent;
         internal QuadeRix.XmlStackWriter State;
         internal int Version;
     }

    #region RSBOperation Members

    public override String Info()
    {
      return @"<rsb:info desc='Reset the old query history.'><input name=PortId desc='Port ID' required=true /></rsb:info>";
    }
    public override void Exec(RSBContext ctx)
    {
      base.Exec(ctx);
    }

    protected internal override void LoadProvider()
    {
    }

    protected internal override void Run()
    {
      if (FileUtils.FileExists(connection.GetPortDatabasePath()))
        {
          object item = Context.CreateItem ();
          (item as RSBItem).SetAttr ("conn" , GetConnectionString ());
          (item as RSBItem).SetAttr ("provider"  , DbHelper.GetProviderName ());
          (item as RSBItem).SetAttr ("transactionid" , As2Connector.CreateMessageId ());
          // The action is set to rollback right after the transaction begins. If the DELETE
          // throws, the finally block's EndTransaction therefore receives rollback. Only after the
          // query returns is it switched to commit.
          Context.GetFeed (new BeginTransaction () , item as RSBItem);
          (item as RSBItem).SetAttr("transactionaction", "rollback");

          try
          {
            (item as RSBItem).SetAttr ("query"  ,  "DELETE FROM history");
            Context.GetFeed (new Query () , item as RSBItem);
            (item as RSBItem).SetAttr ("transactionaction", "commit");
          }
          finally
          {
            Context.GetFeed ( new EndTransaction() , item as RSBItem );
          }
        }
    }
#endregion
}
}
