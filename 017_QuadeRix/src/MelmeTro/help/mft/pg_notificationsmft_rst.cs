/*
 * Serves a fixed help page on notification settings: email alerts through an SMTP server, and on
 * Windows, writing errors to the Application Event Log. Exec may set the SAMEORIGIN frame header,
 * then writes one HTML block and two marker strings to the same ScriptContext. GetRootKeyWord
 * returns the page itself, and ExecRSB passes the page and the context to
 * HelpPageBase.ApplyContext.
 */
using System.Web;
using QuadeRix;

namespace MelmeTro.help.mft
{
	// MelmeTro.help.mft.pg_notificationsmft_rst
	internal sealed class pg_notificationsmft_rst : HelpPageBase, IKeywordResolver
	{
	
		/// <summary>
		/// Passes three nulls and "*" to the base constructor, the same arguments the other help
		/// pages here use.
		/// </summary>
		public pg_notificationsmft_rst() : base(null, null, null, "*") {}
	
		protected internal override void Exec( ScriptContext ctxi)
		{
			// A null wrapper skips the header without error, and Depth() is never evaluated then.
			// A wrapper with a Depth() of 3 also skips the header.
			IFileAccessor vx=ContextFactory.CreateWrapper();
			// The frame header is sent only when a wrapper exists and Validity.Depth() returns 1 or less.
			if ((vx != null && ctxi.Format.Validity.Depth() <= 1))
			{
				// Asked for only when the header is going to be set. The object is not kept after
				// SetHeader.
				IDirectoryWriter vv=vx.CreateResponse();
				vv.SetHeader( "X-Frame-Options", "SAMEORIGIN");
			}
			// Writes the full page in one call. Inside the literal, \" produces a plain quote, so
			// readers see the checkbox label "Write error messages to the Windows Application
			// Event Log" in quotes, exactly as written here.
			PrintElement.WriteOutput(new PrintElement("\r\n" +
				"\r\n" +
				"<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
				"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
				"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
				"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n" +
				"\r\n" +
				"<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n" +
				"  <tr id=\"whcontent\"> \r\n" +
				"        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
				"      <div id='whsizer' style='width:280px;'>\r\n" +
				"            \r\n" +
				"      </div>\r\n" +
				"    </td>\r\n" +
				"        \r\n" +
				"    <td > \r\n" +
				"      <div id=whiframe>        \r\n" +
				"                <div id=\"wrapper\">\r\n" +
				"          <div id=\"content\">\r\n" +
				"            <h1> Notifications</h1>\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<p>To configure notifications, click Profile->Advanced.\r\n" +
				"You can receive notifications about the application by email. If you are using the Windows edition, you can log any error messages to the Windows Application Event log.\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>\r\r\n" +
				"<h2>Email</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>\r\n" +
				"To configure settings and authentication for the SMTP outgoing mail server, specify the From, To, and Subject settings. You will also need to specify the authentication and security properties for the SMTP server.\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>\r\r\n" +
				"<h2>Application Event Log</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>\r\n" +
				"The Windows edition of the application can write errors to the system's Application Event Log. You can turn on this setting\r\n" +
				"by selecting the checkbox \"Write error messages to the Windows Application Event Log\".\r\n" +
				" \r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"</p>\r\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"              </p>\r\n" +
				"              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
				"            </div>\r\n" +
				"          </div>\r\n" +
				"                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
				"      </div>\r\n" +
				"    </td>\r\n" +
				"  </tr></table>\r\n" +
				"\r\n" +
				"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
				"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
				"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
				"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
				"<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n" +
				"  \r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n", false, false), ctxi);
			// Written after the main block, so these markers end up behind the closing script
			// tags.
			PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
		}
	
		public HelpPageBase GetRootKeyWord()
		{
			return this;
		}
	
		/// <summary>
		/// Does nothing itself beyond handing this page and the context to
		/// HelpPageBase.ApplyContext.
		/// </summary>
		public void ExecRSB( ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
	} // End of pg_notificationsmft_rst
}
