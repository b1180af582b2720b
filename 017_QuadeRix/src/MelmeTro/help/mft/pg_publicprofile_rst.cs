/*
 * Produces the Public Profile help page as fixed HTML. The page explains which settings control
 * the published profile page and gives an example of its URL. Exec may first ask a response from
 * ContextFactory to carry X-Frame-Options set to SAMEORIGIN. Then it writes the page literal,
 * followed by a begin marker and an end marker. GetRootKeyWord reports this page as its own root
 * keyword, and ExecRSB passes the page and the context to HelpPageBase.ApplyContext. All five page
 * classes share this structure and differ only in the HTML literal.
 */
using QuadeRix;

namespace MelmeTro.help.mft {
  internal sealed class pg_publicprofile_rst : HelpPageBase, IKeywordResolver {
      /// <summary>
      /// As in the sibling pages, the base receives three nulls and "*".
      /// </summary>
      public pg_publicprofile_rst() : base (null, null, null, "*")
      {
      }
      protected internal override void Exec(ScriptContext ctxi) {
        // Assigned inside the condition so the null test and the later CreateResponse call use the
        // same object.
        IFileAccessor accessor;
        // The header is set only when a wrapper is available and Validity.Depth() is at most 1. In all
        // other cases the page is served without it.
        if((accessor = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1) {
// The writer lives only inside this block; its sole use is the SetHeader call on the next line.
IDirectoryWriter writer;
          (writer = accessor.CreateResponse()).SetHeader("X-Frame-Options", "SAMEORIGIN");

}
        
// The body text is part of the literal, including the example URL and the setting names. Changing
// what the page says means editing this string; the surrounding layout, links and scripts are the
// same as in the other help pages.
PrintElement.WriteOutput(new PrintElement ("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Public Profile</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The Public Profile section is used to publish your profile settings so your partners can collect your profile information simply by visiting a URL. \r\n</p>\r\r\n\r\r\n<p>When the option <i>Allow my partners to view my public profile at Public.rst</i> is checked, the application will include a page where your trading partners can view your AS2 profile and download your public key for configuration in their AS2 solution. If you choose to publish this information, the application will publish your profile settings based on a few fields:\r\n<ul><li>The <i>Public Domain</i> in the <b>Profile->Settings</b> section will be used in the URLs that are exposed, if set. Otherwise, the public.rst page will determine the domain name in the URLs that are published based on where the incoming request was received (which may produce local addresses if the request was routed locally). </li><li>The <i>PublicProfileBanner</i> in <b>Profile->Advanced->Other Settings</b> will allow you to customize the message in the welcome banner used at your Public Profile page. </li><li>If you specify a <i>Public Certificate</i> in the <b>Profile->Settings->Personal Certificate</b> section of the application, this certificate will be published for download at your Public Profile page. If you create a certificate using the certificate creation utility provided within the application, this certificate will be selected and published for you automatically.</li></ul></p>\r\r\n\r\r\n<p>If you choose to publish this information, the URL will end in <i>/as2connector/pub/Public.rst</i>, but the entire URL depends on how you are hosting the application. For example: If you are hosting the application on www.domain.com and you are running the server on the default port of 8001, the URL that your public profile will be published at would become:\r\n</p>\r\r\n\r\r\n<p><i>http://www.domain.com:8001/as2connector/pub/Public.rst</i>\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);

// Both markers come after all page output, so they mark the end of the response rather than
// bracketing the content.
PrintElement.WriteOutput(new PrintElement ("<! -- BEGIN CONTENT -->", false, false), ctxi);

PrintElement.WriteOutput(new PrintElement ("<! -- END CONTENT -->", false, false), ctxi);
}
      /// <summary>
      /// Returns this page directly, so the page is always its own root keyword.
      /// </summary>
      public HelpPageBase GetRootKeyWord() {
          HelpPageBase k = this;
          return k;
      }
      /// <summary>
      /// Delegates context application to the shared static helper on the base class.
      /// </summary>
      public void ExecRSB(ScriptContext ctxi) {
          HelpPageBase.ApplyContext(this, ctxi);
      }
   }

}
