/*
 * Renders the help page for rsb:map. The page documents copying attributes from one item into
 * another under new names, which adds or overwrites attributes without clearing the destination.
 * Exec may set a SAMEORIGIN frame header through a wrapper from ContextFactory, then writes one
 * HTML literal and two marker strings to the context. GetRootKeyWord returns the page itself, and
 * ExecRSB forwards to HelpPageBase.ApplyContext; no state is shared between calls.
 */
namespace MelmeTro.help.mft
{
  /// <summary>
  /// The class has no fields; everything it outputs is the literal inside Exec.
  /// </summary>
  internal sealed class pg_RSBmap_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Passes three nulls and "*" to the base, exactly like the other three pages here.
    /// </summary>
    public pg_RSBmap_rst() : base(null, null, null, "*")
    {
    }

    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      // The accessor comes from a parameterless factory call, not from ctxi. When it is null, the
      // header step is skipped but the page is still rendered.
      QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
      // Short-circuit order matters: Depth() is reached only with a non-null accessor, and a depth
      // of 2 or more leaves the header unset.
      bool flag = accessor != null && ctxi.Format.Validity.Depth() <= 1;
      if (flag)
      {
        QuadeRix.IDirectoryWriter writer = accessor.CreateResponse();
        // Browsers will then display this page in a frame only for a same-origin parent. The
        // header is set before any body output is written.
        writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // In the worked example, item1 holds var1=x and var2=y, and item2 holds attr1=z. The map
      // "attr1=var1, attr2=var2" overwrites attr1 with x and creates attr2 with y, so item2 ends
      // with attr1=x and attr2=y. Further examples map "customer:* = soap:*" to change a prefix
      // and "* = *" to copy every attribute. Brackets print as \[ via the \\[ escape, and the
      // stylesheet and script paths are relative to this page.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:map</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBmap.rst\">rsb:map</a> keyword is used to map attributes in one item to attributes in another item. Attributes are read from one item and written to another with the new names specified in the map string. The <a href=\"pg_RSBmap.rst\">rsb:map</a> keyword does not clear the destination item: It simply adds new attributes to it. Or, if an attribute exists in the destination item, it is overwritten, and other attributes remain as they were. </p>\r\r\n\r\r\n<p>\r\r\n<h2>Parameters</h2>\r\r\n\r\n<ul><li>to: The name of the item into which attributes are to be written.</li><li>from: The name of the item from which attributes are to be read.</li><li>map: A list of attribute names that specify the attribute names in the destination item, followed by the attribute names in the source item. For example, you can map attributes with one prefix to attributes with another prefix by using the syntax below:\r\n<br/><pre>customer:* = soap:*</pre>\r\nAny characters that are not valid attribute names are ignored and are used to demarcate the end of a name. </li></ul>\r\n\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n\r\n<ul><li>This keyword does not have any control attributes.</li></ul>\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n<p>Map three attributes: The map is a succession of the \"to\" attribute name followed by the \"from\" attribute name. \r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"item1\"</span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"var1\"</span> <span class=\"na\">value=</span><span class=\"s\">\"x\"</span><span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"item1\"</span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"var2\"</span> <span class=\"na\">value=</span><span class=\"s\">\"y\"</span><span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"item2\"</span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"attr1\"</span> <span class=\"na\">value=</span><span class=\"s\">\"z\"</span><span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:map</span></span> <span class=\"na\">to=</span><span class=\"s\">\"item2\"</span> <span class=\"na\">from=</span><span class=\"s\">\"item1\"</span> <span class=\"na\">map=</span><span class=\"s\">\"attr1=var1, attr2=var2\"</span><span class=\"nt\">/></span>\r\n</pre></div></pre>\r\nIn this example, the var1 and var2 attributes of item1 are mapped respectively to the attr1 and attr2 attributes of item2. The attr1 attribute, which is set in item2 with the value z, is overwritten with x, the value of var1 from item1. The attr2 attribute, which does not exist in item2, is created and set with y, the value of var2 in item1.</p>\r\r\n\r\r\n<p>You can map multiple attributes from items with one prefix to items with a different prefix. This is useful in changing the prefix from application prefixes (for example, soap:*) to business domain prefixes (for example, customer:*). The following example creates a mapping from all soap:* attributes in the item soapout to attributes prefixed with customer:* in the item customer: \r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:map</span></span> <span class=\"na\">from=</span><span class=\"s\">\"soapout\"</span> <span class=\"na\">to=</span><span class=\"s\">\"customer\"</span> <span class=\"na\">map=</span><span class=\"s\">\"customer:* = soap:*\"</span><span class=\"nt\">/></span>\r\n</pre></div></pre>\r\nCopy all attributes from one item to another item:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:map</span></span> <span class=\"na\">from=</span><span class=\"s\">\"copyfrom\"</span> <span class=\"na\">to=</span><span class=\"s\">\"copyto\"</span> <span class=\"na\">map=</span><span class=\"s\">\"* = *\"</span><span class=\"nt\">/></span>\r\n</pre></div></pre>\r\n\r\n\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBset.rst\">rsb:set</a>: Set the attributes of an item.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
      // The markers follow the whole body, so nothing is written between BEGIN and END.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }

    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      // Returns this instance, so the resolver's root keyword is always the page itself.
      QuadeRix.HelpPageBase result = this;
      return result;
    }

    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      // Forwards to the static HelpPageBase.ApplyContext with this page and ctxi and does nothing
      // else.
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
