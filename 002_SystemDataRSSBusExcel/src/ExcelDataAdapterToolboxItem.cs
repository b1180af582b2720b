/*
 * Toolbox entry that builds a data adapter with four commands, registers them in the design
 * container and runs the data adapter wizard on the new adapter. The commands come from the
 * provider factory and are hidden from design view. Each is named and added before the adapter
 * itself, so the wizard gets an adapter with all four commands set. The returned array holds the
 * adapter first, then each command it still has, in select, insert, update, delete order.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Collections;

namespace System.Data.RSSBus.Excel
{
  [Serializable]
  [ToolboxItem(typeof(ExcelDataAdapterToolboxItem))]
  [ToolboxItemFilter("System.Data.RSSBus.Excel.ExcelDataAdapter", ToolboxItemFilterType.Allow)]
  internal class ExcelDataAdapterToolboxItem : ToolboxItem
  {
    public ExcelDataAdapterToolboxItem() : base(typeof(ExcelDataAdapter))
    {
    }

    public ExcelDataAdapterToolboxItem(Bitmap icon)
      : this()
    {
      this.Bitmap = icon;
    }
    
    private ExcelDataAdapterToolboxItem(SerializationInfo info, StreamingContext context)
      : base(typeof(ExcelDataAdapter))
    {
      Deserialize(info, context);
    }

    protected override IComponent[] CreateComponentsCore(IDesignerHost host)
    {
      // May be null; the wizard is then shown without an owner window.
      IWin32Window parentWindowHandle = DesignUtil.GetParentWindowHandle(host);

      //
      // The following hacky code attempts to remove the need to explicitly reference the Microsoft.VisualStudio.Designer assembly.
      //
      Type vsDesignerBootstrappertype = DesignUtil.GetVSType("Microsoft.VSDesigner.VSDesignerPackage.VSDesignerBootStrap");

      // The returned service object is not used.
      host.GetService(vsDesignerBootstrappertype);

      IContainer container = host.Container;
      
      IDbDataAdapter da = new ExcelDataAdapter();
      if (da == null)
        return null;

      // check if we are able to support a design view
      if (!(da is IComponent))
        return null;

      ArrayList components = new ArrayList();

      DbProviderFactory factory = new ExcelProviderFactory();

      const string placeHolderName = "excel";

      // Each command is hidden from design view so only the adapter shows as a visible component,
      // yet it is still added to the container under a unique name.
      da.SelectCommand = (IDbCommand)factory.CreateCommand();
      if (da.SelectCommand is DbCommand)
        ((DbCommand)da.SelectCommand).DesignTimeVisible = false;
      container.Add((IComponent)da.SelectCommand, DesignUtil.UniqueCommandName(container, placeHolderName + "SelectCommand"));

      da.InsertCommand = (IDbCommand)factory.CreateCommand();
      if (da.InsertCommand is DbCommand)
        ((DbCommand)da.InsertCommand).DesignTimeVisible = false;
      container.Add((IComponent)da.InsertCommand, DesignUtil.UniqueCommandName(container, placeHolderName + "InsertCommand"));

      da.UpdateCommand = (IDbCommand)factory.CreateCommand();
      if (da.UpdateCommand is DbCommand)
        ((DbCommand)da.UpdateCommand).DesignTimeVisible = false;
      container.Add((IComponent)da.UpdateCommand, DesignUtil.UniqueCommandName(container, placeHolderName + "UpdateCommand"));

      da.DeleteCommand = (IDbCommand)factory.CreateCommand();
      if (da.DeleteCommand is DbCommand)
        ((DbCommand)da.DeleteCommand).DesignTimeVisible = false;
      container.Add((IComponent)da.DeleteCommand, DesignUtil.UniqueCommandName(container, placeHolderName + "DeleteCommand"));

      ITypeResolutionService typeRes = (ITypeResolutionService)host.GetService(typeof(ITypeResolutionService));
      // Asking the type resolution service to reference the adapter's assembly lets the host add
      // that reference. Without the service, this step is skipped.
      Assembly runtimeAssembly = da.GetType().Module.Assembly;

      if (typeRes != null)
      {
        typeRes.ReferenceAssembly(runtimeAssembly.GetName());
      }

      // Added without an explicit name, so the container chooses one.
      container.Add((IComponent)da);
      components.Add(da);

      Form dlg = DesignUtil.GetDataAdapterWizard(host, da);
      try
      {
        if (parentWindowHandle != null)
        {
          dlg.ShowDialog(parentWindowHandle);
        }
        else
        {
          dlg.ShowDialog();
        }
      } 
      finally 
      {
        // Disposed in finally so the wizard form is released even if ShowDialog throws.
        if (dlg != null) ((IDisposable)dlg).Dispose();
      }

      // add all designer components
      IComponent[] designerComponents = new IComponent[4]
                                          {
                                            (IComponent) da.SelectCommand,
                                            (IComponent) da.InsertCommand,
                                            (IComponent) da.UpdateCommand,
                                            (IComponent) da.DeleteCommand
                                          };

      // The commands are read after the wizard closes, so this reflects what the adapter holds
      // then, and null entries are skipped. For example, with all four set, the method returns
      // five components.
      foreach (IComponent component in designerComponents)
      {
        if (component != null)
        {
          components.Add(component);
        }
      }

      return (IComponent[])components.ToArray(typeof(IComponent));
    }
  }
}
