/*
 * Serves a fixed help page introducing OFTP and OFTP2 as push-based transfer protocols, along with
 * an optional push-and-pull mode. Exec applies the same wrapper-and-depth test as the other pages
 * before setting the frame header. It then writes the HTML block, followed by the BEGIN and END
 * markers. Besides the page logic, the class holds a nested PartnerRef holder and a static generic
 * helper that sets a multicast option's local address.
 */
using System.Web;
using QuadeRix;

namespace MelmeTro.help.mft
{
	// MelmeTro.help.mft.pg_oftpintro_rst
	internal sealed class pg_oftpintro_rst : HelpPageBase, IKeywordResolver
	{
		/// <summary>
		/// Holds one ProxyClient reference with no initializer, so Partner is null until it is
		/// assigned.
		/// </summary>
		internal sealed class PartnerRef {
			internal QuadeRix.ProxyClient Partner;
		}
	
		public pg_oftpintro_rst() : base(null, null, null, "*") {}
	
		protected internal override void Exec( ScriptContext ctxi)
		{
			// Either a null wrapper or a Depth() above 1 leads to the page being written without
			// the frame header.
			IFileAccessor vx=ContextFactory.CreateWrapper();
			// The header is added only when a wrapper exists and Validity.Depth() is at most 1.
			if ((vx != null && ctxi.Format.Validity.Depth() <= 1))
			{
				IDirectoryWriter vv=vx.CreateResponse();
				vv.SetHeader( "X-Frame-Options", "SAMEORIGIN");
			}
			// The body names Ports->Advanced->Other Settings->Connect To Receive as the setting
			// that adds a download check after upload. That path must change here too if the
			// screen is renamed.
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
				"            <h1> OFTP</h1>\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<p>OFTP is also a popular EDI protocol, particularly in the automotive industry. The latest version of OFTP, OFTP2, includes many of the same security features that AS2 includes, making it an ideal solution for transferring EDI documents with the same goals of confidentiality, authentication, and nonrepudiation. The OFTP2 protocol is managed by Odette (http://www.odette.org) and the OFTP2 Experts Group. </p>\r\r\n" +
				"\r\r\n" +
				"<p>Similar to AS2, by default, OFTP functions as a push-based protocol. When you have documents that you wish to send to your trading partner, you establish a connection to your partner's OFTP server to send documents to them, and when they have documents to transmit to you, they initiate a connection to your OFTP server.</p>\r\r\n" +
				"\r\r\n" +
				"<p>The OFTP port can also be configured as a push and pull-based connection. When this is done, after the OFTP has finished uploading files to your partners server, the port will check to see if there are any files waiting to be retrieved and download them. If you wish to connect in this way, set the <b>Ports->Advanced->Other Settings->Connect To Receive</b> setting to true.</p>\r\r\n" +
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
			// Follows the main block, so the markers appear after the scripts at the end of the
			// output.
			PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
		}
	
		/// <summary>
		/// Returns this instance as its own root keyword.
		/// </summary>
		public HelpPageBase GetRootKeyWord()
		{
			return this;
		}
	
		public void ExecRSB( ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
		/// <summary>
		/// Copies address into option.LocalAddress, which on a MulticastOption selects the local
		/// interface used for the multicast group membership. The generic constraints let any type
		/// meeting them be passed without a cast. A null option throws NullReferenceException at
		/// the assignment.
		/// </summary>
		internal static void BindLocalAddress<T0, T1>(T0 option, T1 address, int key1, int key2) where T0 : System.Net.Sockets.MulticastOption where T1 : System.Net.IPAddress { option.LocalAddress = address; }
	} // End of pg_oftpintro_rst
}
