/*
 * Writes the OpenPGP port configuration help page, covering the operation choice, packaging
 * options and the key home directory, as static HTML. Exec can set a same-origin framing header
 * through a response from ContextFactory. It then writes the body literal and two trailing marker
 * comments. GetRootKeyWord and ExecRSB complete IKeywordResolver by returning this page and by
 * delegating to HelpPageBase.ApplyContext.
 */
using QuadeRix;

namespace MelmeTro.help.mft {
  internal sealed class pg_pgpport_rst : HelpPageBase, IKeywordResolver {
      /// <summary>
      /// The base arguments match those used by the other help pages here: three nulls and "*".
      /// </summary>
      public pg_pgpport_rst() : base (null, null, null, "*")
      {
      }
      protected internal override void Exec(ScriptContext ctxi) {
        // This is null when CreateWrapper returns no wrapper, and in that case the header block is
        // skipped.
        IFileAccessor accessor;
        // The same-origin framing header is conditional on the wrapper and on Validity.Depth() <= 1.
        // Rendering does not depend on it.
        if((accessor = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1) {
// The response is created and configured in one expression and then dropped.
IDirectoryWriter writer;
          (writer = accessor.CreateResponse()).SetHeader("X-Frame-Options", "SAMEORIGIN");

}
        
// The stylesheet and script paths in this literal are relative, so the page only finds them when
// it is served from a location where those relative paths resolve.
PrintElement.WriteOutput(new PrintElement ("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Port Configuration</h1>\r\n\r\n\r\n\r\n\r\r\n<p>To set up the OpenPGP port, you'll first need to select an operation. If you will be creating PGP-encrypted files, select Encode. If you will be decrypting existing files, select Decode. </p>\r\r\n\r\r\n<p>If you are encrypting, you will also need to select other PGP packaging options such as signing and compression, including the specific algorithms the port will use for the various cryptographic operations.</p>\r\r\n\r\r\n<p>To select the keys to use for the different operations, set the Home Directory setting to the home directory for your PGP keys.  The default home directory for keys will be set to the port's data directory. The application can import, export, or generate keys into the home directory.\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);

// The two markers follow the whole page, including the closing scripts, and are written in this
// fixed order.
PrintElement.WriteOutput(new PrintElement ("<! -- BEGIN CONTENT -->", false, false), ctxi);

PrintElement.WriteOutput(new PrintElement ("<! -- END CONTENT -->", false, false), ctxi);
}
      /// <summary>
      /// No search is done; this page is returned as the root.
      /// </summary>
      public HelpPageBase GetRootKeyWord() {
          HelpPageBase k = this;
          return k;
      }
      /// <summary>
      /// Forwards to the base helper with this instance.
      /// </summary>
      public void ExecRSB(ScriptContext ctxi) {
          HelpPageBase.ApplyContext(this, ctxi);
      }
   }

}
