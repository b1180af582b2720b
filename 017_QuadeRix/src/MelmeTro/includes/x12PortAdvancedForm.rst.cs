/*
 * Renders the suffix section of a port's advanced settings form between two shared templates. Exec
 * first adds a SAMEORIGIN frame header when a wrapper exists and the validity depth is at most 1.
 * It then runs the begin include, writes an HTML block holding two suffix drop-downs, and runs the
 * end include. The block's markup depends on that order. Each drop-down hides itself for one
 * translation direction and marks the saved suffix value as selected.
 */
using System;
using System.Web;
using System.Xml.Xsl;

using QuadeRix;

namespace MelmeTro.includes {
 internal sealed class x12PortAdvancedForm_rst : HelpPageBase, IKeywordResolver {
  public x12PortAdvancedForm_rst() : base(null, null, null, "*") {
  }

  protected internal override void Exec(ScriptContext ctxi) {
    IFileAccessor ctx = ContextFactory.CreateWrapper();
    
    // Nested runs, where the depth exceeds 1, skip the header, as do runs where no wrapper is
    // returned.
    Boolean ___rsbRSD_cond1 = ctx == null || ctxi.Format.Validity.Depth() > 1;
    if (!___rsbRSD_cond1) {
      IDirectoryWriter response = ctx.CreateResponse();
      response.SetHeader("X-Frame-Options", "SAMEORIGIN");
    }
    
    IncludeHandler.ExecuteIncluded(new IncludeHandler("ediAdvancedFormBegin.rst", null, I()), ctxi);
    // Bracketed expressions are evaluated against the port item. For example, a translationtype of
    // "X12toXML" lowercases to "x12toxml", which adds "hidden" to the EDI group. An empty saved
    // edisuffix selects NONE, while an empty xmlsuffix selects CRLF.
    PrintElement.WriteOutput(new PrintElement(@"

  <div class=""form-group edi-suffix-group [port.translationtype | tolower | equals('x12toxml', 'hidden', '')]"">
    <label for=""edisuffix"" class=""col-sm-3 control-label"">Suffix:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""edisuffix"" id=""edisuffix"" ispaid=""true"">
        <option value=""0"" [port.edisuffix | equals('0', 'selected', '')][port.edisuffix | equals('', 'selected', '')]>NONE</option>
        <option value=""1"" [port.edisuffix | equals('1', 'selected', '')]>CR</option>
        <option value=""2"" [port.edisuffix | equals('2', 'selected', '')]>LF</option>
        <option value=""3"" [port.edisuffix | equals('3', 'selected', '')]>CRLF</option>
      </select>
    </div>
  </div>
  
  <div class=""form-group xml-suffix-group [port.translationtype | tolower | equals('xmltox12', 'hidden', '')]"">
    <label for=""xmlsuffix"" class=""col-sm-3 control-label"">Suffix:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""xmlsuffix"" id=""xmlsuffix"" ispaid=""true"">
        <option value=""0"" [port.xmlsuffix | equals('0', 'selected', '')]>NONE</option>
        <option value=""1"" [port.xmlsuffix | equals('1', 'selected', '')]>CR</option>
        <option value=""2"" [port.xmlsuffix | equals('2', 'selected', '')]>LF</option>
        <option value=""3"" [port.xmlsuffix | equals('3', 'selected', '')][port.xmlsuffix | equals('', 'selected', '')]>CRLF</option>
      </select>
    </div>
  </div>
", false, false), ctxi);
    // This must follow the HTML block so that the block's closing markup lands after it.
    IncludeHandler.ExecuteIncluded(new IncludeHandler("ediAdvancedFormEnd.rst", null, I()), ctxi);
  }
  public HelpPageBase GetRootKeyWord() {
   HelpPageBase eng = this;
   return eng;
  }
  public void ExecRSB(ScriptContext ctxi) {
   HelpPageBase.ApplyContext(this, ctxi);
  }
  /// <summary>
  /// Forwards level, name and value to the boolean overload of Socket.SetSocketOption.
  /// </summary>
  internal static void ConfigureSocketOption(System.Net.Sockets.Socket socket, System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name, bool value, int key1, int key2) { socket.SetSocketOption(level, name, value); }
 }
}
