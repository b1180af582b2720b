/*
 * Renders script pages for a web admin UI: an AS4 profile settings form, a logo fragment, a
 * certificates API resource and a configuration include that sets application tags. Each page
 * class derives from HelpPageBase and implements IKeywordResolver, where Exec writes output
 * through the ScriptContext, GetRootKeyWord returns the page itself and ExecRSB passes the page to
 * HelpPageBase.ApplyContext. Every Exec first adds an X-Frame-Options SAMEORIGIN header when a
 * context wrapper exists and the keyword depth is at most 1. The profile form and the config
 * include call other resources and pass a static callback, created on first use, that runs for
 * each returned item. The certificates resource declares its inputs, attributes and allowed
 * methods in its constructor, can refuse a request over its referer, and then hands get, post and
 * delete to port operations.
 */
using System;

namespace MelmeTro.includes {
    /// <summary>
    /// Builds the AS4 profile form: sets the frame header, copies the public domain setting when
    /// present, runs the pageurl.rst include, then writes the HTML in two chunks with the
    /// certificate options produced by a call to certificates.rsd written between them.
    /// </summary>
    internal sealed class as4ProfileSettingsForm_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
		/// <summary>Imports DSA key parameters; the last two arguments are not used.</summary>
		internal static void ImportDsaParameters<T0>(T0 dsa, System.Security.Cryptography.DSAParameters parameters, int check1, int check2) where T0 : System.Security.Cryptography.DSA
		{
			// ImportParameters replaces any key the dsa instance already holds, and throws a
			// CryptographicException when the parameters do not form a valid DSA key.
			dsa.ImportParameters(parameters);
		}

        /// <summary>
        /// Static, so one delegate is shared by every instance and every request; it is created on
        /// the first Exec and reused afterwards. The null check is not locked, so two first calls
        /// at the same time may each create a delegate, and both wrap the same static method.
        /// </summary>
        private static QuadeRix.ItemCallback certificateOptionCallback;

        /// <summary>
        /// Passes null for the first three base arguments and "*" for the fourth, the same pattern
        /// every page class here uses.
        /// </summary>
        public as4ProfileSettingsForm_rst() 
        : base(null, null, null, "*") {

        }

        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {

            QuadeRix.IFileAccessor httpContext_1;
            httpContext_1 = QuadeRix.ContextFactory.CreateWrapper();
                            
            // The framing header is set only when a context exists and the keyword depth is at most
            // 1. In other cases the output carries no such header.
            if (httpContext_1 != null && ctxi.Format.Validity.Depth() <= 1) {
                QuadeRix.IDirectoryWriter httpResponseBase_0_1;
                httpResponseBase_0_1 = httpContext_1.CreateResponse();
                httpResponseBase_0_1.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The "hasvalue" test guards the copy, so when as4Settings.PublicDomain is absent or
            // empty, settings.publicdomain keeps whatever value it already had instead of being
            // cleared.
            if (QuadeRix.CheckStatement.EvaluateValue(new QuadeRix.CheckStatement(null, "as4Settings.PublicDomain", "hasvalue", null, null, null, null), ctxi)) {
                QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "settings.publicdomain", "[as4Settings.PublicDomain]", null, null), ctxi);
            }
            // The include runs before any markup is written, so tags it sets can be read by the
            // [page.puburl] and [page.publicdomain] expressions inside the HTML below.
            QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("pageurl.rst", null, I()), ctxi);
            // Bracketed expressions are resolved when the text is written, and user values pass
            // through htmlencode. The chunk stops inside the select right after an empty option,
            // which is marked selected only when as4Settings.privatecertificate equals the empty
            // string; the certificate options must be written before the next chunk closes the
            // select.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<form class=\"form-horizontal form-settings sync-changes\" action=\"api/profile.rsd\" id=\"as4profileSettings\" name=\"as4profileSettings\" role=\"form\" method=\"PUT\" autocomplete=\"off\" data-success-message='Personal profile was saved.'>\r\n  \r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"type\" value=\"AS4\" style=\"display:none\"/>\r\n\r\n  <h4 class=\"page-header\">Personal Id</h4>\r\n  \r\n  [SaveChanges()]\r\n  \r\n  <div class=\"form-group\">\r\n    <label for=\"identifier\" class=\"col-sm-3 control-label\">Identifier:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"identifier\" id=\"identifier\" placeholder=\"AS4 Identifier\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"It is the Party ID.\" value=\"[as4Settings.identifier | htmlencode]\" required/>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\">Personal Certificate</h4>\r\n\r\n  <div class=\"alert alert-dismissible fade in hidden\" id=\"privatecertificatesubject\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n  \r\n  <div class=\"form-group\">\r\n    <label for=\"privatecertificate\" class=\"col-sm-3 control-label\">Private Certificate:</label>\r\n    <div class=\"col-sm-4\">\r\n      <select class=\"form-control\" name=\"privatecertificate\" id=\"privatecertificate\" placeholder=\"Private Certificate\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"A certificate with a private key is required to sign send messages and to decrypt receive messages. This application accepts PKCS#12 certificates in the .pfx or .p12 format.\" onchange=\"javascript:rsb.connect.checkCertSelection($(this));\" certificate='{ \"password\": \"#as4profileSettings #privatecertificatepassword\" }' subject-container=\"privatecertificatesubject\">\r\n        <option [as4Settings.privatecertificate | equals('', 'selected', '')]></option>", false, false), ctxi);
            // Set before the call below so that the call, which names "input" as its input item,
            // sees Category as Private; the resource lists All, Private and Public as the allowed
            // values.
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.category", "Private", null, null), ctxi);
            // Creates the callback only on the first run; later runs reuse the stored delegate.
            if (certificateOptionCallback == null) {
                certificateOptionCallback = new QuadeRix.ItemCallback(WriteCertificateOption);
            }
            // Runs certificates.rsd and names the output item out1, which is the name
            // WriteCertificateOption reads; the callback runs for each certificate returned, so an
            // empty result adds no options and leaves only the empty option and the upload option.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("../api/certificates.rsd", "input", "out1", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, certificateOptionCallback, null, null, null), ctxi);
            // Closes the select with the upload choice and writes the password, public domain,
            // receiving URL and token fields. The receiving URL is [page.puburl] followed by
            // pub/Receive.rsb. On each keyup the script swaps the JSON-escaped [page.publicdomain]
            // text in the original URL for the typed value, and an empty field restores the
            // original text. JavaScript's replace with a string argument swaps only the first
            // match, so a domain that appears twice in the URL changes only once.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        <option value=\"rsb:uploadCert\" style=\"color:#428bca;\">&nbsp;+ Upload Certificate</option>\r\n      </select>\r\n    </div>\r\n    <div class=\"col-sm-2\">\r\n      <button type=\"button\" class=\"btn btn-default\" onclick=\"javascript:rsb.connect.createCertModal($('#as4profileSettings #privatecertificate'), $('#as4profileSettings #privatecertificatepassword'), null, $('#as4profileSettings #privatecertificatesubject'));\"><i class=\"fa fa-lock\"></i> Create Certificate</button>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"privatecertificatepassword\" class=\"col-sm-3 control-label\">Certificate Password:</label>\r\n    <div class=\"col-sm-3\">\r\n      <input type=\"password\" class=\"form-control\" name=\"privatecertificatepassword\" id=\"privatecertificatepassword\" placeholder=\"Certificate Password\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"The password of the private certificate.\" value=\"[as4Settings.privatecertificatepassword | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n  \r\n  <h4 class=\"page-header\">Application URLs</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"publicdomain\" class=\"col-sm-3 control-label\">Public Domain:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"publicdomain\" id=\"publicdomain\" placeholder=\"Public Domain\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"This should be set to the publicly accessible domain or IP address for your server. The application will use this value to calculate the URLs that can be used for receiving AS2 transactions and MDN responses. In order for these URLs to work as expected, the Public Domain will need to map to the machine where MelmeTro Connect is hosted and your firewall will need to allow traffic from your partners' IP addresses at the port(s) configured.\" value=\"[as4Settings.publicdomain | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label class=\"col-sm-3 control-label\">Receiving URL:</label>\r\n    <div class=\"col-sm-9 settings-text\" id=\"receivingurl\">\r\n      [page.puburl]pub/Receive.rsb\r\n    </div>\r\n  </div>\r\n  \r\n  <h4 class=\"page-header\">Token Authentication</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"tokenuser\" class=\"col-sm-3 control-label\">User:</label>\r\n    <div class=\"col-sm-3\">\r\n      <input type=\"text\" class=\"form-control\" name=\"tokenuser\" id=\"tokenuser\" placeholder=\"User\" value=\"[as4Settings.tokenuser | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"tokenpassword\" class=\"col-sm-3 control-label\">Password:</label>\r\n    <div class=\"col-sm-3\">\r\n      <input type=\"password\" class=\"form-control\" name=\"tokenpassword\" id=\"tokenpassword\" placeholder=\"Password\" value=\"[as4Settings.tokenpassword | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n</form>\r\n\r\n<script type=\"text/javascript\">\r\n  $(document).ready(function() {\r\n    var receivingurl = $(\"#as4profileSettings #receivingurl\").text();\r\n    $(\"#as4profileSettings #publicdomain\").keyup(function() {\r\n      var publicdomain = $(this).val();\r\n      if (publicdomain != \"\") {\r\n        $(\"#as4profileSettings #receivingurl\").text(receivingurl.replace([page.publicdomain | jsonescape], publicdomain));\r\n      } else {\r\n        $(\"#as4profileSettings #receivingurl\").text(receivingurl);\r\n      }\r\n    });\r\n  });\r\n</script>", false, false), ctxi);
        }

        /// <summary>
        /// Writes one option per certificate item; the option whose out1.name equals the stored
        /// private certificate gets the selected attribute, so a saved choice shows as selected
        /// when the form reloads.
        /// </summary>
        private static void WriteCertificateOption(QuadeRix.ScriptContext ctxi_1) {
            if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "out1.name", "equals", "[as4Settings.privatecertificate]", null, null), ctxi_1)) {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <option value=\"[out1.name]\" selected>[out1.name]</option>", false, false), ctxi_1);
            } else {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              <option value=\"[out1.name]\">[out1.name]</option>", false, false), ctxi_1);
            }
        }

        /// <summary>
        /// Returns the page itself, so the page is its own root keyword when it is resolved.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            return this;
        }

        /// <summary>
        /// Runs this page through HelpPageBase.ApplyContext with the given context.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }

        /// <summary>
        /// Holds one XmlStreamWriter in Page; the constructor sets nothing, so Page starts as null.
        /// </summary>
        internal sealed class FormState {
            internal QuadeRix.XmlStreamWriter Page;

            internal FormState() {
            }
        }
        /// <summary>
        /// The (string)(object) cast lets a null value through and throws InvalidCastException when
        /// value is a reference of any type other than string; key and seed are not read.
        /// </summary>
        internal static void SetDeviceName<T0, T1>(T0 entry, T1 value, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY where T1 : class { entry.szDeviceName = (string)(object)value; }
    }
}
namespace MelmeTro.includes {
    /// <summary>
    /// Writes a single logo block whose image path is built from page.linkbase, after the same
    /// frame header guard the other pages use.
    /// </summary>
    internal sealed class brand_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
        public brand_rst() 
        : base(null, null, null, "*") {

        }

        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {

            QuadeRix.IFileAccessor httpContext_1;
            httpContext_1 = QuadeRix.ContextFactory.CreateWrapper();
                            
            if (httpContext_1 != null && ctxi.Format.Validity.Depth() <= 1) {
                QuadeRix.IDirectoryWriter httpResponseBase_0_1;
                httpResponseBase_0_1 = httpContext_1.CreateResponse();
                httpResponseBase_0_1.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The image src is resolved when written, for example a linkbase ending in a slash
            // followed by ui/app/images/logo.png.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<div>\r\n  <img src=\"[page.linkbase]ui/app/images/logo.png\" />\r\n</div>", false, false), ctxi);
        }

        public QuadeRix.HelpPageBase GetRootKeyWord() {
            return this;
        }

        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
namespace MelmeTro.api {
    /// <summary>
    /// Certificates API resource: the constructor registers its description, allowed methods and a
    /// role restriction, and Exec checks the referer before dispatching to one of three port
    /// operations.
    /// </summary>
    internal sealed class certificates_rsd : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
        public certificates_rsd() 
        : base(null, null, null, "*") {

            QuadeRix.OperationInfo tableDefinition_0_2;
            // Named after the resource file; default validation is turned on before the
            // description is attached.
            tableDefinition_0_2 = new QuadeRix.OperationInfo("certificates.rsd");
            tableDefinition_0_2.SetDefaultValidate(true);
            // Declares three optional inputs, with Category defaulting to All and limited to All,
            // Private and Public, and six attributes. Name is the key, Data carries base-64 file
            // contents, and Subject, StoreType, ExpirationDate and ExpirationDays are read-only.
            tableDefinition_0_2.Connect("<rsb:info title=\"Certificates\" description=\"Retrieves and updates certificates.\" treatas=\"list\" >\n<input name=\"Category\" description=\"Set to All for list all certificates, Private for private certificates only, or Public for public certificates only.\" default=\"All\" values=\"All,Private,Public\" required=\"False\" />\n<input name=\"Password\" description=\"The certificate password.\" required=\"False\" />\n<input name=\"InputName\" description=\"The name of the form input when saving the certificate from a form.\" required=\"False\" />\n<attr name=\"Name\" description=\"The name of the certificate file.\" xs:type=\"string\" key=\"true\" required=\"False\" />\n<attr name=\"Data\" description=\"The base-64 encoded contents of the certificate file.\" xs:type=\"string\" required=\"False\" />\n<attr name=\"Subject\" description=\"The certificate subject.\" xs:type=\"string\" readonly=\"true\" required=\"False\" />\n<attr name=\"StoreType\" description=\"The store type.\" xs:type=\"string\" readonly=\"true\" required=\"False\" />\n<attr name=\"ExpirationDate\" description=\"The expiration date of the certificate.\" xs:type=\"string\" readonly=\"true\" required=\"False\" />\n<attr name=\"ExpirationDays\" description=\"The days until the expiration date of the certificate.\" xs:type=\"int\" readonly=\"true\" required=\"False\" />\n</rsb:info>");
            // Only these three verbs are declared, and they match the three handlers built in
            // Exec.
            tableDefinition_0_2.SetMethods("get, post, delete");
            D(tableDefinition_0_2);
            QuadeRix.RestrictKeyword aclRule_1_2;
            // The restriction carries "admin" and a comma-separated list of two role names.
            aclRule_1_2 = new QuadeRix.RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, b());
            S(aclRule_1_2);
        }

        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {

            QuadeRix.IFileAccessor httpContext_1;
            QuadeRix.IFileInfoReader httpRequestBase_0_2;
            string string_1_5;
            string string_2_5;
            QuadeRix.IDirectoryWriter httpResponseBase_1_2;
            QuadeRix.IFileAccessor httpContext_2;
            QuadeRix.HelpPageBase eleHandler_3_2;
            QuadeRix.HelpPageBase eleHandler_4_2;
            QuadeRix.HelpPageBase eleHandler_5_2;
            httpContext_1 = QuadeRix.ContextFactory.CreateWrapper();
                            
            // The origin check runs only when a context exists and the keyword depth is at most 1.
            // Outside that case the handlers below run with no referer comparison.
            if (httpContext_1 != null && ctxi.Format.Validity.Depth() <= 1) {
                httpRequestBase_0_2 = httpContext_1.CreateRequest();
                if (httpRequestBase_0_2 != null) {
                    // Both values are read through GetFormValue under the keys referer and host.
                    string_1_5 = httpRequestBase_0_2.GetFormValue("referer");
                    string_2_5 = httpRequestBase_0_2.GetFormValue("host");
                    // A missing or empty referer is refused outright, so a request must carry one
                    // to reach any handler, and its host and port must be the request's Host.
                    if (QuadeRix.RsbUtilities.IsNullOrEmpty(string_1_5) || !QuadeRix.RsbUtilities.IsRefererFromHost(string_1_5, string_2_5)) {
                        httpResponseBase_1_2 = httpContext_1.CreateResponse();
                        if (httpResponseBase_1_2 != null) {
                            // When CreateResponse yields null no status is set, but the method
                            // still returns, so no handler runs either way.
                            httpResponseBase_1_2.SetStatusCode2(403);
                        }
                        // Returning here skips the frame header and all three handlers.
                        return;
                    }
                }
            }
            // A second wrapper is obtained after the check; the frame header is added only on
            // requests that passed the referer test or skipped it.
            httpContext_2 = QuadeRix.ContextFactory.CreateWrapper();
                            
            if (httpContext_2 != null && ctxi.Format.Validity.Depth() <= 1) {
                httpResponseBase_1_2 = httpContext_2.CreateResponse();
                httpResponseBase_1_2.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Each handler pairs one verb with one port operation: get with portGetCertificates,
            // post with portSetCertificate and delete with portDeleteCertificate. All three
            // receive the same context and are passed to ApplyContext in the order get, post,
            // delete.
            eleHandler_3_2 = new QuadeRix.HelpPageBase("get", null, null, "*", ctxi_1 => {QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portGetCertificates", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1); }, null, null);
            eleHandler_3_2.v(b());
            eleHandler_3_2.L(I());
            QuadeRix.HelpPageBase.ApplyContext(eleHandler_3_2, ctxi);
            eleHandler_4_2 = new QuadeRix.HelpPageBase("post", null, null, "*", ctxi_1 => {QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portSetCertificate", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1); }, null, null);
            eleHandler_4_2.v(b());
            eleHandler_4_2.L(I());
            QuadeRix.HelpPageBase.ApplyContext(eleHandler_4_2, ctxi);
            eleHandler_5_2 = new QuadeRix.HelpPageBase("delete", null, null, "*", ctxi_1 => {QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portDeleteCertificate", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1); }, null, null);
            eleHandler_5_2.v(b());
            eleHandler_5_2.L(I());
            QuadeRix.HelpPageBase.ApplyContext(eleHandler_5_2, ctxi);
        }

        public QuadeRix.HelpPageBase GetRootKeyWord() {
            return this;
        }

        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }

        /// <summary>
        /// Holds the fields for one certificate entry: the name, data, subject, store type and
        /// expiry text, plus raw contents, a value array, an output writer and a file writer; the
        /// constructor sets none of them.
        /// </summary>
        internal sealed class CertificateWorkState {
            internal int Index;
            internal string Name;
            internal string Data;
            internal string Subject;
            internal string StoreType;
            internal string ExpirationDate;
            internal byte[] Contents;
            internal string[] Values;
            internal System.IO.StringWriter Output;
            internal QuadeRix.IFileWriter Context;

            internal CertificateWorkState() {
            }
        }
    }
}
namespace MelmeTro.includes {
    /// <summary>
    /// Sets the application's title, names, tab list, company text and license tags, then queries
    /// license info to set app.isfree.
    /// </summary>
    internal sealed class config_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
        /// <summary>
        /// Static and created on first use, shared across instances the same way as the certificate
        /// callback above.
        /// </summary>
        private static QuadeRix.ItemCallback licenseInfoCallback;

        public config_rst() 
        : base(null, null, null, "*") {

        }

        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {

            QuadeRix.IFileAccessor httpContext_1;
            QuadeRix.IDirectoryWriter httpResponseBase_0_1;
            httpContext_1 = QuadeRix.ContextFactory.CreateWrapper();
                            
            if (httpContext_1 != null && ctxi.Format.Validity.Depth() <= 1) {
                httpResponseBase_0_1 = httpContext_1.CreateResponse();
                httpResponseBase_0_1.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.title", "MelmeTro | Connect", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.name", "MelmeTro Connect", null, null), ctxi);
            // Set before the tab links so that help/[app.target]/ below can use it, for example
            // resolving to help/mft/.
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.target", "mft", null, null), ctxi);
            // Tabs and links are each added five times in matching order, so the nth label pairs
            // with the nth link: Status with status.rst, Ports with ports.rst, Profile with
            // profile.rst, Help with the help folder and About with about.rst. Reordering one list
            // without the other would mismatch them.
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.tabs#", "Status", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.tabs#", "Ports", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.tabs#", "Profile", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.tabs#", "Help", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.tabs#", "About", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.tablinks#", "status.rst", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.tablinks#", "ports.rst", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.tablinks#", "profile.rst", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.tablinks#", "help/[app.target]/", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.tablinks#", "about.rst", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.companyshort", "MelmeTro", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.company", "MelmeTro &trade;", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.companyslogan", "Integration Your Way", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.licprod", "ARYB", null, null), ctxi);
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.licfile", "SolviTia.lic", null, null), ctxi);
            if (licenseInfoCallback == null) {
                licenseInfoCallback = new QuadeRix.ItemCallback(SetFreeFlag);
            }
            // silent=true is part of the operation name, and the result item is named out, which
            // is the name SetFreeFlag reads; the callback runs once per returned item.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portGetLicenseInfo?silent=true", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, licenseInfoCallback, null, null, null), ctxi);
        }

        public QuadeRix.HelpPageBase GetRootKeyWord() {
            return this;
        }

        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }

        private static void SetFreeFlag(QuadeRix.ScriptContext ctxi_1) {
            // Uses out.isfree when present and 'false' otherwise; if the call returns no item, the
            // callback does not run and this page leaves app.isfree unset.
            QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "app.isfree", "[out.isfree | def('false')]", null, null), ctxi_1);
        }

        /// <summary>
        /// Holds an index and the product, file and target strings; the constructor sets none of
        /// them.
        /// </summary>
        internal sealed class LicenseInfoState {
            internal int Index;
            internal string Product;
            internal string File;
            internal string Target;

            internal LicenseInfoState() {
            }
        }
    }
}
