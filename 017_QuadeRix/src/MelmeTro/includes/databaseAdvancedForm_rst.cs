/*
 * Writes the Advanced settings form for a port, built from three pieces written in order. The
 * first literal opens a PUT form to api/ports.rsd and adds the Local Folders heading. Next comes
 * the output of the included LocalFolders.rst. The last literal adds the excluded-extensions and
 * local-file-scheme fields and closes the form. As in the other pages, a frame header may be set
 * first.
 */
using MelmeTro.includes;
using MelmeTro.src;
using QuadeRix;

namespace MelmeTro.includes {
/// <summary>
/// Its id and name are both taken from the lower-cased port type plus PortAdvanced.
/// </summary>
internal sealed class databaseAdvancedForm_rst: HelpPageBase,IKeywordResolver{
#region DECLARATIONS


#endregion
#region CONSTRUCTORS
    public databaseAdvancedForm_rst()
    : base((string)null, (string)null, (string)null, "*") {
    }

#endregion
#region SUPPORT!

/// <summary>
/// As in the other pages, the frame header is skipped when there is no context or when
/// ctxi.Format.Validity.Depth() exceeds 1.
/// </summary>
protected internal override void Exec(ScriptContext ctxi) {
IFileAccessor fileAccessor=ContextFactory.CreateWrapper();
bool skip=(fileAccessor==null)||(ctxi.Format.Validity.Depth()>1);
if(!skip){
IDirectoryWriter response=fileAccessor.CreateResponse();
response.SetHeader("X-Frame-Options","SAMEORIGIN");
}
// The text carries bracketed expressions such as [port.porttype | tolower], [page.currentportid]
// and [SaveChanges()] as written, so they have to stay intact when the markup is edited.
PrintElement.WriteOutput(new PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"[port.porttype | tolower]PortAdvanced\" name=\"[port.porttype | tolower]PortAdvanced\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was successfully saved.\">\r\n\r\n  <div id=\"paidMention\">\r\n    <i><small>*These features are not available in the free version. Click <a href=\"http://www.vendor.example/order/\" target=\"_blank\">here</a> for other licensing options.</small></i>\r\n  </div>\r\n\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"advancedPortId\" value=\"[page.currentportid]\"/>\r\n\r\n  <h4 class=\"page-header\">Local Folders*</h4>\r\n\r\n  [SaveChanges()]\r\n",false,false),ctxi);
// The include must sit between the two writes: its output lands after the Local Folders* heading
// and before Other Settings. Moving it would put the folder fields outside that section, or
// outside the form.
IncludeHandler.ExecuteIncluded(new IncludeHandler("LocalFolders.rst",(string)null,I()),ctxi);
// The field values come from [port.excludedextensions | htmlencode] and [port.localfilescheme |
// htmlencode], and the closing form tag here ends the form opened by the first write.
PrintElement.WriteOutput(new PrintElement("\r\n\r\n  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"excludedextensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Excluded Extensions\" data-content=\"The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n  \r\n  <div class=\"form-group\">\r\n    <label for=\"localfilescheme\" class=\"col-sm-3 control-label\">Local File Scheme:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"localfilescheme\" id=\"localfilescheme\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Local File Scheme\" data-content=\"Acts as filemask for saving local files. An example is: %portid%-%filename%. The following macros are supported: %PortID%, %Filename%, %FilenameNoExt%, %EXT%, %ShortDate%, %LongDate%, %RegexFilename:%, %DateFormat:%.\" value=\"[port.localfilescheme | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n</form>",false,false),ctxi);
return;
}

public HelpPageBase GetRootKeyWord() {
 return this;
}
/// <summary>
/// Hands this page and ctxi to ApplyContext, as in the other resolver pages.
/// </summary>
public void ExecRSB(ScriptContext ctxi) {
ApplyContext(this, ctxi);
}

#endregion
}
}
