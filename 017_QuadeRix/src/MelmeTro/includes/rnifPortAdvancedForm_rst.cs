/*
 * Renders the advanced settings form for an RNIF port. After adding X-Frame-Options SAMEORIGIN at
 * top level, Exec writes the form opening and the Local Folders heading, executes
 * LocalFolders.rst, then writes the Other Settings fields and closes the form. The order matters
 * because the included section lands between the two text blocks inside the same form element. The
 * form sends PUT to api/ports.rsd, and unlike the api pages there is no referer test here.
 */
namespace MelmeTro.includes
{
  using System.Web;
  using System.Data.Common;
  using MelmeTro;
  using QuadeRix;

  
  internal sealed class rnifPortAdvancedForm_rst : HelpPageBase, IKeywordResolver
  {
    
    
    /// <summary>
    /// Registers no metadata or role limit; the constructor only passes the base arguments.
    /// </summary>
    public  rnifPortAdvancedForm_rst() : 
            base(null, null, null, "*")
    {
    }

	protected internal override void Exec(ScriptContext ctxi)
	{
		// Wire in X-Frame-Options
		IFileAccessor localconfig = ContextFactory.CreateWrapper();
		if ( localconfig != null && ctxi.Format.Validity.Depth() <= 1  )
		{
			IDirectoryWriter lResp = localconfig.CreateResponse();
			lResp.SetHeader("X-Frame-Options", "SAMEORIGIN");
		}

		// Bracketed expressions such as [page.currentportid] and [SaveChanges()] stay inside the
		// text handed to PrintElement, and the hidden portid field carries the current port id.
		PrintElement out_ = new PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"rnifPortAdvanced\" name=\"rnifPortAdvanced\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was successfully saved.\">\r\n\r\n  <div id=\"paidMention\">\r\n    <i><small>*These features are not available in the free version. Click <a href=\"http://www.vendor.example/order/\" target=\"_blank\">here</a> for other licensing options.</small></i>\r\n  </div>\r\n\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"advancedPortId\" value=\"[page.currentportid]\"/>\r\n\r\n  <h4 class=\"page-header\">Local Folders*</h4>\r\n\r\n  [SaveChanges()]\r\n", false, false);
		PrintElement.WriteOutput(out_, ctxi);
		// LocalFolders.rst is included with this page's I() and writes into the same ctxi output
		// as the text blocks around it.
		IncludeHandler include_ = new IncludeHandler(@"LocalFolders.rst", null, this.I());
		IncludeHandler.ExecuteIncluded(include_, ctxi);
		// Each logdebug option compares the lowercased port.logdebug with its own value, true or
		// false, and excludedextensions shows the stored value passed through htmlencode.
		PrintElement out2_ = new PrintElement("\r\n\r\n  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"excludedextensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Excluded Extensions\" data-content=\"The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"logdebug\" class=\"col-sm-3 control-label\">LogDebug:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"logdebug\" id=\"logdebug\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Enables enhanced logging for the application.\">\r\n        <option value=\"true\" [port.logdebug | tolower | equals('true', 'selected')]>True</option>\r\n        <option value=\"false\" [port.logdebug | tolower | equals('false', 'selected')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n</form>", false, false);
		PrintElement.WriteOutput(out2_, ctxi);
		return;
	}

    public HelpPageBase GetRootKeyWord()
    {
        return this;
    }
    public void ExecRSB(ScriptContext ctxi)
    {
		HelpPageBase.ApplyContext(this, ctxi);
    }

  
    // The bytes a ByteBufferHandler gathers from an archive entry.
    internal struct FormState {
      internal ByteBuffer5 Field;
    }
}
}
