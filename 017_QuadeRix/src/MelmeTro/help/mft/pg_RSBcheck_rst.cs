/*
 * Serves the help page for the rsb:check keyword in the same way as the other help pages. Exec may
 * set a frame-restricting header, then writes a fixed HTML body and two marker strings to the
 * script context through PrintElement.WriteOutput. GetRootKeyWord returns the page, and ExecRSB
 * forwards to HelpPageBase.ApplyContext. The class also carries a nested holder for a short array
 * and a static helper that parses an argument as a long.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Xml.Schema;
using System.Xml.XPath;
using QuadeRix;
namespace MelmeTro.help.mft{
/// <summary>
///  URL of Web Page: /help/pg_RSBcheck.rst
/// </summary>
internal sealed class pg_RSBcheck_rst : HelpPageBase, IKeywordResolver{
  /// <summary>
  /// Passes the same fixed base arguments as the sibling pages: three nulls and "*".
  /// </summary>
  public pg_RSBcheck_rst() : base(null, null, null, "*") {}
  /// <summary>
  /// Holds one array of 16-bit integers. Values is not assigned in this class, so a new instance
  /// has Values null until a caller sets it.
  /// </summary>
  internal sealed class ShortBuffer{
    internal short[] Values;
  }
  /// <summary>
  /// Writes, in order, the optional header, the body and the markers, all through the same ctxi,
  /// and returns nothing.
  /// </summary>
  protected internal override void  Exec(ScriptContext ctxi)
  {
    IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
    // Same condition as the other help pages. The frame header is sent only when a context exists
    // and Validity.Depth() is at most 1, and the body is rendered either way.
    if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
    {
      // The writer is created only when the header is to be set, and it is not kept after the
      // block.
      IDirectoryWriter writer = fileAccessor.CreateResponse();
      // The header has to be set before WriteOutput writes the body below, because headers
      // cannot follow output that has already been sent.
      writer.SetHeader ("X-Frame-Options", "SAMEORIGIN");
    }
    // The literal documents rsb:check: the item, attr, value and action parameters, a note that
    // there are no control attributes, one example that checks _input.In_Stock, and see-also
    // links. Its stylesheets, layout and script tags match the other pages.
    PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:check</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBcheck.rst\">rsb:check</a> keyword can be used with or without a value parameter. Without a value parameter, it is used to ensure that an attribute is present in an item and that it is not a null string before the body of the <a href=\"pg_RSBcheck.rst\">rsb:check</a> is executed.</p>\r\r\n\r\r\n<p>If a value parameter is specified, the <a href=\"pg_RSBcheck.rst\">rsb:check</a> body executes only if the expression evaluates to true. Other values are considered false. The evaluation is case insensitive. </p>\r\r\n\r\r\n<p>Like other simple conditionals in RSBScript, it can be paired with an <a href=\"pg_RSBelse.rst\">rsb:else</a> keyword. Note that, unlike <a href=\"pg_RSBequals.rst\">rsb:equals</a>, <a href=\"pg_RSBcheck.rst\">rsb:check</a> does not throw an exception if the attribute does not exist in the item.\r\n        </p>\r\r\n\r\r\n<p>\r\r\n<h2>Parameters</h2>\r\r\n\r\n\r\n<ul><li>    item: The item in which to check the attribute. Specifying an item is not required. If no item is specified, the default output item is used instead.\r\n  </li><li>    attr: The name of the attribute to check. This parameter is required.\r\n  </li><li>    value: An expression that evaluates to true or false. For example, the result of a formatter that returns true or false.\r\n  </li><li>action: The action to execute if the expression evaluates to true. Allowed values: break, continue.\r\n  </li></ul>\r\n\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n\r\n\r\n    None\r\n\r\n\r\n\r\r\n<h2>Examples</h2>\r\r\n\r\nCheck whether an attribute was set before using it:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:check</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"_input.In_Stock\"</span><span class=\"nt\">></span>\r\n  ...\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:check</span>></span>\r\n</pre></div></pre></p>\r\r\n\r\r\n<p>\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li>    <a href=\"pg_RSBexists.rst\">rsb:exists</a>: Check if an attribute exists.\r\n  </li><li>    <a href=\"pg_RSBequals.rst\">rsb:equals</a>: Check for equality.\r\n  </li><li>    <a href=\"pg_RSBnotequals.rst\">rsb:notequals</a>: Check for inequality.\r\n  </li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
    // The markers follow the body and sit next to each other, so no content lies between them.
    PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
    PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
  }

  /// <summary>
  /// Always returns this instance, typed as HelpPageBase.
  /// </summary>
  public HelpPageBase GetRootKeyWord()
  {
    HelpPageBase rsbcontrol = this;
    return rsbcontrol;
  }

  /// <summary>
  /// Does no rendering itself: it passes the page and the context to HelpPageBase.ApplyContext.
  /// </summary>
  public void ExecRSB(ScriptContext ctxi)
  {
    HelpPageBase.ApplyContext(this, ctxi);
  }

	/// <summary>
	/// Casts text through object to string, then parses it with long.Parse in the current culture.
	/// A non-string argument fails the cast with InvalidCastException, and null passes the cast but
	/// makes long.Parse throw ArgumentNullException. For example, "42" gives 42 and "-7" gives -7.
	/// "12a" throws FormatException, and "9223372036854775808" throws OverflowException.
	/// </summary>
	internal static long ParseLong<T0>(T0 text, int key1, int key2) where T0 : class
	{
		return long.Parse((string)(object)text);
	}
}
}
