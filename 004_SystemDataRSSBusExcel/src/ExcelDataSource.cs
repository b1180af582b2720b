/*
 * Binds ASP.NET's SqlDataSource to the Excel provider, so the control gets its connections and
 * commands from ExcelProviderFactory instead of a configured provider name.
 */
using System.Data.Common;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace System.Data.RSSBus.Excel
{
	#region ExcelDataSource

	[
		DefaultProperty("Text"),
		ToolboxData("<{0}:ExcelDataSource runat=server></{0}:ExcelDataSource>"),
		]
	public class ExcelDataSource : SqlDataSource
	{
		/// <summary>
		/// Returning the shared factory means ProviderName never selects the provider.
		/// </summary>
		protected override DbProviderFactory GetDbProviderFactory()
		{
			return ExcelProviderFactory.Instance;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string ProviderName
		{
			get { return "System.Data.RSSBus.Excel"; }
			// Assigning the fixed provider name throws, so the property is kept out of designer
			// serialization.
			set { throw new InvalidOperationException("Cannot set ProviderName property"); }
		}
	}

	#endregion ExcelDataSource
}
