/*
 * Design-time type editor whose LaunchProductPage reads license data for a product code and builds
 * a URL from an edition letter, build number, node id and serial text. It opens that URL with
 * Process.Start and returns the fixed about string. GetEditStyle asks for a modal editor only when
 * a real component instance is being edited.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace App.Archiving
{
    [ComVisible(false)]
    public class AboutEditor : System.Drawing.Design.UITypeEditor
    {
        public object LaunchProductPage(int productCode, ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            int serial = 0;
            string comment = null;

            try { comment = LicenseHelper.GetLicenseInfo(productCode, null, ref serial, ref comment, false); } catch (System.Exception) { }
            // Maps serial onto a capital letter: 0 gives 'A', 2 gives 'C'.
            char edition = (char)(65 + serial);

            string url = "http://www.rssbus.example/about/?prod=RXN1A&code=" + edition + "&bld=5144&nodeid=" + BuildInfo.GetNodeId() + "&sno=" + comment;
            Process.Start(url);

            return "RSSBus ADO.NET Provider for Excel [Build 5144]";
        }

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context == null || context.Instance == null)
                return base.GetEditStyle(context);
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }
    }
}
