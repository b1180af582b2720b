/*
 * Lists the columns of one table on a database port, emitting one output item per column. Exec
 * defers entirely to the base class. Run builds a request item from the port connection's settings
 * and the Table input, and passes it to the DbOps ListColumns feed. It then copies each returned
 * row's db: attributes into outputs.
 */
using System;
using System.ComponentModel;
using System.Xml.XPath;

using MelmeTro;
using QuadeRix;
using MelmeTro.DbOps;


namespace MelmeTro.DatabaseOps
{
 public class ListColumns: DatabasePortOperation, RSBOperation 
  {


    #region RSBOperation Members

    public override String Info()
    {
      return "<rsb:info desc='Lists the columns of a table or view.'>" +
"    <input name='PortId'      desc='Port ID' required='true'/>" +
"    <input name='Table'       desc='Table (or view) to delete the record from.' required='true'/>" +
"    <output name='Columnname' desc='The name of the column.'  required='true'/>" +
"    <output name='Datatype'   desc='The data type of the column.' />" +
"    <output name='ColumnSize'       desc='The size of the column.' />" +
"    <output name='IsKey'        desc='Whether the column is key or not.' />" +
"</rsb:info>";
    }
    public override void Exec(RSBContext ctx)
    {
      base.Exec(ctx);      
    }


    protected internal override void Run()
    {

    
      // Every setting travels as a named attribute on this one item, which is the only argument
      // handed to the feed operation.
      object item = Context.CreateItem ();
      (item as RSBItem).SetAttr ("provider" , connection.GetConnectionKind ());
      (item as RSBItem).SetAttr ("conn" , connection.GetDefaultLocation ());
      (item as RSBItem).SetAttr ("user" , connection.GetUserName ());
      (item as RSBItem).SetAttr ("password" , connection.GetSendFolder ());
      (item as RSBItem).SetAttr ("Table" , Context.GetInput ("Table"));

      

       Array feed = Context.GetFeed (new MelmeTro.DbOps.ListColumns() , item as RSBItem) ;

      // A feed that is not an RSBItem array, or that is empty, produces no output items and raises
      // no error.
      if (feed is RSBItem[] && ((RSBItem[])feed).Length > 0)
        {
          foreach (RSBItem i in (RSBItem[])feed)
            {
              Context.SetOutput ("Columnname" , i.GetAttr ("db:columnname"));
              Context.SetOutput ("Datatype" , (i as RSBItem).GetAttr("db:datatype"));
              Context.SetOutput ("ColumnSize" , (i as RSBItem).GetAttr("db:columnsize"));
              Context.SetOutput ("IsKey" , i.GetAttr("db:iskey"));
              // Description, IsNullable and IsReadOnly are fixed values, set the same for every
              // column whatever the database row says.
              Context.SetOutput ("Description" , "This field is dynamic and maps to the SQL column with the same name."); 
              Context.SetOutput ("IsNullable" , "True");
              Context.SetOutput ("IsReadOnly" , "False");
              // Calling PushItem after each group of SetOutput calls emits one result item per
              // returned column.
              Context.PushItem ();
            }
        }
    }


    #endregion
  }
}
