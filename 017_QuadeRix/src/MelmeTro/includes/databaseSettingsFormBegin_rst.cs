/*
 * Writes the opening part of the database connection settings form: a PUT form to api/ports.rsd
 * with a hidden portid, a Database Connection heading and a read-only Port Id field. The text ends
 * without a closing form tag, so the output is a leading fragment.
 */
using MelmeTro.includes;
using MelmeTro.src;
using QuadeRix;

namespace MelmeTro.includes {
internal sealed class databaseSettingsFormBegin_rst: HelpPageBase,IKeywordResolver{
#region DECLARATIONS


#endregion
#region CONSTRUCTORS
    public databaseSettingsFormBegin_rst()
    : base((string)null, (string)null, (string)null, "*") {
    }

#endregion
#region SUPPORT!

protected internal override void Exec(ScriptContext ctxi) {
IFileAccessor fileAccessor=ContextFactory.CreateWrapper();
bool skip=(fileAccessor==null)||(ctxi.Format.Validity.Depth()>1);
if(!skip){
IDirectoryWriter response=fileAccessor.CreateResponse();
response.SetHeader("X-Frame-Options","SAMEORIGIN");
}
// The visible Port Id input carries rsb-form-nosubmit and readonly, while the hidden
// settingsPortId input carries the portid name that the form submits.
PrintElement.WriteOutput(new PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"databaseSettingsForm\" name=\"databaseSettingsForm\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was saved.\">\r\n  \r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"settingsPortId\" value=\"[page.currentportid]\"/>\r\n  \r\n  <h4 class=\"page-header\">Database Connection</h4>\r\n\r\n  [SaveChanges()]\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"portid\" class=\"col-sm-3 control-label\">Port Id:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control rsb-form-nosubmit\" id=\"portid\" placeholder=\"Port ID\" value=\"[port.portid | htmlencode]\" readonly/>\r\n    </div>\r\n  </div>",false,false),ctxi);
return;
}

/// <summary>
/// As in the other pages, the page is its own root keyword.
/// </summary>
public HelpPageBase GetRootKeyWord() {
 return this;
}
public void ExecRSB(ScriptContext ctxi) {
ApplyContext(this, ctxi);
}

#endregion
}
}
