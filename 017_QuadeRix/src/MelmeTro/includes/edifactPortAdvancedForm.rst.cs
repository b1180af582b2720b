/*
 * Builds a port's advanced-settings form by writing three parts in order. First comes the
 * ediAdvancedFormBegin.rst include, then a fixed block with release and repetition character
 * inputs and two suffix drop-downs, then the ediAdvancedFormEnd.rst include. Before that, Exec may
 * set X-Frame-Options under the same guard the end fragment uses. ExecRSB and GetRootKeyWord match
 * the end fragment's IKeywordResolver members. The nested FormOptions class is a plain holder of
 * internal fields.
 */
using System;
using QuadeRix;
namespace MelmeTro.includes
{
  internal sealed class edifactPortAdvancedForm_rst : HelpPageBase, IKeywordResolver
  {
    public edifactPortAdvancedForm_rst() : base(null, null, null, "*") { }
    protected internal override void Exec(ScriptContext ctxi)
    {
      IFileAccessor rsbResponse = ContextFactory.CreateWrapper();
      
          // Same guard as in the end fragment: a null wrapper, or a Depth() above 1, skips the
          // header.
          if (rsbResponse != null && ctxi.Format.Validity.Depth() <= 1)
          {
            IDirectoryWriter headers = rsbResponse.CreateResponse();
            headers.SetHeader("X-Frame-Options", "SAMEORIGIN");
          }
        // The begin include must run first and the end include last, because the end fragment
        // writes the closing </form> tag and the middle block has no form tag of its own.
        IncludeHandler.ExecuteIncluded(new IncludeHandler("ediAdvancedFormBegin.rst", null, I()), ctxi);
        // Each suffix select marks its options through equals expressions on the stored value. The
        // EDI select adds an empty-value check on NONE, and the XML select adds one on CRLF. Each
        // suffix group's class also carries an expression on port.translationtype. Both character
        // inputs cap entry at one character through maxLength.
        PrintElement.WriteOutput(new PrintElement("\r\n \r\n  <div class=\"form-group\">\r\n    <label for=\"releasechar\" class=\"col-sm-3 control-label\">Release Char:</label>\r\n    <div class=\"col-sm-1\">\r\n      <input type=\"text\" class=\"form-control\" name=\"releasechar\" id=\"releasechar\" maxLength=\"1\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Only one character.\" value=\"[port.releasechar | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"repetitionchar\" class=\"col-sm-3 control-label\">Repetition Char:</label>\r\n    <div class=\"col-sm-1\">\r\n      <input type=\"text\" class=\"form-control\" name=\"repetitionchar\" id=\"repetitionchar\" maxLength=\"1\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Only one character.\" value=\"[port.repetitionchar | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group edi-suffix-group [port.translationtype | tolower | equals('editoxml', 'hidden', '')]\">\r\n    <label for=\"edisuffix\" class=\"col-sm-3 control-label\">Suffix:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"edisuffix\" id=\"edisuffix\" ispaid=\"true\">\r\n        <option value=\"0\" [port.edisuffix | equals('0', 'selected', '')][port.edisuffix | equals('', 'selected', '')]>NONE</option>\r\n        <option value=\"1\" [port.edisuffix | equals('1', 'selected', '')]>CR</option>\r\n        <option value=\"2\" [port.edisuffix | equals('2', 'selected', '')]>LF</option>\r\n        <option value=\"3\" [port.edisuffix | equals('3', 'selected', '')]>CRLF</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n  \r\n  <div class=\"form-group xml-suffix-group [port.translationtype | tolower | equals('xmltoedi', 'hidden', '')]\">\r\n    <label for=\"xmlsuffix\" class=\"col-sm-3 control-label\">Suffix:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"xmlsuffix\" id=\"xmlsuffix\" ispaid=\"true\">\r\n        <option value=\"0\" [port.xmlsuffix | equals('0', 'selected', '')]>NONE</option>\r\n        <option value=\"1\" [port.xmlsuffix | equals('1', 'selected', '')]>CR</option>\r\n        <option value=\"2\" [port.xmlsuffix | equals('2', 'selected', '')]>LF</option>\r\n        <option value=\"3\" [port.xmlsuffix | equals('3', 'selected', '')][port.xmlsuffix | equals('', 'selected', '')]>CRLF</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n", false, false), ctxi);
          IncludeHandler.ExecuteIncluded(new IncludeHandler("ediAdvancedFormEnd.rst", null, I()), ctxi);
        
    }
    public HelpPageBase GetRootKeyWord()
    {
      return this;
    }

    public void ExecRSB(ScriptContext ctxi)
    {
      HelpPageBase.ApplyContext(this, ctxi);
    }

    /// <summary>
    /// Holds only fields, set through an internal parameterless constructor. A new instance has
    /// every bool false, Index at 0, and every string, array and object field null until assigned.
    /// </summary>
    internal sealed class FormOptions
    {
      internal bool Enabled;
      internal bool Required;
      internal string Title;
      internal string[] Values;
      internal bool Visible;
      internal string Label;
      internal bool ReadOnly;
      internal bool Multiple;
      internal bool Selected;
      internal FileEntryParser Editor;
      internal ListingPatternParser Primary;
      internal ListingPatternParser Secondary;
      internal IRecordEvents Source;
      internal QueuedOperation Target;
      internal bool Cached;
      internal int Index;
      internal bool Disabled;
      internal string Description;

      internal FormOptions() { }
    }
  }
}
