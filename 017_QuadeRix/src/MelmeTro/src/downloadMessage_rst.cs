/*
 * Streams a stored message's content file as a download. Exec applies the referer and framing
 * steps, sets unpackcontent, then calls the portGetMessageInfo keyword with a shared callback.
 * When the content file has a positive length, that callback sets no-cache and download headers
 * and writes the file; otherwise it prints a not-found message. The callback lives in a static
 * field, so it is created once and reused by every instance.
 */
using System;
using QuadeRix;

namespace MelmeTro.src {
internal sealed class downloadMessage_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
  public downloadMessage_rst() : base(null, null, null, "*") {
    QuadeRix.OperationInfo operationInfo = new QuadeRix.OperationInfo("downloadMessage.rst");
    operationInfo.SetDefaultValidate(true);
    operationInfo.Connect("<rsb:info title=\"DownloadMessage\" description=\"Download the message.\" treatas=\"list\" >\n<input name=\"PortId\" description=\"The id of the port.\" required=\"False\" />\n<input name=\"MessageId\" description=\"The message Id.\" required=\"False\" />\n<input name=\"Filename\" description=\"The filename.\" required=\"False\" />\n<input name=\"Direction\" description=\"The direction of the file transaction.\" values=\"Send,Receive\" required=\"False\" />\n</rsb:info>");
    // The method list is empty, whereas the other operations name post, or get, post and delete.
    operationInfo.SetMethods("");
    D(operationInfo);
  }
  /// <summary>
  /// Set lazily on the first Exec and then shared across all instances and calls. The delegate
  /// captures nothing from any one request, because it reads everything through its ctxi_1
  /// argument.
  /// </summary>
  private static QuadeRix.ItemCallback messageCallback;
  protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
    QuadeRix.IFileAccessor accessor= QuadeRix.ContextFactory.CreateWrapper();
    if (accessor != null && ctxi.Format.Validity.Depth() <= 1) {
      QuadeRix.IFileInfoReader request = accessor.CreateRequest();
      if (request != null) {
      string referer= request.GetFormValue("referer");
      string host= request.GetFormValue("host");
        if (QuadeRix.RsbUtilities.IsNullOrEmpty(referer) || !QuadeRix.RsbUtilities.IsRefererFromHost(referer, host)) {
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
    // unpackcontent is set to true before the keyword call, so the value is already in the context
    // when portGetMessageInfo runs.
    QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "unpackcontent", "true", null, null), ctxi);
    string lst0 = "portGetMessageInfo";
    string lst1 = "output";
    string lst2 = "_meta";
    string lst3 = I();
    string lst4 = b();
    bool lbl1 = false;
    if (messageCallback == null) {
      messageCallback = new QuadeRix.ItemCallback(delegate (QuadeRix.ScriptContext ctxi_1) {
        // The check passes only when contentfile has a value whose length is greater than 0; an
        // unset or empty file goes to the else branch.
        QuadeRix.CheckStatement check = new QuadeRix.CheckStatement(null, null, "hasvalue", null, null, null, "[contentfile | def | getlength | greaterthan('0')]");
        if (QuadeRix.CheckStatement.EvaluateValue(check, ctxi_1)) {
          QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "_httpheaders.Pragma", "no-cache", null, null), ctxi_1);
          QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "_httpheaders.Connection", "close", null, null), ctxi_1);
          QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "_httpheaders.Content-Type", "application/force-download; charset=utf-8", null, null), ctxi_1);
          // The filename falls back to download when fileName is unset. It is then URL-decoded,
          // has the 0D and 0A replace steps applied and loses any double quote, so the value
          // cannot end the quoted filename early; for example, My%20File.txt becomes My File.txt.
          QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "_httpheaders.Content-Disposition", "inline; filename=\"[fileName | def('download') | urldecode | replace('0D','','true') | replace('0A','','true') | replace('\"','')]\"", null, null), ctxi_1);
          QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "_response.writefile", "[contentfile]", null, null), ctxi_1);
        }
        else {
          QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        Can't Find Message Content.", false, false), ctxi_1);
        }
      });
    }
    QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(lst0, null, lst1, lst2, null, null, null, null, null, null, null, null, null, null, null, null, null, lst3, lst4, null, null, null, null, null, null, lbl1, messageCallback, null, null, null, null), ctxi);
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
