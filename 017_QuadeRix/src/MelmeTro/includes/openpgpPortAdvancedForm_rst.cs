/*
 * Renders the advanced settings form for a port profile as HTML. Exec may first set a framing
 * header on the response, then writes the opening markup, runs the LocalFolders.rst include, and
 * writes the rest of the form. The order of these three writes sets where the included folder
 * fields appear: after the "Local Folders" heading and before "Other Settings". The bracketed
 * expressions in the markup, such as [port.excludedextensions | htmlencode], are template
 * expressions that fill fields from the current port. Two static helpers forward to a certificate
 * store enumeration and to DateTime.Add.
 */
using System;
using nsoftware.Sys.Internal.Public;
using QuadeRix;

namespace MelmeTro.includes
{
    #pragma warning disable 0219, 0414

    internal sealed class openpgpPortAdvancedForm_rst : HelpPageBase, IKeywordResolver
	{
		/// <summary>
		/// Passes null for three base arguments and "*" for the fourth; the page keeps no state of
		/// its own.
		/// </summary>
		public openpgpPortAdvancedForm_rst() : base(null, null, null, "*")
		{}

		protected internal override void Exec(ScriptContext ctxi)
		{
			IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
			// The header is set only when a response writer exists and the keyword depth is at most
			// 1; otherwise the form renders with no header change.
			if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
			{
				IDirectoryWriter directoryWriter = fileAccessor.CreateResponse();
				// SAMEORIGIN lets browsers show this page inside a frame only when the framing
				// page has the same origin.
				directoryWriter.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// Each checkbox lowercases the stored port value before comparing it with 'true'. A
			// stored "True" becomes "true", matches, and yields the checked attribute.
			PrintElement.WriteOutput(new PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"portAdvanced\" name=\"portAdvanced\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was successfully saved.\">\r\n\r\n  <div id=\"paidMention\">\r\n    <i><small>*These features are not available in the free version. Click <a href=\"http://www.vendor.example/order/\" target=\"_blank\">here</a> for other licensing options.</small></i>\r\n  </div>\r\n\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"advancedPortId\" value=\"[page.currentportid]\"/>\r\n\r\n  <h4 class=\"page-header\">Local Folders*</h4>\r\n\r\n  [SaveChanges()]\r\n", false, false), ctxi);
			// Must run between the two PrintElement writes, so the folder fields land under the
			// Local Folders heading.
			IncludeHandler.ExecuteIncluded(new IncludeHandler("LocalFolders.rst", null, this.I()), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <div class=\"col-sm-12\">\r\n      <div class=\"checkbox\">\r\n        <label>\r\n          <input type=\"checkbox\" name=\"asciiarmor\" id=\"asciiarmor\" value=\"true\" data-uncheckvalue=\"false\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Whether to use ASCII armor to encode the output message.\" [port.asciiarmor | tolower | equals('true', 'checked')]/>\r\n          ASCII Armor\r\n        </label>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <div class=\"col-sm-12\">\r\n      <div class=\"checkbox\">\r\n        <label>\r\n          <input type=\"checkbox\" name=\"clearsignature\" id=\"clearsignature\" value=\"true\" data-uncheckvalue=\"false\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Whether or not to use a clear text signature when signing. Note that this option cannot be used when encrypting messages.\" [port.clearsignature | tolower | equals('true', 'checked')]/>\r\n          Clear Signature\r\n        </label>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"excludedextensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Excluded Extensions\" data-content=\"The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"localfilescheme\" class=\"col-sm-3 control-label\">Local File Scheme:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"localfilescheme\" id=\"localfilescheme\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Local File Scheme\" data-content=\"Acts as filemask for saving local files. An example is: %portid%-%filename%. The following macros are supported: %PortID%, %Filename%, %FilenameNoExt%, %EXT%, %ShortDate%, %LongDate%, %RegexFilename:%, %DateFormat:%.\" value=\"[port.localfilescheme | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n  \r\n</form>", false, false), ctxi);
		}
		public HelpPageBase GetRootKeyWord()
		{
			// Returning this makes the page its own root keyword for IKeywordResolver.
			return this;
		}

		public void ExecRSB(ScriptContext ctxi)
		{
			// Hands this page and the context to the base class's ApplyContext.
			HelpPageBase.ApplyContext(this, ctxi);
		}

		internal static bool EnumCertSystemStores<TCallback>(int flags, IntPtr locationPara, IntPtr arg, TCallback callback, short seed, char marker)
		{
			// The cast through object throws InvalidCastException unless callback is a
			// WinSSL.StoreEnumCallbackDelegate. The enumeration result is returned unchanged.
			return WinSSL.CertEnumSystemStore(flags, locationPara, arg, (WinSSL.StoreEnumCallbackDelegate)(object)callback);
		}

		internal static DateTime AddTimeSpanToDate(ref DateTime date, TimeSpan span, int seed, short marker)
		{
			// DateTime.Add returns a new value and leaves date unchanged, so adding 90 minutes
			// gives a value 90 minutes later. It throws ArgumentOutOfRangeException if the result
			// falls outside the DateTime range.
			return date.Add(span);
		}
    }
}

#pragma warning restore 0219, 0414
