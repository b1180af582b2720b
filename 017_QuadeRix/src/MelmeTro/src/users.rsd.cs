/*
 * Exposes a Users resource that reads and edits API users through four app operations. The
 * constructor registers the resource's attribute schema and its allowed verbs. Exec checks the
 * request when it runs at depth 1 or less with a wrapper. A referer that does not come from the
 * request's own host gets a 403 and returns before any handler is built. Otherwise Exec sets a
 * frame header and applies four verb handlers to the context in turn: get, post, the
 * put/merge/patch group, and delete. Each handler forwards to its app operation and pushes every
 * result item under the name "out".
 */
using System;
using System.Web;
using System.Xml.Xsl;

using QuadeRix;

namespace MelmeTro.src {
 internal sealed class users_rsd : HelpPageBase, IKeywordResolver {
  public users_rsd() : base(null, null, null, "*") {
   // The schema declares every attribute as an optional string, and default validation is switched
   // on for the operation.
   OperationInfo eng = new OperationInfo("users.rsd");
   eng.SetDefaultValidate(true);
   eng.Connect(@"<rsb:info title=""Users"" description=""Retrieves users that can access the API."" treatas=""list"" >
<attr name=""User"" description=""The user identifier."" xs:type=""string"" required=""False"" />
<attr name=""Authtoken"" description=""The authtoken of the user."" xs:type=""string"" required=""False"" />
<attr name=""Active"" description=""The user active."" xs:type=""string"" required=""False"" />
<attr name=""Privileges#"" description=""The HTTP methods the user is allowed to access."" xs:type=""string"" required=""False"" />
<attr name=""maxrequest"" description=""The Max request the user is allowed to access."" xs:type=""string"" required=""False"" />
<attr name=""maxconcurrent"" description=""The Max concurrent that are allowed for this user."" xs:type=""string"" required=""False"" />
</rsb:info>");
   // Update is listed here as put, merge and patch, which is the same three-verb group that the
   // update handler is bound to below.
   eng.SetMethods("get, post, put,merge,patch, delete");
   D(eng);
  }

  protected internal override void Exec(ScriptContext ctxi) {
    IFileAccessor ctx = ContextFactory.CreateWrapper();
    
    // The referer check runs only under the same condition as the frame header, so nested
    // executions bypass it.
    Boolean ___rsbRSD_cond1 = ctx == null || ctxi.Format.Validity.Depth() > 1;
    if (!___rsbRSD_cond1) {
      IFileInfoReader requestItem___rsbRSD_1 = ctx.CreateRequest();
      // When no request object is returned, the referer check is skipped entirely and the handlers
      // still run.
      Boolean ___rsbRSD_cond2 = requestItem___rsbRSD_1 != null;
      if (___rsbRSD_cond2) {
        String ___rsbRSD_R1 = requestItem___rsbRSD_1.GetFormValue("referer");
        String ___rsbRSD_R2 = requestItem___rsbRSD_1.GetFormValue("host");
        // Rejects when the referer is missing or empty, or when its host and port are not
        // the host, e.g. host "srv:8080" wants a referer such as "http://srv:8080/ports.rst".
        ___rsbRSD_cond2 = RsbUtilities.IsNullOrEmpty(___rsbRSD_R1) || !RsbUtilities.IsRefererFromHost(___rsbRSD_R1, ___rsbRSD_R2);
        if (___rsbRSD_cond2) {
          IDirectoryWriter responseItem___rsbRSD_1 = ctx.CreateResponse();
          if (responseItem___rsbRSD_1 != null) {
            // The method returns even when no response object is available, so a rejected call
            // never reaches the handlers.
            responseItem___rsbRSD_1.SetStatusCode2(403);
          }
          return;
        }
      }
    }
    
    IFileAccessor rssctx = ContextFactory.CreateWrapper();
    // The condition flag is reused here for the second wrapper, with the same depth rule as the
    // first.
    ___rsbRSD_cond1 = rssctx == null || ctxi.Format.Validity.Depth() > 1;
    if (!___rsbRSD_cond1) {
      IDirectoryWriter response = rssctx.CreateResponse();
      response.SetHeader("X-Frame-Options", "SAMEORIGIN");
    }
    
    // Each handler binds one verb set to one app operation and emits its results as "out" items;
    // the script path and folder are copied from this page before the context is applied.
    HelpPageBase getUsers = new HelpPageBase("get", null, null, "*", new ItemCallback((crsbctxi) => {
                // The operation's results feed the push callback, which emits each one as an "out"
                // item. "_meta" is passed alongside, and the script path and folder come from I()
                // and b().
                RSBCallKeyWord.Execute(new RSBCallKeyWord("appGetUsers", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback((pushctxi) => {
                  PushElement.PushItem(new PushElement("out", null, null, null, null, null), pushctxi);
                }), null, null, null), crsbctxi);
                }), null, null);
    getUsers.v(b());
    getUsers.L(I());
    HelpPageBase.ApplyContext(getUsers, ctxi);
    
    HelpPageBase createUser = new HelpPageBase("post", null, null, "*", new ItemCallback((crsbctxi) => {
                RSBCallKeyWord.Execute(new RSBCallKeyWord("appCreateUser", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback((pushctxi) => {
                  PushElement.PushItem(new PushElement("out", null, null, null, null, null), pushctxi);
                }), null, null, null), crsbctxi);
                }), null, null);
    createUser.v(b());
    createUser.L(I());
    HelpPageBase.ApplyContext(createUser, ctxi);
    
    // One handler serves all three update verbs, so a PUT, MERGE or PATCH all reach appUpdateUser.
    HelpPageBase updateUser = new HelpPageBase("put,merge,patch", null, null, "*", new ItemCallback((crsbctxi) => {
                RSBCallKeyWord.Execute(new RSBCallKeyWord("appUpdateUser", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback((pushctxi) => {
                  PushElement.PushItem(new PushElement("out", null, null, null, null, null), pushctxi);
                }), null, null, null), crsbctxi);
                }), null, null);
    updateUser.v(b());
    updateUser.L(I());
    HelpPageBase.ApplyContext(updateUser, ctxi);
    
    HelpPageBase deleteUser = new HelpPageBase("delete", null, null, "*", new ItemCallback((crsbctxi) => {
                RSBCallKeyWord.Execute(new RSBCallKeyWord("appDeleteUser", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback((pushctxi) => {
                  PushElement.PushItem(new PushElement("out", null, null, null, null, null), pushctxi);
                }), null, null, null), crsbctxi);
                }), null, null);
    deleteUser.v(b());
    deleteUser.L(I());
    HelpPageBase.ApplyContext(deleteUser, ctxi);
  }
  /// <summary>
  /// Returns this page itself as the root keyword.
  /// </summary>
  public HelpPageBase GetRootKeyWord() {
   HelpPageBase eng = this;
   return eng;
  }
  /// <summary>
  /// Applies this page object to the given context.
  /// </summary>
  public void ExecRSB(ScriptContext ctxi) {
   HelpPageBase.ApplyContext(this, ctxi);
  }
 }
}
