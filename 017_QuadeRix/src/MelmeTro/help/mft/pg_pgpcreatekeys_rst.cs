/*
 * Renders the OpenPGP key-creation help page as static HTML. Exec may first add an X-Frame-Options
 * header through a response obtained from ContextFactory. It then writes the page literal and two
 * marker comments, in that order. The IKeywordResolver members return this page as its own root
 * and hand it, with the context, to HelpPageBase.ApplyContext.
 */
using QuadeRix;

namespace MelmeTro.help.mft {
  internal sealed class pg_pgpcreatekeys_rst : HelpPageBase, IKeywordResolver {
      /// <summary>
      /// This passes the same three nulls and "*" to the base constructor as the other help page
      /// classes here.
      /// </summary>
      public pg_pgpcreatekeys_rst() : base (null, null, null, "*")
      {
      }
      protected internal override void Exec(ScriptContext ctxi) {
        // The accessor is declared outside the condition so it can be assigned and null-tested in
        // the same expression, then reused inside the block.
        IFileAccessor accessor;
        // X-Frame-Options is added only if CreateWrapper returns a wrapper and Validity.Depth() <= 1. The
        // HTML below is written either way.
        if((accessor = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1) {
// A fresh response object is created here just to carry the header, and it is not referenced
// again.
IDirectoryWriter writer;
          (writer = accessor.CreateResponse()).SetHeader("X-Frame-Options", "SAMEORIGIN");

}
        
// The literal places the key-creation steps (user id, passphrase, algorithm choices, key location)
// inside the shared layout table and script includes. Only the heading and body text differ from
// the sibling pages.
PrintElement.WriteOutput(new PrintElement ("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Creating Keys</h1>\r\n\r\n\r\n\r\n\r\r\n<p>You can create a new OpenPGP key pair by clicking Import/Emport -> Create Key.  </p>\r\r\n\r\r\n<p>To create a key, specify the following:\r\n<ul><li>\r\r\n<p>User Id: Select at least FirstName or Email to create a key. </p>\r\r\n\r\r\n<p>The First Name, Last Name, and Email options in the key creation wizard comprise the User Id for the key.  </p>\r\r\n</li><li>\r\r\n<p>Passphrase: Enter a passphrase consisting of multiple words. </p>\r\r\n\r\r\n<p>A passphrase is a longer version of a password. Passphrases can be more effective at mitigating dictionary attacks than a password. The passphrase is used in the decrypt, encrypt, and sign operations. </p>\r\r\n</li><li>\r\r\n<p>Key Encryption Algorithm and Key Signature Algorithm: Select the encryption algorithm that corresponds to the desired strength of your encryption.</p>\r\r\n\r\r\n<p>Select the signature algorithm that corresponds to the desired length of the hash of the message. The signature algorithm is used to sign and verify.</p>\r\r\n</li></ul></p>\r\r\n\r\r\n<p>Keys will be created in the Home Directory set in the Settings page for this port. \r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);

// The marker pair is emitted after all page text, so the two comments sit together at the very end
// of the output.
PrintElement.WriteOutput(new PrintElement ("<! -- BEGIN CONTENT -->", false, false), ctxi);

PrintElement.WriteOutput(new PrintElement ("<! -- END CONTENT -->", false, false), ctxi);
}
      /// <summary>
      /// Resolution needs no lookup, because the page itself is its root keyword.
      /// </summary>
      public HelpPageBase GetRootKeyWord() {
          HelpPageBase k = this;
          return k;
      }
      /// <summary>
      /// All context handling is left to the base class helper.
      /// </summary>
      public void ExecRSB(ScriptContext ctxi) {
          HelpPageBase.ApplyContext(this, ctxi);
      }
   }

}
