/*
 * Renders the advanced settings form for a port profile as HTML, writing fixed markup blocks one
 * after another into the script context and interleaving calls that fill in the dynamic parts.
 * Exec is the only rendering path: it may set a framing header, then asks the certificates API
 * once for public certificates and builds five selects from that shared result. It then makes two
 * more direct API calls for private certificates, one for the alternate profile and one for SSL
 * client authentication. The rows of each select come from a static per-item callback, which
 * compares the current item's name with the stored port value to decide which option is selected.
 * These callbacks are created on first use and cached in static fields shared by every instance.
 * Order matters throughout because the output is one stream: each select is opened in one block,
 * filled by a call, and closed by the next block.
 */
namespace MelmeTro.includes
{
    using System;
    using System.IO;
    using System.Web;
    
    /// <summary>
    /// The page is also its own keyword resolver. GetRootKeyWord hands back this instance and
    /// ExecRSB applies the context through the base class, while Exec produces all of the markup.
    /// </summary>
    internal sealed class oftpPortAdvancedForm_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        
        /// <summary>
        /// Cached delegates for the per-item option writers, one for each certificate select. They
        /// are static, so each is built by the first Exec that reaches its select and is then
        /// reused by every later render and every instance. Until then each field is null.
        /// </summary>
        private static QuadeRix.ItemCallback authChallengeCertCallback;
        
        /// <summary>
        /// Delegate for WriteSignCertOption, which fills the Verification Certificate select from
        /// the shared public feed.
        /// </summary>
        private static QuadeRix.ItemCallback signCertCallback;
        
        /// <summary>
        /// Delegate for WriteReceiptSignCertOption, which fills the Receipt Verification
        /// Certificate select.
        /// </summary>
        private static QuadeRix.ItemCallback receiptSignCertCallback;
        
        /// <summary>
        /// Delegate for WriteRolloverCertOption, which fills the Rollover Certificate select.
        /// </summary>
        private static QuadeRix.ItemCallback rolloverCertCallback;
        
        /// <summary>
        /// Delegate for WriteRolloverSignCertOption, which fills the Rollover Verification
        /// Certificate select.
        /// </summary>
        private static QuadeRix.ItemCallback rolloverSignCertCallback;
        
        /// <summary>
        /// Delegate for WriteAlternateCertOption, which is used with the direct Private-category
        /// call rather than the shared public feed.
        /// </summary>
        private static QuadeRix.ItemCallback alternateCertCallback;
        
        /// <summary>
        /// Delegate for WriteSslClientCertOption. It is the only writer that reads out2, so it must
        /// stay paired with the SSL call that passes out2.
        /// </summary>
        private static QuadeRix.ItemCallback sslClientCertCallback;
        
        /// <summary>
        /// Passes fixed arguments to the base page and sets no state of its own. Everything Exec
        /// reads comes from the context or from the static callbacks.
        /// </summary>
        public oftpPortAdvancedForm_rst() : 
                base(null, null, null, "*")
        {
        }
        
        /// <summary>
        /// Writes the whole form into ctxi in document order. Nothing is collected first and
        /// reordered, so each block must be emitted exactly where the HTML needs it. If a
        /// select-filling call moved outside the blocks that open and close its select, its options
        /// would land outside the element.
        /// </summary>
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // The wrapper can be null. In that case no header is set, but the rest of the form is
            // still written.
            QuadeRix.IFileAccessor httpContext = QuadeRix.ContextFactory.CreateWrapper();
            // The header step runs only when the depth value is 0 or 1. At a depth of 2 or more
            // the header is skipped, but the body below is still written in full.
            if (((httpContext != null) 
                        && (ctxi.Format.Validity.Depth() <= 1)))
            {
                QuadeRix.IDirectoryWriter response = httpContext.CreateResponse();
                // SAMEORIGIN tells browsers to allow this response inside a frame only on pages
                // from the same origin.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The two hidden password inputs carry the class mirorel-form-nosubmit. Every
            // certificate select begins with an empty option that is selected when the stored
            // value is empty, so a blank setting round-trips as blank.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"oftpPortAdvanced\" name" +
                        "=\"oftpPortAdvanced\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"" +
                        "off\" data-success-message=\"Port profile was saved.\">\r\n\r\n  <div id=\"paidMention\">" +
                        "\r\n    <i><small>*These features are not available in the free version. Click <a" +
                        " href=\"http://www.melmetro.example/order/\" target=\"_blank\">here</a> for other licens" +
                        "ing options.</small></i>\r\n  </div>\r\n  \r\n  <input type=\"password\" name=\"no-pa" +
                        "ssword\" class=\"mirorel-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input " +
                        "type=\"password\" name=\"no-password\" class=\"mirorel-form-nosubmit\" value=\"\" style=" +
                        "\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"settingsPortId\" va" +
                        "lue=\"[page.currentportid]\"/>\r\n  \r\n  <h4 class=\"page-header\"><span data-toggle" +
                        "=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Certificates a" +
                        "re required to verify signatures, encrypt send communications. Your trading par" +
                        "tner might choose to use different certificates for different purposes, or th" +
                        "e same certificate for everything. These certificates are only used by version" +
                        " 2.0 of the OFTP specification.\">Optional Certificates (PEM/CER Format)</span>" +
                        "</h4>\r\n\r\n  [SaveChanges()]\r\n", false, false), ctxi);
            // Sets input.category to Public before the first certificates call. The later Private
            // calls set it again right before they run, so each lookup gets the category it needs
            // whatever came earlier.
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.category", "Public", null, null), ctxi);
            // Runs the certificates API once and passes publiccertfeed as the name for its result.
            // The five public selects below read [_feeds.publiccertfeed] instead of calling the
            // API again. This call must therefore stay ahead of all five, and renaming the feed
            // means changing all six places.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("../api/certificates.rsd", "input", null, "_meta", null, null, "publiccertfeed", null,
                        null, null, null, null, null, null, null, null, null, I(), b(), null, null,
                        null, null, null, null, false, null, null, null, null, null), ctxi);
            // Opens the Auth Challenge select. Its certificate attribute is an empty JSON object
            // because these public certificates have no password input, unlike the alternate and
            // SSL selects. The subject-container value names the hidden alert div just above by
            // id, so the two ids must stay equal.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n  <div class=\"alert alert-dismissible fade in hidden\" id=\"authchallengecertsu" +
                        "bject\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\">" +
                        "<span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button" +
                        "><content></content></div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"auth" +
                        "challengecert\" class=\"col-sm-3 control-label\">Auth Challenge Certificate:</labe" +
                        "l>\r\n    <div class=\"col-sm-4\">\r\n      <select class=\"form-control\" name=\"authchal" +
                        "lengecert\" id=\"authchallengecert\" data-toggle=\"popover\" data-html=\"true\" data-" +
                        "trigger=\"hover\" data-content=\"\" onchange=\"javascript:mirorel.connect.checkCertSelect" +
                        "ion($(this));\" certificate=\'{}\' subject-container=\"authchallengecertsubject\"" +
                        ">\r\n        <option value=\"\" [port.authchallengecert | equals(\'\', \'selected\'" +
                        ", \'\')]></option>", false, false), ctxi);
            // Source, output and meta names for the auth challenge rows. The output name out1 must
            // match the name WriteAuthChallengeCertOption reads, or each row's name and value
            // would not come from the current item.
            string authFeed = "[_feeds.publiccertfeed]";
            string authOutput = "out1";
            string authMeta = "_meta";
            string authCallerPath = I();
            string authCallerBase = b();
            // Passed unchanged as false, the same as in the other six select calls.
            bool authFlag = false;
            // Creates the delegate only when the cached field is still null, so a second render
            // skips the allocation.
            if ((authChallengeCertCallback == null))
            {
                authChallengeCertCallback = new QuadeRix.ItemCallback(WriteAuthChallengeCertOption);
            }
            // Walks the public feed and calls WriteAuthChallengeCertOption once per item, emitting
            // one option each. If the feed is empty nothing is written here, and the select holds
            // only the blank option and the upload entry.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(authFeed, null, authOutput, authMeta, null, null, null, null, null, null, null, null, null, null, null, null, null, authCallerPath, authCallerBase, null, null, null, null, null, null, authFlag, null, authChallengeCertCallback, null, null, null), ctxi);
            // The Upload Certificate entry is rendered after the feed options, so it is always the
            // last option in the list. Its value mirorel:uploadCert is a sentinel that the
            // select's onchange handler receives, not a certificate name.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"mirorel:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Ce" +
                        "rtificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"al" +
                        "ert alert-dismissible fade in hidden\" id=\"signcertsubject\"><button type=\"button\"" +
                        " class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;" +
                        "</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n\r" +
                        "\n  <div class=\"form-group\">\r\n    <label for=\"signcert\" class=\"col-sm-3 control-" +
                        "label\">Verification Certificate:</label>\r\n    <div class=\"col-sm-4\">\r\n      <se" +
                        "lect class=\"form-control\" name=\"signcert\" id=\"signcert\" data-toggle=\"popover\" " +
                        "data-html=\"true\" data-trigger=\"hover\" data-content=\"\" onchange=\"javascript:mirorel.co" +
                        "nnect.checkCertSelection($(this));\" certificate=\'{}\' subject-container=\"signce" +
                        "rtsubject\">\r\n        <option value=\"\" [port.signcert | equals(\'\', \'selected" +
                        "\', \'\')]></option>", false, false), ctxi);
            // Same steps for the Verification Certificate select, reading the shared public feed
            // again instead of making a new API request.
            string signFeed = "[_feeds.publiccertfeed]";
            string signOutput = "out1";
            string signMeta = "_meta";
            string signCallerPath = I();
            string signCallerBase = b();
            // Passed unchanged as false, as in every other select call.
            bool signFlag = false;
            if ((signCertCallback == null))
            {
                signCertCallback = new QuadeRix.ItemCallback(WriteSignCertOption);
            }
            // Fills the Verification Certificate rows through WriteSignCertOption, which compares
            // each item against port.signcert.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(signFeed, null, signOutput, signMeta, null, null, null, null, null, null, null, null, null, null, null, null, null, signCallerPath, signCallerBase, null, null, null, null, null, null, signFlag, null, signCertCallback, null, null, null), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"mirorel:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Ce" +
                        "rtificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"al" +
                        "ert alert-dismissible fade in hidden\" id=\"receiptsigncertsubject\"><button type=" +
                        "\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true" +
                        "\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></d" +
                        "iv>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"receiptsigncert\" class=\"col" +
                        "-sm-3 control-label\">Receipt Verification Certificate:</label>\r\n    <div class=" +
                        "\"col-sm-4\">\r\n      <select class=\"form-control\" name=\"receiptsigncert\" id=\"recei" +
                        "ptsigncert\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-con" +
                        "tent=\"\" onchange=\"javascript:mirorel.connect.checkCertSelection($(this));\" certificat" +
                        "e=\'{}\' subject-container=\"receiptsigncertsubject\">\r\n        <option value=\"\"" +
                        " [port.receiptsigncert | equals(\'\', \'selected\', \'\')]></option>", false, false), ctxi);
            // Receipt Verification Certificate setup. It matches the previous two except for the
            // callback, which compares against port.receiptsigncert.
            string receiptFeed = "[_feeds.publiccertfeed]";
            string receiptOutput = "out1";
            string receiptMeta = "_meta";
            string receiptCallerPath = I();
            string receiptCallerBase = b();
            bool receiptFlag = false;
            if ((receiptSignCertCallback == null))
            {
                receiptSignCertCallback = new QuadeRix.ItemCallback(WriteReceiptSignCertOption);
            }
            // One option per feed item, written between the blank option and the upload entry of
            // the receipt select.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(receiptFeed, null, receiptOutput, receiptMeta, null, null, null, null, null, null, null, null, null, null, null, null, null, receiptCallerPath, receiptCallerBase, null, null, null, null, null, null, receiptFlag, null, receiptSignCertCallback, null, null, null), ctxi);
            // Closes the receipt select and opens the Rollover Certificate select with its own
            // alert div and blank default option.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"mirorel:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Ce" +
                        "rtificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"al" +
                        "ert alert-dismissible fade in hidden\" id=\"rollovercertsubject\"><button type=\"bu" +
                        "tton\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&ti" +
                        "mes;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n" +
                        "\r\n  <div class=\"form-group\">\r\n    <label for=\"rollovercert\" class=\"col-sm-3 co" +
                        "ntrol-label\">Rollover Certificate:</label>\r\n    <div class=\"col-sm-4\">\r\n      <s" +
                        "elect class=\"form-control\" name=\"rollovercert\" id=\"rollovercert\" data-toggle=\"po" +
                        "pover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"\" onchange=\"javascri" +
                        "pt:mirorel.connect.checkCertSelection($(this));\" certificate=\'{}\' subject-containe" +
                        "r=\"rollovercertsubject\">\r\n        <option value=\"\" [port.rollovercert | equals(" +
                        "\'\', \'selected\', \'\')]></option>", false, false), ctxi);
            // Rollover Certificate setup; still sourced from the shared public feed and the out1
            // name.
            string rolloverFeed = "[_feeds.publiccertfeed]";
            string rolloverOutput = "out1";
            string rolloverMeta = "_meta";
            string rolloverCallerPath = I();
            string rolloverCallerBase = b();
            bool rolloverFlag = false;
            if ((rolloverCertCallback == null))
            {
                rolloverCertCallback = new QuadeRix.ItemCallback(WriteRolloverCertOption);
            }
            // Fills the Rollover Certificate rows through WriteRolloverCertOption.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(rolloverFeed, null, rolloverOutput, rolloverMeta, null, null, null, null, null, null, null, null, null, null, null, null, null, rolloverCallerPath, rolloverCallerBase, null, null, null, null, null, null, rolloverFlag, null, rolloverCertCallback, null, null, null), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"mirorel:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Ce" +
                        "rtificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"al" +
                        "ert alert-dismissible fade in hidden\" id=\"rolloversigncertsubject\"><button type" +
                        "=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true" +
                        "\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></d" +
                        "iv>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"rolloversigncert\" class=\"" +
                        "col-sm-3 control-label\">Rollover Verification Certificate:</label>\r\n    <div cl" +
                        "ass=\"col-sm-4\">\r\n      <select class=\"form-control\" name=\"rolloversigncert\" id=" +
                        "\"rolloversigncert\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover" +
                        "\" data-content=\"\" onchange=\"javascript:mirorel.connect.checkCertSelection($(this));" +
                        "\" certificate=\'{}\' subject-container=\"rolloversigncertsubject\">\r\n        <op" +
                        "tion value=\"\" [port.rolloversigncert | equals(\'\', \'selected\', \'\')]></opti" +
                        "on>", false, false), ctxi);
            // Rollover Verification Certificate setup, the last of the five selects that share the
            // public feed.
            string rolloverSignFeed = "[_feeds.publiccertfeed]";
            string rolloverSignOutput = "out1";
            string rolloverSignMeta = "_meta";
            string rolloverSignCallerPath = I();
            string rolloverSignCallerBase = b();
            bool rolloverSignFlag = false;
            if ((rolloverSignCertCallback == null))
            {
                rolloverSignCertCallback = new QuadeRix.ItemCallback(WriteRolloverSignCertOption);
            }
            // Fills the Rollover Verification rows through WriteRolloverSignCertOption.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(rolloverSignFeed, null, rolloverSignOutput, rolloverSignMeta, null, null, null, null, null, null, null, null, null, null, null, null, null, rolloverSignCallerPath, rolloverSignCallerBase, null, null, null, null, null, null, rolloverSignFlag, null, rolloverSignCertCallback, null, null, null), ctxi);
            // Closes the last public select and writes the Alternate Local Profile section. The
            // password input declares a maximum length of 8 through data-rule-maxlength. The
            // Private Certificate select's certificate attribute holds a JSON object that points
            // at the certificate password input by CSS selector. Renaming that input's id or the
            // form id therefore means editing this string as well.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"mirorel:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Ce" +
                        "rtificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page" +
                        "-header\"><span data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-c" +
                        "ontent=\"You may configure an alternate local ODETTE Identifier and/or Private K" +
                        "ey Certificate to use for this trading partner. This will allow you send transa" +
                        "ctions to the same trading partner from multiple identities and/or specific a" +
                        " unique private key certificate to use for this partner. These will override t" +
                        "he ODETTE Identifier and/or Personal Certificate set in the setup tab of the ap" +
                        "plication.\">Alternate Local Profile*</span></h4>\r\n\r\n  <div class=\"form-group\">" +
                        "\r\n    <label for=\"alternatessid\" class=\"col-sm-3 control-label\">Identifier:</label" +
                        ">\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=" +
                        "\"alternatessid\" id=\"alternatessid\" placeholder=\"Identifier\" data-toggle=\"popov" +
                        "er\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The local SSID code.\" val" +
                        "ue=\"[port.alternatessid | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n " +
                        " <div class=\"form-group\">\r\n    <label for=\"alternatepassword\" class=\"col-sm-3 co" +
                        "ntrol-label\">Password:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"p" +
                        "assword\" class=\"form-control\" name=\"alternatepassword\" id=\"alternatepassword\" pl" +
                        "aceholder=\"Password\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\"" +
                        " data-content=\"The local password.\" data-rule-maxlength=\"8\" value=\"[port.alternat" +
                        "epassword | htmlencode]\" ispaid=\"true\" />\r\n    </div>\r\n  </div>\r\n\r\n  <div class=" +
                        "\"alert alert-dismissible fade in hidden\" id=\"alternatecertificatesubject\"><butto" +
                        "n type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidd" +
                        "en=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></co" +
                        "ntent></div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"alternatecert\" cla" +
                        "ss=\"col-sm-3 control-label\">Private Certificate:</label>\r\n    <div class=\"col-sm" +
                        "-4\">\r\n      <select class=\"form-control\" name=\"alternatecert\" id=\"alternatecert\" d" +
                        "ata-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"You ca" +
                        "n configure an alternate private key certificate to use for this trading partne" +
                        "r. Setting this private certificate will override the personal certificate set" +
                        " in the Profile tab of the application.\" onchange=\"javascript:mirorel.connect.checkC" +
                        "ertSelection($(this));\" certificate=\'{ \"password\": \"#oftpPortAdvanced #alternatec" +
                        "ertpassword\" }\' subject-container=\"alternatecertificatesubject\" ispaid=\"true" +
                        "\">\r\n        <option value=\"\" [port.alternatecert | equals(\'\', \'selected\', \'" +
                        "\')]></option>", false, false), ctxi);
            // Switches input.category to Private, so the next certificates call is made with
            // category Private rather than Public.
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.category", "Private", null, null), ctxi);
            // Unlike the five selects above, this one calls the certificates API directly instead
            // of reading the cached public feed, because it needs the Private category.
            string alternateSource = "../api/certificates.rsd";
            string alternateInput = "input";
            string alternateOutput = "out1";
            string alternateMeta = "_meta";
            string alternateCallerPath = I();
            string alternateCallerBase = b();
            // Passed as false, as in every other select call.
            bool alternateFlag = false;
            if ((alternateCertCallback == null))
            {
                alternateCertCallback = new QuadeRix.ItemCallback(WriteAlternateCertOption);
            }
            // Fills the Private Certificate rows of the alternate profile through
            // WriteAlternateCertOption, which matches against port.alternatecert.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(alternateSource, alternateInput, alternateOutput, alternateMeta, null, null, null, null, null, null, null, null, null, null, null, null, null, alternateCallerPath, alternateCallerBase, null, null, null, null, null, null, alternateFlag, null, alternateCertCallback, null, null, null), ctxi);
            // Closes the alternate select and writes its password input, whose id matches the
            // selector in that select's certificate attribute. It then opens the SSL client
            // select, whose attribute points at #sslclientcertpassword in the same way, with the
            // form id as prefix.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"mirorel:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Ce" +
                        "rtificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"fo" +
                        "rm-group\">\r\n    <label for=\"alternatecertpassword\" class=\"col-sm-3 control-labe" +
                        "l\">Certificate Password:</label>\r\n    <div class=\"col-sm-3\">\r\n      <input type=\"" +
                        "password\" class=\"form-control\" name=\"alternatecertpassword\" id=\"alternatecertpas" +
                        "sword\" placeholder=\"Certificate Password\" data-toggle=\"popover\" data-html=\"true\" d" +
                        "ata-trigger=\"hover\" data-content=\"The password of the alternate private certific" +
                        "ate.\" value=\"[port.alternatecertpassword | htmlencode]\" ispaid=\"true\"/>\r\n    </d" +
                        "iv>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\">SSL Client Authentication*</h4>\r\n\r\n" +
                        "  <div class=\"alert alert-dismissible fade in hidden\" id=\"sslclientcertificatesub" +
                        "ject\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span" +
                        " aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><cont" +
                        "ent></content></div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"sslclientc" +
                        "ert\" class=\"col-sm-3 control-label\">Private Certificate:</label>\r\n    <div class" +
                        "=\"col-sm-4\">\r\n      <select class=\"form-control\" name=\"sslclientcert\" id=\"sslclie" +
                        "ntcert\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content" +
                        "=\"These fields are optional and only need to be set if your trading partner re" +
                        "quires SSL client authentication.\" onchange=\"javascript:mirorel.connect.checkCertS" +
                        "election($(this));\" certificate=\'{ \"password\": \"#oftpPortAdvanced #sslclientce" +
                        "rtpassword\" }\' subject-container=\"sslclientcertificatesubject\" ispaid=\"true\">" +
                        "\r\n        <option value=\"\" [port.sslclientcert | equals(\'\', \'selected\', \'\')]" +
                        "></option>", false, false), ctxi);
            // Sets Private again right before the SSL call, so this lookup does not depend on the
            // earlier setting still being in effect.
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.category", "Private", null, null), ctxi);
            string sslSource = "../api/certificates.rsd";
            string sslInput = "input";
            // The SSL rows use out2, not out1, and WriteSslClientCertOption reads out2.name. The
            // output name here and the name in that callback must be changed together.
            string sslOutput = "out2";
            string sslMeta = "_meta";
            string sslCallerPath = I();
            string sslCallerBase = b();
            bool sslFlag = false;
            if ((sslClientCertCallback == null))
            {
                sslClientCertCallback = new QuadeRix.ItemCallback(WriteSslClientCertOption);
            }
            // Fills the SSL client select through WriteSslClientCertOption, which matches against
            // port.sslclientcert.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(sslSource, sslInput, sslOutput, sslMeta, null, null, null, null, null, null, null, null, null, null, null, null, null, sslCallerPath, sslCallerBase, null, null, null, null, null, null, sslFlag, null, sslClientCertCallback, null, null, null), ctxi);
            // Closes the SSL select, writes its certificate password input, and opens the Local
            // Folders section, whose body comes from the include that follows.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"mirorel:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Ce" +
                        "rtificate</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"fo" +
                        "rm-group\">\r\n    <label for=\"sslclientcertpassword\" class=\"col-sm-3 control-label" +
                        "\">Certificate Password:</label>\r\n    <div class=\"col-sm-3\">\r\n      <input type=\"p" +
                        "assword\" class=\"form-control\" name=\"sslclientcertpassword\" id=\"sslclientcertpass" +
                        "word\" placeholder=\"Certificate Password\" data-toggle=\"popover\" data-html=\"true\" d" +
                        "ata-trigger=\"hover\" data-content=\"The password of the SSL client certificate.\" " +
                        "value=\"[port.sslclientcertpassword | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n " +
                        " </div>\r\n\r\n  <h4 class=\"page-header\">Local Folders*</h4>\r\n", false, false), ctxi);
            // Renders LocalFolders.rst inline at this point in the stream, so its markup lands
            // between the Local Folders header and the certificate pattern section.
            QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("LocalFolders.rst", null, I()), ctxi);
            // Writes the pattern inputs and the other settings. The True/False selects lowercase
            // the stored value before comparing, so True, TRUE and true all select the True
            // option; the algorithm select uppercases instead, so aes selects AES. A value
            // matching neither option marks nothing, and the browser then shows the first option.
            // Text values go through htmlencode before landing in value attributes.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n  <h4 class=\"page-header\"><span data-toggle=\"popover\" data-html=\"true\" data-t" +
                        "rigger=\"hover\" data-content=\"This setting should be used to automatically conf" +
                        "igure received certificates from your trading partner. There are four fields t" +
                        "he application can use to identify a certificate\'s usage : subject, issuer, us" +
                        "age, extusage. Multiple fields should be separated by a semi-colon. For example" +
                        ": \'subject=oftpconnector;issuer=melmetro;usage=Digital Signature;extusage=*\'\">Automa" +
                        "tic Certificate Identification</span></h4>\r\n\r\n  <div class=\"form-group\">\r\n    " +
                        "<label for=\"certmatchpattern\" class=\"col-sm-3 control-label\">Encryption Certific" +
                        "ate Pattern:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=" +
                        "\"form-control\" name=\"certmatchpattern\" id=\"certmatchpattern\" placeholder=\"Encryp" +
                        "tion Certificate Pattern\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hov" +
                        "er\" data-content=\"\" value=\"[port.certmatchpattern | htmlencode]\"/>\r\n    </div>\r\n  " +
                        "</div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"sslacceptcertmatchpatter" +
                        "n\" class=\"col-sm-3 control-label\">SSL Server Certificate Pattern:</label>\r\n    <di" +
                        "v class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"sslaccep" +
                        "tcertmatchpattern\" id=\"sslacceptcertmatchpattern\" placeholder=\"SSL Server Certifi" +
                        "cate Pattern\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-c" +
                        "ontent=\"\" value=\"[port.sslacceptcertmatchpattern | htmlencode]\"/>\r\n    </div>\r\n  <" +
                        "/div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"authchallengecertmatchpatt" +
                        "ern\" class=\"col-sm-3 control-label\">Auth Challenge Certificate Pattern:</label>" +
                        "\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"" +
                        "authchallengecertmatchpattern\" id=\"authchallengecertmatchpattern\" placeholder=\"Au" +
                        "th Challenge Certificate Pattern\" data-toggle=\"popover\" data-html=\"true\" data-tr" +
                        "igger=\"hover\" data-content=\"\" value=\"[port.authchallengecertmatchpattern | htmle" +
                        "ncode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=" +
                        "\"signcertmatchpattern\" class=\"col-sm-3 control-label\">Verification Certificate P" +
                        "attern:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-" +
                        "control\" name=\"signcertmatchpattern\" id=\"signcertmatchpattern\" placeholder=\"Verif" +
                        "ication Certificate Pattern\" data-toggle=\"popover\" data-html=\"true\" data-trigger=" +
                        "\"hover\" data-content=\"\" value=\"[port.signcertmatchpattern | htmlencode]\"/>\r\n    <" +
                        "/div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"receiptsignce" +
                        "rtmatchpattern\" class=\"col-sm-3 control-label\">Receipt Verification Certificate Pat" +
                        "tern:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-cont" +
                        "rol\" name=\"receiptsigncertmatchpattern\" id=\"receiptsigncertmatchpattern\" placehold" +
                        "er=\"Receipt Verification Certificate Pattern\" data-toggle=\"popover\" data-html=\"tr" +
                        "ue\" data-trigger=\"hover\" data-content=\"\" value=\"[port.receiptsigncertmatchpatter" +
                        "n | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\"><span dat" +
                        "a-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Below are " +
                        "other advanced settings for the application.\">Other Settings:</span></h4>\r\n\r\n  " +
                        "<div class=\"form-group\">\r\n    <label for=\"connecttoreceive\" class=\"col-sm-3 cont" +
                        "rol-label\">Connect To Receive:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select" +
                        " class=\"form-control\" name=\"connecttoreceive\" id=\"connecttoreceive\" data-toggle=" +
                        "\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Connect to remote s" +
                        "erver to receive as a client, this setting will work if automation is turned o" +
                        "n for this partner.\">\r\n        <option value=\"True\" [port.connecttoreceive | tol" +
                        "ower | equals(\'true\', \'selected\')]>True</option>\r\n        <option value=\"False\"" +
                        " [port.connecttoreceive | tolower | equals(\'false\', \'selected\')]>False</option>\r" +
                        "\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <lab" +
                        "el for=\"encryptionalgorithm\" class=\"col-sm-3 control-label\">Encryption Algorithm" +
                        ":</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"" +
                        "encryptionalgorithm\" id=\"encryptionalgorithm\" data-toggle=\"popover\" data-html=\"tr" +
                        "ue\" data-trigger=\"hover\" data-content=\"The encryption algorithm to use.\">\r\n      " +
                        "  <option value=\"3DES\" [port.encryptionalgorithm | toupper | equals(\'3DES\', \'sele" +
                        "cted\')]>3DES</option>\r\n        <option value=\"AES\" [port.encryptionalgorithm |" +
                        " toupper | equals(\'AES\', \'selected\')]>AES</option>\r\n      </select>\r\n    </div>\r" +
                        "\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"enforceprotocolversio" +
                        "n\" class=\"col-sm-3 control-label\">Enforce Protocol Version:</label>\r\n    <div clas" +
                        "s=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"enforceprotocolversion\" " +
                        "id=\"enforceprotocolversion\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"" +
                        "hover\" data-content=\"Enforce the protocol version. If this is set to true, only p" +
                        "rotocol versions that have been configured for a specific partner will be all" +
                        "owed.\">\r\n        <option value=\"True\" [port.enforceprotocolversion | tolower | " +
                        "equals(\'true\', \'selected\')]>True</option>\r\n        <option value=\"False\" [port.en" +
                        "forceprotocolversion | tolower | equals(\'false\', \'selected\')]>False</option>\r\n  " +
                        "    </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label" +
                        " for=\"excludedextensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</labe" +
                        "l>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name" +
                        "=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"tru" +
                        "e\" data-trigger=\"hover\" placeholder=\"Excluded Extensions\" data-content=\"The port w" +
                        "ill not process files that contain these extensions. When specifying multiple" +
                        " extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port" +
                        ".excludedextensions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form" +
                        "-group\">\r\n    <label for=\"filedescriptionmap\" class=\"col-sm-3 control-label\">File " +
                        "Description Map:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" cl" +
                        "ass=\"form-control\" name=\"filedescriptionmap\" id=\"filedescriptionmap\" placeholder" +
                        "=\"File Description Map\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hove" +
                        "r\" data-content=\"The map to set file description text for send files, it use gl" +
                        "ob matching for the file name, multiple fields should be separated by a semi-" +
                        "colon. For example: \'INVOICE*=This is an invoice file;*ORDER.*=This is an ord" +
                        "er file.\'. This is optional for send files.\" value=\"[port.filedescriptionmap | htm" +
                        "lencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label" +
                        " for=\"maxrecordsize\" class=\"col-sm-3 control-label\">Max Record Size:</label>\r\n    <" +
                        "div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"maxrecor" +
                        "dsize\" id=\"maxrecordsize\" placeholder=\"Max Record Size\" data-toggle=\"popover\" data" +
                        "-html=\"true\" data-trigger=\"hover\" data-content=\"The max record size of send files" +
                        ". This settings is only relevant for Fixed or Variable file formats. When this" +
                        " field is empty or set to 0, the application will use a record size of 128.\" valu" +
                        "e=\"[port.maxrecordsize | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"f" +
                        "orm-group\">\r\n    <label for=\"virtualfilenamemap\" class=\"col-sm-3 control-label\">" +
                        "Virtual Filename Map:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"tex" +
                        "t\" class=\"form-control\" name=\"virtualfilenamemap\" id=\"virtualfilenamemap\" placeho" +
                        "lder=\"Virtual Filename Map\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"" +
                        "hover\" data-content=\"The map to set virtual filename for send files, it use glob" +
                        " matching for the file name, multiple fields should be separated by a semi-co" +
                        "lon. For example: \'INVOICE*=filename1;*ORDER.*=filename2;\'.\" value=\"[port.virtua" +
                        "lfilenamemap | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\"" +
                        ">\r\n    <label for=\"logdebug\" class=\"col-sm-3 control-label\">LogDebug:</label>\r\n    " +
                        "<div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"logdebug\" id=\"log" +
                        "debug\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=" +
                        "\"Enables enhanced logging for the application.\">\r\n        <option value=\"true\" [" +
                        "port.logdebug | tolower | equals(\'true\', \'selected\')]>True</option>\r\n        <o" +
                        "ption value=\"false\" [port.logdebug | tolower | equals(\'false\', \'selected\')]" +
                        ">False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n", false, false), ctxi);
            // The Max Files input is editable only when page.isfree equals false, ignoring case,
            // so FALSE also qualifies. Any other value goes to the locked branch.
            if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "page.isfree", "equalsignorecase", "false", null, null), ctxi))
            {
                // Editable version, bound to the stored port.maxfilestoupload through htmlencode.
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n    <div class=\"form-group\">\r\n      <label for=\"maxfilestoupload\" class=\"c" +
                            "ol-sm-3 control-label\">Max Files To Upload*:</label>\r\n      <div class=\"col" +
                            "-sm-2\">\r\n        <input type=\"text\" class=\"form-control\" name=\"maxfilestoup" +
                            "load\" id=\"maxfilestoupload\" data-toggle=\"popover\" data-html=\"true\" data-trigge" +
                            "r=\"hover\" placeholder=\"Max Files To Upload\" data-content=\"The maximum number " +
                            "of files to be uploaded in a single session when multiple files are detecte" +
                            "d. Use this setting when distributing send load amongst multiple partners.\"" +
                            " value=\"[port.maxfilestoupload | htmlencode]\"/>\r\n      </div>\r\n    </div>", false, false), ctxi);
            }
            else
            {
                // Locked version: the value is fixed at 1 and the stored setting is not shown.
                // Like the other starred fields, it carries ispaid.
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n      <div class=\"form-group\">\r\n        <label for=\"maxfilestoupload\" clas" +
                            "s=\"col-sm-3 control-label\">Max Files To Upload*:</label>\r\n        <div class" +
                            "=\"col-sm-2\">\r\n          <input type=\"text\" class=\"form-control\" name=\"maxfilesto" +
                            "upload\" id=\"maxfilestoupload\" data-toggle=\"popover\" data-html=\"true\" data-trig" +
                            "ger=\"hover\" placeholder=\"Max Files To Upload\" data-content=\"The maximum numb" +
                            "er of files to be uploaded in a single session when multiple files are dete" +
                            "cted. Use this setting when distributing send load amongst multiple partners" +
                            ".\" value=\"1\" ispaid=\'true\'/>\r\n        </div>\r\n      </div>", false, false), ctxi);
            }
            // Closes the form opened by the first block, so it has to stay the final write.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n</form>", false, false), ctxi);
        }
        
        /// <summary>
        /// Returns this instance itself. The page acts as its own root keyword, and no other object
        /// is created.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord()
        {
            QuadeRix.HelpPageBase tempThis = this;
            return tempThis;
        }
        
        /// <summary>
        /// Hands this page and the context to HelpPageBase.ApplyContext; the page adds no steps of
        /// its own.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
        
        /// <summary>
        /// Called once per item during the auth challenge call. It compares out1.name with the
        /// stored port.authchallengecert and writes the option with selected on a match. For
        /// example, with a stored certA and items certA and certB, certA is written selected and
        /// certB plain. If the stored value names no item, no feed option is marked, and the
        /// browser falls back to the first option, the blank one.
        /// </summary>
        private static void WriteAuthChallengeCertOption(QuadeRix.ScriptContext ctxi)
        {
            // The stored value is compared for equality with the item name; no case folding is
            // requested here, unlike the True/False selects.
            if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[port.authchallengecert]", null, null), ctxi))
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi);
            }
            else
            {
                // Apart from the selected attribute, this branch differs only in leading
                // whitespace, which affects nothing but the indentation of the HTML.
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi);
            }
        }
        
        /// <summary>
        /// Same per-item writer as the auth challenge one, but it matches against port.signcert.
        /// </summary>
        private static void WriteSignCertOption(QuadeRix.ScriptContext ctxi)
        {
            if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[port.signcert]", null, null), ctxi))
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi);
            }
            else
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi);
            }
        }
        
        /// <summary>
        /// Per-item writer for the receipt select, matching against port.receiptsigncert.
        /// </summary>
        private static void WriteReceiptSignCertOption(QuadeRix.ScriptContext ctxi)
        {
            if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[port.receiptsigncert]", null, null), ctxi))
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi);
            }
            else
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi);
            }
        }
        
        /// <summary>
        /// Per-item writer for the rollover select, matching against port.rollovercert.
        /// </summary>
        private static void WriteRolloverCertOption(QuadeRix.ScriptContext ctxi)
        {
            if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[port.rollovercert]", null, null), ctxi))
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi);
            }
            else
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi);
            }
        }
        
        /// <summary>
        /// Per-item writer for the rollover verification select, matching against
        /// port.rolloversigncert.
        /// </summary>
        private static void WriteRolloverSignCertOption(QuadeRix.ScriptContext ctxi)
        {
            if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[port.rolloversigncert]", null, null), ctxi))
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi);
            }
            else
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi);
            }
        }
        
        /// <summary>
        /// Per-item writer for the alternate private certificate. It reads out1 like the public
        /// writers, because the alternate call also passes out1.
        /// </summary>
        private static void WriteAlternateCertOption(QuadeRix.ScriptContext ctxi)
        {
            if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[port.alternatecert]", null, null), ctxi))
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi);
            }
            else
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi);
            }
        }
        
        /// <summary>
        /// Per-item writer for the SSL client rows. It must read the same output name the SSL call
        /// passes, which is out2, when comparing against port.sslclientcert.
        /// </summary>
        private static void WriteSslClientCertOption(QuadeRix.ScriptContext ctxi)
        {
            if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out2.name", "equals", "[port.sslclientcert]", null, null), ctxi))
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out2.name]\" selected>[out2.name]</option>", false, false), ctxi);
            }
            else
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out2.name]\">[out2.name]</option>", false, false), ctxi);
            }
        }
        
        /// <summary>
        /// LayoutKind.Auto lets the runtime order these fields in memory as it chooses. The struct
        /// therefore has no fixed layout to rely on when passed to native code.
        /// </summary>
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct FaultInfo
        {
            
            /// <summary>
            /// Message, kind and exception are kept together as one value.
            /// </summary>
            internal string Message;
            
            internal QuadeRix.SelectQuery2 Kind;
            
            internal System.Exception Error;
        }
    }
}
