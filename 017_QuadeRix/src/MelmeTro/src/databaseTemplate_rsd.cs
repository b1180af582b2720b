/*
 * Serves database templates for a port, mapping get, post and delete to the databaseGetTemplate,
 * databaseSetTemplate and databaseDeleteTemplate keywords. The constructor registers metadata
 * only. Exec runs the referer and framing-header steps, then builds one handler per method and
 * hands each to ApplyContext in the order get, post, delete. The nested TemplateEntry type only
 * holds fields.
 */
using System;
using QuadeRix;

namespace MelmeTro.src {
internal sealed class databaseTemplate_rsd : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
  public databaseTemplate_rsd() : base(null, null, null, "*") {
    QuadeRix.OperationInfo operationInfo = new QuadeRix.OperationInfo("databaseTemplate.rsd");
    operationInfo.SetDefaultValidate(true);
    // PortId, Direction (Send or Receive) and TemplateName are required attributes; Content, the
    // body of the template file, is optional.
    operationInfo.Connect("<rsb:info title=\"Database Templates\" description=\"Processing database templates.\" treatas=\"list\" >\n<attr name=\"PortId\" description=\"The id of the port.\" required=\"True\" />\n<attr name=\"Direction\" description=\"The direction of the transportation.\" values=\"Send,Receive\" required=\"True\" />\n<attr name=\"TemplateName\" description=\"Template name.\" required=\"True\" />\n<attr name=\"Content\" description=\"The content of the template file.\" required=\"False\" />\n</rsb:info>");
    // The method list is a single comma-separated string whose three entries correspond to the
    // three handlers built in Exec.
    operationInfo.SetMethods("get, post, delete");
    D(operationInfo);
  }
  protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
    QuadeRix.IFileAccessor accessor= QuadeRix.ContextFactory.CreateWrapper();
    if (accessor != null && ctxi.Format.Validity.Depth() <= 1) {
      QuadeRix.IFileInfoReader request = accessor.CreateRequest();
      if (request != null) {
      string lst0= request.GetFormValue("referer");
      string lst1= request.GetFormValue("host");
        // A request with no referer, or with one that IsRefererFromHost rejects for the host
        // value, gets a 403 response and never reaches a template keyword.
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
    // Every pass through Exec builds and applies all three handlers. Exec itself never branches on
    // the request method; each handler carries only its method name as the first constructor
    // argument.
    QuadeRix.HelpPageBase handler = new QuadeRix.HelpPageBase("get", null, null, "*", new QuadeRix.ItemCallback((QuadeRix.ScriptContext ctxi_1) => {
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("databaseGetTemplate", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1);
    }), null, null);
    handler.v(b());
    handler.L(I());
    QuadeRix.HelpPageBase.ApplyContext(handler, ctxi);
    QuadeRix.HelpPageBase handler1 = new QuadeRix.HelpPageBase("post", null, null, "*", new QuadeRix.ItemCallback((QuadeRix.ScriptContext ctxi_1) => {
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("databaseSetTemplate", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1);
    }), null, null);
    handler1.v(b());
    handler1.L(I());
    QuadeRix.HelpPageBase.ApplyContext(handler1, ctxi);
    QuadeRix.HelpPageBase handler2 = new QuadeRix.HelpPageBase("delete", null, null, "*", new QuadeRix.ItemCallback((QuadeRix.ScriptContext ctxi_1) => {
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("databaseDeleteTemplate", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1);
    }), null, null);
    handler2.v(b());
    handler2.L(I());
    QuadeRix.HelpPageBase.ApplyContext(handler2, ctxi);
  }
  public QuadeRix.HelpPageBase GetRootKeyWord() {
    QuadeRix.HelpPageBase rootKeyWord;
    rootKeyWord = this;
    return rootKeyWord;
  }
  public void ExecRSB(QuadeRix.ScriptContext ctxi) {
    QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
  }
  /// <summary>
  /// Holds a name, an integer index, a string value, a sink and a result builder. The empty
  /// constructor leaves these null and 0 until they are assigned.
  /// </summary>
  internal sealed class TemplateEntry {
    internal string Name;
    internal int Index;
    internal string Value;
    internal QuadeRix.IBaseSink Detail;
    internal QuadeRix.IResultBuilder Extra;
    internal TemplateEntry() {
    }
  }
  #pragma warning restore 162
}
}
