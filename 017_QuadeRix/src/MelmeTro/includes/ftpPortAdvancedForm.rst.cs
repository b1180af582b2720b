/*
 * Renders the advanced settings form for one FTP port profile as HTML, writing it through the
 * script context as literal blocks whose bracketed expressions, such as [port.timeout |
 * htmlencode], read page and port values. Exec drives the whole render in a fixed order. It may
 * first set a framing header. It then writes the form in pieces, fills the client certificate list
 * from the certificates API with RenderCertificateOption as the item callback, includes
 * LocalFolders.rst, and picks one of two Max Files To Upload fields from page.isfree. The callback
 * is a static delegate built on the first render and shared by every instance, and it reads the
 * record that the certificates call binds under the alias out1. Script at the end of the markup
 * joins the checked SSL/TLS boxes into one hidden field before submit, and shows or hides the
 * active mode fields when that select changes.
 */
using System;
using QuadeRix;

namespace MelmeTro.includes {
	
	#region ftpPortAdvancedForm_rstResourceRoot Class
	/// <summary>
	/// Resource class compiled from ftpPortAdvancedForm.rst.
	/// </summary>
	internal sealed class ftpPortAdvancedForm_rst: HelpPageBase, IKeywordResolver {
		/// <summary>
		/// Delegate handed to the certificates call as its item callback. Because it is static, it
		/// is built once on the first Exec of any instance and then reused by all later renders. It
		/// always points at RenderCertificateOption, which writes the option tags.
		/// </summary>
		private static ItemCallback certificateOptionCallback;
		#region Constructor
		/// <summary>
		/// Needs nothing but the fixed base arguments, since everything the form shows comes from
		/// the ScriptContext given to Exec.
		/// </summary>
		public ftpPortAdvancedForm_rst(): base(null, null, null, @"*") {}
		#endregion
		#region Body
		/// <summary>
		/// Each write, the certificate call and the include below go through ctxi in turn, so the
		/// markup comes out in call order. Moving a call moves its markup. That matters most around
		/// the certificate select, which is opened in one write, filled by the call and closed in
		/// the next write.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi) {
			// Page is used only for the header below. A null wrapper just skips the header; the
			// form is still written in full.
			IFileAccessor page = ContextFactory.CreateWrapper();
			// The header is set only when a page context exists and this form is the requested page,
			// not included in another (the page stack is at most one deep). It is set before the
			// first write, so it is in place ahead of any body output.
			if (!(page == null || ctxi.Format.Validity.Depth() > 1)) {
				IDirectoryWriter header = page.CreateResponse();
				// SAMEORIGIN lets browsers show the response inside a frame only when the framing
				// page has the same origin.
				header.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}

			// Opens the form, which is sent as PUT to api/ports.rsd. The hidden portid field
			// carries [page.currentportid], so a save names the port being edited. Headings with
			// an asterisk and fields with ispaid="true" mark features tied to the paid licence.
			// The certificate select is left open on purpose: its options come from the call below
			// and its last option and closing tags from the next write. The empty first option
			// gets 'selected' when port.sslclientcert equals the empty string.
			PrintElement.WriteOutput(new PrintElement(@"<form class=""form-horizontal form-settings sync-changes"" id=""ftpPortAdvanced"" name=""ftpPortAdvanced"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was successfully saved."">

  <div id=""paidMention"">
    <i><small>*These features are not available in the free version. Click <a href=""http://www.vendor.example/order/"" target=""_blank"">here</a> for other licensing options.</small></i>
  </div>

  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""advancedPortId"" value=""[page.currentportid]""/>

  <h4 class=""page-header"">SSL Client Authentication*</h4>

  [SaveChanges()]

  <div class=""alert alert-dismissible fade in hidden"" id=""sslclientcertsubject""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>

  <div class=""form-group"">
    <label for=""sslclientcert"" class=""col-sm-3 control-label"">Client Certificate:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""sslclientcert"" id=""sslclientcert"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The private certificate."" onchange=""javascript:rsb.connect.checkCertSelection($(this));"" certificate='{ ""password"": ""#ftpPortAdvanced #sslclientcertpassword"" }' subject-container=""sslclientcertsubject"" ispaid=""true"">
        <option value="""" [port.sslclientcert | equals('', 'selected', '')]></option>", false, false), ctxi);
			// The certificates call below takes "input" as its input path, so this value is set
			// first; otherwise it would not be part of that call's input.
			SetTag.Execute(new SetTag(null, "input.category", "Private", null, null), ctxi);
			// The API address is relative to the page, hence the leading "../", unlike the form's
			// own action.
			string uriCtx = "../api/certificates.rsd";
			string dataPath = "input";
			// The alias ties the call to RenderCertificateOption: each record it passes on is read
			// there as out1.name. Renaming the alias in one place breaks the option list.
			string dataAlias = "out1";
			string dataMeta = "_meta";
			// I() is evaluated again for the LocalFolders.rst include further down, so the two
			// calls get separate evaluations rather than one shared value.
			string dataRelativePath = I();
			string dataUri = b();
			bool dataIsFreeBool = false;
			// The delegate is only created when the static field is still null. On every render
			// after the first, the existing delegate is passed again.
			if (certificateOptionCallback == null) {
				certificateOptionCallback = new ItemCallback(RenderCertificateOption);
			}
			// Runs the certificate lookup with the arguments set above, dataIsFreeBool false, and
			// null for every other optional slot. certificateOptionCallback is its item callback,
			// and each callback run writes one option tag into the still-open select.
			RSBCallKeyWord.Execute(new RSBCallKeyWord(uriCtx, dataPath, dataAlias, dataMeta, null, null, null, null, null, null, null, null, null, null, null, null, null, dataRelativePath, dataUri, null, null, null, null, null, null, dataIsFreeBool, null, certificateOptionCallback, null, null, null), ctxi);
			// Written after the lookup, so the "+ Upload Certificate" entry always sits below
			// every listed certificate. Its value rsb:uploadCert is what the select's onchange
			// handler, checkCertSelection, receives when it is picked. The password value is
			// HTML-encoded so a stored password with quotes or angle brackets cannot end the
			// attribute early.
			PrintElement.WriteOutput(new PrintElement(@"
        <option value=""rsb:uploadCert"" style=""color:#428bca;"">&nbsp;+ Upload Certificate</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""sslclientcertpassword"" class=""col-sm-3 control-label"">Certificate Password:</label>
    <div class=""col-sm-4"">
      <input type=""password"" class=""form-control"" name=""sslclientcertpassword"" id=""sslclientcertpassword"" placeholder=""Certificate Password"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The password of the private certificate."" value=""[port.sslclientcertpassword | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <h4 class=""page-header"">Local Folders*</h4>
", false, false), ctxi);
			// Places the LocalFolders.rst markup inside the form, directly under the Local Folders
			// heading written just before. Those fields are therefore part of the same form as the
			// other port settings.
			IncludeHandler.ExecuteIncluded(new IncludeHandler("LocalFolders.rst", null, I()), ctxi);
			// The block holding the active port range and address gets class 'hidden' when
			// port.activemode, lowercased, equals 'false'. A stored "False" becomes "false" and
			// hides it on first render, while "True" leaves it shown. After that, the change
			// handler in the closing script keeps it in step with the select. tolower lets the
			// True/False option values match stored values in any case.
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n  <h4 class=\"page-header\">Server Commands*</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"cmdafterconnect\" class=\"col-sm-3 control-label\">After Connect:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"cmdafterconnect\" id=\"cmdafterconnect\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"After Connect\" data-content=\"Executes custom commands on the server after logon. These commands may contain any number of standard FTP commands such as 'cd Path', 'rn Filename NewFilename', or 'move Filename NewFilename'. The macro %SourceFilename% will resolve to the current file name during processing.\" value=\"[port.cmdafterconnect | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"cmdafterget\" class=\"col-sm-3 control-label\">After Get:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"cmdafterget\" id=\"cmdafterget\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"After Get\" data-content=\"Commands to execute on the server after each download. These commands may contain any number of standard FTP commands such as 'cd Path', 'rn Filename NewFilename', or 'move Filename NewFilename'. The macro %SourceFilename% will resolve to the current file name during processing.\" value=\"[port.cmdafterget | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"cmdafterput\" class=\"col-sm-3 control-label\">After Put:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"cmdafterput\" id=\"cmdafterput\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"After Put\" data-content=\"Commands to execute on the server after each upload. These commands may contain any number of standard FTP commands such as 'cd Path', 'rn Filename NewFilename', or 'move Filename NewFilename'. The macro %SourceFilename% will resolve to the current file name during processing.\" value=\"[port.cmdafterput | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"cmdbeforeget\" class=\"col-sm-3 control-label\">Before Get:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"cmdbeforeget\" id=\"cmdbeforeget\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Before Get\" data-content=\"Commands to execute on the server before each download. These commands may contain any number of standard FTP commands such as 'cd Path', 'rn Filename NewFilename', or 'move Filename NewFilename'. The macro %SourceFilename% will resolve to the current file name during processing.\" value=\"[port.cmdbeforeget | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"cmdbeforeput\" class=\"col-sm-3 control-label\">Before Put:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"cmdbeforeput\" id=\"cmdbeforeput\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Before Put\" data-content=\"Commands to execute on the server before each upload. These commands may contain any number of standard FTP commands such as 'cd Path', 'rn Filename NewFilename', or 'move Filename NewFilename'. The macro %SourceFilename% will resolve to the current file name during processing.\" value=\"[port.cmdbeforeput | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n\r\n  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"activemode\" class=\"col-sm-3 control-label\">Active Mode:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"activemode\" id=\"activemode\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Recurse Sub Directories\" data-content=\"In an Active mode connection, data connections are established from server to client on an IP address and port specified by the client in a PORT command to the server. Many firewalls will not allow the FTP server to open a connection from outside to the higher ports where the FTP client application expects them. By default, Active will be false when not configured.\">\r\n        <option value=\"True\" [port.activemode | tolower | equals('true', 'selected')]>True</option>\r\n        <option value=\"False\" [port.activemode | tolower | equals('false', 'selected')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"[port.activemode | tolower | equals('false', 'hidden')]\" id=\"activeModeFields\">\r\n    <div class=\"form-group\">\r\n      <label for=\"activeportrange\" class=\"col-sm-3 control-label\">Active Port Range:</label>\r\n      <div class=\"col-sm-4\">\r\n        <input type=\"text\" class=\"form-control\" name=\"activeportrange\" id=\"activeportrange\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"After Connect\" data-content=\"When Active is set to True, the application uses any available port to listen to incoming connections from the server. You can override this behavior by setting PortRange to a value containing the range of ports the application will be listening to. The range is provided as start-end, for instance: 1024- stands for anything higher than 1024, 1024-2048 stands for ports between 1024 and 2048 inclusive.\" value=\"[port.activeportrange | htmlencode]\"/>\r\n      </div>\r\n    </div>\r\n\r\n    <div class=\"form-group\">\r\n      <label for=\"activeportaddress\" class=\"col-sm-3 control-label\">Active Port Address:</label>\r\n      <div class=\"col-sm-4\">\r\n        <input type=\"text\" class=\"form-control\" name=\"activeportaddress\" id=\"activeportaddress\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"After Connect\" data-content=\"When active is set to True, this is the local address to use in PORT command to the FTP server. This should only be necessary when using SSL and setting Active to true.\" value=\"[port.activeportaddress | htmlencode]\"/>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"enablerecoverylogs\" class=\"col-sm-3 control-label\">Enable Recovery Logs:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"enablerecoverylogs\" id=\"enablerecoverylogs\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\" When this is turned on, the application will write recovery files in case the logs are corrupted.\">\r\n        <option value=\"true\" [port.enablerecoverylogs | tolower | equals('true', 'selected')]>True</option>\r\n        <option value=\"false\" [port.enablerecoverylogs | tolower | equals('false', 'selected')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"excludedextensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Excluded Extensions\" data-content=\"The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"logdebug\" class=\"col-sm-3 control-label\">Log Debug:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"logdebug\" id=\"logdebug\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Enables enhanced logging for the application.\">\r\n        <option value=\"true\" [port.logdebug | tolower | equals('true', 'selected')]>True</option>\r\n        <option value=\"false\" [port.logdebug | tolower | equals('false', 'selected')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"localfilescheme\" class=\"col-sm-3 control-label\">Local File Scheme:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"localfilescheme\" id=\"localfilescheme\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Local File Scheme\" data-content=\"Acts as filemask for saving local files. An example is: %portid%-%filename%. The following macros are supported: %PortID%, %Filename%, %FilenameNoExt%, %EXT%, %ShortDate%, %LongDate%, %RegexFilename:%, %DateFormat:%.\" value=\"[port.localfilescheme | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n", false, false), ctxi);
			{
				// Two negations cancel out. Evaluate returns true when page.isfree equals "false"
				// ignoring case. For "FALSE", Evaluate is true, ifTest is false, and the editable
				// field is written. For "True", or any value other than "false", Evaluate is
				// false, ifTest is true, and the fixed field is written.
				bool ifTest = !IfStatement.Evaluate(new IfStatement(null, "page.isfree", "equalsignorecase", "false", null, null), ctxi);
				if (!ifTest) {
					// Editable field bound to the stored port.maxfilestoupload, HTML-encoded like
					// the other text inputs.
					PrintElement.WriteOutput(new PrintElement(@"
    <div class=""form-group"">
      <label for=""maxfilestoupload"" class=""col-sm-3 control-label"">Max Files To Upload*:</label>
      <div class=""col-sm-2"">
        <input type=""text"" class=""form-control"" name=""maxfilestoupload"" id=""maxfilestoupload"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Max Files To Upload"" data-content=""The maximum number of files to be uploaded in a single session when multiple files are detected. Use this setting when distributing send load amongst multiple partners."" value=""[port.maxfilestoupload | htmlencode]""/>
      </div>
    </div>", false, false), ctxi);
				} else {
					// Shows the value 1 whatever is stored in port.maxfilestoupload, and marks the
					// input ispaid like the other paid fields. It keeps the same name and id as
					// the editable field, so the script and the submit see one maxfilestoupload
					// either way.
					PrintElement.WriteOutput(new PrintElement(@"
      <div class=""form-group"">
        <label for=""maxfilestoupload"" class=""col-sm-3 control-label"">Max Files To Upload*:</label>
        <div class=""col-sm-2"">
          <input type=""text"" class=""form-control"" name=""maxfilestoupload"" id=""maxfilestoupload"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Max Files To Upload"" data-content=""The maximum number of files to be uploaded in a single session when multiple files are detected. Use this setting when distributing send load amongst multiple partners."" value=""1"" ispaid='true'/>
        </div>
      </div>", false, false), ctxi);
				}

			}
			// Writes the remaining settings, closes the form and adds its script. Each protocol
			// box is checked when the lowercased stored list contains its lowercased value as a
			// substring. For example, "TLSv1.1,TLSv1.2" becomes "tlsv1.1,tlsv1.2" and checks the
			// TLSv1.1 and TLSv1.2 boxes only. The hidden sslenabledprotocols input is rendered
			// empty. On beforeSubmit, the script joins the values of the boxes whose checked
			// attribute is present, in page order with commas, e.g. "TLSv1.1,TLSv1.2", and stores
			// the result there, so the stored list keeps the same shape the check above reads.
			PrintElement.WriteOutput(new PrintElement(@"

  <div class=""form-group"">
    <label for=""recursesubdirectories"" class=""col-sm-3 control-label"">Recurse SubDirectories:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""recursesubdirectories"" id=""recursesubdirectories"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Recurse Sub Directories"" data-content=""When set to true, the application will download all files in all subfolders of the specified Remote Path. The directories will be preserved for the received files."">
        <option value=""True"" [port.recursesubdirectories | tolower | equals('true', 'selected')]>True</option>
        <option value=""False"" [port.recursesubdirectories | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""tempuploadextension"" class=""col-sm-3 control-label"">Temp Upload Extension:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""tempuploadextension"" id=""tempuploadextension"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Temp Upload Extension"" data-content=""Temporary extension to append to file uploads."" value=""[port.tempuploadextension | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""tempuploadpath"" class=""col-sm-3 control-label"">Temp Upload Path:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""tempuploadpath"" id=""tempuploadpath"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Temp Upload Path"" data-content=""Temporary remote path on the FTP server for uploading the file."" value=""[port.tempuploadpath | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""timeout"" class=""col-sm-3 control-label"">Timeout:</label>
    <div class=""col-sm-2"">
      <input type=""text"" class=""form-control"" name=""timeout"" id=""timeout"" placeholder=""Timeout"" value=""[port.timeout | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""uploadsingletransaction"" class=""col-sm-3 control-label"">Upload Single Transaction:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""uploadsingletransaction"" id=""uploadsingletransaction"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Recurse Sub Directories"" data-content=""Upload files in a single transaction. When set to False, the application will logoff from the server between each upload."">
        <option value=""True"" [port.uploadsingletransaction | tolower | equals('true', 'selected')]>True</option>
        <option value=""False"" [port.uploadsingletransaction | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""useclearchannel"" class=""col-sm-3 control-label"">Use Clear Channel:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""useclearchannel"" id=""useclearchannel"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Recurse Sub Directories"" data-content=""Instructs the application to use a clear command channel when communicating with the FTP server."">
        <option value=""True"" [port.useclearchannel | tolower | equals('true', 'selected')]>True</option>
        <option value=""False"" [port.useclearchannel | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""usecleardatachannel"" class=""col-sm-3 control-label"">Use Clear Data Channel:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""usecleardatachannel"" id=""usecleardatachannel"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Recurse Sub Directories"" data-content=""Instructs the application to use a clear data channel when communicating with the FTP server."">
        <option value=""True"" [port.usecleardatachannel | tolower | equals('true', 'selected')]>True</option>
        <option value=""False"" [port.usecleardatachannel | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""useepsv"" class=""col-sm-3 control-label"">Use EPSV:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""useepsv"" id=""useepsv"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Recurse Sub Directories"" data-content=""Instructs the application to use extended passive mode."">
        <option value=""True"" [port.useepsv | tolower | equals('true', 'selected')]>True</option>
        <option value=""False"" [port.useepsv | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>
  
  <div class=""form-group"">
    <label for=""usefswitch"" class=""col-sm-3 control-label"">Use FSwitch:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""usefswitch"" id=""usefswitch"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Recurse Sub Directories"" data-content=""When UseSimpleDirList is True this may be set to False so the application will issue the (NLST) command instead of (NLST -F)."">
        <option value=""True"" [port.usefswitch | tolower | equals('true', 'selected')]>True</option>
        <option value=""False"" [port.usefswitch | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>
  
  <div class=""form-group"">
    <label for=""useprotwhenimplicit"" class=""col-sm-3 control-label"">Use Prot When Implicit:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""useprotwhenimplicit"" id=""useprotwhenimplicit"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Recurse Sub Directories"" data-content=""This explicitly tells the server that the data channel will be protected for implicit SSL connections."">
        <option value=""True"" [port.useprotwhenimplicit | tolower | equals('true', 'selected')]>True</option>
        <option value=""False"" [port.useprotwhenimplicit | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>
  
  <div class=""form-group"">
    <label for=""useremotehostaddressforpassive"" class=""col-sm-3 control-label"">Use Remote Host Address For Passive:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""useremotehostaddressforpassive"" id=""useremotehostaddressforpassive"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Recurse Sub Directories"" data-content=""This setting is only used when Active is false. When this setting is set to false (default), the application parses the remote host to send replies from the previous response from the server. If this setting is true, the application uses the value of the RemoteHost setting instead."">
        <option value=""True"" [port.useremotehostaddressforpassive | tolower | equals('true', 'selected')]>True</option>
        <option value=""False"" [port.useremotehostaddressforpassive | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>
  
  <div class=""form-group"">
    <label for=""usesimpledirlist"" class=""col-sm-3 control-label"">Use Simple Dir List:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""usesimpledirlist"" id=""usesimpledirlist"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Recurse Sub Directories"" data-content=""This should when a simple directory listing command is required for servers that send back unparseable long responses."">
        <option value=""True"" [port.usesimpledirlist | tolower | equals('true', 'selected')]>True</option>
        <option value=""False"" [port.usesimpledirlist | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""downloadcachefile"" class=""col-sm-3 control-label"">Download Cache File:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""downloadcachefile"" id=""downloadcachefile"" placeholder=""Download Cache File"" value=""[port.downloadcachefile | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""sslenabledprotocols"" class=""col-sm-3 control-label"" >SSLEnabledProtocols:</label>
    <input type=""hidden"" name=""sslenabledprotocols"" id=""sslenabledprotocols""/>
    <div class=""col-sm-2"">
      <div class=""checkbox"">
        <label for=""sslenabledprotocols#1"">
          <input type=""checkbox"" class=""sslenabledprotocolsopt"" id=""sslenabledprotocols#1"" value=""SSLv2"" [port.sslenabledprotocols | tolower | contains('sslv2', 'checked', '')] data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Which versions of SSL/TLS are negotiated when establishing HTTPS connections. Note: SSLv2 and SSLv3 are considered vulnerable and should only be used if your partner does not support higher versions. TLS v1.1 and v1.2 are not universally adopted, and may be refused if the destination server does not support them.""/>
          SSLv2
        </label>
      </div>
      <div class=""checkbox"">
        <label for=""sslenabledprotocols#2"">
          <input type=""checkbox"" class=""sslenabledprotocolsopt"" id=""sslenabledprotocols#2"" value=""SSLv3"" [port.sslenabledprotocols | tolower | contains('sslv3', 'checked', '')] data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Which versions of SSL/TLS are negotiated when establishing HTTPS connections. Note: SSLv2 and SSLv3 are considered vulnerable and should only be used if your partner does not support higher versions. TLS v1.1 and v1.2 are not universally adopted, and may be refused if the destination server does not support them.""/>
          SSLv3
        </label>
      </div>
      <div class=""checkbox"">
        <label for=""sslenabledprotocols#3"">
          <input type=""checkbox"" class=""sslenabledprotocolsopt"" id=""sslenabledprotocols#3"" value=""TLSv1.0"" [port.sslenabledprotocols | tolower | contains('tlsv1.0', 'checked', '')] data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Which versions of SSL/TLS are negotiated when establishing HTTPS connections. Note: SSLv2 and SSLv3 are considered vulnerable and should only be used if your partner does not support higher versions. TLS v1.1 and v1.2 are not universally adopted, and may be refused if the destination server does not support them.""/>
          TLSv1.0
        </label>
      </div>
      <div class=""checkbox"">
        <label for=""sslenabledprotocols#4"">
          <input type=""checkbox"" class=""sslenabledprotocolsopt"" id=""sslenabledprotocols#4"" value=""TLSv1.1"" [port.sslenabledprotocols | tolower | contains('tlsv1.1', 'checked', '')] data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Which versions of SSL/TLS are negotiated when establishing HTTPS connections. Note: SSLv2 and SSLv3 are considered vulnerable and should only be used if your partner does not support higher versions. TLS v1.1 and v1.2 are not universally adopted, and may be refused if the destination server does not support them.""/>
          TLSv1.1
        </label>
      </div>
      <div class=""checkbox"">
        <label for=""sslenabledprotocols#5"">
          <input type=""checkbox"" class=""sslenabledprotocolsopt"" id=""sslenabledprotocols#5"" value=""TLSv1.2"" [port.sslenabledprotocols | tolower | contains('tlsv1.2', 'checked', '')] data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Which versions of SSL/TLS are negotiated when establishing HTTPS connections. Note: SSLv2 and SSLv3 are considered vulnerable and should only be used if your partner does not support higher versions. TLS v1.1 and v1.2 are not universally adopted, and may be refused if the destination server does not support them.""/>
          TLSv1.2
        </label>
      </div>
    </div>
  </div>

</form>

<script type=""text/javascript"">
  $(document).ready(function() {
    $(""#ftpPortAdvanced"").on(""beforeSubmit"", function() {
      var sslenabledprotocols = """";
      $(""#ftpPortAdvanced input.sslenabledprotocolsopt"").each(function() {
        if ($(this).attr(""checked"")) {
          if (sslenabledprotocols.length > 0) {
            sslenabledprotocols += "","";
          }
          sslenabledprotocols += $(this).val();
        }
      });
      $(""#ftpPortAdvanced #sslenabledprotocols"").val(sslenabledprotocols);
    });
     $(""#ftpPortAdvanced #activemode"").change(function() {
      var selectedValue = $(this).val().toLowerCase();
      if (selectedValue == ""true"") {
        $(""#ftpPortAdvanced #activeModeFields"").removeClass(""hidden"");
      } else {
        $(""#ftpPortAdvanced #activeModeFields"").addClass(""hidden"");
      }
    });
  });
</script>", false, false), ctxi);
		}
		#endregion
		/// <summary>
		/// Returns this same instance as the root; no separate object is created.
		/// </summary>
		public HelpPageBase GetRootKeyWord() {
			HelpPageBase root = this;
			return root;
		}
		/// <summary>
		/// Does not call Exec itself. Running the page with a context goes through the static
		/// HelpPageBase.ApplyContext with this instance.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi) {
			HelpPageBase.ApplyContext(this, ctxi);
		}
		#region Class Methods

		/// <summary>
		/// Writes one option tag for the record currently bound as out1, marking it selected when
		/// it matches the port's stored certificate. It writes only through the ctxi it is given
		/// and uses no instance state, so the single static delegate can serve every render.
		/// </summary>
		private static void RenderCertificateOption(ScriptContext ctxi_1) {
			{
				// Same double negation as in Exec: ifTest_2 is false exactly when out1.name equals
				// the stored [port.sslclientcert]. For example, a stored "partner.pfx" and a
				// record named "partner.pfx" take the selected branch, while any other name takes
				// the plain one.
				bool ifTest_2 = !IfStatement.Evaluate(new IfStatement(null, "out1.name", "equals", "[port.sslclientcert]", null, null), ctxi_1);
				if (!ifTest_2) {
					// The option's value and its visible text are both out1.name, so the name
					// itself is what the form submits as sslclientcert.
					PrintElement.WriteOutput(new PrintElement(@"
            <option value=""[out1.name]"" selected>[out1.name]</option>", false, false), ctxi_1);
				} else {
					// Unselected variant; it differs from the branch above only in the missing
					// selected attribute.
					PrintElement.WriteOutput(new PrintElement(@"
              <option value=""[out1.name]"">[out1.name]</option>", false, false), ctxi_1);
				}
			}

		}
		#endregion
	}
	#endregion
}
