/*
 * Renders a form by setting X-Frame-Options to SAMEORIGIN on the response and then running the
 * databaseAdvancedForm.rst include in the same script context.
 */
using System.Web;
using System.Data.SqlTypes;
using System.Security.Principal;
using System.Web.UI;
using System.Resources;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.includes {
  internal sealed class sqlserverPortAdvancedForm_rst : HelpPageBase, IKeywordResolver {
    public sqlserverPortAdvancedForm_rst() : base(null, null, null, "*") {
    }
    protected internal override void Exec(ScriptContext ctxi) {
      IFileAccessor rsp = ContextFactory.CreateWrapper();
      // The header is set only when the validity depth is 1 or less and a response writer exists;
      // in every case the include still runs afterwards.
      if (ctxi.Format.Validity.Depth() <= 1 && rsp != null) {
        IDirectoryWriter gho1 = rsp.CreateResponse();
        if (gho1 != null) {
          gho1.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
      }
      IncludeHandler.ExecuteIncluded(new IncludeHandler("databaseAdvancedForm.rst", null, I()), ctxi);
    }
    public HelpPageBase GetRootKeyWord() { return this; }
    public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
  }
}
