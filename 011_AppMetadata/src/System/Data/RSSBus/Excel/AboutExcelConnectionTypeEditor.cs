/*
 * A property editor that opens the product page through ProductInfoEditor with license format 0
 * and returns that method's text as the new value.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using App.Metadata;
using System.Runtime.InteropServices;

namespace System.Data.RSSBus.Excel
{
[ComVisible(false)]
class AboutExcelConnectionTypeEditor : ProductInfoEditor
{
  public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
  {
    return OpenProductPage(0, context, provider, value);
  }
}
}
