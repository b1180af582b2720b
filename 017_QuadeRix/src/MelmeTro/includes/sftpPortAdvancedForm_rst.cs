/*
 * Renders the advanced settings form for an SFTP port as HTML, streamed to the response piece by
 * piece. Exec first may set a framing header, then writes the opening markup, runs the
 * LocalFolders.rst include, writes the command and settings fields, picks one of two variants of
 * the max-files field, and closes the form. The order of the writes is the order of the page, so
 * moving a call moves its markup. ExecRSB hands the page and context to ApplyContext, and
 * GetRootKeyWord returns the page itself.
 */
using System.Web;
using System.Xml.Xsl;
using System.IO;
using MelmeTro;
using System.Xml.XPath;

namespace MelmeTro.includes
{
	internal sealed partial class sftpPortAdvancedForm_rst:QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{
		/// <summary>The characters an encoding decodes from a byte range; the last two arguments are not used.</summary>
		internal static char[] DecodeChars<T0>(T0 encoding, byte[] bytes, int offset, int length, int key1, int key2) where T0 : System.Text.Encoding
		{
			// Encoding.GetChars returns as many characters as the chosen bytes decode to, and
			// throws ArgumentNullException when bytes is null or ArgumentOutOfRangeException when
			// offset and length fall outside the array; for example, offset 2 and length 3 on a
			// 4-byte array throws.
			return encoding.GetChars(bytes, offset, length);
		}

		/// <summary>
		/// The page keeps no fields of its own; everything it shows is produced on each call to
		/// Exec from the context passed in.
		/// </summary>
		public sftpPortAdvancedForm_rst():base(null,null,null,"*") 
		{
		}
		/// <summary>
		/// Each write goes straight to ctxi in sequence, so markup in one write can rely on the
		/// elements opened by the writes before it; the form opened in the first write is closed
		/// only in the last one.
		/// </summary>
		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{
			// A new accessor is made on each call; it may be null, and the check below tests for
			// that before Depth is read, so a null accessor skips the header step.
			QuadeRix.IFileAccessor accessor=QuadeRix.ContextFactory.CreateWrapper();
			// Sets X-Frame-Options to SAMEORIGIN, so browsers only allow this page inside a frame
			// on the same origin. This happens only when a context exists and ctxi.Format.Validity.Depth()
			// returns 1 or less; otherwise the page renders with no such header. It runs before
			// any markup is written.
			if (!(accessor==null||ctxi.Format.Validity.Depth()>1)) {QuadeRix.IDirectoryWriter response;response=accessor.CreateResponse();response.SetHeader("X-Frame-Options","SAMEORIGIN");}
			// Opens the form that sends a PUT to api/ports.rsd and carries the success message
			// shown after saving. The hidden portid field holds the current port id, which ties
			// the saved values to that port. The hidden password input named no-password has the
			// rsb-form-nosubmit class and an empty value. The heading text and the [SaveChanges()]
			// token come before the included folder fields.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"portAdvanced\" name=\"portAdvanced\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was successfully saved.\">\r\n\r\n  <div id=\"paidMention\">\r\n    <i><small>*These features are not available in the free version. Click <a href=\"http://www.vendor.example/order/\" target=\"_blank\">here</a> for other licensing options.</small></i>\r\n  </div>\r\n\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"advancedPortId\" value=\"[page.currentportid]\"/>\r\n\r\n  <h4 class=\"page-header\">Local Folders*</h4>\r\n\r\n  [SaveChanges()]\r\n",false,false),ctxi);
			// Runs between the two writes so that the folder fields from LocalFolders.rst appear
			// right under the Local Folders heading and before Server Commands.
			QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("LocalFolders.rst",null,I()),ctxi);
			// Writes the five server command inputs, each marked ispaid="true", and the first part
			// of Other Settings. Each text value is piped through htmlencode inside its value
			// attribute, so a stored quote does not end the attribute early. The selects pipe the
			// stored flag through tolower and equals, so a stored True becomes true and matches
			// the first option, which then gets selected, while the second option gets nothing.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n  <h4 class=\"page-header\">Server Commands*</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"cmdafterconnect\" class=\"col-sm-3 control-label\">After Connect:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"cmdafterconnect\" id=\"cmdafterconnect\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"After Connect\" data-content=\"Executes custom commands on the server after logon. These commands may contain any number of standard SFTP commands such as 'rn Filename NewFilename' or 'mkdir NewDirectory'. The macro %SourceFilename% will resolve to the current file name during processing.\" value=\"[port.cmdafterconnect | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"cmdafterget\" class=\"col-sm-3 control-label\">After Get:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"cmdafterget\" id=\"cmdafterget\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"After Get\" data-content=\"Commands to execute on the server after each download. These commands may contain any number of standard SFTP commands such as 'rn Filename NewFilename' or 'mkdir NewDirectory'. The macro %SourceFilename% will resolve to the current file name during processing.\" value=\"[port.cmdafterget | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"cmdafterput\" class=\"col-sm-3 control-label\">After Put:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"cmdafterput\" id=\"cmdafterput\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"After Put\" data-content=\"Commands to execute on the server after each upload. These commands may contain any number of standard SFTP commands such as 'rn Filename NewFilename' or 'mkdir NewDirectory'. The macro %SourceFilename% will resolve to the current file name during processing.\" value=\"[port.cmdafterput | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"cmdbeforeget\" class=\"col-sm-3 control-label\">Before Get:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"cmdbeforeget\" id=\"cmdbeforeget\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Before Get\" data-content=\"Commands to execute on the server before each download. These commands may contain any number of standard SFTP commands such as 'rn Filename NewFilename' or 'mkdir NewDirectory'. The macro %SourceFilename% will resolve to the current file name during processing.\" value=\"[port.cmdbeforeget | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"cmdbeforeput\" class=\"col-sm-3 control-label\">Before Put:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"cmdbeforeput\" id=\"cmdbeforeput\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Before Put\" data-content=\"Commands to execute on the server before each upload. These commands may contain any number of standard SFTP commands such as 'rn Filename NewFilename' or 'mkdir NewDirectory'. The macro %SourceFilename% will resolve to the current file name during processing.\" value=\"[port.cmdbeforeput | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"enablerecoverylogs\" class=\"col-sm-3 control-label\">Enable Recovery Logs:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"enablerecoverylogs\" id=\"enablerecoverylogs\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"When this is turned on, the application will write recovery files in case the logs are corrupted.\">\r\n        <option value=\"true\" [port.enablerecoverylogs | tolower | equals('true', 'selected')]>True</option>\r\n        <option value=\"false\" [port.enablerecoverylogs | tolower | equals('false', 'selected')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"excludedextensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Excluded Extensions\" data-content=\"The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"localfilescheme\" class=\"col-sm-3 control-label\">Local File Scheme:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"localfilescheme\" id=\"localfilescheme\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Local File Scheme\" data-content=\"Acts as filemask for saving local files. An example is: %portid%-%filename%. The following macros are supported: %PortID%, %Filename%, %FilenameNoExt%, %EXT%, %ShortDate%, %LongDate%, %RegexFilename:%, %DateFormat:%.\" value=\"[port.localfilescheme | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"logdebug\" class=\"col-sm-3 control-label\">Log Debug:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"logdebug\" id=\"logdebug\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Enables enhanced logging for the application.\">\r\n        <option value=\"true\" [port.logdebug | tolower | equals('true', 'selected')]>True</option>\r\n        <option value=\"false\" [port.logdebug | tolower | equals('false', 'selected')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n",false,false),ctxi);
			// The condition compares page.isfree with the text false, ignoring case, and the
			// result is negated, so the first branch runs when Evaluate returns false and the
			// second when it returns true. Both branches write a field with the same name and id,
			// and exactly one of them is emitted.
			if (!QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null,"page.isfree","equalsignorecase","false",null,null),ctxi))
			{
				// This variant binds the field to the port's stored maxfilestoupload value,
				// encoded with htmlencode, and has no ispaid attribute.
				QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n    <div class=\"form-group\">\r\n      <label for=\"maxfilestoupload\" class=\"col-sm-3 control-label\">Max Files To Upload*:</label>\r\n      <div class=\"col-sm-2\">\r\n        <input type=\"text\" class=\"form-control\" name=\"maxfilestoupload\" id=\"maxfilestoupload\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Max Files To Upload\" data-content=\"The maximum number of files to be uploaded in a single session when multiple files are detected. Use this setting when distributing send load amongst multiple partners.\" value=\"[port.maxfilestoupload | htmlencode]\"/>\r\n      </div>\r\n    </div>",false,false),ctxi);
			}
			else
			{
				// This variant always shows the fixed value 1 instead of the stored value and is
				// marked ispaid='true'.
				QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n      <div class=\"form-group\">\r\n        <label for=\"maxfilestoupload\" class=\"col-sm-3 control-label\">Max Files To Upload*:</label>\r\n        <div class=\"col-sm-2\">\r\n          <input type=\"text\" class=\"form-control\" name=\"maxfilestoupload\" id=\"maxfilestoupload\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Max Files To Upload\" data-content=\"The maximum number of files to be uploaded in a single session when multiple files are detected. Use this setting when distributing send load amongst multiple partners.\" value=\"1\" ispaid='true'/>\r\n        </div>\r\n      </div>",false,false),ctxi);
			}
			// Writes the remaining settings, closes the form and adds a script block. The timeout
			// and download cache fields have no popover attributes, unlike the others. Any markup
			// written after this call lands outside the form, so new fields meant to be saved with
			// the port must go into this string or an earlier write.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"sshencryptionalgorithms\" class=\"col-sm-3 control-label\">SSH Encryption Algorithms:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"sshencryptionalgorithms\" id=\"sshencryptionalgorithms\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"SSH Encryption Algorithms\" data-content=\"A comma-separated list containing all allowable compression algorithms. The following encryption algorithms are supported: aes256-ctr, aes256-cbc, aes192-ctr, aes192-cbc, aes128-ctr, aes128-cbc, 3des-ctr, 3des-cbc, cast128-cbc, blowfish-cbc, and none. By default, the application will use 'aes256-cbc,3des-cbc' for the allowed encryption algorithms.\" value=\"[port.sshencryptionalgorithms | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"tempuploadextension\" class=\"col-sm-3 control-label\">Temp Upload Extension:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"tempuploadextension\" id=\"tempuploadextension\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Temp Upload Extension\" data-content=\"Temporary extension to append to file uploads.\" value=\"[port.tempuploadextension | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"tempuploadpath\" class=\"col-sm-3 control-label\">Temp Upload Path:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"tempuploadpath\" id=\"tempuploadpath\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Temp Upload Path\" data-content=\"Temporary remote path on the SFTP server for uploading the file.\" value=\"[port.tempuploadpath | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"timeout\" class=\"col-sm-3 control-label\">Timeout:</label>\r\n    <div class=\"col-sm-2\">\r\n      <input type=\"text\" class=\"form-control\" name=\"timeout\" id=\"timeout\" placeholder=\"Timeout\" value=\"[port.timeout | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"downloadcachefile\" class=\"col-sm-3 control-label\">Download Cache File:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"downloadcachefile\" id=\"downloadcachefile\" placeholder=\"Download Cache File\" value=\"[port.downloadcachefile | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n</form>\r\n\r\n<script type=\"text/javascript\">\r\n  $(document).ready(function() {\r\n    \r\n  });\r\n</script>",false,false),ctxi);
		}
		/// <summary>
		/// Returns this page typed as HelpPageBase, so a caller asking for the root gets the same
		/// instance that renders the form rather than a new one.
		/// </summary>
		public QuadeRix.HelpPageBase GetRootKeyWord()
		{ 
			QuadeRix.HelpPageBase root=this; return root; 
		}
		/// <summary>
		/// Passes this page and the given context to ApplyContext and does nothing else.
		/// </summary>
		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			ApplyContext(this,ctxi);
		}
}}
