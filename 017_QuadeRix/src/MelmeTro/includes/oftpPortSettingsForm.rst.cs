/*
 * Renders the settings form for one OFTP port as HTML, writing fixed markup in pieces and filling
 * three drop-down lists from script calls in between. Exec writes each literal chunk in order.
 * Between chunks it calls certificates.rsd twice and ports.rsd once, and each call gets a callback
 * that writes one option element from the current output item. Each chunk ends inside a select
 * element and the next chunk closes it, so the order of writes and calls in Exec cannot change
 * without breaking the markup. The three callback delegates are held in static fields and created
 * on first use, so all page instances share them.
 */
using QuadeRix;

namespace MelmeTro.includes
{
	internal sealed class oftpPortSettingsForm_rst : HelpPageBase, IKeywordResolver
	{
		/// <summary>The synchronization context of this thread (a window's), or null.</summary>
		internal static object FindSyncContext(int check1, int check2)
		{
			// The two int parameters play no part in the result; the value comes straight from
			// SynchronizationContext.Current on the calling thread.
			return System.Threading.SynchronizationContext.Current;
		}

		/// <summary>
		/// Callback for the encryption certificate list. It is created on the first run of Exec and
		/// reused on every later run. It wraps a static method, so it holds no page instance.
		/// </summary>
		private static ItemCallback idx;

		/// <summary>
		/// Callback for the SSL server certificate list, created lazily the same way as idx.
		/// </summary>
		private static ItemCallback idy;

		/// <summary>
		/// Callback for the routing partner list, created lazily the same way as idx.
		/// </summary>
		private static ItemCallback idz;

		/// <summary>
		/// The base class receives three nulls and "*"; this class adds no other setup.
		/// </summary>
		public oftpPortSettingsForm_rst() : base(null, null, null, "*")
		{
		}

		/// <summary>
		/// Writes the whole form to ctxi by alternating PrintElement output with the keyword calls.
		/// The markup is split so that each list-filling call runs while its select element is open
		/// in the output. Moving a call or splitting a chunk differently would put the options
		/// outside their select.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi)
		{
			// The wrapper may be null, and that case is handled by the check below, so no header
			// is set.
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			// Assigned only inside the branch below and not read after it.
			IDirectoryWriter response;
			// The frame header is written only when a wrapper exists and ctxi.Format.Validity.Depth() is at
			// most 1. In every other case the page is emitted without it.
			bool skipHeader = accessor == null || ctxi.Format.Validity.Depth() > 1;
			if (!skipHeader)
			{
				response = accessor.CreateResponse();
				// X-Frame-Options SAMEORIGIN is the standard HTTP header that lets browsers show
				// this response in a frame only when the framing page has the same origin.
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// The first chunk opens the form and writes the host settings and the connection
			// settings. It ends inside the still-open certificate select, just after its blank
			// option, so the options written by the next call land inside that select. The
			// bracketed expressions such as [port.ssid | htmlencode] are written as part of the
			// literal text. The remoteAddress block gets its class from the length of
			// port.routingpartner. The script at the end of the page toggles the same hidden
			// class.
			PrintElement.WriteOutput(new PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"oftpPortSettings\" name=\"oftpPortSettings\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was saved.\">\r\n  \r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"settingsPortId\" value=\"[page.currentportid]\"/>\r\n  \r\n  <h4 class=\"page-header\">Host Configuration</h4>\r\n\r\n  [SaveChanges()]\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"portid\" class=\"col-sm-3 control-label\">Port Id:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control rsb-form-nosubmit\" id=\"portid\" placeholder=\"Port ID\" value=\"[port.portid | htmlencode]\" readonly/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"ssid\" class=\"col-sm-3 control-label\">Identifier:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"ssid\" id=\"ssid\" placeholder=\"Identifier\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The local SSID code.\" value=\"[port.ssid | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"password\" class=\"col-sm-3 control-label\">Password:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"password\" class=\"form-control\" name=\"password\" id=\"password\" placeholder=\"Password\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The local password.\" data-rule-maxlength=\"8\" value=\"[port.password | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"version\" class=\"col-sm-3 control-label\">Version:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"version\" id=\"version\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"\">\r\n        <option value=\"1.2\" [port.version | equals('1.2', 'selected')]>1.2</option>\r\n        <option value=\"1.3\" [port.version | equals('1.3', 'selected')]>1.3</option>\r\n        <option value=\"1.4\" [port.version | equals('1.4', 'selected')]>1.4</option>\r\n        <option value=\"2.0\" [port.version | equals('2.0', 'selected')]>2.0</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"[port.routingpartner | getlength | greaterthan('0', 'hidden', '')]\" id=\"remoteAddress\">\r\n    <div class=\"form-group\">\r\n      <label for=\"remotehost\" class=\"col-sm-3 control-label\">Remote Host:</label>\r\n      <div class=\"col-sm-4\">\r\n        <input type=\"text\" class=\"form-control\" name=\"remotehost\" id=\"remotehost\" placeholder=\"Remote Host\" value=\"[port.remotehost | htmlencode]\"/>\r\n      </div>\r\n    </div>\r\n\r\n    <div class=\"form-group\">\r\n      <label for=\"port\" class=\"col-sm-3 control-label\">Port:</label>\r\n      <div class=\"col-sm-2\">\r\n        <input type=\"text\" class=\"form-control\" name=\"port\" id=\"port\" placeholder=\"Port\" value=\"[port.port | htmlencode]\" required/>\r\n      </div>\r\n    </div>\r\n\r\n    <div class=\"form-group\">\r\n      <div class=\"col-sm-12 \">\r\n        <div class=\"checkbox\">\r\n          <label>\r\n            <input type=\"checkbox\" name=\"usessl\" id=\"usessl\" value=\"true\" data-uncheckvalue=\"false\" [port.usessl | tolower | equals('true', 'checked')]/> Use SSL\\TLS\r\n          </label>\r\n        </div>\r\n      </div>\r\n    </div>\r\n\r\n    <div class=\"form-group\">\r\n      <div class=\"col-sm-12 \">\r\n        <div class=\"checkbox\">\r\n          <label data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The secure authentication consists of encrypting and decrypting data sent to and from the server, and verifying that this occurred successfully. Secure authentication may be performed in plaintext or SSL mode, and both a signing and encryption certificate must be specified to perform secure authentication.\">\r\n            <input type=\"checkbox\" name=\"secureauthentication\" id=\"secureauthentication\" value=\"true\" data-uncheckvalue=\"false\" [port.secureauthentication | tolower | equals('true', 'checked')]/> Secure Odette Authentication\r\n          </label>\r\n        </div>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\"><span data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"These connection settings are only available in version 2.0 and above of the OFTP protocol.\">Connection Info</span></h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"virtualfileformat\" class=\"col-sm-3 control-label\">Virtual File Format:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"virtualfileformat\" id=\"virtualfileformat\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"If Virtual File Security or Compression are enabled for this partner, the Virtual File Format will automatically become Unstructured during transaction.\">\r\n        <option value=\"Unstructured\" [port.virtualfileformat | tolower | equals('unstructured', 'selected')]>Unstructured</option>\r\n        <option value=\"Text\" [port.virtualfileformat | tolower | equals('text', 'selected')]>Text</option>\r\n        <option value=\"Fixed\" [port.virtualfileformat | tolower | equals('fixed', 'selected')]>Fixed</option>\r\n        <option value=\"Variable\" [port.virtualfileformat | tolower | equals('variable', 'selected')]>Variable</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"url\" class=\"col-sm-3 control-label\">Virtual File Security:</label>\r\n    <div class=\"col-sm-8\">\r\n      <div class=\"checkbox checkbox-inline col-sm-4\">\r\n        <label>\r\n          <input type=\"checkbox\" name=\"usesign\" id=\"usesign\" value=\"true\" data-uncheckvalue=\"false\" [port.usesign | tolower | equals(\"true\", \"checked\", \"\")]>Sign Outgoing Data\r\n        </label>\r\n      </div>\r\n      <div class=\"checkbox checkbox-inline col-sm-4\">\r\n        <label>\r\n          <input type=\"checkbox\" name=\"useencrypt\" id=\"useencrypt\" value=\"true\" data-uncheckvalue=\"false\" [port.useencrypt | tolower | equals(\"true\", \"checked\", \"\")]>Encrypt Outgoing Data\r\n        </label>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"url\" class=\"col-sm-3 control-label\">Compression:</label>\r\n    <div class=\"col-sm-4\">\r\n      <div class=\"checkbox checkbox-inline\">\r\n        <label>\r\n          <input type=\"checkbox\" name=\"usecompression\" id=\"usecompression\" value=\"true\" data-uncheckvalue=\"false\" [port.usecompression  | tolower | equals(\"true\", \"checked\", \"\")]>Compress Outgoing Data\r\n        </label>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <div class=\"col-sm-12 \">\r\n      <div class=\"checkbox\">\r\n        <label data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"When sending a file to a trading partner, set this to true if the file receipt should be signed by the server. When this receipt is received by the application, it will be verified during processing.\">\r\n          <input type=\"checkbox\" name=\"requestsignedreceipt\" id=\"requestsignedreceipt\" value=\"true\" data-uncheckvalue=\"false\" [port.requestsignedreceipt | tolower | equals('true', 'checked')]/> Request Signed Receipts\r\n        </label>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <div class=\"col-sm-12 \">\r\n      <div class=\"checkbox\"  data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"\">\r\n        <label>\r\n          <input type=\"checkbox\" name=\"overwritelocal\" id=\"overwritelocal\" value=\"true\" data-uncheckvalue=\"false\" [port.overwritelocal | tolower | equals('true', 'checked')]/> Overwrite Local Files\r\n        </label>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\"><span data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Certificates are required to verify signatures, encrypt send communications. Your trading partner might choose to use different certificates for different purposes, or the same certificate for everything. These certificates are only used by version 2.0 of the OFTP specification.\">Trading Partner Certificates</span></h4>\r\n\r\n  <div class=\"alert alert-dismissible fade in hidden\" id=\"certificatesubject\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"certificate\" class=\"col-sm-3 control-label\">Encryption Certificate:</label>\r\n    <div class=\"col-sm-4\">\r\n      <select class=\"form-control\" name=\"certificate\" id=\"certificate\" placeholder=\"Encryption Certificate\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"This certificate will be used for all security options except SSL. If your trading partner requires multiple certificates for various security options, those can be configured in the Advanced tab for this trading partner.\" onchange=\"javascript:rsb.connect.checkCertSelection($(this));\" certificate='{}' subject-container=\"certificatesubject\">\r\n        <option value=\"\" [port.certificate | equals('', 'selected', '')]></option>", false, false), ctxi);
			// Sets input.category just before calling certificates.rsd, whose second argument
			// names "input" as the item passed to the call.
			SetTag.Execute(new SetTag(null, "input.category", "Public", null, null), ctxi);
			// Creates the delegate on the first run only. Later runs reuse the instance already
			// stored in the static field.
			if (idx == null)
			{
				idx = new ItemCallback(WriteCertificateOption);
			}
			// Calls certificates.rsd with the output item named "out1" and with idx as the
			// callback. WriteCertificateOption reads out1.name, so this name and the one in the
			// callback must stay the same.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("../api/certificates.rsd", "input", "out1", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, idx, null, null, null), ctxi);
			// Closes the certificate select by adding an "Upload Certificate" option after the
			// listed certificates. It then opens the sslcertificate select and writes its fixed
			// blank and "*" options. The certificates added by the next call follow those two
			// options.
			PrintElement.WriteOutput(new PrintElement("\r\n        <option value=\"rsb:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Certificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"alert alert-dismissible fade in hidden\" id=\"sslcertificatesubject\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"sslcertificate\" class=\"col-sm-3 control-label\">SSL Server Certificate:</label>\r\n    <div class=\"col-sm-4\">\r\n      <select class=\"form-control\" name=\"sslcertificate\" id=\"sslcertificate\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"SSL Server Certificate\" data-content=\"This field is optional, and only needs to be set if your trading partner has an SSL URL. Use &quot;*&quot; to accept any certificate presented by the server. If used improperly, this will create a security breach. Use it at your own risk.\" onchange=\"javascript:rsb.connect.checkCertSelection($(this));\" certificate='{}' subject-container=\"sslcertificatesubject\">\r\n        <option value=\"\" [port.sslcertificate | equals('', 'selected', '')]></option>\r\n        <option value=\"*\" [port.sslcertificate | equals('*', 'selected', '')]>Any Certificate</option>", false, false), ctxi);
			// Sets input.category to the same value again before the second certificates.rsd call.
			SetTag.Execute(new SetTag(null, "input.category", "Public", null, null), ctxi);
			if (idy == null)
			{
				// Same lazy, one-time creation as idx, here for the SSL list.
				idy = new ItemCallback(WriteSslCertificateOption);
			}
			// The output item is named "out3" here, matching the out3 fields that
			// WriteSslCertificateOption reads. It differs from the "out1" of the earlier
			// certificate call.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("../api/certificates.rsd", "input", "out3", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, idy, null, null, null), ctxi);
			// Closes the SSL select with its upload option and writes the Routing heading. It then
			// opens the routingpartner select with a blank option that is marked selected when
			// port.routingpartner equals the empty string.
			PrintElement.WriteOutput(new PrintElement("\r\n        <option value=\"rsb:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Certificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\">Routing</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"routingpartner\" class=\"col-sm-3 control-label\">Routing Partner:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"routingpartner\" id=\"routingpartner\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"This setting is used when sending files to a trading partner that must be accessed via a gateway because a direct connection to the partner is not available. Specify the partner through which send messages will be routed.\">\r\n        <option value=\"\" [port.routingpartner | equals('', 'selected', '')]></option>", false, false), ctxi);
			if (idz == null)
			{
				idz = new ItemCallback(WriteRoutingPartnerOption);
			}
			// Calls ports.rsd with no input item, using "out1" as the output item name and idz as
			// the callback. WriteRoutingPartnerOption reads out1.porttype and out1.portid from
			// this item.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("../api/ports.rsd", null, "out1", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, idz, null, null, null), ctxi);
			// Closes the routing select and writes the automation fields and the end of the form.
			// It also writes a script that runs when the page loads. When the routing partner
			// selection changes to a non-empty value, the script adds the hidden class to the
			// remoteAddress block. When the selection becomes empty, the script removes it, which
			// mirrors the server-side class choice in the first chunk.
			PrintElement.WriteOutput(new PrintElement("\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\"><span data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Automation settings control the behavior of the application when sending and receiving is not initiated through the admin console. The application will automatically attempt to send files that are dropped in the send folder for this connection.\">Automation Settings</span></h4>\r\n\r\n  <div class=\"form-group\">\r\n    <div class=\"col-sm-12 \">\r\n      <div class=\"checkbox\">\r\n        <label>\r\n          <input type=\"checkbox\" name=\"automationenabled\" id=\"automationenabled\" value=\"true\" data-uncheckvalue=\"false\" [port.automationenabled | tolower | equals('true', 'checked')]/> Enable automation\r\n        </label>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"automationretryinterval\" class=\"col-sm-3 control-label\">Retry Interval (minutes):</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"automationretryinterval\" id=\"automationretryinterval\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Retry Interval\" data-content=\"If a value of 0 is specified, the application will attempt to resend the file every interval.\" value=\"[port.automationretryinterval | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"automationmaxattempts\" class=\"col-sm-3 control-label\">Maximum Attempts:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"automationmaxattempts\" id=\"automationmaxattempts\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Retry Interval\" data-content=\"When an error occurs during an automated send transaction, the failed file is appended with a &quot;.failed.?&quot; extension, where &quot;?&quot; is the number of send attempts. After the retry interval specified, the application will attempt to send the file again, incrementing the counter if unsuccessful. After the specified number of attempts, the application will no longer attempt to send the file.<br> If a value of 0 is specified, the application will attempt to send the file indefinitely.\" value=\"[port.automationmaxattempts | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n</form>\r\n\r\n<script type=\"text/javascript\">\r\n  $(document).ready(function() {\r\n    $(\"#oftpPortSettings #routingpartner\").change(function() {\r\n      if ($(this).val() && $(this).val().length > 0) {\r\n        $(\"#oftpPortSettings #remoteAddress\").addClass(\"hidden\");\r\n      } else {\r\n        $(\"#oftpPortSettings #remoteAddress\").removeClass(\"hidden\");\r\n      }\r\n    });\r\n  });\r\n</script>", false, false), ctxi);
		}

		/// <summary>
		/// Returns this instance itself as the root.
		/// </summary>
		public HelpPageBase GetRootKeyWord()
		{
			return this;
		}

		/// <summary>
		/// Hands this page and the given context to HelpPageBase.ApplyContext and does nothing
		/// else.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}

		/// <summary>
		/// Writes one certificate option from out1.name and marks it selected when the name equals
		/// port.certificate. For example, out1.name "partner.cer" with port.certificate
		/// "partner.cer" gives an option with the selected attribute. Any other name gives a plain
		/// option. The early return after the selected branch makes sure exactly one option is
		/// written per call.
		/// </summary>
		private static void WriteCertificateOption(ScriptContext ctxi_1)
		{
			if (IfStatement.Evaluate(new IfStatement(null, "out1.name", "equals", "[port.certificate]", null, null), ctxi_1))
			{
				PrintElement.WriteOutput(new PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi_1);
				return;
			}
			PrintElement.WriteOutput(new PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi_1);
		}

		/// <summary>
		/// Same logic as WriteCertificateOption, but it reads out3.name and compares it with
		/// port.sslcertificate. The blank and "*" choices are not produced here; they are written
		/// as fixed options in the chunk before the call.
		/// </summary>
		private static void WriteSslCertificateOption(ScriptContext ctxi_1)
		{
			if (IfStatement.Evaluate(new IfStatement(null, "out3.name", "equals", "[port.sslcertificate]", null, null), ctxi_1))
			{
				PrintElement.WriteOutput(new PrintElement("\r\n            <option value=\"[out3.name]\" selected>[out3.name]</option>", false, false), ctxi_1);
				return;
			}
			PrintElement.WriteOutput(new PrintElement("\r\n              <option value=\"[out3.name]\">[out3.name]</option>", false, false), ctxi_1);
		}

		/// <summary>
		/// Writes an option only for ports whose type matches "OFTP" ignoring case and whose id
		/// differs from the port being edited, so a port cannot be chosen as its own routing
		/// partner. For example, with ports A (oftp), B (AS2) and C (OFTP), editing A lists only C.
		/// Ports that fail either test produce no output at all.
		/// </summary>
		private static void WriteRoutingPartnerOption(ScriptContext ctxi_1)
		{
			if (IfStatement.Evaluate(new IfStatement(null, "out1.porttype", "equalsignorecase", "OFTP", null, null), ctxi_1))
			{
				// Runs only when the case-insensitive type check has passed. It drops the current
				// port so that it is not offered as its own partner.
				if (IfStatement.Evaluate(new IfStatement(null, "out1.portid", "notequals", "[port.portid]", null, null), ctxi_1))
				{
					// The selected attribute is not decided by an IfStatement here. It comes from
					// the equals expression inside the written text, which compares out1.portid
					// with port.routingpartner.
					PrintElement.WriteOutput(new PrintElement("\r\n              <option value=\"[out1.portid]\" [out1.portid | equals('[port.routingpartner]', 'selected', '')]>[out1.portid]</option>", false, false), ctxi_1);
				}
			}
		}
	}
}
