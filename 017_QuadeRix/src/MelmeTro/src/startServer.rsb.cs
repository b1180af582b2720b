/*
 * Restarts a server for a port type given as request input. Exec first answers 403 and stops
 * unless the referer matches the request host. It then sets X-Frame-Options to SAMEORIGIN. Next it
 * either calls the start script named after PortType or, when PortType has no value, stops and
 * then starts the OFTP server. The constructor registers the operation metadata that describes
 * these inputs.
 */
using System;
using System.Web;
using System.Data.SqlTypes;
using System.Security.Principal;
using System.Web.UI;
using System.Resources;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.src {
  internal sealed class startServer_rsb : HelpPageBase, IKeywordResolver {
    public startServer_rsb() : base(null, null, null, "*") {
      OperationInfo bge = new OperationInfo("startServer.rsb");
      bge.SetDefaultValidate(true);
      // The info block declares two optional inputs, PortType and PortId, and D registers this
      // metadata for the operation.
      bge.Connect("<rsb:info title=\"startServer\" description=\"Restart OFTP/IDoc/... Server.\" treatas=\"list\" >\n<input name=\"PortType\" description=\"The Port Type.\" required=\"False\" />\n<input name=\"PortId\" description=\"The Port Id.\" required=\"False\" />\n</rsb:info>");
      bge.SetMethods("");
      D(bge);
    }
    protected internal override void Exec(ScriptContext ctxi) {
      IFileAccessor rsp = ContextFactory.CreateWrapper();
      // The referer check runs only at validity depth 1 or less when a request wrapper exists;
      // calls at greater depth skip it and go straight on.
      if (rsp != null && ctxi.Format.Validity.Depth() <= 1) {
        IFileInfoReader muk = rsp.CreateRequest();
        if (muk != null) {
          string odo = muk.GetFormValue("referer");
          string scb = muk.GetFormValue("host");
          // The request is refused with 403 and nothing runs when the referer is missing or empty,
          // or when its host and port are not the request host. A missing host matches no
          // referer.
          if (RsbUtilities.IsNullOrEmpty(odo) || !RsbUtilities.IsRefererFromHost(odo, scb)) {
            IDirectoryWriter gho = rsp.CreateResponse();
            if (gho != null) {
              gho.SetStatusCode2(403);
            }
            return;
          }
        }
      }
      IFileAccessor rsp1 = ContextFactory.CreateWrapper();
      if (ctxi.Format.Validity.Depth() <= 1 && rsp1 != null) {
        IDirectoryWriter gho = rsp1.CreateResponse();
        if (gho != null) {
          gho.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
      }
      if (CheckStatement.EvaluateValue(new CheckStatement(null, "PortType", "hasvalue", null, null, null, null), ctxi)) {
        // The bracket expression lowercases PortType before appending portStartServer, so a
        // PortType of IDoc calls idocportStartServer.
        RSBCallKeyWord.Execute(new RSBCallKeyWord("[PortType | tolower]portStartServer", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, null, null, null, null), ctxi);
      } else {
        // The stop call comes first so that the two calls together amount to a restart of the OFTP
        // server.
        RSBCallKeyWord.Execute(new RSBCallKeyWord("oftpportStopServer", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, null, null, null, null), ctxi);
        RSBCallKeyWord.Execute(new RSBCallKeyWord("oftpportStartServer", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, null, null, null, null), ctxi);
      }
    }
    public HelpPageBase GetRootKeyWord() { return this; }
    public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
  }
}
