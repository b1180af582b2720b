/*
 * Declares the refreshTransactions.rsb operation: a POST call that takes a required PortId,
 * reports a Result, and does its work by calling the portRefreshTransactions operation. The
 * constructor registers the operation description and a restriction that names admin groups. Exec
 * first runs a referer/host check and adds a framing header. It then builds a nested handler whose
 * callback makes the call, and applies that handler to the incoming context.
 */
using QuadeRix;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Web.UI;



namespace MelmeTro.api {
using MelmeTro;

internal sealed class refreshTransactions_rsb : HelpPageBase, IKeywordResolver
{

    public refreshTransactions_rsb() : base( null, null, null, "*")
    {
        OperationInfo rsbInfo;



        rsbInfo = new OperationInfo( "refreshTransactions.rsb");
        rsbInfo.SetDefaultValidate( true);

        rsbInfo.Connect( @"<rsb:info title=""RefreshTransactions"" description=""Refresh the transaction log for the specified port."" treatas=""list"" >
<input name=""PortId"" description=""The id of the port."" required=""True"" />
<output name=""Result"" description=""The result of rebuilding the transactions cache.""/>
</rsb:info>");
        rsbInfo.SetMethods( "post");
        D( rsbInfo);
        // The restriction lists the melmetro_admin and Administrators groups and is handed to S
        // after the description goes to D.
        RestrictKeyword perm = new RestrictKeyword( 0, "admin", "melmetro_admin,Administrators", null, true, b());
        S( perm);
        return;
    }
    protected internal override void Exec(ScriptContext ctxi)
    {
        IFileAccessor webCtxi_1;
        bool exists_1;
        IFileInfoReader dev_1;
        string referer_1;
        string host_1;
        IDirectoryWriter webRsp_1;
        IFileAccessor webCtxi_2;
        IDirectoryWriter webRsp_2;
        HelpPageBase apiRef_1;
        // The referer check runs only when a web context wrapper exists and the format's validity
        // depth is at most 1; if there is no request object, the check is skipped and execution
        // continues.
        if((webCtxi_1 = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1) {
            dev_1 = webCtxi_1.CreateRequest();
            exists_1 = dev_1 != null;
            if(exists_1) {
                referer_1 = dev_1.GetFormValue( "referer");
                host_1 = dev_1.GetFormValue( "host");
                // An empty referer, or one that IsRefererFromHost rejects against the posted host
                // value, ends the call with status 403 (when a response exists) before the refresh
                // is started.
                if(RsbUtilities.IsNullOrEmpty( referer_1) || !RsbUtilities.IsRefererFromHost(referer_1, host_1)) {
                    webRsp_1 = webCtxi_1.CreateResponse();
                    exists_1 = webRsp_1 != null;
                    if(exists_1) {
                        webRsp_1.SetStatusCode2( 403);
                    }
                    return;
                }
            }
        }
        // A second wrapper is made under the same depth condition to send X-Frame-Options
        // SAMEORIGIN, which lets browsers frame the response only from the same origin.
        if((webCtxi_2 = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1) {
            webRsp_2 = webCtxi_2.CreateResponse();
            webRsp_2.SetHeader( "X-Frame-Options", "SAMEORIGIN");
        }
        // The callback calls portRefreshTransactions with the _meta item; ApplyContext then runs
        // this nested handler against the caller's context.
        apiRef_1 = new HelpPageBase( "post", null, null, "*", new ItemCallback( delegate (ScriptContext ctxi_1)
        {
            RSBCallKeyWord.Execute( new RSBCallKeyWord( "portRefreshTransactions", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1);
            return;
        }), null, null);
        apiRef_1.v(b());
        apiRef_1.L(I());
        HelpPageBase.ApplyContext( apiRef_1, ctxi);
    }

    public HelpPageBase GetRootKeyWord() {
        return this;
    }
    public void ExecRSB( ScriptContext ctxi) {
        HelpPageBase.ApplyContext( this, ctxi);
    }
    internal static void AddSortedEntry< T0, T1, T2>(T2 list, T1 key, T0 value, short seed, int salt)where T2:System.Collections.SortedList{
        // SortedList.Add throws ArgumentException when the key is already present.
        list.Add( key, value);
    }
}

}
