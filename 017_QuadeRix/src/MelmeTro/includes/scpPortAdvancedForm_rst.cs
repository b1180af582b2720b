/*
 * Renders a port's advanced settings form as HTML, writing it chunk by chunk into the given
 * ScriptContext. Exec may first set an X-Frame-Options header of SAMEORIGIN. It then writes the
 * form's opening markup, runs the LocalFolders.rst include, and writes the other settings. It
 * picks one of two Max Files To Upload fields by a page.isfree condition and finally closes the
 * form. The writes must keep this order, because each chunk continues the markup of the one
 * before. GetRootKeyWord and ExecRSB are the IKeywordResolver side: the page is its own root, and
 * execution goes through HelpPageBase.ApplyContext.
 */
using System.Diagnostics;
using QuadeRix;

namespace MelmeTro.includes {
  /// <summary>
  /// Sealed page type: it derives from HelpPageBase for Exec and implements IKeywordResolver so the
  /// page can be resolved and run as a keyword.
  /// </summary>
  sealed class scpPortAdvancedForm_rst : HelpPageBase, IKeywordResolver {
    public scpPortAdvancedForm_rst() : base(null,null,null,"*") {}
    protected internal override void Exec(ScriptContext ctxi) {
      // CreateWrapper can return null, as the check below allows for; in that case no header is
      // set, but all markup below is still written.
      IFileAccessor lAa=ContextFactory.CreateWrapper();
      // The frame header is set only when a response wrapper exists and the keyword depth is at
      // most 1; otherwise the page is written without it.
      if (lAa != null && ctxi.Format.Validity.Depth()<=1) {
        // The header goes on the response object before any markup is written below, so it is in
        // place ahead of the page body.
        IDirectoryWriter lBa=lAa.CreateResponse();
        lBa.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }

      // Opens the form, which posts with PUT to api/ports.rsd and stays open until the last write.
      // It also writes a hidden no-password field marked rsb-form-nosubmit and a hidden portid
      // bound to [page.currentportid].
      PrintElement.WriteOutput(new PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"portAdvanced\" name=\"portAdvanced\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was successfully saved.\">\r\n\r\n  <div id=\"paidMention\">\r\n    <i><small>*These features are not available in the free version. Click <a href=\"http://www.vendor.example/order/\" target=\"_blank\">here</a> for other licensing options.</small></i>\r\n  </div>\r\n\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"advancedPortId\" value=\"[page.currentportid]\"/>\r\n\r\n  <h4 class=\"page-header\">Local Folders*</h4>\r\n\r\n  [SaveChanges()]\r\n", false,false), ctxi);

      // The included LocalFolders.rst output lands between the "Local Folders*" heading above and
      // the "Other Settings" heading below, so this call must stay between those two writes.
      IncludeHandler.ExecuteIncluded(new IncludeHandler("LocalFolders.rst",null,I()), ctxi);

      // Each select option carries an expression that pipes the stored port value through tolower
      // and then equals against the option's text, naming 'selected' as the result. Lowering first
      // makes stored values that differ only in case compare equal: a deletecommand of "RM -RF"
      // becomes "rm -rf" and compares with the second option. Text inputs instead pass the value
      // through htmlencode before it goes into the value attribute.
      PrintElement.WriteOutput(new PrintElement("\r\n\r\n  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"deletecommand\" class=\"col-sm-3 control-label\">Delete Command:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"deletecommand\" id=\"deletecommand\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The delete command to delete files after download, for Windows server this value should be 'del'. If this setting isn't specified the connector will use 'rm -rf' as default.\">\r\n        <option value=\"del\" [port.deletecommand | tolower | equals('del', 'selected')]>del</option>\r\n        <option value=\"rm -rf\" [port.deletecommand | tolower | equals('rm -rf', 'selected')]>rm -rf</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"excludedextensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Excluded Extensions\" data-content=\"The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"localfilescheme\" class=\"col-sm-3 control-label\">Local File Scheme:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"localfilescheme\" id=\"localfilescheme\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Local File Scheme\" data-content=\"Acts as filemask for saving local files. An example is: %portid%-%filename%. The following macros are supported: %PortID%, %Filename%, %FilenameNoExt%, %EXT%, %ShortDate%, %LongDate%, %RegexFilename:%, %DateFormat:%.\" value=\"[port.localfilescheme | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"logdebug\" class=\"col-sm-3 control-label\">Log Debug:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"logdebug\" id=\"logdebug\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Enables enhanced logging for the application.\">\r\n        <option value=\"true\" [port.logdebug | tolower | equals('true', 'selected')]>True</option>\r\n        <option value=\"false\" [port.logdebug | tolower | equals('false', 'selected')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"recursesubdirectories\" class=\"col-sm-3 control-label\">Recurse SubDirectories:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"recursesubdirectories\" id=\"recursesubdirectories\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Recurse Sub Directories\" data-content=\"Acts as filemask for saving local files. An example is: %name%%dateformat:{0:MM-dd-yyyy-hh-mm-ss}%%ext%, where %name% is the filename without the extension, %dateformat:{?????}% is the datetime string of when the file was received, and %ext% is the file extension.\">\r\n        <option value=\"True\" [port.recursesubdirectories | tolower | equals('true', 'selected')]>True</option>\r\n        <option value=\"False\" [port.recursesubdirectories | tolower | equals('false', 'selected')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"sshencryptionalgorithms\" class=\"col-sm-3 control-label\">SSH Encryption Algorithms:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"sshencryptionalgorithms\" id=\"sshencryptionalgorithms\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"SSH Encryption Algorithms\" data-content=\"A comma-separated list containing all allowable compression algorithms. The following encryption algorithms are supported: aes256-ctr, aes256-cbc, aes192-ctr, aes192-cbc, aes128-ctr, aes128-cbc, 3des-ctr, 3des-cbc, cast128-cbc, blowfish-cbc, and none. By default, the application will use 'aes256-cbc,3des-cbc' for the allowed encryption algorithms.\" value=\"[port.sshencryptionalgorithms | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n", false,false), ctxi);

      // The condition's arguments name page.isfree, the operator equalsignorecase and the operand
      // "false". A page.isfree of "False" or "false" takes the first branch, and any other value
      // takes the else branch.
      if (IfStatement.Evaluate(new IfStatement(null,"page.isfree","equalsignorecase","false",null,null),ctxi)) {

        // This branch gives an editable field whose value comes from port.maxfilestoupload,
        // HTML-encoded.
        PrintElement.WriteOutput(new PrintElement("\r\n    <div class=\"form-group\">\r\n      <label for=\"maxfilestoupload\" class=\"col-sm-3 control-label\">Max Files To Upload*:</label>\r\n      <div class=\"col-sm-2\">\r\n        <input type=\"text\" class=\"form-control\" name=\"maxfilestoupload\" id=\"maxfilestoupload\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Max Files To Upload\" data-content=\"The maximum number of files to be uploaded in a single session when multiple files are detected. Use this setting when distributing send load amongst multiple partners.\" value=\"[port.maxfilestoupload | htmlencode]\"/>\r\n      </div>\r\n    </div>", false,false), ctxi);

      } else {

        // This branch writes the same name and id as the other one, so the form submits a
        // maxfilestoupload field either way. Here it is fixed at value 1 and marked ispaid='true',
        // and the stored port value is not shown.
        PrintElement.WriteOutput(new PrintElement("\r\n      <div class=\"form-group\">\r\n        <label for=\"maxfilestoupload\" class=\"col-sm-3 control-label\">Max Files To Upload*:</label>\r\n        <div class=\"col-sm-2\">\r\n          <input type=\"text\" class=\"form-control\" name=\"maxfilestoupload\" id=\"maxfilestoupload\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Max Files To Upload\" data-content=\"The maximum number of files to be uploaded in a single session when multiple files are detected. Use this setting when distributing send load amongst multiple partners.\" value=\"1\" ispaid='true'/>\r\n        </div>\r\n      </div>", false,false), ctxi);

      }
      // This is the last write and closes the form opened by the first chunk, so any new field
      // must be added before it.
      PrintElement.WriteOutput(new PrintElement("\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"uploadfilepermissions\" class=\"col-sm-3 control-label\">Upload File Permissions:</label>\r\n    <div class=\"col-sm-2\">\r\n      <input type=\"text\" class=\"form-control\" name=\"uploadfilepermissions\" id=\"uploadfilepermissions\" placeholder=\"UploadFilePermissions\" value=\"[port.uploadfilepermissions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"timeout\" class=\"col-sm-3 control-label\">Timeout:</label>\r\n    <div class=\"col-sm-2\">\r\n      <input type=\"text\" class=\"form-control\" name=\"timeout\" id=\"timeout\" placeholder=\"Timeout\" value=\"[port.timeout | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n</form>", false,false), ctxi);
    }

    /// <summary>
    /// Returns the instance itself, so this page acts as the root keyword of its own resolution.
    /// </summary>
    public HelpPageBase GetRootKeyWord() {
      HelpPageBase ret=this;
      return ret;
    }

    /// <summary>
    /// Execution goes through HelpPageBase.ApplyContext with this page and the context rather than
    /// calling Exec directly.
    /// </summary>
    public void ExecRSB(ScriptContext ctxi) {
      HelpPageBase.ApplyContext(this, ctxi);
    }
  } /* class scpPortAdvancedForm_rst */

} //Namespace
