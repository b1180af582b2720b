/*
 * Builds the advanced AS2 port settings form as HTML by writing literal markup segments in page
 * order, with script keywords run between them. The markup holds bracketed expressions such as
 * [port.httpuser | htmlencode] that read the port's saved values and the page's working tags. Two
 * calls to the certificates API fill the two private-certificate drop-downs through per-item
 * callbacks, which read the current item as out1 or out2. Saved custom headers are split into
 * page.customheadername# and page.customheadervalue# lists plus a count before the header rows are
 * written, so the reset, the parse and the row output must run in that order. The closing script
 * turns checkbox and row input back into single fields before the form is submitted.
 */
namespace MelmeTro.includes
{
  using System;
  using System.Configuration;
  using System.Text;
  using System.IO;
  using QuadeRix;

  /// <summary>
  /// Page keyword that Exec renders in full. GetRootKeyWord returns the instance itself, and
  /// ExecRSB passes the instance and context to HelpPageBase.ApplyContext.
  /// </summary>
  internal sealed class as2PortAdvancedForm_rst : HelpPageBase, IKeywordResolver
  {
    /// <summary>
    /// Item callback for the first certificates call, whose output is named out1. It is created on
    /// the first Exec and reused afterwards, and because it is static every instance shares it.
    /// </summary>
    private static ItemCallback alternateCertificateCallback;
    /// <summary>
    /// Item callback for the second certificates call, whose output is named out2. It is created
    /// lazily and shared in the same way as the field above.
    /// </summary>
    private static ItemCallback sslClientCertificateCallback;
    /// <summary>
    /// Runs once for each ';'-separated entry of port.httpcustomheader and fills the page's custom
    /// header name and value lists.
    /// </summary>
    private static ItemCallback customHeaderParseCallback;
    /// <summary>
    /// Runs once for each item of page.customheadername and writes one editable header row for it.
    /// </summary>
    private static ItemCallback customHeaderRowCallback;

    /// <summary>
    /// Passes three nulls and "*" to the base constructor, which gives them their meaning. The
    /// constructor does nothing else.
    /// </summary>
    public as2PortAdvancedForm_rst() : base(null, null, null, "*") {
    }

    /// <summary>
    /// Writes the whole form to ctxi in one pass. Each write lands where it is called, so moving
    /// any step moves its output within the page.
    /// </summary>
    protected internal override void Exec(ScriptContext ctxi) {
      // The wrapper can be null, and in that case no response header is set, but the form is still
      // written.
      IFileAccessor webResponse = ContextFactory.CreateWrapper();
      // The header is only set when the Validity depth is 0 or 1. For deeper values the markup is
      // still produced, just without the header.
      if(webResponse != null && ctxi.Format.Validity.Depth() <= 1) {
        // The response comes from the wrapper and is used only to add the header below.
        IDirectoryWriter response_headers_1 = webResponse.CreateResponse();
        	// X-Frame-Options SAMEORIGIN tells browsers to show this response inside a frame only
        	// when the framing page has the same origin.
        	response_headers_1.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The opening segment holds the form element (PUT to api/ports.rsd), the hidden port id, and
      // the streaming, restart and reliability checkboxes. Each checkbox lowercases its saved
      // value before comparing, so "TRUE" or "True" also produces checked. The restart warning
      // gets class hidden only when the lowercased value is 'false'. For example, "False" hides
      // it, while an empty value yields '' and leaves the warning visible.
      PrintElement.WriteOutput(new PrintElement(@"<form class=""form-horizontal form-settings sync-changes"" id=""as2PortAdvanced"" name=""as2PortAdvanced"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was successfully saved."">

  <div id=""paidMention"">
    <i><small>*These features are not available in the free version. Click <a href=""http://www.vendor.example/order/"" target=""_blank"">here</a> for other licensing options.</small></i>
  </div>

  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""advancedPortId"" value=""[page.currentportid]""/>
  
  <h4 class=""page-header"">Very Large Message Support (VLM)*</h4>

  [SaveChanges()]
  
  <div class=""form-group"">
    <div class=""col-sm-6"">
      <div class=""checkbox"">
        <label data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""When this functionality is selected, the application will send files using HTTP Chunked Transfer Encoding, which allows large files to be sent to a trading partner. Use this with caution as not all partners can receive this type of file."">
          <input type=""checkbox"" name=""httpenablechunkencoding"" id=""httpenablechunkencoding"" value=""true"" data-uncheckvalue=""false"" [port.httpenablechunkencoding | tolower | equals('true', 'checked')] ispaid=""true""/> 
          <span>Streaming - (HTTP chunked transfer encoding)</span>
        </label>
      </div>
    </div>
  </div>

  <div class=""alert alert-warning alert-dismissible fade in [port.useas2restart | tolower | equals('false', 'hidden', '')]"" id=""restartwarning""><button type=""button"" class=""close"" onclick=""$(this).parent().addClass('hidden');""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content>WARNING: If your trading partner does not support the AS2 Restart option, sending to this partner can result in unexpected errors.</content></div>

  <div class=""form-group"">
    <div class=""col-sm-6"">
      <div class=""checkbox"">
        <label data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Setting this option allows the application to resume sending files that were interrupted during transaction. This is useful when sending large files. Note that some partners may not support this functionality."">
          <input type=""checkbox"" name=""useas2restart"" id=""useas2restart"" value=""true"" data-uncheckvalue=""false"" [port.useas2restart | tolower | equals('true', 'checked')] ispaid=""true""/>
          <span>AS2 Restart</span>
        </label>
      </div>
    </div>
  </div>

  <h4 class=""page-header"">Reliability*</h4>

  <div class=""form-group"">
    <div class=""col-sm-6"">
      <div class=""checkbox"">
        <label data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""This option ensures that each attempt to send a particular document will be processed using the same Message Id. This is important for partners who process messages based on their Id so that the same document is not processed twice. Note that this functionality only exists when the partner has automation enabled."">
          <input type=""checkbox"" name=""enablereliability"" id=""enablereliability"" value=""true"" data-uncheckvalue=""false"" [port.enablereliability | tolower | equals('true', 'checked')] ispaid=""true""/>
          <span>AS2 Reliability</span>
        </label>
      </div>
    </div>
  </div>

  <h4 class=""page-header"">Local Folders*</h4>
", false, false), ctxi);
      // Runs LocalFolders.rst in the current context. Its output appears right under the Local
      // Folders heading, so this call must stay between the two markup writes around it.
      IncludeHandler.ExecuteIncluded(new IncludeHandler("LocalFolders.rst", null, I()), ctxi);
      // Starts the alternate profile section and opens the alternatecertificate select with a
      // blank option. That blank option is selected when port.alternatecertificate equals ''. The
      // select is left open so the options written by the callback land inside it.
      PrintElement.WriteOutput(new PrintElement(@"

  <h4 class=""page-header"">Alternate Local Profile*</h4>

  <div class=""form-group"">
    <label for=""alternateas2identifier"" class=""col-sm-3 control-label"">Local AS2 Identifier:</label>
    <div class=""col-sm-3"">
      <input type=""text"" class=""form-control"" name=""alternateas2identifier"" id=""alternateas2identifier"" placeholder=""Local AS2 Identifier"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""You can configure an alternate local AS2 identifier to use for this trading port. This will allow you send transactions to the same trading port from multiple identities. This setting will override the AS2 identifier set in the Profile tab of the application."" value=""[port.alternateas2identifier | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <div class=""alert alert-dismissible fade in hidden"" id=""alternatecertificatesubject""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>

  <div class=""form-group"">
    <label for=""alternatecertificate"" class=""col-sm-3 control-label"">Private Certificate:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""alternatecertificate"" id=""alternatecertificate"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""You can configure an alternate private key certificate to use for this trading partner. Setting this private certificate will override the personal certificate set in the Profile tab of the application."" onchange=""javascript:rsb.connect.checkCertSelection($(this));"" certificate='{ ""password"": ""#as2PortAdvanced #alternatecertificatepassword"" }' subject-container=""alternatecertificatesubject"" ispaid=""true"">
        <option value="""" [port.alternatecertificate | equals('', 'selected', '')]></option>", false, false), ctxi);
      // The certificates call below takes "input" as its input name, so input.category is set to
      // Private just before it runs.
      SetTag.Execute(new SetTag(null, "input.category", "Private", null, null), ctxi);
      // Creates the delegate only on the first run. Later runs reuse the stored static delegate.
      if(alternateCertificateCallback == null) {
        alternateCertificateCallback = new ItemCallback(WriteAlternateCertificateOption);
      }
      // Calls ../api/certificates.rsd with input "input" and output item "out1". For each item the
      // callback writes one option, so every certificate option sits between the blank option and
      // the upload option.
      RSBCallKeyWord.Execute(new RSBCallKeyWord("../api/certificates.rsd", "input", "out1", "_meta",
        null, null, null, null, null, null, null, null, null, null, null, null, null,
        I(), b(),
        null, null, null, null, null, null,
        false, null, alternateCertificateCallback, null, null, null), ctxi);
      // Closes the first select with an "rsb:uploadCert" option, which the select's onchange
      // handler receives like any other value. It then writes the certificate password field and
      // opens the SSL client section and its select, which is again left open for the callback's
      // options.
      PrintElement.WriteOutput(new PrintElement(@"
        <option value=""rsb:uploadCert"" style=""color:#428bca;"">&nbsp;+ Upload Certificate</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""alternatecertificatepassword"" class=""col-sm-3 control-label"">Certificate Password:</label>
    <div class=""col-sm-3"">
      <input type=""password"" class=""form-control"" name=""alternatecertificatepassword"" id=""alternatecertificatepassword"" placeholder=""Certificate Password"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The password of the alternate private certificate."" value=""[port.alternatecertificatepassword | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <h4 class=""page-header"">SSL Client Authentication*</h4>

  <div class=""alert alert-dismissible fade in hidden"" id=""sslclientcertificatesubject""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>

  <div class=""form-group"">
    <div class=""col-sm-6"">
      <div class=""checkbox"">
        <label data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content="""">
          <input type=""checkbox"" name=""sslclientusepersonal"" id=""sslclientusepersonal"" value=""true"" data-uncheckvalue=""false"" [port.sslclientusepersonal | tolower | equals('true', 'checked')] ispaid=""true""/> 
          <span>Use Personal Certificate</span>
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""sslclientcertificate"" class=""col-sm-3 control-label"">Private Certificate:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""sslclientcertificate"" id=""sslclientcertificate"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""These fields are optional and only need to be set if your trading partner requires SSL client authentication."" onchange=""javascript:rsb.connect.checkCertSelection($(this));"" certificate='{ ""password"": ""#as2PortAdvanced #sslclientcertificatepassword"" }' subject-container=""sslclientcertificatesubject"" ispaid=""true"">
        <option value="""" [port.sslclientcertificate | equals('', 'selected', '')]></option>", false, false), ctxi);
      // Set again before the second certificates call, so that call also sees input.category as
      // Private.
      SetTag.Execute(new SetTag(null, "input.category", "Private", null, null), ctxi);
      // Lazy, one-time creation of the delegate for the SSL client certificate options.
      if(sslClientCertificateCallback == null) {
        sslClientCertificateCallback = new ItemCallback(WriteSslClientCertificateOption);
      }
      // Same API call as before, but the output item is named out2, so
      // WriteSslClientCertificateOption reads out2.name and stays apart from the first list.
      RSBCallKeyWord.Execute(new RSBCallKeyWord("../api/certificates.rsd", "input", "out2", "_meta",
        null, null, null, null, null, null, null, null, null, null, null, null, null,
        I(), b(),
        null, null, null, null, null, null,
        false, null, sslClientCertificateCallback, null, null, null), ctxi);
      // Closes the SSL client select and writes the SSL password and HTTP authentication fields. A
      // radio button is checked only when the lowercased saved type equals 'basic' or 'digest'.
      // The segment ends with the empty hidden httpcustomheader field, which only the beforeSubmit
      // script fills.
      PrintElement.WriteOutput(new PrintElement(@"
        <option value=""rsb:uploadCert"" style=""color:#428bca;"">&nbsp;+ Upload Certificate</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""sslclientcertificatepassword"" class=""col-sm-3 control-label"">Certificate Password:</label>
    <div class=""col-sm-3"">
      <input type=""password"" class=""form-control"" name=""sslclientcertificatepassword"" id=""sslclientcertificatepassword"" placeholder=""Certificate Password"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The password of the SSL client certificate."" value=""[port.sslclientcertificatepassword | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <h4 class=""page-header"">HTTP Authentication*</h4>

  <div class=""form-group"">
    <div class=""col-sm-6"">
      <div class=""checkbox"">
        <label data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""These fields are optional and only need to be set if your trading partner requires HTTP authentication."">
          <input class=""paid"" type=""checkbox"" name=""usehttpauthentication"" id=""usehttpauthentication"" value=""true"" data-uncheckvalue=""false"" [port.usehttpauthentication | tolower | equals('true', 'checked')] ispaid=""true""/>
          <span>Use HTTP authentication</span>
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""httpauthenticationtype"" class=""col-sm-3 control-label"">HTTP Authentication Type:</label>
    <div id=""httpauthenticationtype"" class=""col-sm-8"">
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" class="""" name=""httpauthenticationtype"" id=""httpauthtypeBasic"" value=""basic"" [port.httpauthenticationtype | tolower | equals('basic', 'checked', '')] ispaid=""true""/>
        Basic
      </label>
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" class="""" name=""httpauthenticationtype"" id=""httpauthtypeDigest"" value=""digest"" [port.httpauthenticationtype | tolower | equals('digest', 'checked', '')] ispaid=""true""/>
        Digest
      </label>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""httpuser"" class=""col-sm-3 control-label"">User:</label>
    <div class=""col-sm-3"">
      <input type=""text"" class=""form-control"" name=""httpuser"" id=""httpuser"" placeholder=""User"" value=""[port.httpuser | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""httppassword"" class=""col-sm-3 control-label"">Password:</label>
    <div class=""col-sm-3"">
      <input type=""password"" class=""form-control"" name=""httppassword"" id=""httppassword"" placeholder=""Password"" value=""[port.httppassword | htmlencode]"" ispaid=""true""/>
    </div>
  </div>
  
  <h4 class=""page-header"">Custom Headers*</h4>

  <input type=""hidden"" name=""httpcustomheader"" id=""httpcustomheader""/>
", false, false), ctxi);
      // The count must start at 0 here, because ParseCustomHeader adds 1 for each entry it
      // receives.
      SetTag.Execute(new SetTag(null, "page.customheadercount", "0", null, null), ctxi);
      // Lazy, one-time creation of the parse delegate.
      if(customHeaderParseCallback == null) {
        customHeaderParseCallback = new ItemCallback(ParseCustomHeader);
      }
      // Splits the saved port.httpcustomheader on ';' and runs ParseCustomHeader once per entry.
      // For example, "A=1;B=2" gives two calls, leaving count 2, names A and B, and values 1 and
      // 2.
      EnumKeyword.ExecuteItem(new EnumKeyword(null, null, null, ";", null, null, "[port.httpcustomheader]", null, false, null, customHeaderParseCallback, null), ctxi);
      // A count still at 0 means no entries were parsed. In that case one blank pair is seeded, so
      // the page still shows a single empty header row.
      if(IfStatement.Evaluate(new IfStatement(null, "page.customheadercount", "equals", "0", null, null), ctxi)) {
        // Adds an empty name to the list, so the row enumeration below has exactly one item.
        SetTag.Execute(new SetTag(null, "page.customheadername#", "", null, null), ctxi);
        // Adds the matching empty value at the same position as the name.
        SetTag.Execute(new SetTag(null, "page.customheadervalue#", "", null, null), ctxi);
        // Setting the count to 1 also makes each row's remove button carry class hidden, so the
        // lone blank row cannot be removed.
        SetTag.Execute(new SetTag(null, "page.customheadercount", "1", null, null), ctxi);
      }
      // Writes the opening of the customHTTPHeaders container and its Name and Value column
      // labels. The container is left open so the rows written below go inside it.
      PrintElement.WriteOutput(new PrintElement(@"

  <div id=""customHTTPHeaders"">
    <div class=""form-group"">
      <div class=""col-sm-3"" align=""center"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The name of custom header to send out with your request. Can not contain &quot;;&quot;""><label>Name</label></div>
      <div class=""col-sm-3"" align=""center"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The value of custom header to send out with your request. Can not contain &quot;;&quot;""><label>Value</label></div>
    </div>", false, false), ctxi);
      // Lazy, one-time creation of the row delegate.
      if(customHeaderRowCallback == null) {
        customHeaderRowCallback = new ItemCallback(WriteCustomHeaderRow);
      }
      // Enumerates page.customheadername and runs WriteCustomHeaderRow once per name, with _index
      // and _value set for each item.
      EnumKeyword.ExecuteItem(new EnumKeyword(null, "page.customheadername", null, null, null, null, null, null, false, null, customHeaderRowCallback, null), ctxi);
      // Closes the header container and writes the Other Settings fields and the SSL protocol
      // checkboxes. Selects compare in upper or lower case, so a saved "aes" selects AES. Protocol
      // boxes use contains on the lowercased list, so "TLSv1.1,TLSv1.2" checks both. Before
      // submit, the script joins the checked protocols with commas (TLSv1.1 and TLSv1.2 give
      // "TLSv1.1,TLSv1.2") and serializes the header rows into httpcustomheader. After a
      // successful save it updates portRestart and sendRestartButton, which sit outside the form.
      PrintElement.WriteOutput(new PrintElement(@"
  </div>

  <div class=""form-group"" ispaid=""true"">
    <button type=""button"" class=""btn btn-default"" onclick=""rsb.connect.addCustomItem($('#customHTTPHeaders'), 'Name', 'Value')"">Add Header</button>
  </div>

  <h4 class=""page-header"">Other Settings</h4>

  <div class=""form-group"">
    <label for=""asyncmdntimeout"" class=""col-sm-3 control-label"">Async MDN Timeout:</label>
    <div class=""col-sm-2"">
      <input type=""text"" class=""form-control"" name=""asyncmdntimeout"" id=""asyncmdntimeout"" placeholder=""Timeout"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The HTTP response timeout to observe when returning an asynchronous MDN receipt, in seconds. By default, this value is set to 60 seconds."" value=""[port.asyncmdntimeout | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""invalidfilenamemdnaction"" class=""col-sm-3 control-label"">Duplicate File Action:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""invalidfilenamemdnaction"" id=""invalidfilenamemdnaction"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Determines the behavior of the file written and response issued when an invalid filename is encountered in accordance with the Filename Preservation with associated MDN Response as requested by the Financial Services Technical Consortium (fstc.org). When Continue us selected, an invalid filename will be renamed with no warning sent to the partner. When Warning is selected, the filename will be renamed and the trading partner will receive a warning in the MDN reply. When Failure is selected, invalid filenames will not be written, and an error will be returned in the MDN."">
        <option value=""Continue"" [port.invalidfilenamemdnaction | tolower | equals('continue', 'selected')]>Continue</option>
        <option value=""Warning"" [port.invalidfilenamemdnaction | tolower | equals('warning', 'selected')]>Warning</option>
        <option value=""Failure"" [port.invalidfilenamemdnaction | tolower | equals('failure', 'selected')]>Failure</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""invalidfilenamemdninterval"" class=""col-sm-3 control-label"">Duplicate File Interval (minutes):</label>
    <div class=""col-sm-2"">
      <input type=""text"" class=""form-control"" name=""invalidfilenamemdninterval"" id=""invalidfilenamemdninterval"" placeholder=""Duplicate File Interval"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The application will remember files that have been received for the specified interval even if they have been removed from the receive directory. If a value of 0 is specified, the application will not clear the received file list until the server is restarted."" value=""[port.invalidfilenamemdninterval | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""encryptionalgorithm"" class=""col-sm-3 control-label"">Encryption Algorithm:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""encryptionalgorithm"" id=""encryptionalgorithm"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The encryption algorithm to use."">
        <option value=""3DES"" [port.encryptionalgorithm | toupper | equals('3DES', 'selected')]>3DES</option>
        <option value=""RC2"" [port.encryptionalgorithm | toupper | equals('RC2', 'selected')]>RC2</option>
        <option value=""RC2CBC40"" [port.encryptionalgorithm | toupper | equals('RC2CBC40', 'selected')]>RC2CBC40</option>
        <option value=""RC2CBC64"" [port.encryptionalgorithm | toupper | equals('RC2CBC64', 'selected')]>RC2CBC64</option>
        <option value=""DES"" [port.encryptionalgorithm | toupper | equals('DES', 'selected')]>DES</option>
        <option value=""AES"" [port.encryptionalgorithm | toupper | equals('AES', 'selected')]>AES</option>
        <option value=""AESCBC192"" [port.encryptionalgorithm | toupper | equals('AESCBC192', 'selected')]>AESCBC192</option>
        <option value=""AESCBC256"" [port.encryptionalgorithm | toupper | equals('AESCBC256', 'selected')]>AESCBC256</option>
      </select>
    </div>
  </div>
  
  <div class=""form-group"">
    <label for=""excludedextensions"" class=""col-sm-3 control-label"">Excluded Extensions:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""excludedextensions"" id=""excludedextensions"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Excluded Extensions"" data-content=""The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib)."" value=""[port.excludedextensions | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""extensionmap"" class=""col-sm-3 control-label"">Extension Map:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""extensionmap"" id=""extensionmap"" placeholder=""Extension Map"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""A set of name-value pairs for HTTP Content-Type headers to match to a given extension (Ex: .ext=value,.ext=value,.ext=value)."" value=""[port.extensionmap | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""httpsubject"" class=""col-sm-3 control-label"">HTTP Subject:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""httpsubject"" id=""httpsubject"" placeholder=""HTTP Subject"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The HTTP Subject header to be included in the transactions. While not used in AS2, some solutions may use this header for additional business logic and processing."" value=""[port.httpsubject | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""logdebug"" class=""col-sm-3 control-label"">LogDebug:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""logdebug"" id=""logdebug"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Enables enhanced logging for the application."">
        <option value=""true"" [port.logdebug | tolower | equals('true', 'selected')]>True</option>
        <option value=""false"" [port.logdebug | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>
  
  <div class=""form-group"">
    <label for=""logrequests"" class=""col-sm-3 control-label"">LogRequests:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""logrequests"" id=""logrequests"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""When false is selected, the payload and request logs will not be written when sending and receiving files. This will conserve disk space for sending and receiving large files. Note that this is only valid when streaming is turned on."">
        <option value=""true"" [port.logrequests | tolower | equals('true', 'selected')]>True</option>
        <option value=""false"" [port.logrequests | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""messageid"" class=""col-sm-3 control-label"">Message Id:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""messageid"" id=""messageid"" placeholder=""Message Id"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Used to overwrite the message Id."" value=""[port.messageid | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""parsefdaextensions"" class=""col-sm-3 control-label"" >ParseFDAExtensions:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""parsefdaextensions"" id=""parsefdaextensions"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The FDA requires additional headers that allow for specific processing in their data centers. When setting this option to true, the file name placed in the send folder should have the FDA center and FDA submission type as the first two parts of the name separated by periods. For example, the file name CDRH.Adverse_Events.myfile.tar.gz will be sent with the FDA required headers X-Cyclone-Metadata-FdaCenter: CDRH and X-Cyclone-Metadata-FdaSubmissionType: Adverse_Events, and the file name will be myfile.tar.gz."">
        <option value=""true"" [port.parsefdaextensions | tolower | equals('true', 'selected')]>True</option>
        <option value=""false"" [port.parsefdaextensions | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""signaturealgorithm"" class=""col-sm-3 control-label"">Signature Algorithm:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""signaturealgorithm"" id=""signaturealgorithm"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The signature algorithm to use."">
        <option value=""MD5"" [port.signaturealgorithm | toupper | equals('MD5', 'selected')]>MD5</option>
        <option value=""SHA1"" [port.signaturealgorithm | toupper | equals('SHA1', 'selected')]>SHA1</option>
        <option value=""SHA256"" [port.signaturealgorithm | toupper | equals('SHA256', 'selected')]>SHA256</option>
        <option value=""SHA384"" [port.signaturealgorithm | toupper | equals('SHA384', 'selected')]>SHA384</option>
        <option value=""SHA512"" [port.signaturealgorithm | toupper | equals('SHA512', 'selected')]>SHA512</option>
        <option value=""SHA224"" [port.signaturealgorithm | toupper | equals('SHA224', 'selected')]>SHA224</option>
      </select>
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
    $(""#as2PortAdvanced"").on(""beforeSubmit"", function() {
      var sslenabledprotocols = """";
      $(""#as2PortAdvanced input.sslenabledprotocolsopt"").each(function() {
        if ($(this).attr(""checked"")) {
          if (sslenabledprotocols.length > 0) {
            sslenabledprotocols += "","";
          }
          sslenabledprotocols += $(this).val();
        }
      });
      $(""#as2PortAdvanced #sslenabledprotocols"").val(sslenabledprotocols);
      $(""#as2PortAdvanced #httpcustomheader"").val(rsb.connect.getCustomValue($(""#as2PortAdvanced #customHTTPHeaders""), false));
    });
    $(""#as2PortAdvanced"").on(""success"", function() {
      var restart = $(""#useas2restart"").attr(""checked"");
      if (restart) {
        $(""#portRestart"").val(""true"");
        $(""#sendRestartButton"").removeClass(""hidden"");
      } else {
        $(""#portRestart"").val(""false"");
        $(""#sendRestartButton"").addClass(""hidden"");
      }
    });
    $(""#as2PortAdvanced #useas2restart"").change(function() {
      var restart = $(""#useas2restart"").attr(""checked"");
      if (restart) {
        $(""#as2PortAdvanced #restartwarning"").removeClass(""hidden"");
      } else {
        $(""#as2PortAdvanced #restartwarning"").addClass(""hidden"");
      }
    });
  });
</script>", false, false), ctxi);
    }

    /// <summary>
    /// Returns this instance as the root keyword. There is no lookup and no other state involved.
    /// </summary>
    public HelpPageBase GetRootKeyWord() {
      // Holds the value that is returned.
      HelpPageBase ret_val;
      // The instance itself is the result.
      ret_val = this;
      return ret_val;
    }
    /// <summary>
    /// Delegates straight to HelpPageBase.ApplyContext with this instance and the given context.
    /// </summary>
    public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }

    /// <summary>
    /// Runs once per certificate returned by the first certificates call, and writes an option
    /// whose value and text are out1.name.
    /// </summary>
    private static void WriteAlternateCertificateOption(ScriptContext ctxi) {
      // The option is marked selected only when the item's name equals port.alternatecertificate.
      // For example, with a saved value "b" and items "a" and "b", only the "b" option is
      // selected.
      if(IfStatement.Evaluate(new IfStatement(null, "out1.name", "equals", "[port.alternatecertificate]", null, null), ctxi)) {
        // Matching branch: the option carries the selected attribute.
        PrintElement.WriteOutput(new PrintElement(@"
            <option value=""[out1.name]"" selected>[out1.name]</option>", false, false), ctxi);
      } else {
        // Non-matching branch: the same option without selected. If no item matches, the blank
        // option written before the call keeps its own selected test.
        PrintElement.WriteOutput(new PrintElement(@"
              <option value=""[out1.name]"">[out1.name]</option>", false, false), ctxi);
      }
    }

    /// <summary>
    /// Runs once per certificate returned by the second certificates call, and reads out2.name so
    /// the two lists do not mix.
    /// </summary>
    private static void WriteSslClientCertificateOption(ScriptContext ctxi) {
      // Compares against port.sslclientcertificate, so the saved SSL client certificate becomes
      // the selected option.
      if(IfStatement.Evaluate(new IfStatement(null, "out2.name", "equals", "[port.sslclientcertificate]", null, null), ctxi)) {
        // Matching branch: the option is written with selected.
        PrintElement.WriteOutput(new PrintElement(@"
            <option value=""[out2.name]"" selected>[out2.name]</option>", false, false), ctxi);
      } else {
        // Non-matching branch: the option is written without selected.
        PrintElement.WriteOutput(new PrintElement(@"
              <option value=""[out2.name]"">[out2.name]</option>", false, false), ctxi);
      }
    }

    /// <summary>
    /// Runs once per ';'-separated entry, with the entry in _value. Splitting on '=' gives the name
    /// as field 1 and the value as field 2. For example, "X-Test=abc" appends name X-Test and value
    /// abc, and raises the count by 1.
    /// </summary>
    private static void ParseCustomHeader(ScriptContext ctxi) {
      // Raising the count for each entry is what lets Exec tell an empty list (count still 0)
      // apart from a filled one.
      SetTag.Execute(new SetTag(null, "page.customheadercount", "[page.customheadercount | add('1')]", null, null), ctxi);
      // Appends the part before '=' to the name list. Names and values are appended in the same
      // call, so they stay paired by position.
      SetTag.Execute(new SetTag(null, "page.customheadername#", "[_value | split('=', 1)]", null, null), ctxi);
      // Appends field 2 after splitting on '=' to the value list, at the same position as the name
      // just added.
      SetTag.Execute(new SetTag(null, "page.customheadervalue#", "[_value | split('=', 2)]", null, null), ctxi);
    }

    /// <summary>
    /// Writes one header row for the current name. The name comes from _value, and the matching
    /// value is read from page.customheadervalue#[_index], so the two lists must be the same length
    /// and in the same order. The remove button is given class hidden when the count is 1, which
    /// keeps a single row on the page.
    /// </summary>
    private static void WriteCustomHeaderRow(ScriptContext ctxi) {
      PrintElement.WriteOutput(new PrintElement(@"
      <div class=""form-group custom-item-group"" ispaid=""true"">
        <div class=""col-sm-3"">
          <input type=""text"" class=""form-control item-key"" id=""customheadername#[_index]"" placeholder=""Header"" value=""[_value | htmlencode]""/>
        </div>
        <div class=""col-sm-3"">
          <input type=""text"" class=""form-control item-value"" id=""customheadervalue#[_index]"" placeholder=""Value"" value=""[page.customheadervalue#[_index] | htmlencode]""/>
        </div>
        <button type=""button"" class=""close pull-left [page.customheadercount | equals('1', 'hidden', '')]""><span aria-hidden=""true"" onclick=""rsb.connect.removeCustomItem($('#customHTTPHeaders'), this)"">&times;</span></button>
      </div>", false, false), ctxi);
    }
  }
}
