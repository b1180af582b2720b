using QuadeRix;

namespace MelmeTro.includes {
  /// <summary>
  /// A reduced advanced form for script-based ports. It shares the header, the password decoy,
  /// portid and the local folders include, and of the other settings keeps only the excluded
  /// extensions. The ARIS port has it too.
  /// </summary>
  class scriptPortAdvancedForm_rst : HelpPageBase, IKeywordResolver {
    public scriptPortAdvancedForm_rst() : base(null, null, null, "*") { }
    protected internal override void Exec(ScriptContext ctxi) {
      IFileAccessor lAa = ContextFactory.CreateWrapper();
      // This uses the same condition for the frame header as the full form: a wrapper must exist
      // and the keyword depth must be at most 1.
      if (lAa != null && ctxi.Format.Validity.Depth() <= 1) {
        IDirectoryWriter lBa = lAa.CreateResponse();
        lBa.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }

      // The form id scriptPortAdvanced differs from the full form's id, but the hidden field keeps
      // the same advancedPortId id and portid name. The API therefore receives the port the same
      // way from either page.
      PrintElement.WriteOutput(new PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"scriptPortAdvanced\" name=\"scriptPortAdvanced\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was successfully saved.\">\r\n\r\n  <div id=\"paidMention\">\r\n    <i><small>*These features are not available in the free version. Click <a href=\"http://www.vendor.example/order/\" target=\"_blank\">here</a> for other licensing options.</small></i>\r\n  </div>\r\n\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"advancedPortId\" value=\"[page.currentportid]\"/>\r\n\r\n  <h4 class=\"page-header\">Local Folders*</h4>\r\n\r\n  [SaveChanges()]\r\n", false, false), ctxi);

      // The local folders include must stay between the form opening and the closing tag so its
      // inputs are submitted.
      IncludeHandler.ExecuteIncluded(new IncludeHandler("LocalFolders.rst", null, I()), ctxi);

      PrintElement.WriteOutput(new PrintElement("\r\n\r\n  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"excludedextensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Excluded Extensions\" data-content=\"The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n  \r\n</form>", false, false), ctxi);
    }

    public HelpPageBase GetRootKeyWord() {
      HelpPageBase ret = this;
      return ret;
    }

    public void ExecRSB(ScriptContext ctxi) {
      HelpPageBase.ApplyContext(this, ctxi);
    }
  } /* class scriptPortAdvancedForm_rst */

  sealed class arisPortAdvancedForm_rst : scriptPortAdvancedForm_rst { }
} //Namespace
