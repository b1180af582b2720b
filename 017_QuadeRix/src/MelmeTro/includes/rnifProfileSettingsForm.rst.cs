/*
 * Renders the RNIF profile settings form by writing template text through the script context,
 * where bracketed expressions such as [rnifSettings.businessidentifier | htmlencode] are resolved
 * against context values. Exec runs a fixed sequence: it may set a frame header, copies the
 * profile's public domain into settings.publicdomain, includes pageurl.rst, and writes the first
 * half of the form. It then sets input.category and calls certificates.rsd, passing a static
 * callback that writes certificate options from out1. Finally it writes the rest of the form and a
 * script that updates the receiving URL as the user types. Every step shares state only through
 * the ScriptContext.
 */
namespace MelmeTro.includes {
using System.Web;
using MelmeTro;
using QuadeRix;
/// <summary>
/// Page class that is run through Exec, or through ExecRSB, which hands the instance and the
/// context to HelpPageBase.ApplyContext.
/// </summary>
internal sealed class rnifProfileSettingsForm_rst : HelpPageBase, IKeywordResolver {
    /// <summary>
    /// Static, so it is created on the first Exec and then reused by every instance and every later
    /// request.
    /// </summary>
    private static ItemCallback certificateCallback;
    public rnifProfileSettingsForm_rst() : 
            base(((string)(null)), ((string)(null)), ((string)(null)), "*") {
    }
    /// <summary>
    /// The order of the writes matters: the select element opened by the first write gets its
    /// options from the call's callback and is closed by the last write.
    /// </summary>
    protected internal override void Exec(ScriptContext ctxi) {
        IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
        // Stays unassigned unless the condition below holds; it is only used inside that branch.
        IDirectoryWriter headerWriter;
        // The frame header is only set when a response wrapper exists and the keyword depth is at
        // most 1; otherwise the page renders without it.
        if (((fileAccessor != null) 
                    && (ctxi.Format.Validity.Depth() <= 1))) {
            headerWriter = fileAccessor.CreateResponse();
            headerWriter.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
        // When rnifSettings.PublicDomain has no value, settings.publicdomain is left as it was
        // rather than being cleared.
        if (CheckStatement.EvaluateValue(new CheckStatement(((string)(null)), "rnifSettings.PublicDomain", "hasvalue", ((string)(null)), 
                    ((string)(null)), ((string)(null)), ((string)(null))), ctxi)) {
            SetTag.Execute(new SetTag(((string)(null)), "settings.publicdomain", "[rnifSettings.PublicDomain]", ((string)(null)), 
                    ((string)(null))), ctxi);
        }
        // Runs before any form text is written, so anything it sets in the context is available
        // when the later bracketed expressions are resolved.
        IncludeHandler.ExecuteIncluded(new IncludeHandler("pageurl.rst", ((string)(null)), this.I()), ctxi);
        // The hidden type field fixes the profile type sent with the PUT. The empty first option
        // is marked selected only when rnifSettings.privatecertificate equals the empty string.
        // The select is deliberately left open here.
        PrintElement.WriteOutput(new PrintElement("\r\n\r\n<form class=\"form-horizontal form-settings sync-changes\" action=\"api/" +
                "profile.rsd\" id=\"rnifprofileSettings\" name=\"rnifrofileSettings\" role=\"form\" " +
                "method=\"PUT\" autocomplete=\"off\" data-success-message=\'Personal profile was save" +
                "d.\'>\r\n  \r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" " +
                "value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"type\" value=\"RNI" +
                "F\" style=\"display:none\"/>\r\n\r\n  <h4 class=\"page-header\">Personal Id</h4>\r\n  \r\n  [Sav" +
                "eChanges()]\r\n  \r\n  <div class=\"form-group\">\r\n    <label for=\"businessidentifier" +
                "\" class=\"col-sm-3 control-label\">Business Identifier:</label>\r\n    <div class=\"co" +
                "l-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"businessidentifie" +
                "r\" id=\"businessidentifier\" placeholder=\"Business Identifier\" data-toggle=\"popover\"" +
                " data-html=\"true\" data-trigger=\"hover\" data-content=\"It is specifically the DUNS nu" +
                "mber for the trading partner.\" value=\"[rnifSettings.businessidentifier | htmlencode" +
                "]\" required/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label " +
                "for=\"businesslocation\" class=\"col-sm-3 control-label\">Business Location:</label>\r" +
                "\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name" +
                "=\"businesslocation\" id=\"businesslocation\" placeholder=\"Business Location\" value=\"" +
                "[rnifSettings.businesslocation | htmlencode]\" data-toggle=\"popover\" data-html=\"tru" +
                "e\" data-trigger=\"hover\" data-content=\"This property describes the location of the r" +
                "eceiver for this message. The location is not an address, but may be a city name.\"/" +
                ">\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\">Personal Certificate</h4>\r\n\r\n" +
                "  <div class=\"alert alert-dismissible fade in hidden\" id=\"privatecertificatesubject" +
                "\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria" +
                "-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></c" +
                "ontent></div>\r\n  \r\n  <div class=\"form-group\">\r\n    <label for=\"privatecertificate" +
                "\" class=\"col-sm-3 control-label\">Private Certificate:</label>\r\n    <div class=\"co" +
                "l-sm-4\">\r\n      <select class=\"form-control\" name=\"privatecertificate\" id=\"privat" +
                "ecertificate\" placeholder=\"Private Certificate\" data-toggle=\"popover\" data-html=\"t" +
                "rue\" data-trigger=\"hover\" data-content=\"A certificate with a private key is require" +
                "d to sign send messages and to decrypt receive messages. This application accepts " +
                "PKCS#12 certificates in the .pfx or .p12 format.\" onchange=\"javascript:rsb.connect.c" +
                "heckCertSelection($(this));\" certificate=\'{ \"password\": \"#rnifprofileSettings #pri" +
                "vatecertificatepassword\" }\' subject-container=\"privatecertificatesubject\">\r\n       " +
                " <option [rnifSettings.privatecertificate | equals(\'\', \'selected\', \'\')]></option>", 
                false, false), ctxi);
        // The call below is given "input" as its input name, so this category must be set first
        // for the certificate lookup to see it.
        SetTag.Execute(new SetTag(((string)(null)), "input.category", "Private", ((string)(null)), 
                    ((string)(null))), ctxi);
        // The call uses input for its parameters, out1 for each result item, and _meta for
        // metadata; out1 must match the name that WriteCertificateOption reads.
        string callUrl = "../api/certificates.rsd";
        string inputName = "input";
        string outputName = "out1";
        string metaName = "_meta";
        string sourceName = this.I();
        string sourcePath = this.b();
        bool callFlag = false;
        // Lazy creation of the shared delegate; after the first run this branch is skipped.
        if ((certificateCallback == null)) {
            certificateCallback = new ItemCallback(WriteCertificateOption);
        }
        // The certificate callback is the only non-null callback; the flag passed is false and the
        // other callbacks and the error callback are null.
        RSBCallKeyWord.Execute(new RSBCallKeyWord(callUrl, inputName, outputName, metaName, ((string)(null)), 
                    ((string)(null)), ((string)(null)), ((string)(null)), ((string)(null)), ((string)(null)), 
                    ((string)(null)), ((string)(null)), ((string)(null)), ((string)(null)), ((string)(null)), 
                    ((string)(null)), ((string)(null)), sourceName, sourcePath, ((string)(null)), 
                    ((string)(null)), ((string)(null)), ((string)(null)), ((string)(null)), ((string)(null)), 
                    callFlag, ((ItemCallback)(null)), certificateCallback, ((ItemCallback)(null)), ((ItemCallback)(null)), 
                    ((ErrorCallback)(null))), ctxi);
        // Appends an upload option, closes the select, and writes the password, public domain and
        // receiving URL fields. The script saves the receiving URL text once and, on each keyup,
        // replaces page.publicdomain (JSON-escaped into the script) with the typed value. For
        // example, if the saved text contains host1 and the user types host2, host1 becomes host2.
        // JavaScript's string replace changes only the first occurrence. An empty field restores
        // the saved text.
        PrintElement.WriteOutput(new PrintElement("\r\n        <option value=\"rsb:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Uploa" +
                "d Certificate</option>\r\n      </select>\r\n    </div>\r\n    <div class=\"col-sm-2\">" +
                "\r\n      <button type=\"button\" class=\"btn btn-default\" onclick=\"javascript:rsb.conn" +
                "ect.createCertModal($(\'#rnifprofileSettings #privatecertificate\'), $(\'#rnifprofileS" +
                "ettings #privatecertificatepassword\'), null, $(\'#rnifprofileSettings #privatecertif" +
                "icatesubject\'));\"><i class=\"fa fa-lock\"></i> Create Certificate</button>\r\n    </div>" +
                "\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"privatecertificatepassw" +
                "ord\" class=\"col-sm-3 control-label\">Certificate Password:</label>\r\n    <div class=\"co" +
                "l-sm-3\">\r\n      <input type=\"password\" class=\"form-control\" name=\"privatecertific" +
                "atepassword\" id=\"privatecertificatepassword\" placeholder=\"Certificate Password\" data" +
                "-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The password o" +
                "f the private certificate.\" value=\"[rnifSettings.privatecertificatepassword | htmlen" +
                "code]\"/>\r\n    </div>\r\n  </div>\r\n  \r\n  <h4 class=\"page-header\">Application URLs</h" +
                "4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"publicdomain\" class=\"col-sm-3 con" +
                "trol-label\">Public Domain:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"" +
                "text\" class=\"form-control\" name=\"publicdomain\" id=\"publicdomain\" placeholder=\"Publ" +
                "ic Domain\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content" +
                "=\"This should be set to the publicly accessible domain or IP address for your serve" +
                "r. The application will use this value to calculate the URLs that can be used for r" +
                "eceiving AS2 transactions and MDN responses. In order for these URLs to work as exp" +
                "ected, the Public Domain will need to map to the machine where MelmeTro Connect is hos" +
                "ted and your firewall will need to allow traffic from your partners\' IP addresses at" +
                " the port(s) configured.\" value=\"[rnifSettings.publicdomain | htmlencode]\"/>\r\n    </" +
                "div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label class=\"col-sm-3 control-l" +
                "abel\">Receiving URL:</label>\r\n    <div class=\"col-sm-9 settings-text\" id=\"receivingur" +
                "l\">\r\n      [page.puburl]pub/Receive.rsb\r\n    </div>\r\n  </div>\r\n</form>\r\n\r\n<script " +
                "type=\"text/javascript\">\r\n  $(document).ready(function() {\r\n    var receivingurl " +
                "= $(\"#rnifprofileSettings #receivingurl\").text();\r\n    $(\"#rnifprofileSettings #pu" +
                "blicdomain\").keyup(function() {\r\n      var publicdomain = $(this).val();\r\n      if (" +
                "publicdomain != \"\") {\r\n        $(\"#rnifprofileSettings #receivingurl\").text(receiv" +
                "ingurl.replace([page.publicdomain | jsonescape], publicdomain));\r\n      } else {\r\n   " +
                "     $(\"#rnifprofileSettings #receivingurl\").text(receivingurl);\r\n      }\r\n    });\r\n" +
                "  });\r\n</script>", false, false), ctxi);
    }
    /// <summary>
    /// Reports this page itself as the root keyword.
    /// </summary>
    public HelpPageBase GetRootKeyWord() {
        HelpPageBase root = this;
        return root;
    }
    public void ExecRSB(ScriptContext ctxi) {
        HelpPageBase.ApplyContext(this, ctxi);
    }
    /// <summary>
    /// Invoked through the call's callback, with out1 holding the current certificate. It writes an
    /// option whose value and text are out1.name.
    /// </summary>
    private static void WriteCertificateOption(ScriptContext ctxi) {
        // The option is marked selected when out1.name equals the saved private certificate. For
        // example, with a saved value of a.pfx, the a.pfx option is selected and every other
        // option is written plain.
        if (IfStatement.Evaluate(new IfStatement(((string)(null)), "out1.name", "equals", "[rnifSettings.privatecertificate]", 
                    ((string)(null)), ((string)(null))), ctxi)) {
            PrintElement.WriteOutput(new PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, 
                    false), ctxi);
        }
        else {
            PrintElement.WriteOutput(new PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi);
        }
    }
}
}
