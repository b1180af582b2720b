/*
 * Writes the opening part of a port's advanced-settings form. The output starts the form, adds a
 * notice about paid features, two hidden inputs, and a Local Folders heading. It then includes
 * LocalFolders.rst and ends with three EDI delimiter inputs. The three output calls must stay in
 * this order, because that order is the page layout. The form element is left open at the end.
 */
using QuadeRix;

namespace MelmeTro.includes {
internal sealed class ediAdvancedFormBegin_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
  public ediAdvancedFormBegin_rst() : base(null, null, null, "*") {
  }
  protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
    QuadeRix.IFileAccessor accessor= QuadeRix.ContextFactory.CreateWrapper();
    // As on other pages, the header is only added when a wrapper exists and the validity depth is
    // at most 1.
    if (accessor != null && ctxi.Format.Validity.Depth() <= 1) {
      QuadeRix.IDirectoryWriter response = accessor.CreateResponse();
      response.SetHeader("X-Frame-Options", "SAMEORIGIN");
    }
    // Bracketed expressions are filled from the context at output time. For example, a
    // port.porttype of "X12" passes through tolower to give the id and name "x12portAdvanced". The
    // form sends a PUT to api/ports.rsd, and the portid hidden input carries page.currentportid.
    QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"[port.porttype | tolower]portAdvanced\" name=\"[port.porttype | tolower]portAdvanced\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was successfully saved.\">\r\n\r\n  <div id=\"paidMention\">\r\n    <i><small>*These features are not available in the free version. Click <a href=\"http://www.vendor.example/order/\" target=\"_blank\">here</a> for other licensing options.</small></i>\r\n  </div>\r\n\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"advancedPortId\" value=\"[page.currentportid]\"/>\r\n\r\n  <h4 class=\"page-header\">Local Folders*</h4>\r\n\r\n  [SaveChanges()]\r\n", false, false), ctxi);
    // The included LocalFolders.rst output lands between the Local Folders and EDI Delimiters
    // headings.
    QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("LocalFolders.rst", null, I()), ctxi);
    // Each stored delimiter is htmlencoded before it goes into the value attribute. maxLength="1"
    // limits entry to one character in the browser only. The ispaid attribute marks these fields
    // as paid features.
    QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n  <h4 class=\"page-header\">EDI Delimiters*</h4>\r\n \r\n  <div class=\"form-group\">\r\n    <label for=\"dataelementseparator\" class=\"col-sm-3 control-label\">Data Element Separator:</label>\r\n    <div class=\"col-sm-1\">\r\n      <input type=\"text\" class=\"form-control\" name=\"dataelementseparator\" id=\"dataelementseparator\" maxLength=\"1\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Only one character.\" value=\"[port.dataelementseparator | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n  \r\n  <div class=\"form-group\">\r\n    <label for=\"componentelementseparator\" class=\"col-sm-3 control-label\">Component Element Separator:</label>\r\n    <div class=\"col-sm-1\">\r\n      <input type=\"text\" class=\"form-control\" name=\"componentelementseparator\" id=\"componentelementseparator\" maxLength=\"1\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Only one character.\" value=\"[port.componentelementseparator | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"segmentterminator\" class=\"col-sm-3 control-label\">Segment Terminator:</label>\r\n    <div class=\"col-sm-1\">\r\n      <input type=\"text\" class=\"form-control\" name=\"segmentterminator\" id=\"segmentterminator\" maxLength=\"1\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Only one character.\" value=\"[port.segmentterminator | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>", false, false), ctxi);
  }
  /// <summary>
  /// Returns the page itself as the root.
  /// </summary>
  public QuadeRix.HelpPageBase GetRootKeyWord() {
    QuadeRix.HelpPageBase rootKeyWord;
    rootKeyWord = this;
    return rootKeyWord;
  }
  /// <summary>
  /// Delegates straight to ApplyContext with this page.
  /// </summary>
  public void ExecRSB(QuadeRix.ScriptContext ctxi) {
    QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
  }
  #pragma warning restore 162
}
}
