/*
 * Serves a fixed help page on using more than one local profile, where a partner can override the
 * local AS2 identifier, the certificate, or both. Exec sets the frame header when the wrapper test
 * passes, then writes one HTML block and the BEGIN and END markers to the given ScriptContext. A
 * nested PageInfo type groups a reader, a stream wrapper and a title.
 */
using System.Web;
using QuadeRix;

namespace MelmeTro.help.mft
{
	// MelmeTro.help.mft.pg_multiprofile_rst
	internal sealed class pg_multiprofile_rst : HelpPageBase, IKeywordResolver
	{
		/// <summary>
		/// Plain holder with three internal fields and no constructor logic. None of the fields has
		/// an initializer, so a new instance starts with Source, Target and Title all null.
		/// </summary>
		internal sealed class PageInfo {
			internal QuadeRix.IReader Source;
			internal QuadeRix.StreamWrapper Target;
			internal string Title;
		}
	
		public pg_multiprofile_rst() : base(null, null, null, "*") {}
	
		protected internal override void Exec( ScriptContext ctxi)
		{
			// If this returns null, the && below stops before Depth() is evaluated, and the page
			// is still written without the header.
			IFileAccessor vx=ContextFactory.CreateWrapper();
			// The header is added only when a wrapper exists and Validity.Depth() is at most 1.
			if ((vx != null && ctxi.Format.Validity.Depth() <= 1))
			{
				// The response object is requested only on the header path and is used for this
				// single SetHeader call.
				IDirectoryWriter vv=vx.CreateResponse();
				vv.SetHeader( "X-Frame-Options", "SAMEORIGIN");
			}
			// Single write holding the complete page, with relative asset paths that resolve from
			// the page's URL. The text sends readers to Partners->Advanced->Alternate Local
			// Profile and Profile->Settings, so renaming those screens means editing this literal.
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
				"            <h1> Multiple Local Profiles</h1>\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<p>MelmeTro Connect is designed by default to support a single local profile and multiple trading partner profiles so you can easily configure trading partner relationships with multiple trading partners using the same local settings for each partner. </p>\r\r\n" +
				"\r\r\n" +
				"<p>If you wish to use more than one local profile in MelmeTro Connect, you can do so by specifying a different profile to use on a per-partner basis. In the <b>Partners->Advanced->Alternate Local Profile</b> section of the application, you can specify an alternate AS2 Identifier, certificate, or both to use against this particular trading partner. </p>\r\r\n" +
				"\r\r\n" +
				"<p><i>NOTE:</i> Any value set here overrides the value set in the <b>Profile->Settings</b> section of the application. Because of the way MelmeTro Connect manages profiles on disk, you should not set an alternate <i>Local AS2 Identifier</i> that contains the same value as the <i>AS2 Identifier</i> from the profile section of the application (as there is no alternate profile in this case). </p>\r\r\n" +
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
			// Comes after the main block, so both markers follow the script tags at the end of the
			// output.
			PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
		}
	
		/// <summary>
		/// Returns this same instance, so the page resolves as its own root keyword.
		/// </summary>
		public HelpPageBase GetRootKeyWord()
		{
			return this;
		}
	
		public void ExecRSB( ScriptContext ctxi)
		{
			// Hands this page and the context to the shared base-class routine, with no output of
			// its own.
			HelpPageBase.ApplyContext(this, ctxi);
		}
	} // End of pg_multiprofile_rst
}
