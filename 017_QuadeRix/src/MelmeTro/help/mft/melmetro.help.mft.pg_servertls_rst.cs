/*
 * Builds one help page, on hosting TLS/SSL in the stand-alone Windows server, entirely from fixed
 * HTML, so the class keeps no state and reads nothing but its ScriptContext and the static
 * factory. Exec does the work in a fixed order. It gets a wrapper from ContextFactory, then may
 * add an X-Frame-Options header through that wrapper's response writer. Next it writes the article
 * markup, and last two marker strings, all through PrintElement.WriteOutput. GetRootKeyWord
 * returns the page itself, and ExecRSB passes the page and its context to
 * HelpPageBase.ApplyContext.
 */
using QuadeRix;
using System;

namespace MelmeTro.help.mft
{
   /// <summary>
   /// Sealed and without fields, so every instance behaves the same and each call depends only on
   /// the arguments it is given.
   /// </summary>
   internal sealed class pg_servertls_rst : HelpPageBase, IKeywordResolver
   {
      /// <summary>
      /// Takes no arguments and fixes the base values. The first three strings are null, and the
      /// fourth is "*"; how they are used is decided inside HelpPageBase, not here.
      /// </summary>
      public pg_servertls_rst() : base((string) null, (string) null, (string) null, "*")
      {
      }

      /// <summary>
      /// Runs in three steps: optional header, page body, marker strings. A failed header check
      /// never stops the body from being written.
      /// </summary>
      protected internal override void Exec(ScriptContext ctxi)
      {
         // CreateWrapper takes no arguments, so what it returns is not chosen from ctxi by this
         // call. A null result is allowed and only means the header step is skipped.
         IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
         // The header is only sent when Validity.Depth() is at most 1, which the opening description ties
         // to the page not being embedded in another page. An embedded page leaves the header to
         // whatever page contains it.
         if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
         {
            // The writer is used for this one header and is not kept once Exec returns.
            IDirectoryWriter writer = fileAccessor.CreateResponse();
            // SAMEORIGIN asks browsers to show this response inside a frame only when the framing
            // page has the same origin. The header is set before any body output, because an HTTP
            // response cannot add a header once its body has been sent.
            writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }
         // One literal holds the whole page: stylesheet links, a layout table whose left column
         // holds only an empty 280px sizer div, the article, and script tags placed last. Every
         // href and src is relative, so serving the page from another path changes what ../lib,
         // ../../ui and img resolve to.
         PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Host TLS/SSL Connections</h1>\r\n\r\n\r\n\r\n\r\r\n<p>TLS/SSL can be used to protect the confidentiality of your business-critical and mission-critical communications with trading partners. This article shows how to host TLS/SSL connections in the stand-alone server included with the Windows edition of the application.\r\n</p>\r\r\n\r\r\n<p>To deploy TLS/SSL for the Java edition, refer to the documentation for the Java servlet you are using to host the application.\r\n\r\n\r\r\n<h2>Enable TLS/SSL in the Stand-Alone Server</h2>\r\r\n</p>\r\r\n\r\r\n<p>You can follow the steps below to require TLS or offer parallel services in plaintext:\r\n\r\n\r\n<ol><li>Right-click the icon for the application in the Windows system tray and click Server Options.\r\n</li><li>On the Web Server tab select Enable TLS and select a port that you wish to listen on for TLS connections. </li><li>Click the button next to the TLS Server Certificate box to select a private key certificate. This should be a private key certificate that is located in the machine's Personal certificates stores. If there are no certificates available that match that criteria, you can click Create New Certificate to create a simple certificate for this purpose.</li></ol>\r\n<br /><center><img src=\"img/ServerDialog.png\" align='center' border='0' hspace='10' vspace='10'/></center>\r\n\r\nThe application will begin serving the TLS port after you save your changes. </p>\r\r\n\r\r\n<p>\r\n\r\n\r\r\n<h2>Manage Personal Certificates</h2>\r\r\n</p>\r\r\n\r\r\n<p>If you would like to manage the certificates that are available in the certificate selection dialog, they are located in the Personal certificate store for the local computer. To manage this in Windows, do the following:\r\n\r\n<ol><li>Launch Microsoft Management Console by entering \"mmc\" from the Run menu.\r\n  <br /><center><img src=\"img/RunMenu.png\" align='center' border='0' hspace='10' vspace='10'/></center>\r\n  </li><li>Click File -> Add/Remove Snap-In and add the Certificates snap-in to the console: In the resulting dialog, select Certificates from the available snap-ins from the table on the left and click Add.\r\n  <br /><center><img src=\"img/AddSnapIn.png\" align='center' border='0' hspace='10' vspace='10'/></center>\r\n  </li><li>In the resulting dialog, select Computer Account then Local Computer.\r\n  </li><li>After adding the snap-in, expand the Certificates (Local Computer) -> Personal -> Certificates node to display the available certificates. Certificates for which a private key is available will have a small key icon superimposed over the certificate icon.\r\n  </li><li>To import a certificate from the local disk into this store, click Action -> All Tasks -> Import. After completing the import wizard, the certificates will then be available in the certificate selection dialog of the application.</li></ol>\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
         // The markers go out as separate writes after the full page, not inside the article
         // markup.
         PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
         // END directly follows BEGIN, so the span they bound is empty; anything meant to sit
         // between them has to be written between these two calls.
         PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
      }

      /// <summary>
      /// No lookup or new object: the page is its own root keyword.
      /// </summary>
      public HelpPageBase GetRootKeyWord()
      {
         return this;
      }

      /// <summary>
      /// Does nothing of its own. It sets no header and writes no markup; whatever happens comes
      /// from HelpPageBase.ApplyContext acting on this page and the context.
      /// </summary>
      public void ExecRSB(ScriptContext ctxi)
      {
         HelpPageBase.ApplyContext(this, ctxi);
      }
   }
}
