/*
 * Lists the tables of a database port, one output item per table name. Run builds a request item
 * from the port connection's settings, taking Schema from GetNullValue(). It runs the DbOps
 * ListTables feed and copies each returned row's db:name into TableName.
 */
using System;
using System.Xml.XPath;

using MelmeTro;
using QuadeRix;
using MelmeTro.DbOps;


namespace MelmeTro.DatabaseOps
{
 public class ListTables: DatabasePortOperation, RSBOperation 
  {


    #region RSBOperation Members

    public override String Info()
    {
      return "<rsb:info desc='Lists the tables in the database.'>" +
"    <input  name='PortId'  desc='Port ID' required='true'/>" +
"    <output name='TableName'    desc='The name of the table or view.' />" +
"</rsb:info>";
    }
    public override void Exec(RSBContext ctx)
    {
      base.Exec(ctx);
    }


    protected internal override void Run()
    {
      object item = Context.CreateItem ();
      (item as RSBItem).SetAttr ("provider" , connection.GetConnectionKind ());
      (item as RSBItem).SetAttr ("conn" , connection.GetDefaultLocation ());
      (item as RSBItem).SetAttr ("user" , connection.GetUserName ());
      (item as RSBItem).SetAttr ("password" , connection.GetSendFolder ());
      (item as RSBItem).SetAttr ("Schema" , connection.GetNullValue ());
      Array feed = Context.GetFeed (new MelmeTro.DbOps.ListTables() , item as RSBItem) ;
    
    // An empty or non-RSBItem feed yields no items rather than an error.
    if (feed is RSBItem[] && ((RSBItem[])feed).Length > 0)
        {
          foreach (RSBItem i in (RSBItem[])feed)
            {
              Context.SetOutput ("TableName" , (i as RSBItem).GetAttr ("db:name"));
              Context.PushItem ();
            }
        }
    }

    #endregion
  }
}
