/*
 * Routes a request for Receive.rsb to one of three receive keywords based on its headers, after a
 * GET has been answered with a status message. The checks run in order and the first match
 * returns. AS2-From selects as2portReceiveFile, x-RN-Version selects rnifportReceiveFile, and any
 * other request falls through to as4portReceive, so a non-GET request never reaches an error here.
 * Each path sets the output format setting to null before making its call.
 */
using System;
using QuadeRix;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Web.UI;



namespace MelmeTro.pub {
using System;
using MelmeTro;

internal sealed class Receive_rsb : HelpPageBase, IKeywordResolver
{

    public Receive_rsb() : base( null, null, null, "*")
    {
        OperationInfo rsbInfo;



        rsbInfo = new OperationInfo( "Receive.rsb");
        rsbInfo.SetDefaultValidate( true);
        // The registered title is ReceiveFile even though the operation name is Receive.rsb.
        rsbInfo.Connect( @"<rsb:info title=""ReceiveFile"" description=""Receive a file from an AS2 partner."" treatas=""list"" >
</rsb:info>");
        rsbInfo.SetMethods( "");
        D( rsbInfo);
        return;
    }
    protected internal override void Exec(ScriptContext ctxi)
    {
        IFileAccessor webCtxi_1;
        IDirectoryWriter webRsp_1;
        // The anti-framing header is added only when a wrapper exists and the format validity
        // depth is at most 1.
        if((webCtxi_1 = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1) {
            webRsp_1 = webCtxi_1.CreateResponse();
            webRsp_1.SetHeader( "X-Frame-Options", "SAMEORIGIN");
        }

        if(IfStatement.Evaluate( new IfStatement( null, "_request.server:REQUEST_METHOD", "equalsignorecase", "GET", null, null), ctxi)) {
            SetTag.Execute( new SetTag( null, "status", "The page was loaded successfully.", null, null), ctxi);
            PushElement.PushItem( new PushElement( null, null, null, null, null, null), ctxi);
            return;
        }
        // AS2-From is checked before x-RN-Version, so a request carrying both headers is handled
        // as AS2.
        if(CheckStatement.EvaluateValue( new CheckStatement( "_httpheaders", "AS2-From", "hasvalue", null, null, null, null), ctxi)) {
            SetTag.Execute( new SetTag( null, "_context.settings:outputformat", "null", null, null), ctxi);
            // AS2Identifier and as2from both hold AS2-From with double quotes removed, so "P1" is
            // stored as P1.
            SetTag.Execute( new SetTag( null, "AS2Identifier", "[_httpheaders.AS2-From | def | replace('\"','')]", null, null), ctxi);
            SetTag.Execute( new SetTag( null, "as2from", "[_httpheaders.AS2-From | def | replace('\"','')]", null, null), ctxi);
            SetTag.Execute( new SetTag( null, "as2to", "[_httpheaders.AS2-To | def | replace('\"','')]", null, null), ctxi);
            RSBCallKeyWord.Execute( new RSBCallKeyWord( "as2portReceiveFile", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi);
            return;
        }
        // The RNIF branch sets no partner identifier values before its call.
        if(CheckStatement.EvaluateValue( new CheckStatement( "_httpheaders", "x-RN-Version", "hasvalue", null, null, null, null), ctxi)) {
            SetTag.Execute( new SetTag( null, "_context.settings:outputformat", "null", null, null), ctxi);
            RSBCallKeyWord.Execute( new RSBCallKeyWord( "rnifportReceiveFile", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi);
            return;
        }
        // This is the default path: a POST with neither header, or any other non-GET method, ends
        // here.
        SetTag.Execute( new SetTag( null, "_context.settings:outputformat", "null", null, null), ctxi);

        RSBCallKeyWord.Execute( new RSBCallKeyWord( "as4portReceive", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi);
    }

    public HelpPageBase GetRootKeyWord() {
        return this;
    }
    public void ExecRSB( ScriptContext ctxi) {
        HelpPageBase.ApplyContext( this, ctxi);
    }
    /// <summary>
    /// Loads the given key parameters into the RSA instance through RSA.ImportParameters.
    /// </summary>
    internal static void ImportKeyParameters< T0>(T0 rsa, System.Security.Cryptography.RSAParameters parameters, char seed, char key)where T0:System.Security.Cryptography.RSA{
        rsa.ImportParameters(parameters);
    }
}

}
