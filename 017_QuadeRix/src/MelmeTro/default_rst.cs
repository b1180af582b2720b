/*
 * Decides where the page redirects based on license status. The default target, status.rst, is
 * stored in page.redirect first. The portGetLicenseInfo keyword is then called with a cached
 * callback, and the callback switches the target to about.rst when out.serialnumber has no value.
 * A failure that the "*" catcher accepts also switches the target to about.rst. The final target
 * is copied into _response.redirect.
 */
using System;
using QuadeRix;

namespace MelmeTro {
internal sealed class default_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
  public default_rst() : base(null, null, null, "*") {
  }
  /// <summary>
  /// Static, so every instance shares it. It is built on the first Exec and reused by later calls.
  /// </summary>
  private static QuadeRix.ItemCallback licenseCallback;
  protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
    QuadeRix.IFileAccessor accessor= QuadeRix.ContextFactory.CreateWrapper();
    // The header is only added when a wrapper exists and the validity depth is at most 1.
    if (accessor != null && ctxi.Format.Validity.Depth() <= 1) {
      QuadeRix.IDirectoryWriter response = accessor.CreateResponse();
      response.SetHeader("X-Frame-Options", "SAMEORIGIN");
    }
    // This default must be set before the try block, because only the callback or the catch block
    // can replace it.
    QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.redirect", "status.rst", null, null), ctxi);
    try {
      {
        string lst0 = "portGetLicenseInfo";
        string lst1 = "out";
        string lst2 = "_meta";
        string lst3 = I();
        string lst4 = b();
        bool lbl1 = false;
        if (licenseCallback == null) {
          // When out.serialnumber has a value, the empty branch leaves the current target
          // (status.rst) in place.
          licenseCallback = new QuadeRix.ItemCallback(delegate (QuadeRix.ScriptContext ctxi_1) {
            QuadeRix.CheckStatement check = new QuadeRix.CheckStatement(null, "out.serialnumber", "hasvalue", null, null, null, null);
            if (QuadeRix.CheckStatement.EvaluateValue(check, ctxi_1)) {
            }
            else {
              QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.redirect", "about.rst", null, null), ctxi_1);
            }
          });
        }
        // Passes the keyword name, "out", "_meta", the results of I() and b(), false, and the
        // shared callback.
        QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(lst0, null, lst1, lst2, null, null, null, null, null, null, null, null, null, null, null, null, null, lst3, lst4, null, null, null, null, null, null, lbl1, null, licenseCallback, null, null, null), ctxi);
      }
    } catch (System.Exception lwe) {
      RSBException lRE1;
      lRE1 = null;
      // Other exception types are wrapped as "system" RSBExceptions, so the catcher only ever sees
      // one type.
      if (lwe is RSBException) {
        lRE1 = ((RSBException)lwe);
      }
      else {
        lRE1 = new RSBException("system", QuadeRix.ProtocolException.GetMessage(lwe));
      }
      bool lbl1 = false;
      QuadeRix.CatchStatement catcher = new QuadeRix.CatchStatement("*");
      // Cleanup runs even if the redirect SetTag throws. An error the catcher rejects is rethrown,
      // which skips the final redirect.
      if (!lbl1 && QuadeRix.CatchStatement.TryCatch(catcher, lRE1, ctxi)) {
        lbl1 = true;
        try {
          QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.redirect", "about.rst", null, null), ctxi);
        } finally {
          QuadeRix.CatchStatement.Cleanup(catcher, ctxi);
        }
      }
      if (!lbl1) {
        throw lRE1;
      }
    }
    // The bracketed reference resolves to whatever target was chosen above. For example, a missing
    // serial number gives about.rst.
    QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "_response.redirect", "[page.redirect]", null, null), ctxi);
  }
  public QuadeRix.HelpPageBase GetRootKeyWord() {
    QuadeRix.HelpPageBase rootKeyWord;
    rootKeyWord = this;
    return rootKeyWord;
  }
  public void ExecRSB(QuadeRix.ScriptContext ctxi) {
    QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
  }
  #pragma warning restore 162
  // q: the code page of an encoding (932 marks a Shift-JIS default), as the mail codecs call it.
  internal static int q<T0>(T0 encoding, int keyA, int keyB) where T0 : System.Text.Encoding { return encoding.CodePage; }
}
}
