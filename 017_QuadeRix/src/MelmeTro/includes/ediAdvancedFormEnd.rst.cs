/*
 * Renders the closing part of a port's advanced-settings form. The markup holds an "Other
 * Settings" heading, two text inputs, a checkbox and a closing form tag. Exec may first set an
 * X-Frame-Options header, then writes one fixed markup literal through PrintElement.WriteOutput.
 * ExecRSB hands the instance to HelpPageBase.ApplyContext, and GetRootKeyWord returns the instance
 * itself to satisfy IKeywordResolver.
 */
using System;
using QuadeRix;
namespace MelmeTro.includes
{
  internal sealed class ediAdvancedFormEnd_rst : HelpPageBase, IKeywordResolver
  {
    /// <summary>
    /// Passes three nulls and "*" to HelpPageBase, whose constructor decides what those arguments
    /// select.
    /// </summary>
    public ediAdvancedFormEnd_rst() : base(null, null, null, "*") { }
    protected internal override void Exec(ScriptContext ctxi)
    {
      IFileAccessor rsbResponse = ContextFactory.CreateWrapper();
      
          // The header is added only when a wrapper came back and Depth() is at most 1. A depth of
          // 0 or 1 sets it and a depth of 2 or more skips it. Checking for null first keeps
          // CreateResponse from being called on a missing wrapper.
          if (rsbResponse != null && ctxi.Format.Validity.Depth() <= 1)
          {
            IDirectoryWriter headers = rsbResponse.CreateResponse();
            headers.SetHeader("X-Frame-Options", "SAMEORIGIN");
          }
        // The literal ends with </form> but opens no form, so it must be written after markup that
        // opened one. The bracketed port.* expressions with their htmlencode, tolower and equals
        // pipes are passed inside the text exactly as written.
        PrintElement.WriteOutput(new PrintElement("  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"excludedextensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Excluded Extensions\" data-content=\"The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"localfilescheme\" class=\"col-sm-3 control-label\">Local File Scheme:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"localfilescheme\" id=\"localfilescheme\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Local File Scheme\" data-content=\"Acts as filemask for saving local files. An example is: %portid%-%filename%. The following macros are supported: %PortID%, %Filename%, %FilenameNoExt%, %EXT%, %ShortDate%, %LongDate%, %RegexFilename:%, %DateFormat:%.\" value=\"[port.localfilescheme | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n  \r\n  <div class=\"form-group\">\r\n    <div class=\"checkbox col-sm-3\">\r\n      <label>\r\n        <input type=\"checkbox\" name=\"includexmlcomments\" id=\"includexmlcomments\" value=\"true\" data-uncheckvalue=\"false\" [port.includexmlcomments | tolower | equals('true', 'checked')]/>Include XML comments\r\n      </label>\r\n    </div>\r\n  </div>\r\n</form>", false, false), ctxi);
        
    }
    public HelpPageBase GetRootKeyWord()
    {
      return this;
    }

    public void ExecRSB(ScriptContext ctxi)
    {
      HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
