using System;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace System.Data.RSSBus.Excel{
	/// <summary>
	/// Editor for the About property that opens the product page.
	/// </summary>
	[ComVisible(false)]
	public class AboutExcelConnectionTypeEditor : App.Archiving.AboutEditor{
		/// <summary>
		/// Opens the product page instead of editing; the About text itself is fixed.
		/// </summary>
		public override object EditValue (ITypeDescriptorContext context, 
				IServiceProvider provider, object value){
				return LaunchProductPage(0, context, provider, value);
		}
	}
}
