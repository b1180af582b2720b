/*
 * Renders the ports page as HTML written through PrintElement, driven by tag values kept in the
 * script context. Exec seeds the page, settings and port items and lists ports from api/ports.rsd,
 * whose item callbacks pick the current port and collect numbered portid#/porttype# entries. It
 * then fetches that port's details and the license info. Later output branches on
 * page.currentportid: with a port it draws a port switcher, a gear menu and tabs filled from
 * included .rst files, and without one it shows a welcome block. The second class rejects a
 * request unless its referer and host form values pass RsbUtilities.IsRefererFromHost.
 */
using System;
using QuadeRix;

namespace MelmeTro
{
	/// <summary>
	/// Page keyword whose Exec builds the ports page; as IKeywordResolver it returns itself as the
	/// root keyword and runs through HelpPageBase.ApplyContext.
	/// </summary>
	internal sealed class ports_rst : HelpPageBase, IKeywordResolver {
		internal sealed class ContextHolder {
			internal QuadeRix.ITagWriter Target;
		}
		public ports_rst() : base(null, null, null, "*")
		{ }

		protected internal override void Exec(ScriptContext ctxi) {
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			// The X-Frame-Options header is set only when a wrapper exists and the format's
			// validity depth is at most 1; a depth of 2 skips the header but still renders the
			// page.
			if (!(accessor == null || ctxi.Format.Validity.Depth() > 1)) {
				IDirectoryWriter response = accessor.CreateResponse();
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}

			// Each of the three capture blocks swaps the context's config stream for a new buffer,
			// turns the buffer bytes into a UTF-8 string and stores it as a code tag item (page,
			// settings, port); the finally restores the saved stream even if SetTag throws.
			InputStream savedPage = null;
			try {
				StreamBuffer buffer = new StreamBuffer();
				savedPage = ctxi.GetConfigField();
				ctxi.SetConfigField(buffer);
				string content = FileUtils.BytesToUtf8(buffer.ToArray());
				SetTag.Execute(new SetCodeTag("page", null, content, null, null), ctxi);
			} finally {
				ctxi.SetConfigField(savedPage);
			}

			InputStream savedSettings = null;
			try {
				StreamBuffer buffer = new StreamBuffer();
				savedSettings = ctxi.GetConfigField();
				ctxi.SetConfigField(buffer);
				string content = FileUtils.BytesToUtf8(buffer.ToArray());
				SetTag.Execute(new SetCodeTag("settings", null, content, null, null), ctxi);
			} finally {
				ctxi.SetConfigField(savedSettings);
			}

			// The counter starts at "0" so CheckPortLimit always has a value to compare, because
			// it is only recounted in the branch that builds the port menu.
			SetTag.Execute(new SetTag(null, "page.parntercount", "0", null, null), ctxi);

			InputStream savedPort = null;
			try {
				StreamBuffer buffer = new StreamBuffer();
				savedPort = ctxi.GetConfigField();
				ctxi.SetConfigField(buffer);
				string content = FileUtils.BytesToUtf8(buffer.ToArray());
				SetTag.Execute(new SetCodeTag("port", null, content, null, null), ctxi);
			} finally {
				ctxi.SetConfigField(savedPort);
			}

			// The listing asks only for portid and porttype, sorted by portid, so the numbered
			// page entries follow portid order; the select is removed before the details call so
			// that call is not narrowed to these two columns.
			SetTag.Execute(new SetTag(null, "_meta.odata:select", "portid,porttype", null, null), ctxi);
			SetTag.Execute(new SetTag(null, "_meta.odata:orderby", "portid", null, null), ctxi);

			// Lists ports into out1 with SetDefaultSessionPort and RecordPortItem as the two item
			// callbacks; together they fill _session.currentport when it is empty and mark the
			// listed port equal to it as current.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("api/ports.rsd", null, "out1", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, new ItemCallback(SetDefaultSessionPort), new ItemCallback(RecordPortItem), null, null, null), ctxi);

			// Fallback when no listed port equals the session value: if the session holds P9 and
			// the list is P1,P2, entry #1 (P1) becomes current and is written back to the session.
			if (!CheckStatement.EvaluateValue(new CheckStatement(null, "page.currentportid", "hasvalue", null, null, null, null), ctxi)) {
				if (CheckStatement.EvaluateValue(new CheckStatement(null, "page.portid#1", "hasvalue", null, null, null, null), ctxi)) {
					SetTag.Execute(new SetTag(null, "page.currentportid", "[page.portid#1]", null, null), ctxi);
					SetTag.Execute(new SetTag(null, "page.currentporttype", "[page.porttype#1]", null, null), ctxi);
					SetTag.Execute(new SetTag(null, "_session.currentport", "[page.portid#1]", null, null), ctxi);
				}
			}

			// Only with a current port: the details call gets input.portid and CapturePortDetails
			// stores its result as the port item used for the type-based tabs below.
			if (CheckStatement.EvaluateValue(new CheckStatement(null, "page.currentportid", "hasvalue", null, null, null, null), ctxi)) {
				UnsetElement.Unset(new UnsetElement(null, "_meta.odata:select", null), ctxi);
				SetTag.Execute(new SetTag(null, "input.portid", "[page.currentportid]", null, null), ctxi);
				RSBCallKeyWord.Execute(new RSBCallKeyWord("api/ports.rsd", "input", "out2", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback(CapturePortDetails), null, null, null), ctxi);
			}

			// The page defaults to the free state; SetFreeFlag overwrites it from out.isfree, and
			// OnLicenseError sets "false" when the call fails and the catch-all handler takes the
			// error.
			SetTag.Execute(new SetTag(null, "page.isfree", "true", null, null), ctxi);
			RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetLicenseInfo", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback(SetFreeFlag), null, null, new ErrorCallback(OnLicenseError)), ctxi);

			if (CheckStatement.EvaluateValue(new CheckStatement(null, "page.currentportid", "hasvalue", null, null, null, null), ctxi)) {
				PrintElement.WriteOutput(new PrintElement("\r\n  <div class=\"btn-group pull-left\">\r\n    <div class=\"btn-group\">", false, false), ctxi);
				// attrcount('portid#') counts the numbered portid entries, so three listed ports
				// give 3 and the dropdown branch; a single port gets the plain button without a
				// menu.
				SetTag.Execute(new SetTag(null, "page.parntercount", "[page.* | attrcount('portid#')]", null, null), ctxi);
				if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "[page.parntercount] > 1", null), ctxi)) {
					PrintElement.WriteOutput(new PrintElement("\r\n        <button id=\"port-btn\" type=\"button\" class=\"btn btn-primary dropdown-toggle port-btn\" data-toggle=\"dropdown\"><span class=\"pull-left\">[page.currentportid | def('[page.portid#1]')]</span> <span class=\"caret\"></span><span class='pull-right'>\\[[page.currentporttype | def('[page.porttype#1]')]\\] &nbsp;</span></button>\r\n        <ul class=\"dropdown-menu port-menu\" role=\"menu\">", false, false), ctxi);
					// Calls RenderPortMenuItem once per page.portid entry, with _value and _index
					// set for each.
					EnumKeyword.ExecuteItem(new EnumKeyword(null, "page.portid", null, null, null, null, null, null, false, null, new ItemCallback(RenderPortMenuItem), null), ctxi);
					PrintElement.WriteOutput(new PrintElement("\r\n        </ul>", false, false), ctxi);
				} else {
					PrintElement.WriteOutput(new PrintElement("\r\n        <button id=\"port-btn\" type=\"button\" class=\"btn btn-primary port-btn\" onmousedown=\"return false;\"><span class='pull-right'>\\[[page.currentporttype | def('[page.porttype#1]')]\\]</span>[page.currentportid | def('[page.portid#1]')]</button>", false, false), ctxi);
				}
				PrintElement.WriteOutput(new PrintElement("\r\n    </div>\r\n    <div class=\"btn-group\">\r\n      <button type=\"button\" class=\"btn btn-primary dropdown-toggle\" data-toggle=\"dropdown\"><i class=\"fa fa-gear\"></i>&nbsp;</button>\r\n      <ul class=\"dropdown-menu port-menu\" role=\"menu\">\r\n        <li><a onclick=\"rsb.connectPort.addNewPartner();\"><i class=\"fa fa-plus\"></i> Add Port</a></li>\r\n        <li><a onclick=\"rsb.connect.deletePortModal();\"><i class=\"fa fa-times\"></i> Delete Port</a></li>\r\n      </ul>\r\n    </div>\r\n  </div>", false, false), ctxi);
			}

			if (CheckStatement.EvaluateValue(new CheckStatement(null, "page.currentportid", "hasvalue", null, null, null, null), ctxi)) {
				SetTag.Execute(new SetTag(null, "page.hasSettingsPage", "true", null, null), ctxi);
				SetTag.Execute(new SetTag(null, "page.hasAdvancedPage", "true", null, null), ctxi);
				// Types excel, pdf and soap get no Advanced tab; porttype "PDF" lowercases to
				// "pdf" and matches, turning the flag off.
				if (MatchElement.IsMatch(new MatchElement("excel|pdf|soap", 2, "[port.porttype | tolower]"), ctxi)) {
					SetTag.Execute(new SetTag(null, "page.hasAdvancedPage", "false", null, null), ctxi);
				}
				PrintElement.WriteOutput(new PrintElement("\r\n\r\n  <div class=\"clearfix visible-xs-block\"></div>\r\n  <div role=\"navigation\">\r\n    <ul id=\"port-tab\" class=\"nav nav-tabs\">\r\n      <li><a id=\"portsSendTab\" data-target=\"#send\">Send</a></li>\r\n      <li><a id=\"portsReceiveTab\" data-target=\"#receive\">Receive</a></li>", false, false), ctxi);
				// The same two flags guard both the tab headers here and the panes below, keeping
				// each header paired with its pane.
				if (IfStatement.Evaluate(new IfStatement(null, "page.hasSettingsPage", "equalsignorecase", "true", null, null), ctxi)) {
					PrintElement.WriteOutput(new PrintElement("\r\n        <li><a id=\"portsSettingsTab\" data-target=\"#settings\">Settings</a></li>", false, false), ctxi);
				}
				if (IfStatement.Evaluate(new IfStatement(null, "page.hasAdvancedPage", "equalsignorecase", "true", null, null), ctxi)) {
					PrintElement.WriteOutput(new PrintElement("\r\n        <li><a id=\"portsAdvancedTab\" data-target=\"#advanced\">Advanced</a></li>", false, false), ctxi);
				}
				PrintElement.WriteOutput(new PrintElement("\r\n      <li><a id=\"portsEventsTab\" data-target=\"#events\">Events</a></li>\r\n    </ul>\r\n  </div>\r\n\r\n  <div class=\"tab-content\">\r\n    <div class=\"tab-pane\" id=\"send\">", false, false), ctxi);
				IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/portsSendPage.rst", null, I()), ctxi);
				PrintElement.WriteOutput(new PrintElement("\r\n    </div>\r\n    \r\n    <div class=\"tab-pane\" id=\"receive\">", false, false), ctxi);
				IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/portsReceivePage.rst", null, I()), ctxi);
				PrintElement.WriteOutput(new PrintElement("\r\n    </div>\r\n    ", false, false), ctxi);
				if (IfStatement.Evaluate(new IfStatement(null, "page.hasSettingsPage", "equalsignorecase", "true", null, null), ctxi)) {
					PrintElement.WriteOutput(new PrintElement("\r\n      <div class=\"tab-pane\" id=\"settings\">", false, false), ctxi);
					// The form is chosen by the lowercased port type, so type "Sftp" includes
					// includes/sftpPortSettingsForm.rst.
					IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/[port.porttype | tolower]PortSettingsForm.rst", null, I()), ctxi);
					PrintElement.WriteOutput(new PrintElement("\r\n      </div>", false, false), ctxi);
				}
				if (IfStatement.Evaluate(new IfStatement(null, "page.hasAdvancedPage", "equalsignorecase", "true", null, null), ctxi)) {
					PrintElement.WriteOutput(new PrintElement("\r\n      <div class=\"tab-pane\" id=\"advanced\">", false, false), ctxi);
					IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/[port.porttype | tolower]PortAdvancedForm.rst", null, I()), ctxi);
					PrintElement.WriteOutput(new PrintElement("\r\n      </div>", false, false), ctxi);
				}
				PrintElement.WriteOutput(new PrintElement("\r\n    \r\n    <div class=\"tab-pane\" id=\"events\">", false, false), ctxi);
				IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/portsEventsPage.rst", null, I()), ctxi);
				PrintElement.WriteOutput(new PrintElement("\r\n    </div>\r\n  </div>", false, false), ctxi);
			} else {
				// With no current port, only a welcome text and the Add New Port and Import
				// Profiles buttons are written.
				PrintElement.WriteOutput(new PrintElement("\r\n    <h4> Welcome to MelmeTro Connect. Get started by using the buttons below to add a new port or import existing profiles from a previous version.</h4>\r\n    <br/>\r\n    <button id=\"port-btn\" type=\"button\" class=\"btn btn-primary port-btn\" onclick=\"rsb.connectPort.addNewPartner();\"><i class=\"fa fa-plus\"></i> Add New Port</button>\r\n    <button id=\"port-btn\" type=\"button\" class=\"btn btn-primary port-btn\" onclick=\"rsb.connect.importProfilesModal();\"><i class=\"fa fa-download\"></i> Import Profiles</button>", false, false), ctxi);
			}

			// Adding stays disallowed unless CheckPortLimit finds both a serial number and a port
			// limit.
			SetTag.Execute(new SetTag(null, "page.canaddpartner", "false", null, null), ctxi);

			// Any exception from the second license call is turned into an RSBException (code
			// "system" when it was not one), offered to a catch-all handler and rethrown only if
			// that handler declines it.
			try {
				RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetLicenseInfo", null, "lic", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback(CheckPortLimit), null, null, null), ctxi);
			} catch (Exception ex) {
				RSBException error = ex as RSBException ?? new RSBException("system", ProtocolException.GetMessage(ex));
				CatchStatement handler = new CatchStatement("*");
				if (CatchStatement.TryCatch(handler, error, ctxi)) {
					CatchStatement.Cleanup(handler, ctxi);
				} else {
					throw error;
				}
			}

			PrintElement.WriteOutput(new PrintElement("\r\n\r\n<script type=\"text/javascript\">", false, false), ctxi);
			// The paid-features hook is emitted only while the page counts as free, compared
			// case-insensitively.
			if (IfStatement.Evaluate(new IfStatement(null, "page.isfree", "equalsignorecase", "true", null, null), ctxi)) {
				PrintElement.WriteOutput(new PrintElement("\r\n  $(document).ready(rsb.connect.initPaidFeatures);", false, false), ctxi);
			}
			if (CheckStatement.EvaluateValue(new CheckStatement(null, "_session.recordsperpage", "hasvalue", null, null, null, null), ctxi)) {
				PrintElement.WriteOutput(new PrintElement("\r\n  rsb.pageRecordsCount = [_session.recordsperpage];", false, false), ctxi);
			}
			// The emitted addNewPartner compares the lowercased canaddpartner to "true"; both Add
			// Port buttons go through it, so a reached limit shows the alert instead of the create
			// modal.
			PrintElement.WriteOutput(new PrintElement("\r\n  rsb.connectPort = rsb.connectPort || {};\r\n  rsb.connectPort.addNewPartner = function() {\r\n    if(\"[page.canaddpartner | tolower]\" == \"true\"){\r\n      rsb.connect.createPortModal();\r\n    } else {\r\n      alert(\"The current license for this application has reached the maximum amount of allowed port configurations. You must upgrade your license to add additional port configurations.\");\r\n    }\r\n  }\r\n</script>\r\n", false, false), ctxi);
			IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/paidFeatureModal.rst", null, I()), ctxi);
			IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/createPortModal.rst", null, I()), ctxi);
			IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/uploadCertModal.rst", null, I()), ctxi);
			IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/importProfilesModal.rst", null, I()), ctxi);

			// These modals back actions that are rendered only when a current port exists.
			if (CheckStatement.EvaluateValue(new CheckStatement(null, "page.currentportid", "hasvalue", null, null, null, null), ctxi)) {
				IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/uploadFilesModal.rst", null, I()), ctxi);
				IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/deletePortModal.rst", null, I()), ctxi);
				IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/infoModal.rst", null, I()), ctxi);
				IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/messageInfoModal.rst", null, I()), ctxi);
			}
		}

		/// <summary>
		/// Returns this page as its own root keyword.
		/// </summary>
		public HelpPageBase GetRootKeyWord() { return this; }

		public void ExecRSB(ScriptContext ctxi) {
			// Hands this page and the context to HelpPageBase.ApplyContext.
			HelpPageBase.ApplyContext(this, ctxi);
		}

		/// <summary>
		/// Runs per listed item and writes only while _session.currentport is empty, so the first
		/// item it handles sets the value and later items leave it alone.
		/// </summary>
		private static void SetDefaultSessionPort(ScriptContext ctxi_1)
		{
			if (!CheckStatement.EvaluateValue(new CheckStatement(null, "_session.currentport", "hasvalue", null, null, null, null), ctxi_1)) {
				SetTag.Execute(new SetTag(null, "_session.currentport", "[out1.portid]", null, null), ctxi_1);
			}
		}

		/// <summary>
		/// Marks the item as current when it equals the session port, then writes to the bare #
		/// names, adding entries that are read back as page.portid#1 and counted by
		/// attrcount('portid#').
		/// </summary>
		private static void RecordPortItem(ScriptContext ctxi_1)
		{
			if (IfStatement.Evaluate(new IfStatement(null, "_session.currentport", "equals", "[out1.portid]", null, null), ctxi_1)) {
				SetTag.Execute(new SetTag(null, "page.currentportid", "[out1.portid]", null, null), ctxi_1);
				SetTag.Execute(new SetTag(null, "page.currentporttype", "[out1.porttype]", null, null), ctxi_1);
			}
			SetTag.Execute(new SetTag(null, "page.portid#", "[out1.portid]", null, null), ctxi_1);
			SetTag.Execute(new SetTag(null, "page.porttype#", "[out1.porttype]", null, null), ctxi_1);
		}

		/// <summary>
		/// Uses the same stream swap and restore as Exec and stores the captured text as the port
		/// item, passing "out2", the item name of the details call.
		/// </summary>
		private static void CapturePortDetails(ScriptContext ctxi_1)
		{
			InputStream saved = null;
			try {
				StreamBuffer buffer = new StreamBuffer();
				saved = ctxi_1.GetConfigField();
				ctxi_1.SetConfigField(buffer);
				string content = FileUtils.BytesToUtf8(buffer.ToArray());
				SetTag.Execute(new SetCodeTag("port", null, content, null, "out2"), ctxi_1);
			} finally {
				ctxi_1.SetConfigField(saved);
			}
		}

		/// <summary>
		/// Copies out.isfree from the first license call into the page flag read by the script
		/// block.
		/// </summary>
		private static void SetFreeFlag(ScriptContext ctxi_1)
		{
			SetTag.Execute(new SetTag(null, "page.isfree", "[out.isfree]", null, null), ctxi_1);
		}

		/// <summary>
		/// Offers the error to a catch-all handler and rethrows it if refused; otherwise marks the
		/// page as not free, runs Cleanup in the finally even if SetTag throws, and returns true.
		/// </summary>
		private static bool OnLicenseError(RSBException exr, ScriptContext ctxi_1)
		{
			CatchStatement handler = new CatchStatement("*");
			if (!CatchStatement.TryCatch(handler, exr, ctxi_1)) {
				throw exr;
			}
			try {
				SetTag.Execute(new SetTag(null, "page.isfree", "false", null, null), ctxi_1);
			} finally {
				CatchStatement.Cleanup(handler, ctxi_1);
			}
			return true;
		}

		private static void RenderPortMenuItem(ScriptContext ctxi_1)
		{
			// Skips the current port so the menu lists only the others: with P1,P2,P3 and P2
			// current, items are written for P1 and P3, each reading its type through _index.
			if (IfStatement.Evaluate(new IfStatement(null, "page.currentportid", "notequals", "[_value]", null, null), ctxi_1)) {
				PrintElement.WriteOutput(new PrintElement("\r\n              <li><a onclick=\"rsb.connect.switchPort('[_value]')\"><span class='pull-right'>\\[[page.porttype#[_index]]\\]</span><span class=\"port-id\">[page.portid#[_index]]</span></a></li>", false, false), ctxi_1);
			}
		}

		/// <summary>
		/// Both license values must be present; isless yields 'true' when the count is below
		/// maxports, so 3 ports with a limit of 5 allow adding and 5 with 5 do not.
		/// </summary>
		private static void CheckPortLimit(ScriptContext ctxi_1)
		{
			if (CheckStatement.EvaluateValue(new CheckStatement(null, "lic.serialnumber", "hasvalue", null, null, null, null), ctxi_1)) {
				if (CheckStatement.EvaluateValue(new CheckStatement(null, "lic.maxports", "hasvalue", null, null, null, null), ctxi_1)) {
					SetTag.Execute(new SetTag(null, "page.canaddpartner", "[page.parntercount | isless('[lic.maxports]','true','false')]", null, null), ctxi_1);
				}
			}
		}
	}
}

namespace MelmeTro.includes
{
	/// <summary>
	/// Include guard: after the same X-Frame-Options step it throws "Forbidden" when no accessor
	/// exists (the request is then null) or the referer form value does not pass IsRefererFromHost
	/// against the host form value.
	/// </summary>
	internal sealed class preventCSRF_rsb : HelpPageBase, IKeywordResolver {
		public preventCSRF_rsb() : base(null, null, null, "*")
		{ }

		protected internal override void Exec(ScriptContext ctxi) {
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			if (!(accessor == null || ctxi.Format.Validity.Depth() > 1)) {
				IDirectoryWriter response = accessor.CreateResponse();
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			IFileInfoReader request = accessor == null ? null : accessor.CreateRequest();
			if (request == null || !RsbUtilities.IsRefererFromHost(request.GetFormValue("referer"), request.GetFormValue("host"))) {
				ThrowElement.Throw(new ThrowElement("Forbidden", "Please visit resource from app site.", ""), ctxi);
			}
		}

		/// <summary>
		/// Returns this guard as its own root keyword.
		/// </summary>
		public HelpPageBase GetRootKeyWord() { return this; }

		public void ExecRSB(ScriptContext ctxi) {
			// Hands this guard and the context to HelpPageBase.ApplyContext.
			HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
