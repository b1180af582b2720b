/*
 * Supplies the licensing, designer and transaction pieces around the spreadsheet ADO.NET
 * connection. On a runtime check, the license provider rebuilds a license from the key saved in
 * the license context and copies that key onto the connection. Otherwise it tries to fetch a
 * design-time key and saves it into the context. The property editor opens a product web page, and
 * the transaction maps Commit and Rollback onto connection callbacks.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing.Design;
using System.Text;
using System.Runtime.InteropServices;
using App.Metadata;

namespace App.Metadata
{
  sealed class ExcelLicenseProvider : LicenseProvider
  {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
    {
      int licfmt = 0;
      ExcelLicense vx = null;
      string skey;

      // Without a context there is nothing to read or save, so no license is granted.
      if(null==context) return null;

      if(context.UsageMode==LicenseUsageMode.Runtime)
      {
        skey = context.GetSavedLicenseKey(type, null);
        if (skey != null)
        {
          // The license is built from the key's bytes in the system default code page, followed by
          // a trailing NUL byte.
          vx = new ExcelLicense(System.Text.Encoding.Default.GetBytes(skey + "\0"));
		  // The licensed instance is cast to ExcelConnection so that the saved key can be copied
		  // onto its RuntimeLicenseKey.
		  System.Data.RSSBus.Excel.ExcelConnection conn = (System.Data.RSSBus.Excel.ExcelConnection)(instance);
	  	  conn.RuntimeLicenseKey = skey;
		}
        if (vx != null)
          return vx;
      }

      // vx is always null here, because a runtime check that found a saved key has already
      // returned.
      if (vx == null)
      {
        skey = null;
        try {
              // Any failure is swallowed, which leaves skey null, so nothing is saved into the
              // context.
              skey = LicenseKeys.GetDesignTimeKey(14, type, ref licfmt);
            } catch (Exception) { }
        if (skey!=null)
            context.SetSavedLicenseKey(type, skey);
      }
      return new ExcelLicense(null);
    }
  }

  [ComVisible(false)]
  class ProductInfoEditor : UITypeEditor
  {
    public object OpenProductPage(int licfmt, ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      int licType = 0;
      string estring = null;
      try
      {
          estring = LicenseKeys.GetSerialNumber(licfmt, null, ref licType, ref estring, false);
      }
      catch (Exception)
      { }
      // Maps licType 0 to 'A', 1 to 'B' and so on; if the serial lookup threw, licType stays 0 and
      // gives 'A'.
      char licType2 = (char)(65 + licType);
      string url = "http://www.RSSBus.example/about/?prod=RXN1A"
                    + "&code=" + licType2 + "&bld=5144&nodeid=" + NodeInfo.GetNodeId()
				    + "&sno=" + estring;

      System.Diagnostics.Process.Start(url);

      // The returned text becomes the edited property's new value.
      return "RSSBus ADO.NET Provider for Excel [Build 5144]";
    }
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
	  if((context==null)||(context.Instance==null))
		  return base.GetEditStyle(context);
      return UITypeEditorEditStyle.Modal;
    }
  }
}

namespace System.Data.RSSBus.Excel
{
  public class ExcelTransaction : DbTransaction
  {
    private ExcelConnection _connection;
    public ExcelTransaction(ExcelConnection connection)
    {
      _connection = connection;
    }
    public override IsolationLevel IsolationLevel
    {
      get { return IsolationLevel.ReadCommitted; }
    }
    public override void Commit()
    {
      // Commit calls OnOpening and Rollback calls OnClosing; both do nothing when the connection
      // is null.
      if (_connection != null)
        _connection.OnOpening();
    }
    public override void Rollback()
    {
      if (_connection != null)
        _connection.OnClosing();
    }
    protected override DbConnection DbConnection
    {
      get { return _connection; }
    }
    public new ExcelConnection Connection
    {
      get { return _connection; }
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (null != Connection)
        {
          // Disposing a transaction that still has a connection runs Rollback.
          Rollback();
        }
      }
    }
  }
}

namespace App.Metadata
{
  sealed class ExcelRowUpdatingEventArgs : System.Data.Common.RowUpdatingEventArgs
  {
    public ExcelRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) :
      base(row, command, statementType, tableMapping) { }
  }
  sealed class ExcelRowUpdatedEventArgs : System.Data.Common.RowUpdatedEventArgs
  {
    public ExcelRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) :
      base(row, command, statementType, tableMapping) { }
  }
}
