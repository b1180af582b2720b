/*
 * Renders one static help page on installing the product beside, or in place of, an earlier
 * release. It follows the same steps as the import page: an optional X-Frame-Options header, the
 * full markup as one literal, then empty begin and end content markers. The file also holds a
 * small byte-buffer holder and BuildCertChain, a static helper that picks one of two
 * certificate-library calls from the XOR of two characters.
 */
namespace MelmeTro.help.mft {
    using System.Security;


    using QuadeRix;

        
/// <summary>
/// Built like the import page: the base constructor takes three nulls and "*", and no instance
/// state is kept between calls.
/// </summary>
internal sealed class pg_upgradeinstall_rst : HelpPageBase, IKeywordResolver{
    public pg_upgradeinstall_rst() : base(null, null, null, "*") {
        
    }
    
    /// <summary>
    /// Headers are handled before any body output, then the page literal, then the marker pair;
    /// this order must be kept.
    /// </summary>
    protected internal override void Exec(ScriptContext ctxi) {
        
// ----------------------------------------
// This resource contains RST content that is intended to be accessed by a web browser.

IFileAccessor resp = ContextFactory.CreateWrapper();
// The header is set only for a non-null wrapper and a Format.Validity depth of at most 1;
// otherwise only the body is written.
if (resp != null && ctxi.Format.Validity.Depth() <= 1) {
    IDirectoryWriter headers = resp.CreateResponse();
    
    // Clickjacking mitigation
    headers.SetHeader("X-Frame-Options","SAMEORIGIN");    

}

// The page's help text and layout sit in this single literal, and its ../lib/ and ../../ui/ paths
// depend on where the page is served from.
PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Installing MelmeTro Connect</h1>\r\n\r\n\r\n\r\n\r\r\n<p>\r\r\n<h2>Windows Users</h2>\r\r\n</p>\r\r\n\r\r\n<p>The Windows installation of MelmeTro Connect will target a different installation path than earlier versions of the product and listen on a different port, to ensure that both releases can be run side by side without conflicting with one another. Simply run the setup.exe and follow the prompts to install the application on the machine.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Java Users</h2>\r\r\n</p>\r\r\n\r\r\n<p>Like the previous versions of the AS2 Connector (and other releases in the \r\nConnector family), the application is provided as a distributable melmetro.war file. If you \r\ndistribute this .war to your Java server using the server's built-in deployment wizard, this \r\nwill replace your existing installation of the AS2 Connector in its entirety, including trading partner profiles.</p>\r\r\n\r\r\n<p>If you wish to perform an in-place upgrade of the AS2 Connector and still preserve your profile \r\nsettings between installations, you will need to create a copy of your previous installation's \r\ndata folder prior to deploying the new package. This data folder is located in the \r\n/WEB-INF/data/ folder under the existing Web application folder. Once you have copied this \r\nfolder into a new location, you can deploy MelmeTro Connect in place\r\nof the existing installation. When launching the application for the first time, no ports will \r\nbe configured, and you can use the Import Profiles button to specify the location where you \r\ncopied your data folder to restore your profiles.</p>\r\r\n\r\r\n<p>Alternatively, you can rename the melmetro.war provided with MelmeTro Connect to \r\ninstall this version of the application as a parallel application (for instance, naming the \r\napplication to \"solvitia.war\" will deploy the application to a Web application named \r\nsolvitia that will run in parallel to the pre-existing melmetro application). \r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);

// This marker and the end marker are written back to back, so the marked region is empty.
PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);


PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        
        
    }
    

    /// <summary>
    /// Returns this page, so the root keyword is this instance.
    /// </summary>
    public HelpPageBase GetRootKeyWord() {
        return this;
    }


    
    /// <summary>
    /// Delegates straight to HelpPageBase.ApplyContext with this page and the given context.
    /// </summary>
    public void ExecRSB(ScriptContext ctxi) {
        HelpPageBase.ApplyContext(this, ctxi);
    }

    /// <summary>
    /// Data and Length are separate fields with no check tying Length to Data.Length. The ushort
    /// caps Length at 65535, and a new holder starts with Data null and Length 0.
    /// </summary>
    internal sealed class BufferState {
        internal byte[] Data;
        internal ushort Length;
        internal BufferState() {
        }
    }
	/// <summary>
	/// The branch is chosen by mark XOR code: 58 gives the first simple chain of a chain context, 123
	/// the first element of a simple chain. Any other pair returns the handle unchanged.
	/// </summary>
	internal static nint BuildCertChain(nint handle, char mark, char code)
	{
		// Only the XOR of the two characters matters, so swapping mark and code picks the same
		// branch, and two equal characters give 0 and fall to the default. For example 'a' (97)
		// XOR '[' (91) is 58 and selects GetChain, while 'A' (65) XOR ':' (58) is 123 and selects
		// GetChainElem.
		switch (mark ^ code)
		{
			case 58:
				return nsoftware.Sys.Internal.Public.CertMgrLib.GetChain(handle);
			case 123:
				return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainElem(handle);
			default:
				// No certificate call is made here; the caller gets back exactly the handle it
				// passed in.
				return handle;
		}
	}
}

}
