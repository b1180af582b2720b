/*
 * Renders an error panel: Exec may set the same-origin framing header, runs config.rst in the
 * current context, then writes panel markup whose bracketed expressions show the error code and
 * description.
 */
using QuadeRix;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.Mail;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Management;		//Reference: System.Management.dll
using System.Windows.Forms;
using MelmeTro;


namespace MelmeTro.includes
{
	/// <summary>
	/// Summary description for error_rst.
	/// </summary>
	internal sealed class error_rst : HelpPageBase, IKeywordResolver
	{
		public error_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			// The header is set only with a non-null accessor and a Validity depth of at most 1,
			// the same test the tags page uses.
			bool hasWebContext = accessor != null && ctxi.Format.Validity.Depth() <= 1;

			if(hasWebContext)
				accessor.CreateResponse().SetHeader("X-Frame-Options","SAMEORIGIN");

			// Runs before the markup so anything config.rst places in the context is present
			// before values like app.companyshort are read below.
			IncludeHandler.ExecuteIncluded(new IncludeHandler("config.rst", null, I()), ctxi);
			// def supplies fallbacks: with no _code the heading reads "Error: Unknown", with no
			// _description the body reads "Unknown Error."; tolower lower-cases the company short
			// name in the support link.
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n<div class=\"panel panel-danger\">\r\n  <div class=\"panel-heading\">\r\n    <h3 class=\"panel-title\">Error: [_code | def('Unknown')]</h3>\r\n  </div>\r\n  <div class=\"panel-body\">\r\n    [_description | def('Unknown Error.')]<br/>\r\n    Contact <a href=\"mailto:support@[app.companyshort | tolower].com\">support@[app.companyshort | tolower].com</a> for help.\r\n  </div>\r\n</div>\r\n", false, false), ctxi);

		}

		// Interface
		public HelpPageBase GetRootKeyWord() { HelpPageBase s = this; return s; }
		public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
	}
}
