/*
 * Renders the xmlPut help page as one fixed block of HTML written to the script context. Exec may
 * first set a same-origin framing header on a response obtained through ContextFactory. It then
 * writes the page body, followed by two marker comments, in that order. GetRootKeyWord and ExecRSB
 * satisfy IKeywordResolver: one hands back this page, the other passes it with the context to
 * HelpPageBase.ApplyContext.
 */
using QuadeRix;

namespace MelmeTro.help.mft {
  internal sealed class pg_op_xmlput_rst : HelpPageBase, IKeywordResolver {
      /// <summary>
      /// The base constructor receives three nulls and the string "*". Each page class in this
      /// folder passes these same four values.
      /// </summary>
      public pg_op_xmlput_rst() : base (null, null, null, "*")
      {
      }
      protected internal override void Exec(ScriptContext ctxi) {
        IFileAccessor accessor;
        // The header is set only when a wrapper exists and Validity.Depth() is at most 1. Otherwise the
        // page still renders, just without X-Frame-Options.
        if((accessor = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1) {
// The writer comes from accessor.CreateResponse(), is used only for this one SetHeader call, and
// is not kept afterwards.
IDirectoryWriter writer;
          (writer = accessor.CreateResponse()).SetHeader("X-Frame-Options", "SAMEORIGIN");

}
        
// A single literal holds the whole page: stylesheet links, a two-column layout table, the xmlPut
// parameter and output lists, and the script includes. Its href and src paths are relative, so
// they resolve against the URL the page is served from.
PrintElement.WriteOutput(new PrintElement ("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>xmlPut</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Puts values to an XML document. </p>\r\r\n\r\r\n<p>          \r\r\n<h2>Optional Parameters</h2>\r\r\n\r\n          <ul><li><b>uri</b>: An XML file URI. \r\n      </li><li><b>handle</b>: The handle of the specified XML reader.\r\n      </li><li><b>type</b>: The input type.\r\n   \r\n              The allowed values are 'ELEMENT, ENDELEMENT, ATTRIBUTE, STRING, CDATA, COMMENT, RAW'.\r\n        The default value is 'ELEMENT'.\r\n      </li><li><b>name#</b>: The name of ELEMENT or ATTRIBUTE.\r\n      </li><li><b></b>: The namespace of ELEMENT or ATTRIBUTE.\r\n      </li></ul>\r\n    \r\r\n<h2>Output Attributes</h2>\r\r\n\r\n    <ul><li><b>edi:warning#</b>: The warnings of the specified XML writer.\r\n    </li></ul> </p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);

// This marker and the next one are written after the full page literal, so in the output they
// follow the closing script tags.
PrintElement.WriteOutput(new PrintElement ("<! -- BEGIN CONTENT -->", false, false), ctxi);

PrintElement.WriteOutput(new PrintElement ("<! -- END CONTENT -->", false, false), ctxi);
}
      public HelpPageBase GetRootKeyWord() {
          HelpPageBase k = this;
          return k;
      }
      /// <summary>
      /// Passes this page and the unchanged context to the shared base helper.
      /// </summary>
      public void ExecRSB(ScriptContext ctxi) {
          HelpPageBase.ApplyContext(this, ctxi);
      }
   }

}
