/*
 * Exposes a post-only operation that deletes a port's transaction logs by handing off to the
 * portDeleteAllTransactionLogs keyword. The constructor registers the metadata and an admin-role
 * restriction. Exec first rejects requests whose referer does not match the host, then sets a
 * framing header. Only after that does it build the post handler that makes the keyword call.
 */
using QuadeRix;

namespace MelmeTro.api {
internal sealed class deleteTransactions_rsb : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
  public deleteTransactions_rsb() : base(null, null, null, "*") {
    QuadeRix.OperationInfo operationInfo = new QuadeRix.OperationInfo("deleteTransactions.rsb");
    operationInfo.SetDefaultValidate(true);
    // The metadata makes PortId required and Direction (Send or Receive) and TimeStamp optional;
    // its text says an empty TimeStamp removes every log.
    operationInfo.Connect("<rsb:info title=\"DeleteTransactions\" description=\"Delete all the transaction logs for the port older than the specified timestamp.\" treatas=\"list\" >\n<input name=\"PortId\" description=\"The id of the port.\" required=\"True\" />\n<input name=\"Direction\" description=\"The direction of the file transaction.\" values=\"Send,Receive\" required=\"False\" />\n<input name=\"TimeStamp\" description=\"When set, all transaction logs older than this value will be deleted.  If this field is left empty, all logs will be deleted.\" required=\"False\" />\n</rsb:info>");
    operationInfo.SetMethods("post");
    D(operationInfo);
    // The restriction lists the roles melmetro_admin and Administrators under the admin key.
    QuadeRix.RestrictKeyword restriction = new QuadeRix.RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, b());
    S(restriction);
  }
  protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
    QuadeRix.IFileAccessor accessor= QuadeRix.ContextFactory.CreateWrapper();
    // This guard and the header step run only when the validity depth is 0 or 1. At deeper levels,
    // or when no accessor or request is available, the referer check is skipped and execution
    // continues.
    if (accessor != null && ctxi.Format.Validity.Depth() <= 1) {
      QuadeRix.IFileInfoReader request = accessor.CreateRequest();
      if (request != null) {
      string lst0= request.GetFormValue("referer");
      string lst1= request.GetFormValue("host");
        // A missing referer, or one that IsRefererFromHost rejects against the host value, ends
        // Exec with status 403 before any keyword runs.
        if (QuadeRix.RsbUtilities.IsNullOrEmpty(lst0) || !QuadeRix.RsbUtilities.IsRefererFromHost(lst0, lst1)) {
          QuadeRix.IDirectoryWriter response = accessor.CreateResponse();
          if (response != null) {
            response.SetStatusCode2(403);
          }
          return;
        }
      }
    }
    QuadeRix.IFileAccessor accessor1= QuadeRix.ContextFactory.CreateWrapper();
    if (accessor1 != null && ctxi.Format.Validity.Depth() <= 1) {
      QuadeRix.IDirectoryWriter response1 = accessor1.CreateResponse();
      response1.SetHeader("X-Frame-Options", "SAMEORIGIN");
    }
    QuadeRix.HelpPageBase handler = new QuadeRix.HelpPageBase("post", null, null, "*", new QuadeRix.ItemCallback((QuadeRix.ScriptContext ctxi_1) => {
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portDeleteAllTransactionLogs", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1);
    }), null, null);
    handler.v(b());
    handler.L(I());
    QuadeRix.HelpPageBase.ApplyContext(handler, ctxi);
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
}
}
