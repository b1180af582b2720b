/*
 * Renders a static help page on how an XML->EDIFACT port requests technical and functional CONTRL
 * acknowledgements, and how an EDIFACT->XML port routes returned acknowledgements back to it. Exec
 * gets a file accessor, may set a same-origin framing header, and then writes the HTML body and
 * two markers to the ScriptContext. GetRootKeyWord returns the page itself, and ExecRSB forwards
 * to HelpPageBase.ApplyContext. A static CopyFromPointer helper, separate from the page methods,
 * copies bytes from unmanaged memory into a managed array.
 */
namespace MelmeTro.help.mft{
    /// <summary>
    /// Describes how a message originator requests and processes EDIFACT acknowledgements.
    /// </summary>
    internal sealed class pg_edifactacksoriginator_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {

		/// <summary>
		/// Same base arguments as the other help pages, three nulls and "*", with no further setup.
		/// </summary>
		public pg_edifactacksoriginator_rst() : base(null, null, null, "*") {

		}

		/// <param name="ctxi">Provides information about the context of the current
		/// request to MelmeTro Server.</param>
		protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
			// The accessor stays in this local and is not stored, so each request starts without
			// one.
			QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
			// The header is set only when there is an accessor and Validity.Depth() returns at most 1.
			// Otherwise the body goes out without it.
			if (accessor != null && ctxi.Format.Validity.Depth() <= 1) {
			// The response writer is created only here and is used for a single header before any
			// body is written.
			QuadeRix.IDirectoryWriter writer = accessor.CreateResponse();
			// SAMEORIGIN restricts framing of this response to pages from the same origin.
			writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
			} // if
			// The body holds the Message Originator heading, the Requesting and Processing
			// Acknowledgements sections and the img/edifact-ack-receive.png sketch. The image path
			// is relative and resolves against this page's URL.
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
				"            <h1> Message Originator</h1>\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<p>\r\r\n" +
				"<h2>Requesting Acknowledgements</h2>\r\r\n" +
				"\r\n" +
				"\r\n" +
				"XML->EDIFACT ports can be configured so that both interchange and functional acknowledgements can be requested for a message. Select the \"Technical acknowledgement (CONTRL) expected\" and \"Functional acknowledgement (CONTRL) expected\" checkboxes in the Settings tab of the port to direct the port to maintain a Pending ACK status for the transmission until the appropriate acknowledgements have been returned and processed.\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p><br /><center><img src=\"img/edifact-ack-receive.png\" height=408 width=640/></center></p>\r\r\n" +
				"\r\r\n" +
				"<p>\r\n" +
				"The above sketch shows a complete message exchange from the standpoint of the message originator. An EDIFACT->XML port generates the document to be exchanged <b>(1)</b> and holds it in a Pending ACK state. The trading partner processes the transmission in their business logic and creates acknowledgements in accordance with the configured exchange parameters and the bidirectional agreement between parties <b>(2)</b>. When the acknowledgements are returned, they are parsed with and EDIFACT->XML port and routed to the original XML->EDIFACT port to resolve the status of the transfer <b>(3)</b>.\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>\r\n" +
				"\r\r\n" +
				"<h2>Processing Acknowledgements</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>When interchange and functional EDIFACT acknowledgements are received at an EDIFACT->XML port, the port can be configured to automatically route any detected acknowledgements to the XML->EDIFACT port that first generated the transmission: Select the XML->EDIFACT port in the Route ACKs to Port menu in the settings for the EDIFACT->XML port.</p>\r\r\n" +
				"\r\r\n" +
				"<p>The configured XML->EDIFACT port will then pair the acknowledgements to the original message and resolve the matching message. \r\n" +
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
			// Both markers follow the whole page body, scripts included.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			// Written immediately after the begin marker, so nothing falls between the two.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        } // Exec

        /**
         * <b>Summary:   </b>Returns a reference to this object.
         * <br><b>Scope:     </b>public
         * @return A reference to the HelpPageBase object to which this method belongs.
         **/
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            // Upcast only; no other object is created or looked up.
            QuadeRix.HelpPageBase page = this;
            // Each call returns this same page instance.
            return page;
        } // GetRootKeyWord

        /**
         * <b>Summary:   </b>Processes RSB code.
         * <br><b>Scope:     </b>public
         * @param ctxi Provides information about the context of the current request to MelmeTro
         * Server.
         **/
        public void ExecRSB(QuadeRix.ScriptContext
                ctxi) {
            // Passes the page and the unchanged context to ApplyContext and does not call Exec
            // itself.
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        } // ExecRSB


    	/// <summary>
    	/// Static and independent of any page instance. Example: for a 16-byte destination, a
    	/// destinationIndex of 8 leaves room for at most 8 bytes; Marshal.Copy throws rather than
    	/// copying part of the data when destinationIndex plus length runs past the end of
    	/// destination.
    	/// </summary>
    	internal static void CopyFromPointer(System.IntPtr source, byte[] destination, int destinationIndex, int length, int key1, int key2)
    	{
    		// Marshal.Copy checks only the managed array. The caller must make sure source points
    		// to at least length readable bytes, because the unmanaged side is not bounds-checked.
    		System.Runtime.InteropServices.Marshal.Copy(source, destination, destinationIndex, length);
    	}
    } // pg_edifactacksoriginator_rst

}
