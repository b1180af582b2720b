/*
 * Outputs the introductory OpenPGP help page, which explains encryption, signatures and the
 * supported algorithms, as fixed HTML. Exec first tries to get a file accessor from
 * ContextFactory. When the null and depth checks pass, it opens a response and sets
 * X-Frame-Options to SAMEORIGIN. After that it unconditionally writes the page literal, then a
 * begin marker and an end marker. The remaining two members implement IKeywordResolver:
 * GetRootKeyWord returns this instance, and ExecRSB forwards it with the context to
 * HelpPageBase.ApplyContext.
 */
using QuadeRix;

namespace MelmeTro.help.mft {
  internal sealed class pg_pgpintro_rst : HelpPageBase, IKeywordResolver {
      /// <summary>
      /// The four base arguments are the same as in the other help pages: three nulls and "*".
      /// </summary>
      public pg_pgpintro_rst() : base (null, null, null, "*")
      {
      }
      protected internal override void Exec(ScriptContext ctxi) {
        // Holds the result of CreateWrapper for the null test and the CreateResponse call below.
        IFileAccessor accessor;
        // Both conditions must hold for the header to be set. If the wrapper is null,
        // short-circuit evaluation skips the Validity.Depth() call.
        if((accessor = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1) {
// This block runs before the first WriteOutput, so the header is requested before any page text is
// written.
IDirectoryWriter writer;
          (writer = accessor.CreateResponse()).SetHeader("X-Frame-Options", "SAMEORIGIN");

}
        
// The body is a single literal in the shared layout. The three flag arguments after the text are
// identical to those used by the marker writes below, so all three writes are treated alike by
// PrintElement.
PrintElement.WriteOutput(new PrintElement ("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> OpenPGP</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The OpenPGP port can encrypt and sign or decrypt and verify messages. OpenPGP is widely used to encrypt email, but any message can be encrypted. \r\nThe OpenPGP protocol provides message authenticity, integrity, and confidentiality. \r\n\r\r\n<h2>Confidentiality with Encryption</h2>\r\r\n</p>\r\r\n\r\r\n<p>OpenPGP is a hybrid of symmetric and asymmetric (public key) encryption. In symmetric key encryption, the same key is used to both encrypt and decrypt. As long as both parties have the key, communications are confidential. The weakness of symmetric encryption is key distribution.</p>\r\r\n\r\r\n<p>In OpenPGP, the encryption keys can be distributed publically. Anyone can encrypt messages with a public key, but only the owner of the private key can decrypt them. \r\nWhen you encrypt a message, OpenPGP creates a temporary symmetric key for encryption. The symmetric key is then encrypted with the public key and securely passed from sender to recipient. The recipient decrypts the temporary key with their private key and then decrypts the message.\r\n\r\r\n<h2>Authenticity and Integrity with Signatures</h2>\r\r\n</p>\r\r\n\r\r\n<p>Digital signatures allow a recipient of a message to verify the identity of the sender. The recipient can also verify that the message is intact. You verify signatures with the public key. You sign messages with the private key.</p>\r\r\n\r\r\n<p> \r\nThe OpenPGP port supports many industry-standard encryption algorithms, including CAST5, 3DES, AES256, AES192, AES128, IDEA, Twofish, and Blowfish. It also supports various signing algorithms such as SHA1, MD5, RIPEMD160, SHA256, SHA384, SHA512, and SHA224. \r\n\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);

// Written after the page literal rather than around it, so the marker comments enclose nothing.
PrintElement.WriteOutput(new PrintElement ("<! -- BEGIN CONTENT -->", false, false), ctxi);

PrintElement.WriteOutput(new PrintElement ("<! -- END CONTENT -->", false, false), ctxi);
}
      /// <summary>
      /// Returns the current instance, which makes every keyword resolution for this page end at
      /// the page itself.
      /// </summary>
      public HelpPageBase GetRootKeyWord() {
          HelpPageBase k = this;
          return k;
      }
      /// <summary>
      /// Applies the context through the base class helper, with this page as the target.
      /// </summary>
      public void ExecRSB(ScriptContext ctxi) {
          HelpPageBase.ApplyContext(this, ctxi);
      }
   }

}
