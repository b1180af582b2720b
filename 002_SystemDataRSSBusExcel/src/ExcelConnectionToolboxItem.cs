/*
 * Toolbox entry that creates a connection component and then asks the user for its connection
 * string.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Data.Common;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Collections;

namespace System.Data.RSSBus.Excel
{
  [Serializable]
  [ToolboxItemFilter("System.Data.RSSBus.Excel.ExcelConnection", ToolboxItemFilterType.Allow)]
  [ToolboxItem(typeof(ExcelConnectionToolboxItem))]
  internal class ExcelConnectionToolboxItem : ToolboxItem
  {
    public ExcelConnectionToolboxItem() : base(typeof(ExcelConnection))
    {
    }

    public ExcelConnectionToolboxItem(Bitmap icon) : this()
    {
      this.Bitmap = icon;
    }

    /// <summary>
    /// Used when the toolbox item is deserialized: it rebuilds the item for the same component type
    /// and restores its stored state.
    /// </summary>
    private ExcelConnectionToolboxItem(SerializationInfo info, StreamingContext context) : base(typeof(ExcelConnection))
    {
      Deserialize(info, context);
    }

    protected override IComponent[] CreateComponentsCore(IDesignerHost host, IDictionary defaultValues)
    {
      ExcelConnectionStringEditor editor = new ExcelConnectionStringEditor(host);
      editor.ConnectionStringBuilder = new ExcelConnectionStringBuilder();

      // The base class creates the component before the editor is shown, so cancelling still
      // returns a connection, only without a connection string.
      IComponent[] comps = base.CreateComponentsCore(host, defaultValues);

      // The first created component is taken to be the connection, and its string comes from the
      // builder's ToString.
      if ((editor.ShowDialog() == DialogResult.OK))
        ((DbConnection)(ExcelConnection)comps[0]).ConnectionString = editor.ConnectionStringBuilder.ToString();

      return comps;
    }
  }
}
