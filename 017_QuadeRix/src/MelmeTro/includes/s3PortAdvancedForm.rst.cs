/*
 * Renders the advanced settings form for a port, submitted with PUT to api/ports.rsd and carrying
 * the current port id in a hidden field. Exec writes the form in parts: optionally a frame header,
 * then the opening section, then the included LocalFolders.rst, then the general settings. Next it
 * writes a max-files field that is either editable or fixed depending on page.isfree, and finally
 * the remaining selects before closing the form. Most select options mark themselves selected by
 * changing the case of the stored port value and comparing it with a constant, so stored values
 * match regardless of letter case. No state is kept outside the ScriptContext.
 */
namespace MelmeTro.includes {
using System.IO;
using System.Web;
using MelmeTro;
using QuadeRix;
using System.Net.Sockets;
/// <summary>
/// Page class run through Exec, or through ExecRSB, which passes the instance and the context to
/// HelpPageBase.ApplyContext.
/// </summary>
internal sealed class s3PortAdvancedForm_rst : HelpPageBase, IKeywordResolver {
    public s3PortAdvancedForm_rst() : 
            base(((string)(null)), ((string)(null)), ((string)(null)), "*") {
    }
    /// <summary>
    /// The writes must stay in this order because the form is opened by the first write and closed
    /// only by the last one. The included LocalFolders.rst output lands between them.
    /// </summary>
    protected internal override void Exec(ScriptContext ctxi) {
        IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
        // Assigned and used only inside the branch below.
        IDirectoryWriter headerWriter;
        // The frame header is only set when a response wrapper exists and the keyword depth is at
        // most 1.
        if (((fileAccessor != null) 
                    && (ctxi.Format.Validity.Depth() <= 1))) {
            headerWriter = fileAccessor.CreateResponse();
            headerWriter.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
        // Opens the form and writes the hidden portid from page.currentportid, so the PUT
        // identifies which port to update. It also writes the Local Folders heading and the
        // [SaveChanges()] expression, which the template engine resolves.
        PrintElement.WriteOutput(new PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"portAdvanced" +
                "\" name=\"portAdvanced\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocompl" +
                "ete=\"off\" data-success-message=\"Port profile was successfully saved.\">\r\n\r\n  <div id=" +
                "\"paidMention\">\r\n    <i><small>*These features are not available in the free versi" +
                "on. Click <a href=\"http://www.vendor.example/order/\" target=\"_blank\">here</a> for other " +
                "licensing options.</small></i>\r\n  </div>\r\n\r\n  <input type=\"password\" name=\"no-pass" +
                "word\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidd" +
                "en\" name=\"portid\" id=\"advancedPortId\" value=\"[page.currentportid]\"/>\r\n\r\n  <h4 class" +
                "=\"page-header\">Local Folders*</h4>\r\n\r\n  [SaveChanges()]\r\n  ", false, false), ctxi);
        // Inserts the local folder fields inside the open form, directly under the Local Folders
        // heading.
        IncludeHandler.ExecuteIncluded(new IncludeHandler("LocalFolders.rst", ((string)(null)), this.I()), ctxi);
        // Each access policy option compares the lowercased port.accesspolicy with a lowercase
        // constant. For example, a stored value of PUBLICREAD becomes publicread and selects the
        // PublicRead option. If nothing matches, no option is marked and the browser shows the
        // first one, Private. Log Debug uses the same lowercase comparison against true and false.
        // Text fields are HTML-encoded before being placed in value attributes.
        PrintElement.WriteOutput(new PrintElement("\r\n\r\n  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <" +
                "label for=\"accesspolicy\" class=\"col-sm-3 control-label\">Access Policy:</label>\r\n    <d" +
                "iv class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"accesspolicy\" id=\"acces" +
                "spolicy\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\" The" +
                " access policy to set when objects are uploaded to the specified bucket. By default" +
                ", the access policy will be Private.\">\r\n        <option value=\"Private\" [port.acces" +
                "spolicy | tolower | equals(\'private\', \'selected\')]>Private</option>        \r\n       " +
                " <option value=\"PublicRead\" [port.accesspolicy | tolower | equals(\'publicread\', \'selec" +
                "ted\')]>PublicRead</option>        \r\n        <option value=\"PublicReadWrite\" [port.ac" +
                "cesspolicy | tolower | equals(\'publicreadwrite\', \'selected\')]>PublicReadWrite</optio" +
                "n>        \r\n        <option value=\"AuthenticatedRead\" [port.accesspolicy | tolower |" +
                " equals(\'authenticatedread\', \'selected\')]>AuthenticatedRead</option>\r\n      </select>" +
                "\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"encryptionpas" +
                "sword\" class=\"col-sm-3 control-label\">Encryption Password:</label>\r\n    <div class=\"co" +
                "l-sm-2\">\r\n      <input type=\"text\" class=\"form-control rsb-form-ifchange\" name=\"encry" +
                "ptionpassword\" id=\"encryptionpassword\" placeholder=\"Encryption Password\" value=\"[port" +
                ".encryptionpassword | htmlencode]\" data-toggle=\"popover\" data-html=\"true\" data-trigg" +
                "er=\"hover\" data-content=\"When the password is set to an empty string, the application" +
                " will encrypt and/or decrypt the object when uploading and/or downloading from the " +
                "S3 server. The application uses an AES encryption algorithm using 256 bit keys. The" +
                " application does not control determining which objects have and have not been encr" +
                "ypted, so all objects will assumed to be encrypted during downloads. NOTE: This is n" +
                "ot part of the S3 protocol and other utilities may not be able to read these objects" +
                ".\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"excludedex" +
                "tensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</label>\r\n    <div class=" +
                "\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"excludedextensions" +
                "\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover" +
                "\" placeholder=\"Excluded Extensions\" data-content=\"The port will not process files tha" +
                "t contain these extensions. When specifying multiple extensions, separate them with" +
                " a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>" +
                "\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"localfil" +
                "escheme\" class=\"col-sm-3 control-label\">Local File Scheme:</label>\r\n    <div class=\"" +
                "col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"localfilescheme\" id=" +
                "\"localfilescheme\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeh" +
                "older=\"Local File Scheme\" data-content=\"Acts as filemask for saving local files. An" +
                " example is: %portid%-%filename%. The following macros are supported: %PortID%, %Fil" +
                "ename%, %FilenameNoExt%, %EXT%, %ShortDate%, %LongDate%, %RegexFilename:%, %DateForma" +
                "t:%.\" value=\"[port.localfilescheme | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div cl" +
                "ass=\"form-group\">\r\n    <label for=\"logdebug\" class=\"col-sm-3 control-label\">Log Debu" +
                "g:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"logd" +
                "ebug\" id=\"logdebug\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-c" +
                "ontent=\"Enables enhanced logging for the application.\">\r\n        <option value=\"true" +
                "\" [port.logdebug | tolower | equals(\'true\', \'selected\')]>True</option>\r\n        <opt" +
                "ion value=\"false\" [port.logdebug | tolower | equals(\'false\', \'selected\')]>False</optio" +
                "n>\r\n      </select>\r\n    </div>\r\n  </div>\r\n", false, false), ctxi);
        // The comparison ignores case, so False or false takes the editable branch. Any other
        // value, such as true, takes the fixed branch.
        if (IfStatement.Evaluate(new IfStatement(((string)(null)), "page.isfree", "equalsignorecase", "false", 
                    ((string)(null)), ((string)(null))), ctxi)) {
            // Editable field, prefilled with the HTML-encoded port.maxfilestoupload.
            PrintElement.WriteOutput(new PrintElement("\r\n    <div class=\"form-group\">\r\n      <label for=\"maxfilestoupload\" class=\"col-" +
                    "sm-3 control-label\">Max Files To Upload*:</label>\r\n      <div class=\"col-sm-2\">\r\n " +
                    "       <input type=\"text\" class=\"form-control\" name=\"maxfilestoupload\" id=\"maxfil" +
                    "estoupload\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholde" +
                    "r=\"Max Files To Upload\" data-content=\"The maximum number of files to be uploaded " +
                    "in a single session when multiple files are detected. Use this setting when distr" +
                    "ibuting send load amongst multiple partners.\" value=\"[port.maxfilestoupload | html" +
                    "encode]\"/>\r\n      </div>\r\n    </div>", false, false), ctxi);
        }
        else {
            // The field shows the constant 1 instead of the stored value and carries an ispaid
            // attribute. The saved port setting is therefore not displayed in this branch.
            PrintElement.WriteOutput(new PrintElement("\r\n      <div class=\"form-group\">\r\n        <label for=\"maxfilestoupload\" class=\"c" +
                    "ol-sm-3 control-label\">Max Files To Upload*:</label>\r\n        <div class=\"col-sm-2" +
                    "\">\r\n          <input type=\"text\" class=\"form-control\" name=\"maxfilestoupload\" id=\"m" +
                    "axfilestoupload\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeh" +
                    "older=\"Max Files To Upload\" data-content=\"The maximum number of files to be uploa" +
                    "ded in a single session when multiple files are detected. Use this setting when di" +
                    "stributing send load amongst multiple partners.\" value=\"1\" ispaid=\'true\'/>\r\n        " +
                    "</div>\r\n      </div>", false, false), ctxi);
        }
        // The Recurse SubDirectories option values are True and False, while the comparison
        // lowercases the stored value. A stored TRUE or true therefore selects True. Region is the
        // exception: an empty region selects Not Specified, and every other region is uppercased
        // before comparison, so oregon selects OREGON. Use Virtual Hosting is compared in
        // lowercase, like Recurse SubDirectories. This write also closes the form.
        PrintElement.WriteOutput(new PrintElement("\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"recursesubdirectories\" class=\"col-" +
                "sm-3 control-label\">Recurse SubDirectories:</label>\r\n    <div class=\"col-sm-2\">\r\n      <" +
                "select class=\"form-control\" name=\"recursesubdirectories\" id=\"recursesubdirectories\" d" +
                "ata-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Recurse Sub D" +
                "irectories\" data-content=\"Acts as filemask for saving local files. An example is: %na" +
                "me%%dateformat:{0:MM-dd-yyyy-hh-mm-ss}%%ext%, where %name% is the filename without th" +
                "e extension, %dateformat:{?????}% is the datetime string of when the file was receive" +
                "d, and %ext% is the file extension.\">\r\n        <option value=\"True\" [port.recursesubdi" +
                "rectories | tolower | equals(\'true\', \'selected\')]>True</option>\r\n        <option value" +
                "=\"False\" [port.recursesubdirectories | tolower | equals(\'false\', \'selected\')]>False</" +
                "option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <" +
                "label for=\"region\" class=\"col-sm-3 control-label\">Region:</label>\r\n    <div class=\"co" +
                "l-sm-2\">\r\n      <select class=\"form-control\" name=\"region\" id=\"region\" data-toggle=\"po" +
                "pover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Recurse Sub Directories\" dat" +
                "a-content=\"This is the geographical region where Amazon will store buckets.\">\r\n        <" +
                "option value=\"\" [port.region | equals(\'\', \'selected\')]>Not Specified</option>        \r" +
                "\n        <option value=\"NORTHERNVIRGINIA\" [port.region | toupper | equals(\'NORTHERNVIRGI" +
                "NIA\', \'selected\')]>NORTHERNVIRGINIA</option>        \r\n        <option value=\"OREGON" +
                "\" [port.region | toupper | equals(\'OREGON\', \'selected\')]>OREGON</option>        \r\n   " +
                "     <option value=\"NORTHERNCALIFORNIA\" [port.region | toupper | equals(\'NORTHERNCALIFOR" +
                "NIA\', \'selected\')]>NORTHERNCALIFORNIA</option>        \r\n        <option value=\"IREL" +
                "AND\" [port.region | toupper | equals(\'IRELAND\', \'selected\')]>IRELAND</option>        " +
                "\r\n        <option value=\"SINGAPORE\" [port.region | toupper | equals(\'SINGAPORE\', \'sele" +
                "cted\')]>SINGAPORE</option>        \r\n        <option value=\"SYDNEY\" [port.region | toup" +
                "per | equals(\'SYDNEY\', \'selected\')]>SYDNEY</option>        \r\n        <option value=\"TO" +
                "KYO\" [port.region | toupper | equals(\'TOKYO\', \'selected\')]>TOKYO</option>        \r\n   " +
                "     <option value=\"SAOPAULO\" [port.region | toupper | equals(\'SAOPAULO\', \'selected\')]" +
                ">SAOPAULO</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">" +
                "\r\n    <label for=\"usevirtualhosting\" class=\"col-sm-3 control-label\">Use Virtual Hos" +
                "ting:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"us" +
                "evirtualhosting\" id=\"usevirtualhosting\" data-toggle=\"popover\" data-html=\"true\" data-t" +
                "rigger=\"hover\" placeholder=\"Recurse Sub Directories\" data-content=\"If set to true, buc" +
                "kets will be referenced in the request using the hosted-style request: http://yourb" +
                "ucket.s3.amazonaws.com/yourobject. If false (default), the application will use the" +
                " path-style request: http://s3.amazonaws.com/yourbucket/yourobject.\">\r\n        <option v" +
                "alue=\"True\" [port.usevirtualhosting | tolower | equals(\'true\', \'selected\')]>True</op" +
                "tion>\r\n        <option value=\"False\" [port.usevirtualhosting | tolower | equals(\'fals" +
                "e\', \'selected\')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n</form>", 
                false, false), ctxi);
    }
    /// <summary>
    /// Reports this page itself as the root keyword.
    /// </summary>
    public HelpPageBase GetRootKeyWord() {
        HelpPageBase root = this;
        return root;
    }
    /// <summary>
    /// Delegates to HelpPageBase.ApplyContext with this page and the given context.
    /// </summary>
    public void ExecRSB(ScriptContext ctxi) {
        HelpPageBase.ApplyContext(this, ctxi);
    }
}
}
