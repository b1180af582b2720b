/*
 * Exposes a ports resource with list semantics. The constructor registers its description, its
 * accepted methods and an access restriction, and Exec handles each request. For top-level calls,
 * Exec first refuses requests whose referer fails the host check with status 403, and adds a
 * frame-options header. It then builds one rule per method group and applies each to the same
 * context, and each rule forwards to a named port operation. GetRootKeyWord and ExecRSB let
 * callers reach this instance directly.
 */
using QuadeRix;


namespace MelmeTro.api {
internal sealed class ports_rsd : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
{
    public ports_rsd() : base(null, null, null, "*")
    {
        // The description makes PortId the key attribute and PortType a second string attribute,
        // with wildcard input and output names; default validation is switched on for it.
        QuadeRix.OperationInfo tdi = new QuadeRix.OperationInfo("ports.rsd");
        tdi.SetDefaultValidate(true);
        tdi.Connect("<rsb:info title=\"Ports\" description=\"Retrieves all ports.\" treatas=\"list\" >\n<input name=\"*\" description=\"The port&apos;s properties.\" required=\"False\" />\n<attr name=\"PortId\" description=\"The id of the port.\" xs:type=\"string\" key=\"true\" required=\"False\" />\n<attr name=\"PortType\" description=\"The type of the port.\" xs:type=\"string\" required=\"False\" />\n<output name=\"*\" description=\"The port's properties.\"/>\n</rsb:info>");
        // This list must stay in step with the rules built in Exec, where get, post, the
        // put/merge/patch group and delete each get exactly one rule.
        tdi.SetMethods("get, post, put,merge,patch, delete");
        D(tdi);
        // Access is limited to the "melmetro_admin" and "Administrators" groups; this is registered
        // in the constructor, so it applies before Exec runs.
        RestrictKeyword tfu = new RestrictKeyword (
            (int) 0,
            "admin",
            "melmetro_admin,Administrators",
            (string)null,
            true,
            b());
        S(tfu);
    }

    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
        // A null wrapper here skips only the referer check; the frame header below fetches its own
        // wrapper.
        QuadeRix.IFileAccessor responsei = QuadeRix.ContextFactory.CreateWrapper();
        // The referer check runs only when a current context exists and the keyword depth is at
        // most 1; otherwise the request goes straight on to the method rules.
        if(responsei != null && (ctxi.Format.Validity.Depth() <= 1))
        {	QuadeRix.IFileInfoReader requesti = responsei.CreateRequest();
            // A null request lets the call through unchecked.
            if(requesti != null)
            {		string referer = requesti.GetFormValue("referer");
                string host = requesti.GetFormValue("host");
                // A request with no referer is refused as well as one whose referer's host and port
                // are not the form's host field.
                if((QuadeRix.RsbUtilities.IsNullOrEmpty(referer)) || ( !QuadeRix.RsbUtilities.IsRefererFromHost(referer, host) ))
                {		
                    // Returning here means none of the four method rules is applied, so a refused
                    // call never reaches a port operation; the 403 is set only when a response
                    // object exists, but the early return happens either way.
                    QuadeRix.IDirectoryWriter oChannel = responsei.CreateResponse();
                    if(oChannel != null)
                    {			oChannel.SetStatusCode2(403);
                    }
                    return;
                }
            }
        }
        QuadeRix.IFileAccessor responsex = QuadeRix.ContextFactory.CreateWrapper();
        // Uses the same depth limit as the referer check, so a call at depth 2 gets neither the
        // check nor the header, only the rules.
        if(responsex != null && (ctxi.Format.Validity.Depth() <= 1))
        {	QuadeRix.IDirectoryWriter oChannel = responsex.CreateResponse();
            oChannel.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
        // Each rule is built from its method names, the wildcard and a delegate that calls one
        // port operation with _meta and the values of I() and b(). The rule then receives b() and
        // I() again through v and L before it is passed with the context to ApplyContext.
        QuadeRix.HelpPageBase hGetRule = 
            new QuadeRix.HelpPageBase(
                "get", 
                null, 
                null, 
                "*",
                delegate(QuadeRix.ScriptContext ctxi_1){
                    QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portGetPorts", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi_1);}
                , 
                (QuadeRix.ErrorCallback)null, 
                (QuadeRix.ItemCallback)null);
        hGetRule.v(b());
        hGetRule.L(I());
        QuadeRix.HelpPageBase.ApplyContext(hGetRule, ctxi);
        QuadeRix.HelpPageBase hPostRule = 
            new QuadeRix.HelpPageBase(
                "post", 
                null, 
                null, 
                "*",
                delegate(QuadeRix.ScriptContext ctxi_1){
                    QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portCreatePort", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi_1);}
                , 
                (QuadeRix.ErrorCallback)null, 
                (QuadeRix.ItemCallback)null);
        hPostRule.v(b());
        hPostRule.L(I());
        QuadeRix.HelpPageBase.ApplyContext(hPostRule, ctxi);
        // Put, merge and patch share one rule, so all three reach portSetPort.
        QuadeRix.HelpPageBase hPutRule = 
            new QuadeRix.HelpPageBase(
                "put,merge,patch", 
                null, 
                null, 
                "*",
                delegate(QuadeRix.ScriptContext ctxi_1){
                    QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portSetPort", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi_1);}
                , 
                (QuadeRix.ErrorCallback)null, 
                (QuadeRix.ItemCallback)null);
        hPutRule.v(b());
        hPutRule.L(I());
        QuadeRix.HelpPageBase.ApplyContext(hPutRule, ctxi);
        QuadeRix.HelpPageBase hDeleteRule = 
            new QuadeRix.HelpPageBase(
                "delete", 
                null, 
                null, 
                "*",
                delegate(QuadeRix.ScriptContext ctxi_1){
                    QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portDeletePort", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi_1);}
                , 
                (QuadeRix.ErrorCallback)null, 
                (QuadeRix.ItemCallback)null);
        hDeleteRule.v(b());
        hDeleteRule.L(I());
        QuadeRix.HelpPageBase.ApplyContext(hDeleteRule, ctxi);
    }

    /// <summary>
    /// Returns this instance itself as the resolver's root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() {
        QuadeRix.HelpPageBase returnrule = this;
        return returnrule;
    }

    /// <summary>
    /// Passes this instance to ApplyContext with the given context, the same call Exec makes for
    /// each method rule.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi) {
        QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    } // End ExecRSB

    // The state of a QuadeRix.StyleSettings: its sheet, range and style.
    internal sealed class RouteState {
        internal QuadeRix.Worksheet Filter;
        internal QuadeRix.CellRange Route;
        internal QuadeRix.ConnectionConfig Profile;
    }
}
}
