/*
 * Renders the HTML settings form for an OFTP personal profile by writing markup fragments into the
 * script context, with four certificate dropdowns filled in between them. Exec runs the whole page
 * in one pass. It may first set an X-Frame-Options header. It then repeats a pattern: write markup
 * that opens a select, set input.category to Private, call ../api/certificates.rsd with a per-item
 * callback, then write markup that closes the select. Each of the four callbacks is a static
 * method held in a lazily created static delegate field. A callback writes one option for the item
 * it is given and marks it selected when out1.name equals that dropdown's stored oftpSettings
 * path. The order of the writes matters, because each select element is opened in one fragment and
 * closed in the next, and the callback's options land between them.
 */
namespace MelmeTro.includes
{
  using System;
  internal sealed class oftpProfileSettingsForm_rst:QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Delegate for the Data Decryption Certificate dropdown. It is static, so it is created on the
    /// first Exec and shared by every later render and instance.
    /// </summary>
    private static QuadeRix.ItemCallback privateKeyItemCallback;
    /// <summary>
    /// Delegate for the SSL Private Certificate dropdown, created lazily in Exec like the others.
    /// </summary>
    private static QuadeRix.ItemCallback sslKeyItemCallback;
    /// <summary>
    /// Delegate for the Auth Challenge Private Certificate dropdown, created lazily in Exec.
    /// </summary>
    private static QuadeRix.ItemCallback authChallengeKeyItemCallback;
    /// <summary>
    /// Delegate for the Sign Private Certificate dropdown, created lazily in Exec.
    /// </summary>
    private static QuadeRix.ItemCallback signKeyItemCallback;
    /// <summary>
    /// Does no work of its own; the four base arguments are passed through unchanged.
    /// </summary>
    public  oftpProfileSettingsForm_rst():base(null, null, null, "*")
    {
    }
    /// <summary>
    /// Writes the full page in document order. A fragment that opens a select must be written
    /// before its certificates call, and the fragment that closes it after, or the options would
    /// fall outside the select element.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      // The accessor may be null. In that case no response object is created and the header step
      // is skipped.
      QuadeRix.IFileAccessor a=QuadeRix.ContextFactory.CreateWrapper();
      QuadeRix.IDirectoryWriter d;
      // The frame header is written only when a file accessor exists and the keyword depth is at
      // most 1. Otherwise the page is rendered without X-Frame-Options.
      bool e = ((a == null) || (ctxi.Format.Validity.Depth() > 1));
      if(!e)
      {
        // The response object is used only to set the header, so the header is in place before any
        // markup is written.
        d = a.CreateResponse();
        d.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // Writes the form start: a PUT to api/profile.rsd, two hidden no-password inputs marked
      // rsb-form-nosubmit, a hidden type field set to OFTP, the server status alert, the SSID and
      // password fields, and the opening of the privatekeypath select. That select ends with an
      // empty option, which is selected when the stored privatekeypath equals ''.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<form class=\"form-horizontal form-settings sync-changes\" action=\"api/profile.rsd\" id=\"oftpProfileSettings\" name=\"oftpProfileSettings\" role=\"form\" method=\"PUT\" autocomplete=\"off\" data-success-message=\'Personal profile was saved.\'>\r\n  \r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"type\" value=\"OFTP\" style=\"display:none\"/>\r\n\r\n  <div class=\"form-result alert alert-dismissible fade in hidden fade-out col-sm-5\" id=\"serverStatus\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n\r\n  <h4 class=\"page-header\">Personal Id</h4>\r\n  \r\n  [SaveChanges()]\r\n  \r\n  <div class=\"form-group\">\r\n    <label for=\"ssid\" class=\"col-sm-3 control-label\">Odette Identifier (SSID Code):</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"ssid\" id=\"ssid\" placeholder=\"Identifier\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The local SSID code.\" value=\"[oftpSettings.ssid | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"password\" class=\"col-sm-3 control-label\">Password (SSID Password):</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"password\" class=\"form-control\" name=\"password\" id=\"password\" placeholder=\"Password\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The local password.\" data-rule-maxlength=\"8\" value=\"[oftpSettings.password | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\">Personal Certificate</h4>\r\n\r\n  <div class=\"alert alert-dismissible fade in hidden\" id=\"privatekeysubject\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"privatekeypath\" class=\"col-sm-3 control-label\">Data Decryption Certificate:</label>\r\n    <div class=\"col-sm-4\">\r\n      <select class=\"form-control\" name=\"privatekeypath\" id=\"privatekeypath\" placeholder=\"Encryption Certificate\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"A certificate with a private key is required to sign send messages and to decrypt receive messages. This application accepts PKCS#12 certificates in the .pfx or .p12 format.\" onchange=\"javascript:rsb.connect.checkCertSelection($(this));\" certificate=\'{ \"password\": \"#oftpProfileSettings #privatekeypassword\" }\' subject-container=\"privatekeysubject\">\r\n        <option [oftpSettings.privatekeypath | equals(\'\', \'selected\', \'\')]></option>", false, false), ctxi);
      // Sets input.category to Private just before the certificates call, which is given "input"
      // as its input name. The same tag is set again before each of the other three calls.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.category", "Private", null, null), ctxi);
      // The delegate is built only once. Later renders reuse the cached instance, which points at
      // the same static method.
      if(privateKeyItemCallback==null)
      {
        privateKeyItemCallback=new QuadeRix.ItemCallback(WritePrivateKeyOption);
      }
      // Calls ../api/certificates.rsd with output name out1, and the callback reads each item
      // through out1.name. Every argument passed here matches the other three calls except the
      // callback, so the four dropdowns differ only in how they mark the selected option.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("../api/certificates.rsd","input","out1","_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,this.I(),b(),null,null,null,null,null,null,false,null,privateKeyItemCallback,null,null,null), ctxi);
      // Closes the privatekeypath select with an extra rsb:uploadCert option. It then writes the
      // Create Certificate button, which is wired to the private key path, password, publickeypath
      // and subject elements, followed by the password and port fields. Next come the usessl
      // checkbox and the sslCertSettings block, which gets the hidden class unless usessl,
      // lowercased, equals 'true'. The fragment ends by opening the sslprivatekeypath select.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"rsb:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Certificate</option>\r\n      </select>\r\n    </div>\r\n    <div class=\"col-sm-2\">\r\n      <button type=\"button\" class=\"btn btn-default\" onclick=\"javascript:rsb.connect.createCertModal($(\'#oftpProfileSettings #privatekeypath\'), $(\'#oftpProfileSettings #privatekeypassword\'), $(\'#oftpProfileSettings #publickeypath\'), $(\'#oftpProfileSettings #privatekeysubject\'));\"><i class=\"fa fa-lock\"></i> Create Certificate</button>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"privatekeypassword\" class=\"col-sm-3 control-label\">Certificate Password:</label>\r\n    <div class=\"col-sm-3\">\r\n      <input type=\"password\" class=\"form-control\" name=\"privatekeypassword\" id=\"privatekeypassword\" placeholder=\"Certificate Password\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The password of the private certificate.\" value=\"[oftpSettings.privatekeypassword | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\">Server Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"port\" class=\"col-sm-3 control-label\">Port:</label>\r\n    <div class=\"col-sm-2\">\r\n      <input type=\"text\" class=\"form-control\" name=\"port\" id=\"port\" placeholder=\"Port\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The port where the application will listen for receive OFTP connections from your trading partners.\" value=\"[oftpSettings.port | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <div class=\"col-sm-12 \">\r\n      <div class=\"checkbox\">\r\n        <label>\r\n          <input type=\"checkbox\" name=\"usessl\" id=\"usessl\" value=\"true\" data-uncheckvalue=\"false\" [oftpSettings.usessl | tolower | equals(\'true\', \'checked\')]/> Use SSL\\TLS\r\n        </label>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"[oftpSettings.usessl | tolower | equals(\'true\', \'\', \'hidden\')]\" id=\"sslCertSettings\">\r\n\r\n    <div class=\"alert alert-dismissible fade in hidden\" id=\"importTLSResult\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n\r\n    <div class=\"alert alert-dismissible fade in hidden\" id=\"sslprivatekeysubject\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n\r\n    <div class=\"form-group\">\r\n      <label for=\"sslprivatekeypath\" class=\"col-sm-3 control-label\">SSL Private Certificate:</label>\r\n      <div class=\"col-sm-4\">\r\n        <select class=\"form-control\" name=\"sslprivatekeypath\" id=\"sslprivatekeypath\" placeholder=\"Encryption Certificate\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"A certificate with a private key is required to sign send messages and to decrypt receive messages. This application accepts PKCS#12 certificates in the .pfx or .p12 format.\" onchange=\"javascript:rsb.connect.checkCertSelection($(this));\" certificate=\'{ \"password\": \"#oftpProfileSettings #sslprivatekeypassword\" }\' subject-container=\"sslprivatekeysubject\">\r\n          <option [oftpSettings.sslprivatekeypath | equals(\'\', \'selected\', \'\')]></option>", false, false), ctxi);
      // Sets the same category again before the SSL certificates call, as it is before each of the
      // four calls.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.category", "Private", null, null), ctxi);
      // The SSL delegate is created on first use and then reused, like the other three.
      if(sslKeyItemCallback==null)
      {
        sslKeyItemCallback=new QuadeRix.ItemCallback(WriteSslKeyOption);
      }
      // Fills the SSL select. Its options fall inside the sslCertSettings block, so they are
      // hidden along with it when SSL is off.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("../api/certificates.rsd","input","out1","_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,this.I(),b(),null,null,null,null,null,null,false,null,sslKeyItemCallback,null,null,null), ctxi);
      // Closes the SSL select and the sslCertSettings block. It writes the SSL password, the
      // logdebug select (True or False, matched after lowercasing) and the server log folder
      // field. It then opens the authchallengeprivatekeypath select under the Optional Certificate
      // Settings header.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n          <option value=\"rsb:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Certificate</option>\r\n        </select>\r\n      </div>\r\n    </div>\r\n\r\n    <div class=\"form-group\">\r\n      <label for=\"sslprivatekeypassword\" class=\"col-sm-3 control-label\">Certificate Password:</label>\r\n      <div class=\"col-sm-3\">\r\n        <input type=\"password\" class=\"form-control\" name=\"sslprivatekeypassword\" id=\"sslprivatekeypassword\" placeholder=\"Certificate Password\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The password of the private certificate.\" value=\"[oftpSettings.sslprivatekeypassword | htmlencode]\"/>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"logdebug\" class=\"col-sm-3 control-label\">LogDebug:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"logdebug\" id=\"logdebug\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Enables enhanced logging for the application.\">\r\n        <option value=\"true\" [oftpSettings.logdebug | tolower | equals(\'true\', \'selected\')]>True</option>\r\n        <option value=\"false\" [oftpSettings.logdebug | tolower | equals(\'false\', \'selected\')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"serverlogfolder\" class=\"col-sm-3 control-label\">Server Log Folder:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"serverlogfolder\" id=\"serverlogfolder\" placeholder=\"Server Log Folder\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"\" value=\"[oftpSettings.serverlogfolder | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\">Optional Certificate Settings</h4>\r\n\r\n    <div class=\"alert alert-dismissible fade in hidden\" id=\"authchallengeprivatekeysubject\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"authchallengeprivatekeypath\" class=\"col-sm-3 control-label\">Auth Challenge Private Certificate:</label>\r\n    <div class=\"col-sm-4\">\r\n      <select class=\"form-control\" name=\"authchallengeprivatekeypath\" id=\"authchallengeprivatekeypath\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"A certificate with a private key is required to sign send messages and to decrypt receive messages. This application accepts PKCS#12 certificates in the .pfx or .p12 format.\" onchange=\"javascript:rsb.connect.checkCertSelection($(this));\" certificate=\'{ \"password\": \"#oftpProfileSettings #authchallengeprivatekeypassword\" }\' subject-container=\"authchallengeprivatekeysubject\">\r\n        <option [oftpSettings.authchallengeprivatekeypath | equals(\'\', \'selected\', \'\')]></option>", false, false), ctxi);
      // Sets the category again before the auth challenge certificates call.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.category", "Private", null, null), ctxi);
      // The auth challenge delegate is created once and then cached.
      if(authChallengeKeyItemCallback==null)
      {
        authChallengeKeyItemCallback=new QuadeRix.ItemCallback(WriteAuthChallengeKeyOption);
      }
      // Fills the auth challenge select with one option per certificate item.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("../api/certificates.rsd","input","out1","_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,this.I(),b(),null,null,null,null,null,null,false,null,authChallengeKeyItemCallback,null,null,null), ctxi);
      // Closes the auth challenge select and writes its password field and the subject alert for
      // the sign certificate. It then opens the signprivatekeypath select, whose empty option is
      // selected when the stored sign path is ''.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"rsb:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Certificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"authchallengeprivatekeypassword\" class=\"col-sm-3 control-label\">Certificate Password:</label>\r\n    <div class=\"col-sm-3\">\r\n      <input type=\"password\" class=\"form-control\" name=\"authchallengeprivatekeypassword\" id=\"authchallengeprivatekeypassword\" placeholder=\"Certificate Password\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The password of the private certificate.\" value=\"[oftpSettings.authchallengeprivatekeypassword | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"alert alert-dismissible fade in hidden\" id=\"signprivatekeysubject\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"signprivatekeypath\" class=\"col-sm-3 control-label\">Sign Private Certificate:</label>\r\n    <div class=\"col-sm-4\">\r\n      <select class=\"form-control\" name=\"signprivatekeypath\" id=\"signprivatekeypath\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"A certificate with a private key is required to sign send messages and to decrypt receive messages. This application accepts PKCS#12 certificates in the .pfx or .p12 format.\" onchange=\"javascript:rsb.connect.checkCertSelection($(this));\" certificate=\'{ \"password\": \"#oftpProfileSettings #signprivatekeypassword\" }\' subject-container=\"signprivatekeysubject\">\r\n        <option [oftpSettings.signprivatekeypath | equals(\'\', \'selected\', \'\')]></option>", false, false), ctxi);
      // Sets the category again before the final certificates call.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.category", "Private", null, null), ctxi);
      // The sign delegate is created once and then cached.
      if(signKeyItemCallback==null)
      {
        signKeyItemCallback=new QuadeRix.ItemCallback(WriteSignKeyOption);
      }
      // Fills the sign select. This is the last of the four certificates calls.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("../api/certificates.rsd","input","out1","_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,this.I(),b(),null,null,null,null,null,null,false,null,signKeyItemCallback,null,null,null), ctxi);
      // Closes the sign select and writes its password field and the verifycerts checkbox, which
      // is checked when the value, lowercased, equals 'true'. It also writes the Import Trusted CA
      // List button, which reports into importTLSResult, and the closing form tag. The script then
      // toggles sslCertSettings when usessl changes. On the form's success event it GETs
      // src/startServer.rsb?@json and shows the first item's rsb:emessage as an error, or "Server
      // Started." when there is none.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"rsb:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Certificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"signprivatekeypassword\" class=\"col-sm-3 control-label\">Certificate Password:</label>\r\n    <div class=\"col-sm-3\">\r\n      <input type=\"password\" class=\"form-control\" name=\"signprivatekeypassword\" id=\"signprivatekeypassword\" placeholder=\"Certificate Password\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The password of the private certificate.\" value=\"[oftpSettings.signprivatekeypassword | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n  \r\n  <div class=\"form-group\">\r\n    <div class=\"col-sm-5\">\r\n      <div class=\"checkbox\">\r\n        <label>\r\n          <input type=\"checkbox\" name=\"verifycerts\" id=\"verifycerts\" value=\"true\" data-uncheckvalue=\"false\" [oftpSettings.verifycerts |def | tolower | equals(\'true\', \'checked\')]/> Enable strong certificate verification from trusted CA\'s only\r\n        </label>\r\n      </div>\r\n    </div>\r\n    <div class=\"col-sm-2\">\r\n      <button type=\"button\" class=\"btn btn-default\" data-loading-text=\"Importing...\"  onclick=\"javascript:rsb.connect.importTSL($(this), $(\'#importTLSResult\'));\"><i class=\"fa fa-download\"></i> Import Trusted CA List</button>\r\n    </div>\r\n  </div>\r\n</form>\r\n\r\n<script type=\"text/javascript\">\r\n  $(document).ready(function() {\r\n    $(\"#oftpProfileSettings #usessl\").change(function() {\r\n      if ($(this).attr(\"checked\")) $(\"#oftpProfileSettings #sslCertSettings\").removeClass(\"hidden\");\r\n      else $(\"#oftpProfileSettings #sslCertSettings\").addClass(\"hidden\");\r\n    });\r\n\r\n    $(\"#oftpProfileSettings\").on(\"success\", function() {\r\n      $.ajax({\r\n        type: \"GET\",\r\n        url: \"src/startServer.rsb?@json\",\r\n        success: function(data, textStatus, jqXHR) {\r\n          var result = data\\[\"items\"\\];\r\n          if (result && result.length > 0 && result\\[0\\]\\[\"rsb:emessage\"\\]) {\r\n            var errorMsg = result\\[0\\]\\[\"rsb:emessage\"\\];\r\n            rsb.showResult($(\"#oftpProfileSettings #serverStatus\"), errorMsg, false);\r\n          } else {\r\n            rsb.showResult($(\"#oftpProfileSettings #serverStatus\"), \"Server Started.\", true);\r\n          }\r\n        }\r\n      });\r\n    });\r\n  });\r\n</script>", false, false), ctxi);
    }
    /// <summary>
    /// Returns this same instance as the root, so the page is its own root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      return this;
    }
    /// <summary>
    /// Hands this instance and the context to the base ApplyContext and adds no logic of its own.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
    /// <summary>
    /// Callback for the Data Decryption select, writing one option per certificate item. For
    /// example, if the stored privatekeypath is "a.pfx" and this item's name is "a.pfx", the option
    /// carries selected; any other name gives a plain option.
    /// </summary>
    private static void WritePrivateKeyOption(QuadeRix.ScriptContext ctxi_1)
    {
      bool h;
      // h is the inverse of the match, so the first branch below runs when the names are equal.
      h=!QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[oftpSettings.privatekeypath]" , null, null), ctxi_1);
      if(!h)
      {
        // This is the matching branch. It writes the option with selected so the saved certificate
        // shows as chosen.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi_1);
      }
      else
      {
        // This is the non-matching branch. It writes the same value and label without selected.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi_1);
      }
    }
    /// <summary>
    /// Same pattern as WritePrivateKeyOption, but compared against oftpSettings.sslprivatekeypath.
    /// The options go into the select inside sslCertSettings.
    /// </summary>
    private static void WriteSslKeyOption(QuadeRix.ScriptContext ctxi_1)
    {
      bool h;
      // Evaluates to true when this item's name equals the stored SSL path; h inverts that result.
      h=!QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[oftpSettings.sslprivatekeypath]" , null, null), ctxi_1);
      if(!h)
      {
        // Match: the saved SSL certificate is written as the selected option.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi_1);
      }
      else
      {
        // No match: a plain option with the same value and label.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n                <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi_1);
      }
    }
    /// <summary>
    /// Same pattern, compared against oftpSettings.authchallengeprivatekeypath, for the auth
    /// challenge select.
    /// </summary>
    private static void WriteAuthChallengeKeyOption(QuadeRix.ScriptContext ctxi_1)
    {
      bool h;
      // Evaluates to true when out1.name equals the stored auth challenge path; h inverts that
      // result.
      h=!QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[oftpSettings.authchallengeprivatekeypath]" , null, null), ctxi_1);
      if(!h)
      {
        // Match: the option is written with selected.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi_1);
      }
      else
      {
        // No match: the option is written without selected.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi_1);
      }
    }
    /// <summary>
    /// Same pattern, compared against oftpSettings.signprivatekeypath, for the sign select.
    /// </summary>
    private static void WriteSignKeyOption(QuadeRix.ScriptContext ctxi_1)
    {
      bool h;
      // Evaluates to true when out1.name equals the stored sign path; h inverts that result.
      h=!QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[oftpSettings.signprivatekeypath]" , null, null), ctxi_1);
      if(!h)
      {
        // Match: the option is written with selected.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi_1);
      }
      else
      {
        // No match: the option is written without selected.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi_1);
      }
    }
    /// <summary>
    /// Returns the result of Kerberos.GetDefaultDC for the given names only when check XOR key,
    /// minus 96, is zero; in every other case it returns null. For example, key 0 and check 96 give
    /// 96 - 96 = 0, so the lookup runs, while key 1 and check 96 give 97 - 96 = 1, so it returns
    /// null.
    /// </summary>
    internal static string FindDefaultDomainController(string[] names, short key, char check)
    {
      System.Collections.IEnumerable h=null;
      // The char and short are both promoted to int before the XOR, so the test compares whole
      // integer values.
      if(((check ^ key) - 96) == 0)
      {
        h=nsoftware.Sys.Internal.Public.Kerberos.GetDefaultDC(names);
      }
      // The cast only succeeds when the value is null or actually a string, so a non-string result
      // from the lookup would throw here.
      return (string)h;
    }
    /// <summary>
    /// Holds only fields and has no behavior. Every field starts at its default value (null, 0 or
    /// false) until something assigns it.
    /// </summary>
    internal sealed class ConnectionState2
    {
      internal QuadeRix.ProxyClient Connection;
      internal object State;
      internal int Index;
      internal QuadeRix.ConnectionException Owner;
      internal object Tag;
      internal string Host;
      internal string Name;
      internal string Path;
      /// <summary>
      /// The array has no length set here, so it is null until a caller assigns an array.
      /// </summary>
      internal bool[] Flags;
    }
  }
}
