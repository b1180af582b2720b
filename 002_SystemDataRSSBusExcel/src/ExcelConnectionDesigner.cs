/*
 * Adds a ConnectionString... verb to a connection component at design time. The editor dialog is
 * seeded with a builder parsed from the current connection string. Only when the user confirms
 * with OK is the builder's string written back through the property descriptor, so a cancelled
 * dialog leaves the connection unchanged.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Data.Common;
using System.Reflection;

namespace System.Data.RSSBus.Excel
{
  public class ExcelConnectionDesigner : ExcelBaseDesigner
  {
    protected override System.ComponentModel.Design.DesignerVerbCollection GetVerbs()
    {
      DesignerVerbCollection verbs = new DesignerVerbCollection();
      verbs.Add(new DesignerVerb("ConnectionString...", new EventHandler(this.OnConnectionString)));

      return verbs;
    }

    public void OnConnectionString(object sender, EventArgs e)
    {
      ExcelConnectionStringEditor dlg = new ExcelConnectionStringEditor(Component.Site);
      dlg.Site = Component.Site;
      ExcelConnectionStringBuilder builder = new ExcelConnectionStringBuilder();
      builder.ConnectionString = (Component as DbConnection).ConnectionString;
      dlg.ConnectionStringBuilder = builder;
      if (dlg.ShowDialog() == DialogResult.OK)
        TypeDescriptor.GetProperties(Component)["ConnectionString"].SetValue(Component, dlg.ConnectionStringBuilder.ConnectionString);
    }
  }
}
