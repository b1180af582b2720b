/*
 * Sets or clears the session's current port from the optional newport input. The constructor
 * registers the operation's metadata. When the validity depth is at most 1, Exec answers 403 and
 * stops if the referer is empty or not from the request host. Otherwise it adds a same-origin
 * framing header and then updates the session.
 */
namespace MelmeTro.src {
  using System.Web;
  using MelmeTro;
  using QuadeRix;
  using System.Linq.Expressions;

  internal sealed class switchPort_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Shared static array, null until assigned.
        /// </summary>
        internal static byte[] ResourceBytes;


    public switchPort_rst()
    : base(null, null, null, "*") {
      OperationInfo rs = new OperationInfo("switchPort.rst");
      rs.SetDefaultValidate(true);
      // The info block names the operation and declares newport as its only input, marked not
      // required.
      rs.Connect("<rsb:info title=\"switchPort\" description=\"Change current port in session.\" treatas=\"list\" >\n<input name=\"newport\" description=\"The nameof the new selected port.\" required=\"False\" />\n</rsb:info>");
      rs.SetMethods("");
      D(rs);
    }

    protected internal override void Exec(ScriptContext ctxi) {
      IFileAccessor hResp = ContextFactory.CreateWrapper();
      // Depth above 1 skips the referer check, so only shallow calls are screened.
      if (hResp != null && ctxi.Format.Validity.Depth() <= 1) {
        IFileInfoReader req = hResp.CreateRequest();
        if (req != null) {
          string referer = req.GetFormValue("referer");
          string host = req.GetFormValue("host");
          if (RsbUtilities.IsNullOrEmpty(referer) || !RsbUtilities.IsRefererFromHost(referer, host)) {
            IDirectoryWriter headers = hResp.CreateResponse();
            if (headers != null) {
              headers.SetStatusCode2(403);
            }
            // Returning here leaves _session.currentport unchanged for rejected requests.
            return;
          }
        }
      }

      IFileAccessor hResp2 = ContextFactory.CreateWrapper();
      if (hResp2 != null && ctxi.Format.Validity.Depth() <= 1) {
        IDirectoryWriter headers = hResp2.CreateResponse();
        headers.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }

      // An empty newport removes the stored port rather than keeping the old one.
      if (CheckStatement.EvaluateValue(new CheckStatement(null, "newport", "hasvalue", null, null, null, null), ctxi))
        SetTag.Execute(new SetTag(null, "_session.currentport", "[newport]", null, null), ctxi);
      else
        UnsetElement.Unset(new UnsetElement(null, "_session.currentport", null), ctxi);

    }

    public HelpPageBase GetRootKeyWord() {
      HelpPageBase r = this;
      return r;
    }

    /// <summary>
    /// Runs this page through ApplyContext with the caller's context.
    /// </summary>
    public void ExecRSB(ScriptContext ctxi) {
      ApplyContext(this, ctxi);
    }
  }
}
