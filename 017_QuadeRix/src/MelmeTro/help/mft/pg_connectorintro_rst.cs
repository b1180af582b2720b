/*
 * Renders one static help page about connectors, ports, messages, routing and transactions as HTML
 * into the response of the current script request. Exec does the work. It asks ContextFactory for
 * a file accessor and may set a framing header through a response writer. It then writes one large
 * prebuilt HTML string followed by two marker strings, each through PrintElement.WriteOutput with
 * the same ScriptContext. GetRootKeyWord hands back the page object itself, and ExecRSB passes the
 * page and the context to HelpPageBase.ApplyContext. The class declares no fields, so its calls
 * share no state beyond what the base class and the context carry.
 */
namespace MelmeTro.help.mft{
    /// <summary>
    /// <b>Summary: </b>Provides an overview of MelmeTro Connect connectors and ports.
    /// </summary>
    internal sealed class pg_connectorintro_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {

		/// <summary>
		/// Passes three nulls and the string "*" to the HelpPageBase constructor and does nothing
		/// else. With no fields declared here, an instance holds only what those four base
		/// arguments set up, so changing them changes every page built from this type.
		/// </summary>
		public pg_connectorintro_rst() : base(null, null, null, "*") {

		}

		/// <param name="ctxi">Provides information about the context of the current
		/// request to MelmeTro Server.</param>
		protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
			// A fresh accessor is requested on every Exec call and kept only in this local, so
			// nothing from one request carries into the next. The null test below is what keeps
			// CreateResponse from being called on a missing accessor, which would throw a
			// NullReferenceException.
			QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
			// The header is set only when there is an accessor and Validity.Depth() returns at most 1. For
			// any other value the same body is written without it.
			if (accessor != null && ctxi.Format.Validity.Depth() <= 1) {
			// The writer lives only inside this branch and is used for one header. Because this
			// block runs before the first WriteOutput call, the header is set before any page
			// markup is produced.
			QuadeRix.IDirectoryWriter writer = accessor.CreateResponse();
			// X-Frame-Options with SAMEORIGIN is the standard HTTP header that tells browsers to
			// show this response inside a frame only when the framing page has the same origin.
			// When the branch is skipped, no such restriction is sent for this page.
			writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
			} // if
			// The whole page goes out as one string in a single call. It holds the stylesheet
			// links, the whlayout table with an empty left column sized by whsizer, the content
			// div with the Connectors and Ports headings and text, and then the script includes.
			// Paths such as ../lib/tree.css and img/ports.png are relative, so they resolve
			// against the page's own URL. Line endings mix \r\n and \r\r\n and are written exactly
			// as they appear, and the two false arguments go to PrintElement unchanged.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
				"\r\n" +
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
				"            <h1>Connectors and Ports</h1>\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<p>\r\r\n" +
				"<h2>Connectors</h2>\r\r\n" +
				"\r\n" +
				"Connectors come bundled with MelmeTro Connect and provide the ability to process messages.  Connectors are able to transport messages to outside destinations via transport protocols such as AS2 or OFTP.  Or they can transform messages from one format to another such as XML or EDIFACT.  Connectors are the building blocks for creating a process flow of data through MelmeTro Connect.\r\n" +
				"\r\n" +
				"<br /><center><img src=\"img/connectors.png\" height=190 width=481/></center>\r\n" +
				"\r\n" +
				"Connectors require specific settings in order to process messsages.  They can be configured to poll folders, servers, or databases for new files or messages to process.  Connectors can also have receive endpoints that listen for new incoming messages.  \r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>\r\r\n" +
				"<h2>Connector Types</h2>\r\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<h3>Transport</h3>\r\r\n" +
				"\r\n" +
				"These connectors link to outside systems to transport data to and from MelmeTro Connect.  Transport connectors usually contain a Send folder and a Receive folder where files are sent from and received to, respectively.  The connectors will monitor the send folder at a polling interval for files to send to the server.\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<h3>Transformation</h3>\r\r\n" +
				"\r\n" +
				"Transformation connectors can transform data from one format to another.  For example, an X12 port will process a file formatted in X12 to XML, and vice versa.  These ports will poll the send folder for files to process and place files that have been processed into the receive folder for that port.\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<h3>Document Generation</h3>\r\r\n" +
				"\r\n" +
				"Document generators are connectors that are able to generate documents based on data that they receive.  For example, an Excel port can generate an Excel document based on a template by reading the data from an XML file that is dropped into a folder it is listening to.\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>\r\r\n" +
				"<h2>Ports</h2>\r\r\n" +
				"\r\n" +
				"Ports are individually configurable instances of a particular connector.  Ports contain specific information about how to process an individual message meant for a specific recipient.  This information can include server connection information, XML schema information, or other settings that tell the port how to process messages that it receives.</p>\r\r\n" +
				"\r\r\n" +
				"<p>The image below describes the flow of data through various ports in MelmeTro Connect from a database to a recipient outside of your organization.\r\n" +
				"\r\n" +
				"<br /><center><img src=\"img/ports.png\" height=341 width=559/></center>\r\n" +
				"\r\n" +
				"Each port has a unique identifier that is used throughout MelmeTro Connect to identify that port.  All ports also contain automation settings which dictate how many times to retry processing a message. Ports log every message they process to a transaction log visible in the Status tab of the application.</p>\r\r\n" +
				"\r\r\n" +
				"<p>Ports also have unique characteristics and settings that are specific to that port, such as the send and receive folders for that port.  Each port has a set of events which are invoked when certain events occur, such as before and after sending a file.  These events are capable of executing many different tasks such as pushing the processed message to another port for further processing, sending an email notification, executing a batch file or shell script, or simply moving the file to another location on disk.  The events are built on a rich extensible scripting engine which allows flexibility to write custom operations for processing files.  \r\n" +
				"\r\n" +
				"\r\r\n" +
				"<h2>Messages</h2>\r\r\n" +
				"\r\n" +
				"Ports can create raw files or messages when processing files.  Message files are MIME-formatted files that contain metadata about the file as well as the file contents.  These message files are named by the Message Id generated by MelmeTro Connect with an extension .eml.  The metadata has information about which ports have processed the file, failures, and the data type, among other things.</p>\r\r\n" +
				"\r\r\n" +
				"<p>If you want to retain the metadata of a file throughout its life in MelmeTro Connect, set the output format for each port to generate message-formatted files.  However, if you want a port to generate files without the metadata information, set the output format for that port to be raw.\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<h2>Routing Messages/Files</h2>\r\r\n" +
				"\r\n" +
				"Messages can be routed from one port to the next or out of MelmeTro Connect altogether.  Transport ports such as AS2, OFTP, and SFTP can push messages to other systems such as trading partners or other servers.  However, if you want to push a message from one port to the next, MelmeTro Connect has events which allow this.</p>\r\r\n" +
				"\r\r\n" +
				"<p>When messages are pushed from one port to the next, metadata about the message is included in the message file that is routed to the next port.  This information is useful in tracking the history of which ports have processed the message.\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<h2>Transactions</h2>\r\r\n" +
				"\r\n" +
				"All messages that are processed by ports in MelmeTro Connect are logged to the transaction log.  This contains information of the status of each message and additional information about when the message was processed, errors that occurred, etc.\r\n" +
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
			// Written after the full page body, including the closing table and the script tags,
			// so in the output this marker follows everything above rather than coming before the
			// content it names.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			// Emitted straight after the begin marker with no call in between, so the two markers
			// sit next to each other at the very end of the response. Both use the same
			// PrintElement flags as the body.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        } // Exec

        /**
         * <b>Summary:   </b>Returns a reference to this object.
         * <br><b>Scope:     </b>public
         * @return A reference to the HelpPageBase object to which this method belongs.
         **/
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            // No lookup is involved: the page is its own root, so every call returns the very
            // instance it is called on.
            QuadeRix.HelpPageBase page = this;
            // The local only widens the static type to HelpPageBase; returning this directly would
            // give the same reference.
            return page;
        } // GetRootKeyWord

        /**
         * <b>Summary:   </b>Processes RSB code.
         * <br><b>Scope:     </b>public
         * @param ctxi Provides information about the context of the current request to MelmeTro
         * Server.
         **/
        public void ExecRSB(QuadeRix.ScriptContext
                ctxi){
            // Does not call Exec itself. The page and the caller's context go unchanged to the
            // static HelpPageBase.ApplyContext, and whatever processing follows is decided there.
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        } // ExecRSB

    } // pg_connectorintro_rst

}
