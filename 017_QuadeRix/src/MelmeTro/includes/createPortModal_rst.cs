/*
 * Renders the Add Port dialog. Exec may first set an X-Frame-Options SAMEORIGIN header, then
 * writes one fixed block of Bootstrap modal markup and an inline script into ctxi. The dialog's
 * form posts a port type and a port id to api/ports.rsd. The script holds a table of port-type
 * descriptions, fills the description panel from the chosen type and clears validation state when
 * the dialog closes. The class is also its own keyword resolver, so GetRootKeyWord and ExecRSB
 * lead back to this page.
 */
using System;
using MelmeTro.includes;
using MelmeTro.src;
using QuadeRix;

namespace MelmeTro.includes {
/// <summary>
/// The class declares no fields, and all of its output comes from the string literal in Exec, so
/// changing the dialog means editing that literal.
/// </summary>
internal sealed class createPortModal_rst: HelpPageBase,IKeywordResolver{
#region DECLARATIONS


#endregion
#region CONSTRUCTORS
    /// <summary>
    /// Passes three null strings and "*" to the base constructor and sets up nothing else.
    /// </summary>
    public createPortModal_rst()
    : base((string)null, (string)null, (string)null, "*") {
    }

#endregion
#region SUPPORT!

/// <summary>
/// Writes the dialog markup once per request. The frame header is set only when a current context
/// exists and ctxi.Format.Validity.Depth() is at most 1.
/// </summary>
protected internal override void Exec(ScriptContext ctxi) {
// The null test short-circuits before Depth() is read, and CreateResponse is called only when skip
// is false.
IFileAccessor fileAccessor=ContextFactory.CreateWrapper();
bool skip=(fileAccessor==null)||(ctxi.Format.Validity.Depth()>1);
if(!skip){
IDirectoryWriter response=fileAccessor.CreateResponse();
response.SetHeader("X-Frame-Options","SAMEORIGIN");
}
// The portType select starts on AS2 and calls rsb.portModal.showPortDesc on change. That function
// looks up the selected value in portInfos and builds a help link from the lower-cased type, so
// choosing SFTP links to help/mft/pg_sftpintro.rst. setTimeout with 0 runs the lookup once after
// the script block, so the AS2 text shows when the dialog first appears. Each option value needs a
// matching portInfos key, or the panel shows the text undefined. Because rsb.portModal =
// rsb.portModal || {} keeps an existing object, other members survive.
PrintElement.WriteOutput(new PrintElement("<div class=\"modal fade\" id=\"createPortModal\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"createPortModalLabel\" aria-hidden=\"true\">\r\n  <div class=\"modal-dialog\">\r\n    <div class=\"modal-content\">\r\n      <div class=\"modal-header\">\r\n        <button type=\"button\" class=\"close\" data-dismiss=\"modal\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button>\r\n        <h4 class=\"modal-title\" id=\"createPortModalLabel\">Add Port (Partner)</h4>\r\n      </div>\r\n      <div class=\"modal-body\">\r\n        <form class=\"form-horizontal form-settings\" id=\"newPortSettings\" name=\"newPortSettings\" role=\"form\" action=\"api/ports.rsd\" method=\"POST\" autocomplete=\"off\">\r\n          <div class=\"form-result-static alert alert-dismissible fade in hidden\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n          <div class=\"form-group\">\r\n            <label for=\"portType\" class=\"col-sm-3 control-label\">Port Type:</label>\r\n            <div class=\"col-sm-3\">\r\n              <select class=\"form-control\" name=\"portType\" id=\"portType\" onchange=\"rsb.portModal.showPortDesc()\">\r\n                <option value=\"AS2\" selected>AS2</option>\r\n                <option value=\"AS4\">AS4</option>\r\n                <option value=\"EDIFACT\">EDIFACT</option>\r\n                <option value=\"Excel\">Excel</option>\r\n                <option value=\"FTP\">FTP</option>\r\n\t\t            <option value=\"IDoc\">IDoc (SAP)</option>\r\n                <option value=\"OFTP\">OFTP</option>\r\n                <option value=\"OpenPGP\">OpenPGP</option>\r\n                \r\n                \r\n                <option value=\"SCP\">SCP</option>\r\n                <option value=\"Script\">Script</option>\r\n                <option value=\"SFTP\">SFTP</option>\r\n                <option value=\"SOAP\">SOAP</option>\r\n                <option value=\"X12\">X12</option>\r\n              </select>\r\n            </div>\r\n          </div>\r\n\r\n          <div class=\"form-group\">\r\n            <label for=\"portId\" class=\"col-sm-3 control-label\">Port Id:</label>\r\n            <div class=\"col-sm-6\">\r\n              <input type=\"text\" class=\"form-control\" name=\"portId\" id=\"portId\" placeholder=\"Port Id\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Choose an Identifier for this port that will be used for display purposes in the administration console and to reference the port for external operations. NOTE: Once created, this Identifier cannot be renamed.\" required/>\r\n            </div>\r\n          </div>\r\n          <div id=\"portDesc\" class=\"well\"></div>\r\n        </form>\r\n      </div>\r\n      <div class=\"modal-footer\">\r\n        <button type=\"button\" class=\"btn btn-primary\" data-loading-text=\"Creating...\" onclick=\"$('#newPortSettings').submit()\">Create Port</button>\r\n      </div>\r\n    </div>\r\n  </div>\r\n</div>\r\n\r\n<script>\r\n  $(\"#createPortModal\").on('hidden.bs.modal', function (e) {\r\n    $(\"#newPortSettings\").validate().resetForm();\r\n    $(\"#newPortSettings\").children(\"div.form-group\").removeClass(\"has-error\");\r\n    $(\"#newPortSettings\").find(\"div.alert\").hide();\r\n  });\r\n  rsb.portModal = rsb.portModal || {};\r\n  rsb.portModal.portInfos = {\r\n    \"AS2\" : \"AS2 is an HTTP/S based B2B protocol that is most widely used in the retail, finance, and healthcare industries. Its goals are to provide security, authenticity and non-repudiation to EDI communications.\",\r\n    \"AS4\" : \"AS4 is an emerging B2B messaging standard for transfer of EDI messages. Similar to AS2, AS4 is designed to connect, deliver, validate, acknowledge, and securely transmit data across the Internet.\",\r\n    \"EDIFACT\" : \"UN/EDIFACT is a standard EDI document format, popular in EDI exchanges in Europe and other international entities. This port supports translation of EDIFACT documents to XML and vice versa.\",\r\n    \"Excel\" : \"This port generates rich visual business forms in the form of an Excel spreadsheet from XML documents and vice versa.\",\r\n    \"FTP\" : \"The File Transfer Protocol is the most well established method for file transfer, and is often used as a failover delivery mechanism for other protocols. This port supports both plain text and SSL enabled FTP servers.\",\r\n    \"IDoc\" : \"An SAP IDoc is simply a data container that is used to exchange information between SAP and another process that can understand the syntax and semantics of the data.\",\r\n    \"OFTP\" : \"Odette FTP is a popular B2B protocol in the automotive industry, designed to provide security, authenticity and non-repudiation to EDI communications in a protocol modeled on FTP communications.\",\r\n    \"OpenPGP\" : \"OpenPGP is the open standard for Pretty Good Privacy or PGP, an algorithm for encrypting and signing data.\",\r\n    \"PDF\" : \"This port generates rich visual business forms in the form of an PDF documents from XML documents and vice versa.\",\r\n    \"RNIF\" : \"RosettaNet is a transport protocol common in the high tech industry.  This port supports sending and receiving PIP document types via RosettaNet.\",\r\n    \"SCP\" : \"Secure Copy Protocol is a simple SSH based protocol designed to provide the same functionality as SFTP.\",\r\n    \"Script\" : \"This port leverages the RSBScript functions that are supported in the underlying MelmeTro Connect engine to perform a variety of programmable operations. Use this port to extend the application logic to functionality that is not available in traditional ports.\",\r\n    \"SFTP\" : \"SFTP is an SSH based communication protocol modeled after FTP. Like FTP, this is also frequently used as a failover transport mechanism for other protocols.\",\r\n    \"SOAP\" : \"The SOAP port generates a SOAP endpoint that can process incoming SOAP requests. The logic for handling SOAP requests is highly customizable.\",\r\n    \"X12\" : \"ASC X12 is a standard EDI document format, most commonly used in EDI exchanges in North America. This port supports translation of X12 documents to XML and vice versa.\"\r\n  };\r\n  rsb.portModal.showPortDesc = function() {\r\n    var t = $(\"#portType\").val();\r\n    $(\"#portDesc\").html(\"<i class='fa fa-info-circle'></i>&nbsp;\" + rsb.portModal.portInfos\\[t\\] + \"&nbsp;&nbsp;<a target='_blank' href='help/mft/pg_\" + t.toLowerCase() + \"intro.rst'>More...</a>\");\r\n  };\r\n  setTimeout(rsb.portModal.showPortDesc, 0);\r\n</script>",false,false),ctxi);
// Nothing follows the single write; the hidden.bs.modal handler in the markup resets the form's
// validator, error classes and alert whenever the dialog closes.
return;
}

/// <summary>
/// GetRootKeyWord and ExecRSB make up the IKeywordResolver side of the page. The root keyword is
/// the page instance itself, so resolution never leaves this object.
/// </summary>
public HelpPageBase GetRootKeyWord() {
 return this;
}
/// <summary>
/// Hands this page and ctxi to ApplyContext, the resolver's entry point, while Exec is the page
/// body.
/// </summary>
public void ExecRSB(ScriptContext ctxi) {
ApplyContext(this, ctxi);
}

#endregion
}
}
